// Stands in for the Unity engine: GameObject (components, activity, Find by name/path/tag).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true, dontDestroy, asset;
        Transform tr;

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            tr = rect ? new RectTransform() : new Transform();
            tr.go = this;
            components.Add(tr);
            EngineLoop.objects.Add(this);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted here, while Unity throws when a tag that is not defined in the
        /// tag manager is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeSelfValue && (tr.parent == null || tr.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == activeSelfValue) return;
            var parentActive = tr.parent == null || tr.parent.gameObject.activeInHierarchy;
            if (!value && parentActive) EngineLoop.Deactivating(this);
            activeSelfValue = value;
            if (value && parentActive) EngineLoop.Activated(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = Attach(type);
            if (EngineLoop.inFrame && !asset && activeInHierarchy) EngineLoop.Awake(c);
            return c;
        }

        internal Component Attach(Type type)
        {
            if (type == typeof(RectTransform)) return ToRect();
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (!asset) EngineLoop.components.Add(c);
            return c;
        }

        // Unity replaces the Transform when a RectTransform is added (UI objects).
        RectTransform ToRect()
        {
            if (tr is RectTransform r) return r;
            var rt = new RectTransform { go = this };
            rt.CopyLocal(tr);
            var p = tr.parent;
            rt.children.AddRange(tr.children);
            foreach (var ch in rt.children) ch.parentTransform = rt;
            if (p != null)
            {
                p.children[p.children.IndexOf(tr)] = rt;
                rt.parentTransform = p;
            }
            tr.destroyed = true;
            components[0] = tr = rt;
            return rt;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T t) return t;
            return default(T);
        }

        internal T[] GetComponents<T>() => components.FindAll(c => c is T).ConvertAll(c => (T)(object)c).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default(T);
        }

        // Depth-first pre-order, the object itself first; inactive objects are skipped unless asked.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject g, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            foreach (var c in g.components)
                if (c is T t) list.Add(t);
            foreach (var child in g.tr.children) Collect(child.gameObject, includeInactive, list);
        }

        internal T GetComponentInParent<T>()
        {
            for (var t = tr; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent<T>() is T found && found != null) return found;
            return default(T);
        }

        // Active objects only; "a/b/c" walks names upwards from the last one, a leading '/' asks for a root.
        public static GameObject Find(string name)
        {
            var parts = name.Split('/');
            foreach (var g in EngineLoop.objects)
                if (!g.destroyed && !g.asset && g.activeInHierarchy && PathMatches(g.tr, parts)) return g;
            return null;
        }

        static bool PathMatches(Transform t, string[] parts)
        {
            for (var i = parts.Length - 1; i >= 0; i--, t = t.parent)
            {
                if (i == 0 && parts[0] == "" && parts.Length > 1) return t == null;
                if (t == null || t.name != parts[i]) return false;
            }
            return true;
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var g in EngineLoop.objects)
                if (!g.destroyed && !g.asset && g.tag == tag && g.activeInHierarchy) return g;
            return null;
        }
    }
}
