// Stand-in for the engine (UnityEngine): Physics queries, LayerMask, RaycastHit, Rigidbody integration
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public partial struct LayerMask
    {
        int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };
    }

    public partial struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        /// <summary>
        /// Always the collider's transform here. Unity returns the attached Rigidbody's transform
        /// when there is one, and only otherwise the collider's.
        /// </summary>
        public Transform transform => collider ? collider.transform : null;
        public Rigidbody rigidbody => collider ? collider.attachedRigidbody : null;
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = ~4, AllLayers = ~0;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        // Per the contract, triggers are seen only with QueryTriggerInteraction.Collide (UseGlobal reads this flag).
        public static bool queriesHitTriggers { get; set; }

        static readonly HashSet<(int, int)> ignoredPairs = new HashSet<(int, int)>();

        internal static void ResetState()
        {
            ignoredPairs.Clear();
            gravity = new Vector3(0f, -9.81f, 0f);
        }

        static (int, int) Pair(Collider a, Collider b) => a.instanceId < b.instanceId ? (a.instanceId, b.instanceId) : (b.instanceId, a.instanceId);

        public static void IgnoreCollision(Collider a, Collider b) => IgnoreCollision(a, b, true);

        public static void IgnoreCollision(Collider a, Collider b, bool ignore)
        {
            if (!a || !b) return;
            if (ignore) ignoredPairs.Add(Pair(a, b)); else ignoredPairs.Remove(Pair(a, b));
        }

        public static bool GetIgnoreCollision(Collider a, Collider b) => a && b && ignoredPairs.Contains(Pair(a, b));

        // Rigidbody integration, run by Engine.Step after FixedUpdate.
        internal static void Simulate(float dt)
        {
            // Bodies move by velocity alone. No contacts are resolved, so unlike Unity they pass
            // through colliders, and mass and angular drag play no part in the step.
            foreach (Rigidbody rb in Engine.rigidbodies.ToArray())
            {
                if (!rb || rb.isKinematic || !rb.gameObject.isLive) continue;
                Vector3 v = rb.velocity;
                if (rb.useGravity) v += gravity * dt;
                if (rb.drag > 0f) v *= Mathf.Clamp01(1f - rb.drag * dt);
                rb.velocity = v;
                rb.transform.position += v * dt;
                Vector3 w = rb.angularVelocity;
                if (w.sqrMagnitude > 1e-12f) rb.transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * rb.transform.rotation;
            }
        }

        static IEnumerable<Collider> Candidates(int mask, QueryTriggerInteraction q)
        {
            // With UseGlobal, triggers are skipped unless queriesHitTriggers is set. It defaults
            // to false here, while Unity's project setting defaults to true.
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (Collider c in Engine.colliders.ToArray())
                if (c && c.enabled && (triggers || !c.isTrigger) && (mask & (1 << c.gameObject.layer)) != 0 && c.gameObject.isLive)
                    yield return c;
        }

        // All hits of a ray (radius 0) or sphere sweep, sorted by distance; `startInside` keeps shapes overlapping at the start.
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int mask, QueryTriggerInteraction q, bool startInside)
        {
            var hits = new List<RaycastHit>();
            Vector3 d = direction.normalized;
            if (d == Vector3.zero) return hits;
            foreach (Collider c in Candidates(mask, q))
            {
                int r = c.GetShape().Cast(origin, d, radius, maxDistance, out float t, out Vector3 n);
                if (r > 0) hits.Add(new RaycastHit { point = origin + d * t - n * radius, normal = n, distance = t, collider = c });
                else if (r == 0 && startInside) hits.Add(new RaycastHit { point = Vector3.zero, normal = -d, distance = 0f, collider = c });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        static bool First(List<RaycastHit> hits, out RaycastHit hit)
        {
            hit = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Raycast(origin, direction, out _, maxDistance, layerMask, q);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => First(Cast(origin, direction, 0f, maxDistance, layerMask, q, false), out hitInfo);

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out _, maxDistance, layerMask, q);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, q);

        /// <summary>
        /// Hits come back nearest first because Cast sorts them. Unity's RaycastAll gives no
        /// guaranteed order.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, 0f, maxDistance, layerMask, q, false).ToArray();

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, q);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Linecast(start, end, out _, layerMask, q);

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, q);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => First(Cast(origin, direction, radius, maxDistance, layerMask, q, false), out hitInfo);

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, q);

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, radius, maxDistance, layerMask, q, true).ToArray();

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, q);

        static Collider[] Overlap(Shape s, int mask, QueryTriggerInteraction q)
        {
            var list = new List<Collider>();
            foreach (Collider c in Candidates(mask, q))
                if (Shape.Distance(s, c.GetShape(), out _, out _) <= 1e-4f) list.Add(c);
            return list.ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Overlap(Shape.Round(position, position, radius), layerMask, q);

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Overlap(Shape.Round(point0, point1, radius), layerMask, q);

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Overlap(Shape.Box(center, orientation, halfExtents), layerMask, q);

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents) => OverlapBox(center, halfExtents, Quaternion.identity);

        // Minimal translation that separates colliderA (at positionA/rotationA) from colliderB, as in the engine.
        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA,
            Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            direction = Vector3.zero;
            distance = 0f;
            if (!colliderA || !colliderB) return false;
            Shape a = colliderA.GetShape(positionA, rotationA), b = colliderB.GetShape(positionB, rotationB);
            if (Shape.Distance(a, b, out _, out _) > 1e-5f) return false;
            var axes = new List<Vector3> { a.center - b.center };
            a.AddAxes(axes);
            b.AddAxes(axes);
            int n = axes.Count;
            for (int i = 1; i < n; i++)
                for (int j = i + 1; j < n; j++) axes.Add(Vector3.Cross(axes[i], axes[j]));
            if (a.kind != 0 || b.kind != 0)
            {
                Shape ca = a.kind != 0 ? Shape.Round(a.p0, a.p1, 0f) : a, cb = b.kind != 0 ? Shape.Round(b.p0, b.p1, 0f) : b;
                if (Shape.Distance(ca, cb, out Vector3 pa, out Vector3 pb) > 1e-6f) axes.Add(pa - pb);
            }
            float best = float.MaxValue;
            foreach (Vector3 axis in axes)
            {
                if (axis.sqrMagnitude < 1e-10f) continue;
                Vector3 ax = axis.normalized;
                float minA = Vector3.Dot(a.Support(-ax), ax), maxA = Vector3.Dot(a.Support(ax), ax);
                float minB = Vector3.Dot(b.Support(-ax), ax), maxB = Vector3.Dot(b.Support(ax), ax);
                float up = maxB - minA, down = maxA - minB;
                if (up < best) { best = up; direction = ax; }
                if (down < best) { best = down; direction = -ax; }
            }
            if (best <= 0f || best == float.MaxValue) { direction = Vector3.zero; return false; }
            distance = best;
            return true;
        }
    }

    // A collider's world shape: box (kind 0) or round (kind 1: capsule around segment p0-p1, a sphere when p0 == p1).
    internal partial struct Shape
    {
        public int kind;
        public Vector3 center, half, p0, p1;
        public Quaternion rot;
        public float radius;

        public static Shape Box(Vector3 c, Quaternion r, Vector3 h) => new Shape { kind = 0, center = c, rot = r, half = h, p0 = c, p1 = c };
        public static Shape Round(Vector3 a, Vector3 b, float r) => new Shape { kind = 1, center = (a + b) * 0.5f, rot = Quaternion.identity, p0 = a, p1 = b, radius = r };

        public Bounds Bounds
        {
            get
            {
                if (kind == 1) { var b = new Bounds(p0, Vector3.one * 2f * radius); b.Encapsulate(new Bounds(p1, Vector3.one * 2f * radius)); return b; }
                Vector3 x = rot * new Vector3(half.x, 0, 0), y = rot * new Vector3(0, half.y, 0), z = rot * new Vector3(0, 0, half.z);
                Vector3 e = new Vector3(Math.Abs(x.x) + Math.Abs(y.x) + Math.Abs(z.x), Math.Abs(x.y) + Math.Abs(y.y) + Math.Abs(z.y), Math.Abs(x.z) + Math.Abs(y.z) + Math.Abs(z.z));
                return new Bounds(center, e * 2f);
            }
        }

        static Vector3 OnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            return len2 < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
        }

        public Vector3 ClosestPoint(Vector3 p)
        {
            if (kind == 0)
            {
                Vector3 l = Quaternion.Inverse(rot) * (p - center);
                l = new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
                return center + rot * l;
            }
            Vector3 q = OnSegment(p0, p1, p), d = p - q;
            return d.sqrMagnitude <= radius * radius ? p : q + d.normalized * radius;
        }

        public Vector3 Support(Vector3 n)
        {
            if (kind == 1) return (Vector3.Dot(p0, n) > Vector3.Dot(p1, n) ? p0 : p1) + n.normalized * radius;
            Vector3 l = Quaternion.Inverse(rot) * n;
            return center + rot * new Vector3(l.x >= 0 ? half.x : -half.x, l.y >= 0 ? half.y : -half.y, l.z >= 0 ? half.z : -half.z);
        }

        public void AddAxes(List<Vector3> axes)
        {
            if (kind == 0) { axes.Add(rot * Vector3.right); axes.Add(rot * Vector3.up); axes.Add(rot * Vector3.forward); }
            else if ((p1 - p0).sqrMagnitude > 1e-12f) axes.Add(p1 - p0);
        }

        // Distance between two convex shapes by alternating projections (0 when they overlap); pa/pb the closest pair.
        public static float Distance(Shape a, Shape b, out Vector3 pa, out Vector3 pb)
        {
            pa = a.center;
            pb = b.ClosestPoint(pa);
            for (int i = 0; i < 64; i++)
            {
                Vector3 next = a.ClosestPoint(pb);
                pb = b.ClosestPoint(next);
                bool done = (next - pa).sqrMagnitude < 1e-14f;
                pa = next;
                if (done || (pa - pb).sqrMagnitude < 1e-12f) break;
            }
            return (pa - pb).magnitude;
        }

        // Sweeps a sphere of `inflate` radius (0: a ray): 1 hit at t with normal n, 0 starts inside, -1 no hit.
        public int Cast(Vector3 o, Vector3 d, float inflate, float max, out float t, out Vector3 n)
        {
            t = 0f;
            n = Vector3.zero;
            if (kind == 0)
            {
                Quaternion inv = Quaternion.Inverse(rot);
                // A sphere sweep is tested against the box grown by the radius on every axis, not
                // against a box with rounded edges as in Unity. This reports hits near edges and
                // corners that a real sphere misses. Example: half (1,1,1) and inflate 0.5 give h
                // (1.5,1.5,1.5). A sphere moving along local z with its centre at x = y = 1.4 is
                // inside h and so counts as a hit. Its true distance to the box edge is about
                // 0.566, which is more than the 0.5 radius.
                Vector3 lo = inv * (o - center), ld = inv * d, h = half + Vector3.one * inflate;
                float tEnter = float.NegativeInfinity, tExit = float.PositiveInfinity;
                int axis = -1;
                for (int i = 0; i < 3; i++)
                {
                    if (Math.Abs(ld[i]) < 1e-9f) { if (Math.Abs(lo[i]) > h[i]) return -1; continue; }
                    float t1 = (-h[i] - lo[i]) / ld[i], t2 = (h[i] - lo[i]) / ld[i];
                    if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                    if (t1 > tEnter) { tEnter = t1; axis = i; }
                    tExit = Math.Min(tExit, t2);
                }
                if (tEnter > tExit || tExit < 0f) return -1;
                if (tEnter < 0f || axis < 0) return 0;
                if (tEnter > max) return -1;
                var ln = Vector3.zero;
                ln[axis] = ld[axis] > 0 ? -1f : 1f;
                t = tEnter;
                n = rot * ln;
                return 1;
            }
            float r = radius + inflate;
            if ((o - OnSegment(p0, p1, o)).sqrMagnitude < r * r) return 0;
            t = float.MaxValue;
            SphereHit(o, d, p0, r, ref t, ref n);
            SphereHit(o, d, p1, r, ref t, ref n);
            Vector3 axisV = p1 - p0;
            float len = axisV.magnitude;
            if (len > 1e-6f)
            {
                Vector3 u = axisV / len, m = o - p0;
                Vector3 dd = d - u * Vector3.Dot(d, u), mm = m - u * Vector3.Dot(m, u);
                float A = Vector3.Dot(dd, dd), B = 2f * Vector3.Dot(dd, mm), C = Vector3.Dot(mm, mm) - r * r, disc = B * B - 4f * A * C;
                if (A > 1e-12f && disc >= 0f)
                {
                    float tc = (-B - (float)Math.Sqrt(disc)) / (2f * A), s = Vector3.Dot(m + d * tc, u);
                    if (tc >= 0f && s >= 0f && s <= len && tc < t) { t = tc; n = (o + d * tc - (p0 + u * s)).normalized; }
                }
            }
            return t <= max ? 1 : -1;
        }

        static void SphereHit(Vector3 o, Vector3 d, Vector3 c, float r, ref float t, ref Vector3 n)
        {
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), disc = b * b - (Vector3.Dot(m, m) - r * r);
            if (disc < 0f) return;
            float th = -b - (float)Math.Sqrt(disc);
            if (th >= 0f && th < t) { t = th; n = (o + d * th - c).normalized; }
        }
    }
}
