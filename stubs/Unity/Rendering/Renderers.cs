// Stand-in for UnityEngine's Renderer family (MeshRenderer, SkinnedMeshRenderer, SpriteRenderer, LineRenderer, TrailRenderer) and Cloth: values are kept, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        public Material[] sharedMaterials = new Material[0];
        public uint renderingLayerMask = 1;
        [System.NonSerialized] bool[] m_Instanced = new bool[0];

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public Material sharedMaterial
        {
            get => sharedMaterials != null && sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set
            {
                if (sharedMaterials == null || sharedMaterials.Length == 0) sharedMaterials = new Material[1];
                sharedMaterials[0] = value;
            }
        }

        // The first read gives this renderer its own copy of the shared material, as Unity does.
        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set { sharedMaterial = value; MarkInstanced(); }
        }

        public Material[] materials
        {
            get { Instance(); return (Material[])sharedMaterials.Clone(); }
            set { sharedMaterials = value != null ? (Material[])value.Clone() : new Material[0]; MarkInstanced(); }
        }

        void MarkInstanced()
        {
            m_Instanced = new bool[sharedMaterials.Length];
            for (int i = 0; i < m_Instanced.Length; i++) m_Instanced[i] = true;
        }

        void Instance()
        {
            if (sharedMaterials == null) sharedMaterials = new Material[0];
            if (m_Instanced.Length != sharedMaterials.Length) m_Instanced = new bool[sharedMaterials.Length];
            for (int i = 0; i < sharedMaterials.Length; i++)
            {
                if (m_Instanced[i] || sharedMaterials[i] == null) continue;
                var copy = new Material(sharedMaterials[i]);
                copy.name = sharedMaterials[i].name + " (Instance)";
                sharedMaterials[i] = copy;
                m_Instanced[i] = true;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones = new Transform[0];
        public Transform rootBone;
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        readonly List<Vector3> m_Positions = new List<Vector3>();
        public bool useWorldSpace = true;
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public float startWidth = 1f;
        public float endWidth = 1f;

        /// <summary>
        /// Grows the list with zero points until index fits, so any non-negative index works;
        /// Unity's LineRenderer needs positionCount set first and does not grow for an index past
        /// it.
        /// </summary>
        public void SetPosition(int index, Vector3 position)
        {
            while (m_Positions.Count <= index) m_Positions.Add(Vector3.zero);
            m_Positions[index] = position;
        }
    }

    public class TrailRenderer : Renderer
    {
        /// <summary>
        /// Empty body, as no trail points are kept; Unity's clears the points the trail holds.
        /// </summary>
        public void Clear() { }
    }

    public class Cloth : Component
    {
        public CapsuleCollider[] capsuleColliders = new CapsuleCollider[0];
    }
}
