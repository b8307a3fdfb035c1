// Stand-in for UnityEngine's Animator and its controller: parameters and played states are kept and read back; nothing animates, a clip's animation events (each with its argument) fire only where the scene lists them on the controller, and a state is reported only where the scene lists it.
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
        // The events of the clip that a trigger, a played state or a held state starts: each function is sent to the object with its argument (a string, a float, an int or null)
        // at its time into the clip; the clip ends with its last event.
        public (string trigger, float time, string function, object argument)[] clipEvents = new (string, float, string, object)[0];
        // The state (named after the parameter) that a parameter puts a layer in, and its tag: a trigger's while its clip plays, a bool's while it is set.
        public (string parameter, int layer, string tag)[] states = new (string, int, string)[0];
        // A state that parameters hold while any of them is non-zero (a float) or set (a bool): its clip, listed under the state's name, loops while it holds,
        // each event sent only while it holds. Setting one of the leaving parameters (a trigger or a bool) leaves it until its own parameters are set again.
        public (string state, string[] parameters, string[] leftBy)[] heldStates = new (string, string[], string[])[0];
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
        readonly HashSet<string> m_Playing = new HashSet<string>();
        readonly HashSet<string> m_Left = new HashSet<string>();

        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;
        public bool applyRootMotion;

        public Vector3 velocity => Vector3.zero;
        public Vector3 angularVelocity => Vector3.zero;

        public AnimatorControllerParameter[] parameters =>
            runtimeAnimatorController != null && runtimeAnimatorController.parameters != null
                ? runtimeAnimatorController.parameters : new AnimatorControllerParameter[0];

        public void SetBool(string name, bool value)
        {
            m_Bools[name] = value;
            Held(name, value);
        }
        public bool GetBool(string name) => m_Bools.TryGetValue(name, out bool v) && v;
        public void SetFloat(string name, float value)
        {
            m_Floats[name] = value;
            Held(name, false);
        }
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out float v) ? v : 0f;
        public void SetInteger(string name, int value) => m_Ints[name] = value;

        // A trigger's clip consumes it as the clip begins; set again while its clip plays, it begins the clip again as that ends.
        // A trigger with no clip stays set until reset.
        public void SetTrigger(string name)
        {
            m_Bools[name] = true;
            Held(name, true);
            if (!m_Playing.Contains(name)) Begin(name);
        }

        void Begin(string trigger)
        {
            float start = Time.unscaledTime, end = -1;
            bool held = IsHeld(trigger);
            foreach (var clip in runtimeAnimatorController != null ? runtimeAnimatorController.clipEvents : new (string trigger, float time, string function, object argument)[0])
                if (clip.trigger == trigger)
                {
                    end = Mathf.Max(end, start + clip.time);
                    At(start + clip.time, () => { if (!held || IsHeld(trigger)) gameObject.SendMessage(clip.function, clip.argument); });
                }
            if (end < 0) return;
            m_Bools[trigger] = false;
            m_Playing.Add(trigger);
            At(end, () => { m_Playing.Remove(trigger); if (GetBool(trigger) || IsHeld(trigger)) Begin(trigger); });
        }

        // After a parameter is set: a held state it leaves is left, one it holds is back, and each held state that now holds begins its clip unless it plays.
        void Held(string parameter, bool set)
        {
            if (runtimeAnimatorController == null) return;
            foreach (var held in runtimeAnimatorController.heldStates)
            {
                if (set && System.Array.IndexOf(held.leftBy, parameter) >= 0) m_Left.Add(held.state);
                if (System.Array.IndexOf(held.parameters, parameter) >= 0) m_Left.Remove(held.state);
                if (!m_Playing.Contains(held.state) && IsHeld(held.state)) Begin(held.state);
            }
        }

        bool IsHeld(string state)
        {
            if (runtimeAnimatorController != null && !m_Left.Contains(state))
                foreach (var held in runtimeAnimatorController.heldStates)
                    if (held.state == state)
                        foreach (string parameter in held.parameters)
                            if (GetFloat(parameter) != 0 || GetBool(parameter)) return true;
            return false;
        }

        void At(float time, System.Action action)
        {
            System.Action tick = null;
            tick = () =>
            {
                if (this != null && Time.unscaledTime < time) return;
                StandInEngine.BeforeUpdate -= tick;
                if (this != null) action();
            };
            StandInEngine.BeforeUpdate += tick;
        }
        public void ResetTrigger(string name) => m_Bools[name] = false;

        // A played state starts its clip, where the controller lists it, as a trigger does.
        public void Play(string stateName)
        {
            m_States[0] = stateName;
            if (!m_Playing.Contains(stateName)) Begin(stateName);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            foreach (var state in runtimeAnimatorController != null ? runtimeAnimatorController.states : new (string parameter, int layer, string tag)[0])
                if (state.layer == layerIndex && (m_Playing.Contains(state.parameter) || GetBool(state.parameter)))
                    return new AnimatorStateInfo { m_Name = state.parameter, m_Tag = state.tag };
            return new AnimatorStateInfo { m_Name = m_States.TryGetValue(layerIndex, out string s) ? s : null };
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;

        public bool IsInTransition(int layerIndex) => false;

        public void SetLayerWeight(int layerIndex, float weight) => m_LayerWeights[layerIndex] = weight;

        public void Rebind()
        {
            m_Bools.Clear();
            m_Floats.Clear();
            m_Ints.Clear();
            m_States.Clear();
            m_Left.Clear();
        }
    }
}
