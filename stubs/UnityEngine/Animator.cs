// Stands in for the Unity engine: Animator as a small state machine whose states the host registers
// (the animator controller asset is not in the project), StateMachineBehaviour, AnimatorStateInfo.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(AnimatorState state, float normalizedTime, float speedMultiplier)
        {
            shortNameHash = state.hash;
            fullPathHash = Animator.StringToHash("Base Layer." + state.name);
            this.normalizedTime = normalizedTime;
            length = state.length;
            speed = state.speed * speedMultiplier;
        }

        public int shortNameHash { get; }
        public int fullPathHash { get; }
        public float normalizedTime { get; }
        public float length { get; }
        public float speed { get; }
        public bool IsName(string name) => Animator.StringToHash(name) is var h && (h == shortNameHash || h == fullPathHash);
    }

    // Stand-in only: one state of the missing controller, registered by the host with Animator.AddState.
    public sealed class AnimatorState
    {
        public readonly string name;
        public readonly int hash;
        public float length;
        public bool loop;
        public float speed = 1f;
        public string speedParameter;   // float parameter multiplying the speed; 1 until it is set
        public AnimatorState next;      // entered when a one-shot finishes (after the transitions); default state if null
        public readonly List<StateMachineBehaviour> behaviours;
        internal readonly List<KeyValuePair<float, string>> events = new List<KeyValuePair<float, string>>();
        internal readonly List<KeyValuePair<int, AnimatorState>> transitions = new List<KeyValuePair<int, AnimatorState>>();

        internal AnimatorState(string name, float length, bool loop, StateMachineBehaviour[] behaviours)
        {
            this.name = name;
            hash = Animator.StringToHash(name);
            this.length = length;
            this.loop = loop;
            this.behaviours = new List<StateMachineBehaviour>(behaviours);
        }

        // An animation event: calls methodName on every MonoBehaviour of the animator's object when normalizedTime passes it.
        public AnimatorState AddEvent(float normalizedTime, string methodName)
        {
            events.Add(new KeyValuePair<float, string>(normalizedTime, methodName));
            return this;
        }

        // When the one-shot finishes, goes to `to` if the bool/trigger parameter is set (first match wins).
        public AnimatorState AddTransition(string parameter, AnimatorState to)
        {
            transitions.Add(new KeyValuePair<int, AnimatorState>(Animator.StringToHash(parameter), to));
            return this;
        }
    }

    /// <summary>
    /// Only one layer exists here: GetCurrentAnimatorStateInfo ignores layerIndex and behaviours
    /// always receive 0, whereas a Unity animator keeps a state for each layer.
    /// </summary>
    public class Animator : Behaviour
    {
        readonly List<AnimatorState> states = new List<AnimatorState>();
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        AnimatorState defaultStateValue, current, pending;
        float time, pendingTime;

        public float speed { get; set; } = 1f;

        public AnimatorState defaultState
        {
            get => defaultStateValue ?? (states.Count > 0 ? states[0] : null);
            set => defaultStateValue = value;
        }

        public AnimatorState AddState(string name, float length, bool loop = false, params StateMachineBehaviour[] behaviours)
        {
            var s = new AnimatorState(name, length, loop, behaviours);
            states.Add(s);
            return s;
        }

        // FNV-1a: any stable hash works as long as states and parameters use the same one.
        public static int StringToHash(string name)
        {
            // The numbers differ from those of Unity's own StringToHash, so hashes copied from
            // Unity will not match these states or parameters.
            var h = 2166136261u;
            foreach (var ch in name) h = (h ^ ch) * 16777619u;
            return (int)h;
        }

        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => bools.TryGetValue(id, out var v) && v;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => bools[id] = value;
        /// <summary>
        /// A trigger is just a bool here and stays set until ResetTrigger; a transition that takes
        /// it does not clear it, unlike Unity, which consumes a trigger once a transition uses it.
        /// </summary>
        public void SetTrigger(string name) => SetBool(name, true);
        public void SetTrigger(int id) => SetBool(id, true);
        public void ResetTrigger(string name) => SetBool(name, false);
        public void ResetTrigger(int id) => SetBool(id, false);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => floats.TryGetValue(id, out var v) ? v : 0f;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => floats[id] = value;

        // Taken at the animator's next evaluation (later in the same frame); the current state is not
        // restarted unless a normalizedTime is given.
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
            Play(StringToHash(stateName), layer, normalizedTime);

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            var s = states.Find(x => x.hash == stateNameHash || StringToHash("Base Layer." + x.name) == stateNameHash);
            if (s == null)
            {
                Debug.LogWarning("Animator.GotoState: State could not be found");
                return;
            }
            pending = s;
            pendingTime = normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var s = current ?? defaultState;
            return s == null ? default(AnimatorStateInfo) : Info(s, current == null ? 0f : time);
        }

        public void Stop() => enabled = false;
        /// <summary>
        /// Does nothing in this stub, while Unity's ends the animator's playback mode.
        /// </summary>
        public void StopPlayback() { }

        float Multiplier(AnimatorState s) => s.speedParameter != null && floats.TryGetValue(StringToHash(s.speedParameter), out var m) ? m : 1f;
        AnimatorStateInfo Info(AnimatorState s, float t) => new AnimatorStateInfo(s, t, Multiplier(s));

        internal void Step(float deltaTime)
        {
            if (pending != null)
            {
                var p = pending;
                pending = null;
                if (p != current || !float.IsNegativeInfinity(pendingTime))
                {
                    Exit();
                    Enter(p, float.IsNegativeInfinity(pendingTime) ? 0f : pendingTime);
                    return;
                }
            }
            if (current == null)
            {
                if (defaultState != null) Enter(defaultState, 0f);
                return;
            }
            var s = current;
            var before = time;
            time += deltaTime * speed * s.speed * Multiplier(s) / Math.Max(s.length, 1e-4f);
            FireEvents(s, before, time);
            foreach (var b in s.behaviours.ToArray()) Call(b.OnStateUpdate, s);
            if (s.loop || time < 1f || current != s || pending != null) return;
            Exit();
            var next = s.transitions.Find(t => GetBool(t.Key)).Value ?? s.next ?? defaultState;
            Enter(next, 0f);
        }

        void Enter(AnimatorState s, float t)
        {
            current = s;
            time = t;
            foreach (var b in s.behaviours.ToArray()) Call(b.OnStateEnter, s);
            FireEvents(s, t - 1e-6f, t);
        }

        void Exit()
        {
            if (current == null) return;
            var s = current;
            foreach (var b in s.behaviours.ToArray()) Call(b.OnStateExit, s);
            current = null;
        }

        void Call(Action<Animator, AnimatorStateInfo, int> callback, AnimatorState s)
        {
            try { callback(this, Info(s, time), 0); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // Events whose time lies in (from, to], every cycle for looping states.
        void FireEvents(AnimatorState s, float from, float to)
        {
            foreach (var e in s.events)
                for (var cycle = Math.Max(0, Math.Floor(from)); cycle <= (s.loop ? Math.Floor(to) : 0); cycle++)
                    if (cycle + e.Key > from && cycle + e.Key <= to && !EngineLoop.SendToAll(gameObject, e.Value, null))
                        Debug.LogError("AnimationEvent '" + e.Value + "' has no receiver!");
        }
    }
}
