// Stand-in for UnityEngine's Rigidbody: a body moved by its linear velocity each fixed step on a flat world, one that uses gravity falling until the ground at y = 0 holds it; on the ground, a body that nothing drives slows to rest.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints { FreezeRotationY = 32 }

    public enum RigidbodyInterpolation { Interpolate = 1 }

    public enum ForceMode { Impulse = 1 }

    public class Rigidbody : Component
    {
        internal static readonly List<Rigidbody> s_All = new List<Rigidbody>();

        Vector3 m_Velocity;
        // Whether the velocity was set since the last fixed step.
        internal bool m_Driven;

        public Vector3 linearVelocity
        {
            get => m_Velocity;
            set { m_Velocity = value; m_Driven = true; }
        }
        public Vector3 angularVelocity;
        public bool isKinematic;
        public bool useGravity = true;
        public RigidbodyConstraints constraints;
        public RigidbodyInterpolation interpolation;

        public Rigidbody()
        {
            s_All.Add(this);
            PhysicsWorld.Hook();
        }

        // Mass is 1: an impulse adds straight to the velocity.
        public void AddForce(Vector3 force, ForceMode mode) => linearVelocity += force;
        public void AddTorque(Vector3 torque, ForceMode mode) => angularVelocity += torque;

        internal bool IsLive => this != null && gameObject != null && gameObject.activeInHierarchy;
    }
}
