// Stand-in for the engine (UnityEngine): Object identity, destruction, Instantiate (deep copy with remapping)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        static int nextId;
        internal int instanceId = ++nextId;
        internal static int NewId() => ++nextId;
        internal bool destroyed;
        internal string objectName = "";

        public string name
        {
            get { return this is Component c && (object)c.gameObjectField != null ? c.gameObjectField.objectName : objectName; }
            set { if (this is Component c && (object)c.gameObjectField != null) c.gameObjectField.objectName = value; else objectName = value; }
        }

        public static implicit operator bool(Object o) => (object)o != null && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : (other == null && !this);
        public override int GetHashCode() => instanceId;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (obj) Engine.QueueDestroy(obj, Time.time + t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>
        /// allowDestroyingAssets is ignored here. Unity refuses to destroy an asset unless it is
        /// true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!obj) return;
            // A Transform destroys its whole GameObject here, whereas Unity refuses to destroy a
            // Transform component and logs an error.
            if (obj is GameObject go) go.DestroyHierarchy();
            else if (obj is Transform t) t.gameObject.DestroyHierarchy();
            else if (obj is Component c) c.DestroyComponent();
            else obj.destroyed = true;
        }

        /// <summary>
        /// Empty body here. Unity moves the root object to a scene that survives scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var result = new List<T>();
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (!go || !go.activeInHierarchy || go.inPrefab) continue;
                if (go is T g) result.Add(g);
                foreach (Component c in go.components)
                    if (c is T tc && c) result.Add(tc);
            }
            return result.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)CloneObject(original, null, false);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)CloneObject(original, parent, worldPositionStays);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Instantiate(original, position, rotation, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            GameObject go = original is Component oc ? oc.gameObject : original as GameObject;
            if (go == null) return Instantiate(original);
            var map = new Dictionary<Object, Object>();
            go.CloneHierarchy(parent, false, position, rotation, map);
            return (T)map[original];
        }

        static Object CloneObject(Object original, Transform parent, bool worldPositionStays)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return go.CloneHierarchy(parent, worldPositionStays, null, null);
            if (original is Component c)
            {
                var map = new Dictionary<Object, Object>();
                c.gameObject.CloneHierarchy(parent, worldPositionStays, null, null, map);
                return map[c];
            }
            Object clone = original.CloneAsset();
            clone.objectName = original.objectName + "(Clone)";
            return clone;
        }

        // Copy of a non-GameObject asset (mesh, material, ...): fields copied, arrays and lists duplicated.
        internal virtual Object CloneAsset()
        {
            Object clone = (Object)MemberwiseClone();
            clone.instanceId = ++nextId;
            Remap(clone, null);
            return clone;
        }

        const BindingFlags AllFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // Points every field of `obj` referring to a key of `map` at its copy; arrays, lists and structs are duplicated.
        internal static void Remap(object obj, Dictionary<Object, Object> map)
        {
            for (Type t = obj.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) continue;
                foreach (FieldInfo f in t.GetFields(AllFields))
                {
                    if (f.IsLiteral) continue;
                    object v = f.GetValue(obj);
                    object nv = RemapValue(v, f.FieldType, map);
                    if (!ReferenceEquals(v, nv) || (v != null && v.GetType().IsValueType)) f.SetValue(obj, nv);
                }
            }
        }

        static object RemapValue(object v, Type declared, Dictionary<Object, Object> map)
        {
            if (v == null || v is string || v is Type || v is Delegate || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (v is Object o) return map != null && map.TryGetValue(o, out Object n) ? n : v;
            Type vt = v.GetType();
            if (v is Array arr)
            {
                Type et = vt.GetElementType();
                var copy = (Array)arr.Clone();
                if (!et.IsPrimitive && !et.IsEnum && et != typeof(string))
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(RemapValue(copy.GetValue(i), et, map), i);
                return copy;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(vt);
                foreach (object item in (IList)v) list.Add(RemapValue(item, null, map));
                return list;
            }
            if (vt.IsGenericType && (vt.GetGenericTypeDefinition() == typeof(Dictionary<,>) || vt.GetGenericTypeDefinition() == typeof(HashSet<>)))
            {
                try { return Activator.CreateInstance(vt, v); }
                catch (Exception) { return v; }
            }
            if (vt.IsValueType && NeedsRemap(vt))
            {
                object boxed = v;
                foreach (FieldInfo f in vt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(boxed, RemapValue(f.GetValue(boxed), f.FieldType, map));
                return boxed;
            }
            return v;
        }

        static readonly Dictionary<Type, bool> needsRemap = new Dictionary<Type, bool>();

        static bool NeedsRemap(Type t)
        {
            if (needsRemap.TryGetValue(t, out bool r)) return r;
            needsRemap[t] = false;
            r = false;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Type ft = f.FieldType;
                if (ft.IsPrimitive || ft.IsEnum || ft == typeof(string)) continue;
                if (!ft.IsValueType || NeedsRemap(ft)) { r = true; break; }
            }
            return needsRemap[t] = r;
        }
    }
}
