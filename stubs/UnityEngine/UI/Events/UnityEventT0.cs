// Stands in for Unity's UnityEngine.Events.UnityEvent<T0>: an event with one argument.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }

        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }

        // For the host building scenes; see UnityEventBase.AddPersistentCall. The first form gets
        // the event's argument, the second is called without it.
        public void AddPersistentListener(UnityAction<T0> call) { AddPersistentCall(call, true); }
        public void AddPersistentListener(UnityAction call) { AddPersistentCall(call, false); }

        public void Invoke(T0 arg0)
        {
            InvokeAll(new object[] { arg0 }, call => ((UnityAction<T0>)call)(arg0));
        }
    }
}
