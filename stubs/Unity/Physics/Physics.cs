// Stand-in for UnityEngine's Physics queries, RaycastHit, Collision and ContactPoint, against the stand-in colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Vector2 textureCoord;
        public Collider collider => m_Collider;
        /// <summary>
        /// The rigidbody property is private here, whereas Unity's RaycastHit exposes it publicly;
        /// the transform property below still uses it to prefer the body's transform.
        /// </summary>
        Rigidbody rigidbody => m_Collider != null ? m_Collider.GetComponentInParent<Rigidbody>() : null;
        public Transform transform
        {
            get
            {
                if (m_Collider == null) return null;
                Rigidbody rb = rigidbody;
                return rb != null ? rb.transform : m_Collider.transform;
            }
        }
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Transform transform { get; internal set; }
        public GameObject gameObject => transform != null ? transform.gameObject : null;
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        // Colliders are read at their transforms on every query, so there is nothing to sync.
        public static void SyncTransforms() { }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true) =>
            PhysicsWorld.Ignore(collider1, collider2, ignore);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            PhysicsWorld.Overlap(PhysicsShape.Sphere(position, radius), layerMask, queryTriggerInteraction);

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            PhysicsWorld.Overlap(PhysicsShape.Box(center, halfExtents, orientation), layerMask, queryTriggerInteraction);

        /// <summary>
        /// The default layerMask of -1 takes every layer, Ignore Raycast included, while Unity's
        /// Raycast overloads default to Physics.DefaultRaycastLayers, which leaves that layer out.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            PhysicsWorld.Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out _);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            PhysicsWorld.Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            PhysicsWorld.Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            PhysicsWorld.Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            PhysicsWorld.CastAll(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction);
    }
}
