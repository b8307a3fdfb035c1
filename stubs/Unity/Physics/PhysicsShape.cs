// Stand-in geometry behind UnityEngine's physics: spheres, capsules and oriented boxes as a convex core plus a radius.
using System;

namespace UnityEngine
{
    internal struct PhysicsShape
    {
        public int kind; // 0 sphere (point core), 1 capsule (segment core), 2 box
        public Vector3 a, b, half;
        public Quaternion rot;
        public float r;

        public static PhysicsShape Sphere(Vector3 c, float r) => new PhysicsShape { kind = 0, a = c, b = c, r = r, rot = Quaternion.identity };
        public static PhysicsShape Capsule(Vector3 a, Vector3 b, float r) => new PhysicsShape { kind = 1, a = a, b = b, r = r, rot = Quaternion.identity };
        public static PhysicsShape Box(Vector3 c, Vector3 half, Quaternion rot) => new PhysicsShape { kind = 2, a = c, b = c, half = half, rot = rot };

        public Vector3 Center => (a + b) * 0.5f;

        // The radius of a sphere around Center that holds the whole shape.
        public float Reach => kind == 2 ? half.magnitude : (b - a).magnitude * 0.5f + r;

        static Vector3 OnSegment(Vector3 a, Vector3 b, Vector3 p, out float t)
        {
            Vector3 ab = b - a;
            float l = Vector3.Dot(ab, ab);
            t = l < 1e-12f ? 0f : Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
            return a + ab * t;
        }

        // Closest point of the core (point, segment or solid box) to p.
        public Vector3 CoreClosest(Vector3 p)
        {
            if (kind == 0) return a;
            if (kind == 1) return OnSegment(a, b, p, out _);
            Vector3 l = Quaternion.Inverse(rot) * (p - a);
            l = new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
            return a + rot * l;
        }

        // Signed distance from p to the shape's surface (negative inside).
        public float Distance(Vector3 p)
        {
            if (kind != 2) return (p - CoreClosest(p)).magnitude - r;
            Vector3 l = Quaternion.Inverse(rot) * (p - a);
            float dx = Math.Abs(l.x) - half.x, dy = Math.Abs(l.y) - half.y, dz = Math.Abs(l.z) - half.z;
            float outside = new Vector3(Math.Max(dx, 0f), Math.Max(dy, 0f), Math.Max(dz, 0f)).magnitude;
            return outside + Math.Min(Math.Max(dx, Math.Max(dy, dz)), 0f);
        }

        // Outward normal of the shape at (or nearest to) p.
        public Vector3 Normal(Vector3 p, Vector3 fallback)
        {
            Vector3 n = p - CoreClosest(p);
            if (n.sqrMagnitude > 1e-10f) return n.normalized;
            if (kind == 2)
            {
                Vector3 l = Quaternion.Inverse(rot) * (p - a);
                float dx = half.x - Math.Abs(l.x), dy = half.y - Math.Abs(l.y), dz = half.z - Math.Abs(l.z);
                Vector3 f = dx <= dy && dx <= dz ? new Vector3(Math.Sign(l.x) >= 0 ? 1 : -1, 0, 0)
                    : dy <= dz ? new Vector3(0, Math.Sign(l.y) >= 0 ? 1 : -1, 0) : new Vector3(0, 0, Math.Sign(l.z) >= 0 ? 1 : -1);
                return rot * f;
            }
            return fallback;
        }

        // Minimum over the segment a..b of this shape's signed distance (convex along the segment).
        public float SegmentDistance(Vector3 sa, Vector3 sb, out Vector3 best)
        {
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 40; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (Distance(Vector3.LerpUnclamped(sa, sb, m1)) <= Distance(Vector3.LerpUnclamped(sa, sb, m2))) hi = m2; else lo = m1;
            }
            best = Vector3.LerpUnclamped(sa, sb, (lo + hi) * 0.5f);
            return Distance(best);
        }

