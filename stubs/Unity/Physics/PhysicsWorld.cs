// Stand-in for the physics scene behind UnityEngine.Physics: queries, the fixed-step move of rigidbodies and trigger/collision messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class PhysicsWorld
    {
        const float ContactOffset = 0.01f;
        // How fast the ground's friction (Unity's default 0.6, times gravity) slows a body on it.
        const float Friction = 0.6f * 9.81f;

        sealed class Pair
        {
            public Collider a, b;
            public bool trigger;
        }

        static bool s_Hooked;
        static readonly HashSet<long> s_Ignored = new HashSet<long>();
        static Dictionary<long, Pair> s_Touching = new Dictionary<long, Pair>();

        static long Key(Collider x, Collider y) =>
            x.m_Id < y.m_Id ? ((long)x.m_Id << 32) | (uint)y.m_Id : ((long)y.m_Id << 32) | (uint)x.m_Id;

        public static void Hook()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            StandInEngine.AfterFixedUpdate += Step;
        }

        public static void Ignore(Collider x, Collider y, bool ignore)
        {
            if (x == null || y == null) return;
            if (ignore) s_Ignored.Add(Key(x, y)); else s_Ignored.Remove(Key(x, y));
        }

        static bool Accepts(Collider c, int layerMask, QueryTriggerInteraction q) =>
            c.IsLive && (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore);

        static List<Collider> Live()
        {
            Collider.s_All.RemoveAll(c => c == null);
            return Collider.s_All.FindAll(c => c.IsLive);
        }

        public static Collider[] Overlap(PhysicsShape query, int layerMask, QueryTriggerInteraction q)
        {
            var found = new List<Collider>();
            foreach (Collider c in Live())
                if (Accepts(c, layerMask, q) && PhysicsShape.Gap(query, c.GetShape()) <= 0f) found.Add(c);
            return found.ToArray();
        }

        static List<RaycastHit> Hits(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f) return hits;
            Vector3 dir = direction.normalized;
            foreach (Collider c in Live())
            {
                if (!Accepts(c, layerMask, q)) continue;
                if (c.GetShape().Cast(origin, dir, radius, maxDistance, out float t, out Vector3 point, out Vector3 normal))
                    hits.Add(new RaycastHit { m_Collider = c, point = point, normal = normal, distance = t });
            }
            return hits;
        }

        public static bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q, out RaycastHit hit)
        {
            hit = default;
            bool any = false;
            foreach (RaycastHit h in Hits(origin, direction, radius, maxDistance, layerMask, q))
                if (!any || h.distance < hit.distance) { hit = h; any = true; }
            return any;
        }

        public static RaycastHit[] CastAll(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q) =>
            Hits(origin, direction, radius, maxDistance, layerMask, q).ToArray();

        static void Step()
        {
            float dt = Time.fixedDeltaTime;
            Rigidbody.s_All.RemoveAll(r => r == null);
            foreach (Rigidbody rb in Rigidbody.s_All.ToArray())
            {
                if (!rb.IsLive || rb.isKinematic) continue;
                Vector3 v = rb.linearVelocity;
                // A body that uses gravity falls while above the flat world's ground at y = 0, which holds it.
                if (rb.useGravity && rb.transform.position.y > 0f) v += Physics.gravity * dt;
                // Only the position is integrated: angularVelocity never turns the body, unlike
                // Unity, which rotates a body by its angular velocity.
                if (v.sqrMagnitude > 0f) rb.transform.position += v * dt;
                bool grounded = rb.useGravity && rb.transform.position.y <= 0f;
                if (grounded) v.y = 0f;
                if (grounded && rb.transform.position.y < 0f) rb.transform.position = new Vector3(rb.transform.position.x, 0f, rb.transform.position.z);
                Vector3 h = new Vector3(v.x, 0f, v.z);
                // A body on the ground that nothing drove since the last step slows to rest.
                if (grounded && !rb.m_Driven && h.sqrMagnitude > 0f)
                {
                    float speed = h.magnitude;
                    h *= Mathf.Max(0f, speed - Friction * dt) / speed;
                }
                if (rb.useGravity) rb.linearVelocity = new Vector3(h.x, v.y, h.z);
                rb.m_Driven = false;
            }

            List<Collider> live = Live();
            var bodies = new Rigidbody[live.Count];
            var shapes = new PhysicsShape[live.Count];
            for (int i = 0; i < live.Count; i++)
            {
                bodies[i] = live[i].GetComponentInParent<Rigidbody>();
                shapes[i] = live[i].GetShape();
            }

            var now = new Dictionary<long, Pair>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    Rigidbody ra = bodies[i], rb = bodies[j];
                    if (ra == null && rb == null) continue;
                    if (ra != null && ra == rb) continue;
                    Collider a = live[i], b = live[j];
                    long key = Key(a, b);
                    if (s_Ignored.Contains(key)) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && !(ra != null && !ra.isKinematic) && !(rb != null && !rb.isKinematic)) continue;
                    float gap = trigger ? 0f : ContactOffset;
                    if ((shapes[i].Center - shapes[j].Center).magnitude - shapes[i].Reach - shapes[j].Reach > gap) continue;
                    // A touching pair only raises messages and nothing pushes the bodies apart, so
                    // a moving body passes through other colliders, where Unity would stop it at
                    // the contact.
                    if (PhysicsShape.Gap(shapes[i], shapes[j]) <= gap)
                        now[key] = new Pair { a = a, b = b, trigger = trigger };
                }

            // Only Enter and Exit messages are made, whereas Unity also sends OnTriggerStay and
            // OnCollisionStay on each step while a pair keeps touching.
            var events = new List<(Pair pair, bool enter)>();
            foreach (var kv in now)
                if (!s_Touching.ContainsKey(kv.Key)) events.Add((kv.Value, true));
            foreach (var kv in s_Touching)
                if (!now.ContainsKey(kv.Key) && kv.Value.a.IsLive && kv.Value.b.IsLive) events.Add((kv.Value, false));
            s_Touching = now;

            foreach (var (pair, enter) in events)
            {
                string message = pair.trigger ? (enter ? "OnTriggerEnter" : "OnTriggerExit") : (enter ? "OnCollisionEnter" : "OnCollisionExit");
                Send(pair.a, pair.b, message, pair.trigger, enter);
                Send(pair.b, pair.a, message, pair.trigger, enter);
            }
        }

        // Delivers to the collider's own object and to its rigidbody's object when that is another one.
        static void Send(Collider self, Collider other, string message, bool trigger, bool enter)
        {
            if (self == null || other == null) return;
            object arg = trigger ? other : MakeCollision(self, other, enter);
            GameObject own = self.gameObject;
            Rigidbody body = self.GetComponentInParent<Rigidbody>();
            GameObject bodyObject = body != null ? body.gameObject : null;
            if (own != null) own.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            if (bodyObject != null && bodyObject != own) bodyObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }

        static Collision MakeCollision(Collider self, Collider other, bool enter)
        {
            Rigidbody otherBody = other.GetComponentInParent<Rigidbody>();
            var c = new Collision { collider = other, transform = otherBody != null ? otherBody.transform : other.transform };
            if (enter)
            {
                PhysicsShape s = self.GetShape(), o = other.GetShape();
                Vector3 q = s.NearestCorePointTo(o);
                Vector3 fallback = s.Center - o.Center;
                fallback = fallback.sqrMagnitude > 1e-10f ? fallback.normalized : Vector3.up;
                Vector3 n = o.Normal(q, fallback);
                Vector3 p = o.kind == 2 ? o.CoreClosest(q) : o.CoreClosest(q) + n * o.r;
                c.contacts = new[] { new ContactPoint { point = p, normal = n } };
            }
            return c;
        }
    }
}
