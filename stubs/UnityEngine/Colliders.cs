// Stand-in for the engine (UnityEngine): colliders (box, sphere, capsule) and Rigidbody
using System;

namespace UnityEngine
{
    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parentField)
                {
                    var rb = t.gameObjectField.GetComponent<Rigidbody>();
                    if (rb) return rb;
                }
                return null;
            }
        }

        public Bounds bounds => GetShape().Bounds;
        public Vector3 ClosestPoint(Vector3 position) => GetShape().ClosestPoint(position);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (GetShape().Cast(ray.origin, ray.direction, 0f, maxDistance, out float t, out Vector3 n) <= 0) return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(t), normal = n, distance = t, collider = this };
            return true;
        }

        internal Shape GetShape() => GetShape(transform.position, transform.rotation);
        internal Shape GetShape(Vector3 position, Quaternion rotation) => MakeShape(position, rotation, transform.lossyScale);
        /// <summary>
        /// A collider type that does not override this acts as a single point at the object's
        /// position with no radius, whereas Unity gives each collider type its own shape.
        /// </summary>
        internal virtual Shape MakeShape(Vector3 pos, Quaternion rot, Vector3 scale) => Shape.Round(pos, pos, 0f);

        internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Shape MakeShape(Vector3 pos, Quaternion rot, Vector3 scale)
            => Shape.Box(pos + rot * Vector3.Scale(center, scale), rot, Abs(Vector3.Scale(size * 0.5f, scale)));
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Shape MakeShape(Vector3 pos, Quaternion rot, Vector3 scale)
        {
            Vector3 c = pos + rot * Vector3.Scale(center, scale), s = Abs(scale);
            return Shape.Round(c, c, radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z)));
        }
    }

    public partial class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override Shape MakeShape(Vector3 pos, Quaternion rot, Vector3 scale)
        {
            Vector3 c = pos + rot * Vector3.Scale(center, scale), s = Abs(scale), axis = Vector3.zero;
            axis[direction] = 1f;
            float r = radius * Mathf.Max(s[(direction + 1) % 3], s[(direction + 2) % 3]);
            float half = Mathf.Max(height * s[direction] * 0.5f - r, 0f);
            Vector3 a = rot * axis * half;
            return Shape.Round(c - a, c + a, r);
        }
    }

    public partial class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        /// <summary>
        /// Setting position or rotation here moves the Transform at once; in Unity, setting
        /// Rigidbody.position or Rigidbody.rotation moves the body in the physics world, and the
        /// Transform follows only after the next physics step.
        /// </summary>
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
    }
}
