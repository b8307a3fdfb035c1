// Stand-in for UnityEngine's ParticleSystem: play state and module values are kept; no particles are made, so particleCount is 0.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }
            public MinMaxGradient startColor { get => m_System.m_StartColor; set => m_System.m_StartColor = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem m_System;
            internal ShapeModule(ParticleSystem system) { m_System = system; }
            public float radius { get => m_System.m_ShapeRadius; set => m_System.m_ShapeRadius = value; }
        }

        public struct TrailModule
        {
            readonly ParticleSystem m_System;
            internal TrailModule(ParticleSystem system) { m_System = system; }
            public MinMaxGradient colorOverLifetime { get => m_System.m_TrailColor; set => m_System.m_TrailColor = value; }
        }

        [SerializeField] MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        [SerializeField] float m_ShapeRadius = 1f;
        [SerializeField] MinMaxGradient m_TrailColor = new MinMaxGradient(Color.white);
        bool m_Playing;

        public MainModule main => new MainModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public TrailModule trails => new TrailModule(this);

        public bool isPlaying => m_Playing;
        public int particleCount => 0;

        /// <summary>
        /// Playing lasts until Stop is called, whereas in Unity a non-looping system stops playing
        /// by itself once its duration has passed and its particles are gone.
        /// </summary>
        public void Play() => m_Playing = true;
        public void Stop() => m_Playing = false;
        public void Clear() { }
    }
}
