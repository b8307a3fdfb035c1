// Stand-in for UnityEngine.VFX's VisualEffect: keeps the values it is set; the stand-in asset exposes every property, so Has* answers true.
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        // Nothing is simulated: playing, stopping and events change no state that can be read back.
        public void Play() { }
        public void Stop() { }
        public void SendEvent(string eventName) { }

        public void SetFloat(string name, float f) => m_Values[name] = f;
        public void SetBool(string name, bool b) => m_Values[name] = b;
        public void SetVector4(string name, Vector4 v) => m_Values[name] = v;
        public float GetFloat(string name) => m_Values.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public bool HasFloat(string name) => true;
        public bool HasBool(string name) => true;
    }
}
