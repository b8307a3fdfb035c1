// Stand-in for UnityEngine's Animator and its controller: parameters and played states are kept and read back; nothing animates, and a clip's animation event fires only where the scene lists it on the controller.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimatorControllerParameter
    {
        public string name;
    }

    // Parameters listed here are what Animator.parameters reports for this controller.
    public class RuntimeAnimatorController : Object
    {
        public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];
        // The clip that a trigger starts and its event: the function sent to the object when the clip ends.
        public (string trigger, float length, string function)[] clipEvents = new (string, float, string)[0];
    }

    public struct AnimatorStateInfo
    {
        internal string m_Name;
        internal string m_Tag;

        public bool IsName(string name) =>
            m_Name != null && (m_Name == name || (name != null && name.EndsWith("." + m_Name)));

        public bool IsTag(string tag) => m_Tag != null && m_Tag == tag;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly Dictionary<string, int> m_Ints = new Dictionary<string, int>();
        readonly Dictionary<int, string> m_States = new Dictionary<int, string>();
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();

        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;
        public bool applyRootMotion;

        public Vector3 velocity => Vector3.zero;
        public Vector3 angularVelocity => Vector3.zero;

        public AnimatorControllerParameter[] parameters =>
            runtimeAnimatorController != null && runtimeAnimatorController.parameters != null
                ? runtimeAnimatorController.parameters : new AnimatorControllerParameter[0];

        public void SetBool(string name, bool value) => m_Bools[name] = value;
        public bool GetBool(string name) => m_Bools.TryGetValue(name, out bool v) && v;
        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out float v) ? v : 0f;
        public void SetInteger(string name, int value) => m_Ints[name] = value;

        // With no state machine to consume it, a trigger stays set until reset.
        public void SetTrigger(string name)
        {
            m_Bools[name] = true;
            foreach (var clip in runtimeAnimatorController != null ? runtimeAnimatorController.clipEvents : new (string trigger, float length, string function)[0])
                if (clip.trigger == name) SendAt(Time.unscaledTime + clip.length, clip.function);
        }

        void SendAt(float time, string function)
        {
            System.Action tick = null;
            tick = () =>
            {
                if (this != null && Time.unscaledTime < time) return;
                StandInEngine.BeforeUpdate -= tick;
                if (this != null) gameObject.SendMessage(function);
            };
            StandInEngine.BeforeUpdate += tick;
        }
        public void ResetTrigger(string name) => m_Bools[name] = false;

        public void Play(string stateName) => m_States[0] = stateName;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { m_Name = m_States.TryGetValue(layerIndex, out string s) ? s : null };

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;

        public bool IsInTransition(int layerIndex) => false;

        public void SetLayerWeight(int layerIndex, float weight) => m_LayerWeights[layerIndex] = weight;

        public void Rebind()
        {
            m_Bools.Clear();
            m_Floats.Clear();
            m_Ints.Clear();
            m_States.Clear();
        }
    }
}
