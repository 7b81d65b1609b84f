// Stands in for the Unity engine: Component, Behaviour, MonoBehaviour (coroutines), ScriptableObject.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, started;

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (awoken && this is MonoBehaviour && go.activeInHierarchy) EngineLoop.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => enabledValue && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        // Runs the routine at once up to its first yield; Unity refuses it on an inactive object.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            EngineLoop.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this) routine.done = true;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in EngineLoop.coroutines)
                if (c.owner == this && c.routine == routine) c.done = true;
        }

        public void StopAllCoroutines() => EngineLoop.StopCoroutines(this);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Creates the object without sending Awake or OnEnable, unlike Unity's CreateInstance,
        /// which calls both.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);

        // By class name, as Unity allows (reaches classes that are internal to the game assembly).
        public static ScriptableObject CreateInstance(string className)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var t in a.GetTypes())
                    if (t.Name == className && typeof(ScriptableObject).IsAssignableFrom(t))
                        return (ScriptableObject)Activator.CreateInstance(t, true);
            return null;
        }
    }
}
