// Stands in for the Unity engine: the player loop. Stand-in-only API the host and the tests drive
// (Unity itself runs this loop): RunFrame, Run, Reset, Prefab, LoadScene, SceneLoader.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        // Builds the named scene's objects (the host's part: Unity would load the scene file).
        public static Action<string> SceneLoader;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<KeyValuePair<Object, double>> delayedDestroys = new List<KeyValuePair<Object, double>>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static bool inFrame;
        internal static string sceneName = "", pendingScene;
        static AsyncOperation pendingLoad;

        static double FrameTime => Application.targetFrameRate > 0 ? 1.0 / Application.targetFrameRate : 1.0 / 30;

        // One frame: pending Awake, pending Start (creation order), Update, coroutines, animators, 2D physics,
        // due destroys, then a requested scene load.
        public static void RunFrame()
        {
            inFrame = true;
            var dt = FrameTime;
            Time.now += dt;
            Time.deltaTime = (float)dt;
            Time.frameCount++;
            Input.BeginFrame();
            AwakePending();
            for (var i = 0; i < components.Count; i++)
                if (components[i] is MonoBehaviour mb && !mb.destroyed && mb.awoken && !mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            foreach (var mb in components.OfType<MonoBehaviour>().ToArray())
                if (!mb.destroyed && mb.started && mb.isActiveAndEnabled) Send(mb, "Update");
            foreach (var c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) c.done = true;
                else if (c.Ready()) c.Step();
            }
            coroutines.RemoveAll(c => c.done);
            foreach (var a in components.OfType<Animator>().ToArray())
                if (!a.destroyed && a.awoken && a.isActiveAndEnabled) a.Step(Time.deltaTime);
            Physics2D.Step(Time.deltaTime);
            destroyQueue.AddRange(delayedDestroys.Where(d => d.Value <= Time.now + 1e-5).Select(d => d.Key));
            delayedDestroys.RemoveAll(d => d.Value <= Time.now + 1e-5);
            for (var i = 0; i < destroyQueue.Count; i++) DestroyNow(destroyQueue[i]);
            destroyQueue.Clear();
            if (pendingScene != null) LoadScene(pendingScene);
            Prune();
            inFrame = false;
        }

        // Runs frames for that many seconds of game time.
        public static void Run(float seconds)
        {
            var end = Time.now + seconds;
            while (Time.now + FrameTime / 2 < end) RunFrame();
        }

        // Destroys every object (OnDestroy runs), including DontDestroyOnLoad ones; resets time, input, scene.
        // PlayerPrefs are kept (PlayerPrefs.DeleteAll clears them).
        public static void Reset()
        {
            inFrame = true;
            foreach (var g in objects.ToArray())
                if (!g.destroyed && g.transform.parent == null) DestroyNow(g);
            objects.Clear();
            components.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            delayedDestroys.Clear();
            pendingScene = null;
            pendingLoad = null;
            sceneName = "";
            inFrame = false;
            Time.Reset();
            Input.Reset();
            Physics2D.Reset();
        }

        // Turns a hierarchy the host built into a prefab asset: out of the scene (no messages, not found,
        // not destroyed by scene loads), only there to be instantiated. Call it before the next frame.
        public static GameObject Prefab(GameObject root)
        {
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.asset = true;
                objects.Remove(t.gameObject);
                foreach (var c in t.gameObject.components) components.Remove(c);
            }
            return root;
        }

        // Loads a scene now: destroys the scene's objects except DontDestroyOnLoad ones, lets SceneLoader build
        // the named scene, then runs Awake of the new objects (Start comes with the next frame).
        public static void LoadScene(string name)
        {
            var wasInFrame = inFrame;
            inFrame = true;
            pendingScene = null;
            foreach (var g in objects.ToArray())
                if (!g.destroyed && !g.dontDestroy && g.transform.parent == null) DestroyNow(g);
            sceneName = name;
            inFrame = false;
            SceneLoader?.Invoke(name);
            inFrame = true;
            AwakePending();
            if (pendingLoad != null) pendingLoad.isDone = true;
            pendingLoad = null;
            inFrame = wasInFrame;
        }

        internal static void RequestScene(string name, AsyncOperation op)
        {
            pendingScene = name;
            pendingLoad = op;
        }

        static void Prune()
        {
            objects.RemoveAll(g => g.destroyed);
            components.RemoveAll(c => c.destroyed);
        }

        static void AwakePending()
        {
            for (var i = 0; i < components.Count; i++)
            {
                var c = components[i];
                if (!c.destroyed && !c.awoken && c.gameObject.activeInHierarchy) Awake(c);
            }
        }

        internal static void Awake(Component c)
        {
            c.awoken = true;
            if (!(c is MonoBehaviour mb)) return;
            Send(mb, "Awake");
            if (mb.isActiveAndEnabled) Send(mb, "OnEnable");
        }

        internal static void AwakeTree(GameObject root)
        {
            foreach (var c in root.GetComponentsInChildren<Component>())
                if (!c.awoken && !c.destroyed) Awake(c);
        }

        // Called before an active object goes inactive: OnDisable, and its coroutines end.
        internal static void Deactivating(GameObject g)
        {
            foreach (var mb in g.GetComponentsInChildren<MonoBehaviour>())
            {
                if (mb.awoken && mb.enabled) Send(mb, "OnDisable");
                StopCoroutines(mb);
            }
        }

        // Called after an object became active: Awake (at once inside a frame) or OnEnable.
        internal static void Activated(GameObject g)
        {
            if (g.asset) return;
            foreach (var c in g.GetComponentsInChildren<Component>())
            {
                if (!c.awoken && inFrame) Awake(c);
                else if (c.awoken && c is MonoBehaviour mb && mb.enabled) Send(mb, "OnEnable");
            }
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (var c in coroutines)
                if (c.owner == mb) c.done = true;
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj == null) return;
            if (t > 0) delayedDestroys.Add(new KeyValuePair<Object, double>(obj, Time.now + t));
            else destroyQueue.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            switch (obj)
            {
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                case GameObject g:
                    DestroyTree(g, g.activeInHierarchy);
                    g.transform.parentTransform?.children.RemoveAll(t => ReferenceEquals(t, g.transform));
                    return;
                case Component c:
                    Kill(c, c.gameObject.activeInHierarchy);
                    c.gameObject.components.RemoveAll(x => ReferenceEquals(x, c));
                    return;
                default:
                    obj.destroyed = true;
                    return;
            }
        }

        static void DestroyTree(GameObject g, bool active)
        {
            foreach (var c in g.components.ToArray()) Kill(c, active);
            foreach (var child in g.transform.children.ToArray()) DestroyTree(child.gameObject, active && child.gameObject.activeSelf);
            g.destroyed = true;
        }

        static void Kill(Component c, bool active)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (mb.awoken && active && mb.enabled) Send(mb, "OnDisable");
                if (mb.awoken) Send(mb, "OnDestroy");
                StopCoroutines(mb);
            }
            c.destroyed = true;
        }

        // Unity messages are found by name whatever their accessibility; an exception is logged and the loop goes on.
        internal static bool Send(Component target, string message, object arg = null)
        {
            var key = (target.GetType(), message);
            if (!messages.TryGetValue(key, out var m))
            {
                for (var t = key.Item1; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == message && x.GetParameters().Length <= 1);
                messages[key] = m;
            }
            if (m == null) return false;
            try
            {
                var ps = m.GetParameters();
                var args = ps.Length == 0 ? null
                    : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
                if (m.Invoke(target, args) is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
            }
            return true;
        }

        // A message to every MonoBehaviour of the object (as SendMessage); false when none has it.
        internal static bool SendToAll(GameObject g, string message, object arg)
        {
            var received = false;
            foreach (var mb in g.GetComponents<MonoBehaviour>())
                received |= !mb.destroyed && Send(mb, message, arg);
            return received;
        }
    }
}
