// Stand-in for UnityEngine.Video (VideoPlayer, VideoClip), UnityEngine.Playables (PlayableDirector), UnityEngine.Splines (SplineAnimate), UnityEngine.Animations.Rigging (Rig), UnityEngine.Pool (namespace only) and Unity.Cinemachine (CinemachineCamera): state is kept, nothing is shown.
using System;

namespace UnityEngine.Video
{
    public class VideoClip : Object { }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public VideoClip clip;
        public event EventHandler prepareCompleted;
        bool m_Playing;

        public bool isPlaying => m_Playing;

        // There is nothing to load: preparing completes at once.
        public void Prepare() => prepareCompleted?.Invoke(this);
        public void Play() => m_Playing = true;
        public void Stop() => m_Playing = false;
    }
}

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
        // There is no timeline to run.
        public void Play() { }
    }
}

namespace UnityEngine.Splines
{
    // Plays on start for Duration seconds (no spline to follow, so nothing moves), then raises Completed once.
    public class SplineAnimate : MonoBehaviour
    {
        public float Duration = 1f;
        float m_Elapsed = -1f;

        public event Action Completed;

        void Start() => m_Elapsed = 0f;

        void Update()
        {
            if (m_Elapsed < 0f) return;
            m_Elapsed += Time.deltaTime;
            if (m_Elapsed < Duration) return;
            m_Elapsed = -1f;
            Completed?.Invoke();
        }
    }
}

namespace UnityEngine.Animations.Rigging
{
    public class Rig : MonoBehaviour
    {
        public float weight = 1f;
    }
}

namespace UnityEngine.Pool
{
    // src imports this namespace but uses none of its types.
    internal static class PoolNamespace { }
}

namespace Unity.Cinemachine
{
    public struct LensSettings
    {
        public float FieldOfView;
    }

    public class CinemachineCamera : UnityEngine.MonoBehaviour
    {
        public LensSettings Lens = new LensSettings { FieldOfView = 60f };
    }
}
