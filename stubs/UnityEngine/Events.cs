// Stand-in for Unity's events (UnityEngine.Events): UnityEvent with runtime listeners (AddListener) and the persistent ones a scene wires in the Inspector (added by the host); each listener runs inside a try/catch that logs the exception, as Unity does.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> persistentListeners = new List<UnityAction>();
        private readonly List<UnityAction> runtimeListeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            if (call == null) return;
            runtimeListeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            if (call == null) return;
            runtimeListeners.RemoveAll(l => l == call);
        }

        // Removes the listeners added from code only; the Inspector-wired (persistent) ones stay, as in Unity.
        public void RemoveAllListeners()
        {
            runtimeListeners.Clear();
        }

        // Stand-in only: what a scene wires in the Inspector (the host adds these when it builds a scene).
        public void AddPersistentListener(UnityAction call)
        {
            if (call == null) return;
            persistentListeners.Add(call);
        }

        public int GetPersistentEventCount()
        {
            return persistentListeners.Count;
        }

        public void Invoke()
        {
            List<UnityAction> calls = new List<UnityAction>(persistentListeners.Count + runtimeListeners.Count);
            calls.AddRange(persistentListeners);
            calls.AddRange(runtimeListeners);
            foreach (UnityAction call in calls)
            {
                try
                {
                    call();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
