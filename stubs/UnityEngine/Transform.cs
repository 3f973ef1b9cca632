// Stand-in for the engine (UnityEngine): Transform hierarchy with local and world pose
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal Vector3 localPositionField;
        internal Quaternion localRotationField = Quaternion.identity;
        internal Vector3 localScaleField = Vector3.one;
        internal Transform parentField;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform() { }

        public Vector3 localPosition { get => localPositionField; set => localPositionField = value; }
        public Quaternion localRotation { get => localRotationField; set => localRotationField = value.normalized; }
        public Vector3 localScale { get => localScaleField; set => localScaleField = value; }

        public Vector3 position
        {
            get => parentField == null ? localPositionField : parentField.TransformPoint(localPositionField);
            set => localPositionField = parentField == null ? value : parentField.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentField == null ? localRotationField : parentField.rotation * localRotationField;
            set => localRotationField = (parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value).normalized;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        public Vector3 lossyScale => parentField == null ? localScaleField : Vector3.Scale(parentField.lossyScale, localScaleField);

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Vector3 s = localScaleField;
                Matrix4x4 inv = Matrix4x4.Scale(new Vector3(Inv(s.x), Inv(s.y), Inv(s.z)))
                    * Matrix4x4.Rotate(Quaternion.Inverse(localRotationField)) * Matrix4x4.Translate(-localPositionField);
                return parentField == null ? inv : inv * parentField.worldToLocalMatrix;
            }
        }

        static float Inv(float v) => v == 0f ? 0f : 1f / v;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localPositionField + localRotationField * Vector3.Scale(localScaleField, p);
            return parentField == null ? v : parentField.TransformPoint(v);
        }

        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = parentField == null ? p : parentField.InverseTransformPoint(p);
            v = Quaternion.Inverse(localRotationField) * (v - localPositionField);
            return new Vector3(v.x * Inv(localScaleField.x), v.y * Inv(localScaleField.y), v.z * Inv(localScaleField.z));
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Transform parent { get => parentField; set => SetParent(value, true); }
        public Transform root { get { Transform t = this; while (t.parentField != null) t = t.parentField; return t; } }
        public int childCount => children.Count;

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.parentField)
                if (t == parent) return true;
            return false;
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentField || (p != null && p.IsChildOf(this))) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool wasLive = gameObject.isLive;
            SetParentRaw(p);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScaleField = new Vector3(scale.x * Inv(ps.x), scale.y * Inv(ps.y), scale.z * Inv(ps.z));
            }
            bool isLive = gameObject.isLive;
            if (wasLive != isLive) GameObject.SetLiveTree(gameObject, isLive);
        }

        internal void SetParentRaw(Transform p)
        {
            parentField?.children.Remove(this);
            parentField = p;
            p?.children.Add(this);
        }

        // Finds a descendant by name or by a path "a/b/c" (direct children at each step).
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children)
                    if (c.gameObjectField.objectName == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        /// <summary>
        /// Iterates over a copy of the child list taken when enumeration starts, so reparenting
        /// children inside a foreach neither skips nor repeats any; in Unity the loop walks the
        /// live child list, and reparenting during it can skip children.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        internal void CopyLocalPose(Transform to)
        {
            to.localPositionField = localPositionField;
            to.localRotationField = localRotationField;
            to.localScaleField = localScaleField;
        }

        // Replaces this transform by `other` (used when a RectTransform is added).
        internal void MoveTo(Transform other)
        {
            CopyLocalPose(other);
            other.parentField = parentField;
            if (parentField != null) parentField.children[parentField.children.IndexOf(this)] = other;
            foreach (Transform c in children) c.parentField = other;
            other.children.AddRange(children);
            children.Clear();
            parentField = null;
        }

        internal override void DestroyComponent(bool live) { }
    }

    public partial class RectTransform : Transform { }
}
