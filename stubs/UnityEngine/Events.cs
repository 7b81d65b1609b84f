// Stands in for the Unity engine: UnityEvent with runtime listeners that are stored and invoked.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> listeners = new List<Delegate>();

        public void RemoveAllListeners() => listeners.Clear();
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        public void Invoke()
        {
            foreach (var call in listeners.ToArray())
                ((UnityAction)call)();
        }
    }
}
