// Stand-in for the engine (UnityEngine): GameObject (components, activation, hierarchy copy and destruction)
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformField;
        internal bool activeSelfField = true;
        internal bool prefabFlag;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            objectName = name;
            Attach(new Transform());
            Engine.objects.Add(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform => transformField;
        public GameObject gameObject => this;
        public int layer { get; set; }
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => activeSelfField && (transformField.parentField == null || transformField.parentField.gameObjectField.activeInHierarchy);

        // True when this object or an ancestor was marked as a prefab (never ticked, not seen by queries).
        internal bool inPrefab
        {
            get
            {
                for (Transform t = transformField; t != null; t = t.parentField)
                    if (t.gameObjectField.prefabFlag) return true;
                return false;
            }
        }

        internal bool isLive => !destroyed && activeInHierarchy && !inPrefab;

        // Stand-in only: makes this object (and its children) a prefab, see the contract.
        public void MarkAsPrefab() => prefabFlag = true;

        // Stand-in only: a deep copy that is a prefab from the start (no Awake/OnEnable run on it).
        public GameObject ClonePrefab(string newName)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(this, map);
            copy.prefabFlag = true;
            copy.objectName = newName;
            RemapAll(map);
            return copy;
        }

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            bool before = isLive;
            activeSelfField = value;
            bool after = isLive;
            if (before != after) SetLiveTree(this, after);
        }

        internal static void SetLiveTree(GameObject go, bool live)
        {
            if (go.destroyed) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && c.gameObjectField == go)
                {
                    if (live) mb.BecameLive(); else mb.BecameDead();
                }
            foreach (Transform child in go.transformField.children.ToArray())
                if (child.gameObjectField.activeSelfField) SetLiveTree(child.gameObjectField, live);
        }

        internal void Attach(Component c)
        {
            c.gameObjectField = this;
            if (c is Transform t) transformField = t;
            components.Add(c);
            Engine.Register(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(transformField)) return transformField;
                var nt = (Transform)Activator.CreateInstance(type, true);
                transformField.MoveTo(nt);
                components.Remove(transformField);
                transformField.destroyed = true;
                components.Insert(0, nt);
                nt.gameObjectField = this;
                transformField = nt;
                return nt;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour mb && isLive) mb.BecameLive();
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T GetComponent<T>() => GetComponent(typeof(T)) is T t ? t : default;

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in components)
                if (c is T t && !c.destroyed) results.Add(t);
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(this, includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            foreach (Component c in go.components)
                if (c is T t && !c.destroyed) list.Add(t);
            foreach (Transform child in go.transformField.children)
                if (includeInactive || child.gameObjectField.activeSelfField) Collect(child.gameObjectField, includeInactive, list);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            T[] all = GetComponentsInParent<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (Transform t = transformField; t != null; t = t.parentField)
            {
                if (!includeInactive && !t.gameObjectField.activeInHierarchy) continue;
                foreach (Component c in t.gameObjectField.components)
                    if (c is T tc && !c.destroyed) list.Add(tc);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Only an exact name match among live objects is found here; Unity's GameObject.Find also
        /// treats a name containing '/' as a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.objects)
                if (go.isLive && go.objectName == name) return go;
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // Every primitive gets a box mesh here, sized for its type, where Unity gives each
            // primitive its own mesh shape.
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.CreateBox(type == PrimitiveType.Plane ? new Vector3(10f, 0f, 10f)
                : type == PrimitiveType.Quad ? new Vector3(1f, 1f, 0f) : type == PrimitiveType.Capsule ? new Vector3(1f, 2f, 1f) : Vector3.one);
            go.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
            else if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder) go.AddComponent<CapsuleCollider>();
            else go.AddComponent<BoxCollider>().size = go.GetComponent<MeshFilter>().sharedMesh.bounds.size;
            return go;
        }

        // Deep copy (see the contract): the copy is a scene object; Awake/OnEnable run if it is active.
        internal GameObject CloneHierarchy(Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation,
            Dictionary<Object, Object> map = null)
        {
            map = map ?? new Dictionary<Object, Object>();
            GameObject copy = CopyTree(this, map);
            copy.objectName = objectName + "(Clone)";
            RemapAll(map);
            if (parent != null)
            {
                copy.transformField.SetParentRaw(parent);
                if (worldPositionStays)
                {
                    copy.transformField.position = transformField.position;
                    copy.transformField.rotation = transformField.rotation;
                }
            }
            if (position.HasValue) copy.transformField.position = position.Value;
            if (rotation.HasValue) copy.transformField.rotation = rotation.Value;
            if (copy.isLive) SetLiveTree(copy, true);
            return copy;
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.objectName);
            go.layer = src.layer;
            go.activeSelfField = src.activeSelfField;
            if (src.transformField.GetType() != typeof(Transform)) go.AddComponent(src.transformField.GetType());
            src.transformField.CopyLocalPose(go.transformField);
            map[src] = go;
            map[src.transformField] = go.transformField;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component clone = c.CloneComponent();
                go.Attach(clone);
                map[c] = clone;
            }
            foreach (Transform child in src.transformField.children)
            {
                GameObject cc = CopyTree(child.gameObjectField, map);
                cc.transformField.parentField = go.transformField;
                go.transformField.children.Add(cc.transformField);
            }
            return go;
        }

        static void RemapAll(Dictionary<Object, Object> map)
        {
            foreach (Object o in new List<Object>(map.Values))
                if (o is Component c && !(c is Transform)) Remap(c, map);
        }

        internal void DestroyHierarchy()
        {
            if (destroyed) return;
            bool live = isLive;
            transformField.SetParentRaw(null);
            DestroyTree(live);
        }

        void DestroyTree(bool live)
        {
            if (destroyed) return;
            live = live && activeSelfField;
            foreach (Component c in components.ToArray())
                if (!(c is Transform)) c.DestroyComponent(live);
            foreach (Transform child in transformField.children.ToArray()) child.gameObjectField.DestroyTree(live);
            transformField.destroyed = true;
            destroyed = true;
        }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
}
