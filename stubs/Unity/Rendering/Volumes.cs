// Stand-in for UnityEngine.Rendering's volumes and render pipeline assets and UnityEngine.Rendering.Universal's post effects and renderer features: values are kept, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class VolumeParameter<T>
    {
        public T value;
        public bool overrideState;

        public VolumeParameter(T value, bool overrideState = false) { this.value = value; this.overrideState = overrideState; }

        public void Override(T x) { overrideState = true; value = x; }
    }

    public class ClampedFloatParameter : VolumeParameter<float>
    {
        /// <summary>
        /// Takes no bounds and clamps nothing, unlike URP's, whose constructor takes min and max
        /// and keeps value between them.
        /// </summary>
        public ClampedFloatParameter(float value) : base(value) { }
    }

    public class VolumeComponent : ScriptableObject { }

    // Holds the effects the profile carries; TryGet finds one by type.
    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
                if (c is T t) { component = t; return true; }
            component = null;
            return false;
        }
    }

    public class Volume : Behaviour
    {
        public VolumeProfile sharedProfile;
        public float weight = 1f;
        VolumeProfile m_Profile;

        public VolumeProfile profile
        {
            // Gives sharedProfile itself, where Unity's Volume makes and keeps a copy.
            get => m_Profile != null ? m_Profile : sharedProfile;
            set => m_Profile = value;
        }
    }

    public class RenderPipelineAsset : ScriptableObject { }
}

namespace UnityEngine.Rendering.Universal
{
    public class Bloom : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f);
    }

    public class Vignette : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f);
    }

    public class ScriptableRendererFeature : ScriptableObject
    {
        [SerializeField] bool m_Active = true;
        public bool isActive => m_Active;
        public void SetActive(bool active) => m_Active = active;
    }
}
