// Stand-in for UnityEngine.Events: a UnityEvent with runtime listeners only.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        readonly List<Action> listeners = new List<Action>();

        public void AddListener(Action call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke()
        {
            foreach (var listener in listeners.ToArray()) listener();
        }
    }
}
