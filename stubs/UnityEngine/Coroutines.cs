// Stands in for the Unity engine: coroutines and what they can wait for, on the engine's game clock.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        object waitFor;
        double resumeAt;
        int yieldFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        // Whatever was yielded is waited for, and never resumed in the frame it was yielded in:
        // null (or anything else) = next frame, WaitForSeconds on Time.time, a coroutine/IEnumerator until it ends.
        internal bool Ready()
        {
            if (Time.frameCount <= yieldFrame) return false;
            switch (waitFor)
            {
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                default: return Time.now >= resumeAt - 1e-5;
            }
        }

        internal void Step()
        {
            try
            {
                if (!routine.MoveNext())
                {
                    Finish();
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Finish();
                return;
            }
            yieldFrame = Time.frameCount;
            waitFor = routine.Current;
            resumeAt = Time.now + (waitFor is WaitForSeconds w ? w.seconds : 0);
            if (waitFor is IEnumerator inner) waitFor = owner.StartCoroutine(inner);
        }

        // As in Unity, a coroutine waiting for this one goes on at once in the same frame.
        void Finish()
        {
            done = true;
            foreach (var c in EngineLoop.coroutines.ToArray())
                if (c.waitFor == this && !c.done && c.yieldFrame < Time.frameCount && c.owner) c.Step();
        }
    }
}
