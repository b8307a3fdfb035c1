// Stand-in for UnityEngine's Collider, SphereCollider, CapsuleCollider and BoxCollider: simple shapes at their transforms' world poses.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal static readonly List<Collider> s_All = new List<Collider>();
        static int s_NextId;
        internal readonly int m_Id;

        [SerializeField] bool m_Enabled = true;
        public bool isTrigger;

        public Collider()
        {
            m_Id = ++s_NextId;
            s_All.Add(this);
            PhysicsWorld.Hook();
        }

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        internal bool IsLive => this != null && m_Enabled && gameObject != null && gameObject.activeInHierarchy;

        /// <summary>
        /// A collider type with no override of its own is taken as a zero-radius point at its
        /// transform, unlike Unity, where mesh and terrain colliders keep their real shapes.
        /// </summary>
        internal virtual PhysicsShape GetShape() => PhysicsShape.Sphere(transform.position, 0f);

        internal static float MaxAbs(Vector3 v) => Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z)));
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override PhysicsShape GetShape() =>
            PhysicsShape.Sphere(transform.TransformPoint(center), radius * MaxAbs(transform.lossyScale));
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        internal override PhysicsShape GetShape()
        {
            Vector3 s = transform.lossyScale;
            float sa = Math.Abs(direction == 0 ? s.x : direction == 2 ? s.z : s.y);
            float sr = direction == 0 ? Math.Max(Math.Abs(s.y), Math.Abs(s.z))
                : direction == 2 ? Math.Max(Math.Abs(s.x), Math.Abs(s.y)) : Math.Max(Math.Abs(s.x), Math.Abs(s.z));
            float r = radius * sr;
            float half = Math.Max(0f, height * sa * 0.5f - r);
            Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            Vector3 c = transform.TransformPoint(center);
            Vector3 w = (transform.rotation * axis).normalized * half;
            return PhysicsShape.Capsule(c - w, c + w, r);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override PhysicsShape GetShape()
        {
            Vector3 s = transform.lossyScale;
            Vector3 half = new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z)) * 0.5f;
            return PhysicsShape.Box(transform.TransformPoint(center), half, transform.rotation);
        }
    }
}
