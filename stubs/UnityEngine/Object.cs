// Stand-in for the Unity engine's object model: Object, Component, Behaviour, GameObject.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontSave = 52, HideAndDontSave = 61 }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        public HideFlags hideFlags { get; set; }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object o)
        {
            return o is Object other ? this == other : (o == null && !this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Unity's ToString gives the name followed by the type in brackets, but this stub gives
        /// the name alone, or the type's short name when the name is null.
        /// </summary>
        public override string ToString()
        {
            return name ?? GetType().Name;
        }

        /// <summary>An active, enabled component of the type on any live object.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (var go in Engine.Objects.ToList())
                if (go.activeInHierarchy)
                    foreach (var c in go.components)
                        if (type.IsInstanceOfType(c))
                            return c;
            return null;
        }

        /// <summary>Clones a game object: the same components (wired afresh) and children.</summary>
        public static Object Instantiate(Object original)
        {
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (!go)
                return null;
            var copy = Engine.Clone(go);
            return original is Component ? copy.GetComponent(original.GetType()) : copy;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go)
                go.transform.root.gameObject.keep = true;
        }

        /// <summary>
        /// Unity destroys at the end of the frame, but this stub destroys at once and calls neither
        /// OnDisable nor OnDestroy on the behaviours.
        /// </summary>
        public static void Destroy(Object target)
        {
            if (!target)
                return;
            if (target is GameObject go)
                go.DestroyNow();
            else if (target is Component c)
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                Engine.StopCoroutines(c);
            }
            else
                target.destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            // Turning a behaviour off calls nothing here, where Unity calls OnDisable.
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;
                if (value && gameObject != null && gameObject.activeInHierarchy && this is MonoBehaviour mb)
                    mb.Call("OnEnable");
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keep;
        internal bool isTemplate;
        bool _active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this, name = name };
            components.Add(transform);
            Engine.Objects.Add(this);
        }

        public GameObject(string name, params Type[] types) : this(name)
        {
            foreach (var t in types)
                AddComponent(t);
        }

        public Transform transform { get; private set; }

        public GameObject gameObject
        {
            get { return this; }
        }

        public int layer { get; set; }

        public string tag { get; set; }

        public bool activeSelf
        {
            get { return _active; }
        }

        public bool activeInHierarchy
        {
            get { return _active && !destroyed && !isTemplate && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (_active == value)
                return;
            bool was = activeInHierarchy;
            _active = value;
            if (!was && activeInHierarchy)
                Activated();
            else if (was && !activeInHierarchy)
                Deactivated();
        }

        void Activated()
        {
            // An Awake that hides its own object (a popup starts hidden) leaves the rest of the
            // hierarchy asleep until it is shown, as in the engine.
            foreach (var c in components.ToList())
                if (c is MonoBehaviour mb && activeInHierarchy)
                {
                    mb.Awaken();
                    if (mb.enabled && activeInHierarchy)
                        mb.Call("OnEnable");
                }
            foreach (var child in transform.children.ToList())
                if (child.gameObject.activeSelf && activeInHierarchy)
                    child.gameObject.Activated();
        }

        /// <summary>
        /// Unity also calls OnDisable on the enabled behaviours here, but this stub does not.
        /// </summary>
        void Deactivated()
        {
            // Deactivating an object stops the coroutines of its behaviours, as in the engine.
            foreach (var c in components)
                Engine.StopCoroutines(c);
            foreach (var child in transform.children.ToList())
                if (child.gameObject.activeSelf)
                    child.gameObject.Deactivated();
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            Engine.Wire(c);
            if (c is MonoBehaviour mb && activeInHierarchy)
            {
                mb.Awaken();
                if (mb.enabled && !mb.destroyed)
                    mb.Call("OnEnable");
            }
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(type.IsInstanceOfType);
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            collect(found, includeInactive);
            return found.ToArray();
        }

        void collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            found.AddRange(components.OfType<T>());
            foreach (var child in transform.children)
                child.gameObject.collect(found, includeInactive);
        }

        /// <summary>
        /// Inactive parents are searched too, where Unity's GetComponentInParent skips components
        /// on inactive objects by default.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null)
                    return c;
            }
            return default(T);
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            return Engine.Objects.FirstOrDefault(o => o.tag == tag && o.activeInHierarchy);
        }

        internal GameObject Clone(Transform parent)
        {
            var copy = new GameObject(name.EndsWith("(Clone)") || parent != null ? name : name + "(Clone)");
            copy._active = _active;
            copy.layer = layer;
            copy.tag = tag;
            if (parent != null)
                copy.transform.parent = parent;
            foreach (var child in transform.children)
                if (!child.placeholder)
                    child.gameObject.Clone(copy.transform);
            // AddComponent runs Awake and OnEnable before CopyValues, so a clone's Awake sees
            // default field values, where Unity deserializes the copied values first; fields that
            // hold references, structs or lists stay uncopied, though Unity's Instantiate copies
            // them.
            foreach (var c in components)
                if (!(c is Transform))
                    CopyValues(c, copy.AddComponent(c.GetType()));
            return copy;
        }

        /// <summary>Copies the serialized plain values (numbers, flags, texts) as the engine copies a prefab's.</summary>
        static void CopyValues(Component from, Component to)
        {
            for (var type = from.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                foreach (var f in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && (f.FieldType.IsPrimitive || f.FieldType.IsEnum || f.FieldType == typeof(string)))
                        f.SetValue(to, f.GetValue(from));
        }

        internal void DestroyNow()
        {
            foreach (var child in transform.children.ToList())
                child.gameObject.DestroyNow();
            foreach (var c in components)
            {
                Engine.StopCoroutines(c);
                c.destroyed = true;
            }
            destroyed = true;
            if (transform.parent != null)
                transform.parent.children.Remove(transform);
            Engine.Objects.Remove(this);
        }
    }
}