        // Gap between two shapes (<= 0 when they overlap); box against box answers 0 or 1 from a separating-axis test.
        public static float Gap(PhysicsShape x, PhysicsShape y)
        {
            if (x.kind == 0) return y.Distance(x.a) - x.r;
            if (y.kind == 0) return x.Distance(y.a) - y.r;
            if (x.kind == 1) return y.SegmentDistance(x.a, x.b, out _) - x.r;
            if (y.kind == 1) return x.SegmentDistance(y.a, y.b, out _) - y.r;
            return BoxesOverlap(x, y) ? 0f : 1f;
        }

        // The point of self's core nearest to other, used to place a contact.
        public Vector3 NearestCorePointTo(PhysicsShape other)
        {
            if (kind == 0) return a;
            if (kind == 1) { other.SegmentDistance(a, b, out Vector3 q); return q; }
            return CoreClosest(other.Center);
        }

        static bool BoxesOverlap(PhysicsShape x, PhysicsShape y)
        {
            Vector3[] ax = { x.rot * Vector3.right, x.rot * Vector3.up, x.rot * Vector3.forward };
            Vector3[] ay = { y.rot * Vector3.right, y.rot * Vector3.up, y.rot * Vector3.forward };
            Vector3 d = y.a - x.a;
            for (int i = 0; i < 15; i++)
            {
                Vector3 axis = i < 3 ? ax[i] : i < 6 ? ay[i - 3] : Vector3.Cross(ax[(i - 6) / 3], ay[(i - 6) % 3]);
                if (axis.sqrMagnitude < 1e-8f) continue;
                axis = axis.normalized;
                float rx = Math.Abs(Vector3.Dot(ax[0], axis)) * x.half.x + Math.Abs(Vector3.Dot(ax[1], axis)) * x.half.y + Math.Abs(Vector3.Dot(ax[2], axis)) * x.half.z;
                float ry = Math.Abs(Vector3.Dot(ay[0], axis)) * y.half.x + Math.Abs(Vector3.Dot(ay[1], axis)) * y.half.y + Math.Abs(Vector3.Dot(ay[2], axis)) * y.half.z;
                if (Math.Abs(Vector3.Dot(d, axis)) > rx + ry) return false;
            }
            return true;
        }

        // Sweeps a sphere of the given radius (0 for a ray) from o along unit dir; colliders overlapping the start are not hit.
        public bool Cast(Vector3 o, Vector3 dir, float radius, float maxDistance, out float t, out Vector3 point, out Vector3 normal)
        {
            t = 0f; point = o; normal = -dir;
            if (Distance(o) - radius <= 0f) return false;
            if (kind == 2 && radius <= 0f) return RayBox(o, dir, maxDistance, out t, out point, out normal);
            for (int i = 0; i < 512; i++)
            {
                Vector3 p = o + dir * t;
                float d = Distance(p) - radius;
                if (d < 1e-4f)
                {
                    normal = Normal(p, -dir);
                    point = kind == 2 ? CoreClosest(p) : CoreClosest(p) + normal * r;
                    return t <= maxDistance;
                }
                t += d;
                if (t > maxDistance) return false;
            }
            return false;
        }

        bool RayBox(Vector3 o, Vector3 dir, float maxDistance, out float t, out Vector3 point, out Vector3 normal)
        {
            Quaternion inv = Quaternion.Inverse(rot);
            Vector3 lo = inv * (o - a), ld = inv * dir;
            float tMin = 0f, tMax = maxDistance;
            int hitAxis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float oi = lo[i], di = ld[i], h = half[i];
                if (Math.Abs(di) < 1e-9f)
                {
                    if (oi < -h || oi > h) { t = 0f; point = o; normal = -dir; return false; }
                    continue;
                }
                float t1 = (-h - oi) / di, t2 = (h - oi) / di;
                float s = -1f;
                if (t1 > t2) { (t1, t2) = (t2, t1); s = 1f; }
                if (t1 > tMin) { tMin = t1; hitAxis = i; sign = s; }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) { t = 0f; point = o; normal = -dir; return false; }
            }
            t = tMin;
            point = o + dir * t;
            Vector3 ln = Vector3.zero;
            if (hitAxis >= 0) ln[hitAxis] = sign;
            normal = hitAxis >= 0 ? rot * ln : -dir;
            return true;
        }
    }
}
