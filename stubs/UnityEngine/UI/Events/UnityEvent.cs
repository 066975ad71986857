// Stands in for Unity's UnityEngine.Events.UnityEvent: an event without arguments.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }

        public void RemoveListener(UnityAction call) { RemoveCall(call); }

        // For the host building scenes; see UnityEventBase.AddPersistentCall.
        public void AddPersistentListener(UnityAction call) { AddPersistentCall(call, false); }

        public void Invoke()
        {
            InvokeAll(Array.Empty<object>(), call => ((UnityAction)call)());
        }
    }
}
