// Stand-in for the engine (UnityEngine): Component, Behaviour, MonoBehaviour (messages), ScriptableObject
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject gameObjectField;

        public GameObject gameObject => gameObjectField;
        public Transform transform => gameObjectField?.transformField;

        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => gameObject.GetComponents(results);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => gameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);

        internal virtual Component CloneComponent()
        {
            var c = (Component)MemberwiseClone();
            c.instanceId = NewId();
            c.destroyed = false;
            return c;
        }

        internal virtual void DestroyComponent(bool live)
        {
            destroyed = true;
            gameObjectField?.components.Remove(this);
        }

        internal void DestroyComponent() => DestroyComponent(gameObjectField != null && gameObjectField.isLive);
    }

    public partial class Behaviour : Component
    {
        internal bool enabledField = true;

        public bool enabled
        {
            get => enabledField;
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                if (this is MonoBehaviour mb && mb.awoken && gameObject != null && gameObject.isLive)
                    mb.Send(value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => enabledField && gameObject != null && gameObject.activeInHierarchy;
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        internal override Component CloneComponent()
        {
            var c = (MonoBehaviour)base.CloneComponent();
            c.awoken = c.started = false;
            return c;
        }

        internal void BecameLive()
        {
            if (!awoken)
            {
                awoken = true;
                Send("Awake");
            }
            if (enabledField && !destroyed && gameObject.isLive) Send("OnEnable");
        }

        internal void BecameDead()
        {
            if (awoken && enabledField) Send("OnDisable");
        }

        internal override void DestroyComponent(bool live)
        {
            if (destroyed) return;
            if (live && awoken && enabledField) Send("OnDisable");
            if (awoken) Send("OnDestroy");
            base.DestroyComponent(live);
        }

        internal void Send(string message) => Messages.Invoke(this, message);
    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Messages.Invoke(so, "Awake");
            Messages.Invoke(so, "OnEnable");
            return so;
        }
    }

    // Engine messages (Awake, Start, Update, ...) found by reflection on the object's type, any access, inherited.
    internal static partial class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Only parameterless methods match here, so a message declared with a parameter, such as
        /// OnCollisionEnter(Collision), is never found and never called, whereas Unity calls either
        /// form.
        /// </summary>
        internal static MethodInfo Find(Type type, string message)
        {
            if (cache.TryGetValue((type, message), out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
            return cache[(type, message)] = m;
        }

        /// <summary>
        /// A message method that returns an IEnumerator, such as a coroutine Start, is called here
        /// but its iterator is dropped, so none of its body runs; Unity would start it as a
        /// coroutine.
        /// </summary>
        internal static void Invoke(object target, string message)
        {
            MethodInfo m = Find(target.GetType(), message);
            if (m == null) return;
            try
            {
                m.Invoke(target, null);
            }
            catch (TargetInvocationException ex)
            {
                Engine.ReportException(ex.InnerException ?? ex);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed partial class SerializeField : Attribute { }
}
