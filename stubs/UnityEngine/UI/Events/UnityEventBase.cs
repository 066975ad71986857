// Stands in for Unity's UnityEngine.Events.UnityEventBase: an event's persistent (inspector-wired) and runtime listeners.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        // Inspector-wired calls: a target object and a method name. Serialized, so a clone keeps
        // them, aimed at the clone's own objects.
        private List<PersistentCall> persistentCalls = new List<PersistentCall>();

        // Runtime listeners are not serialized in Unity, so a clone starts without them.
        [NonSerialized]
        private List<Delegate> calls;

        protected void AddCall(Delegate call)
        {
            if (call == null) return;
            if (calls == null) calls = new List<Delegate>();
            calls.Add(call);
        }

        protected void RemoveCall(Delegate call)
        {
            if (calls != null) calls.RemoveAll(c => c.Equals(call));
        }

        // For the host building scenes (Unity's editor does this): wires call as a persistent listener.
        // Its target must be a UnityEngine.Object (a component's method, not a lambda).
        protected void AddPersistentCall(Delegate call, bool passesArgument)
        {
            if (!(call.Target is Object target))
                throw new ArgumentException("A persistent listener must be a method of a UnityEngine.Object.");
            if (persistentCalls == null) persistentCalls = new List<PersistentCall>();
            persistentCalls.Add(new PersistentCall { target = target, methodName = call.Method.Name, passesArgument = passesArgument });
        }

        public int GetPersistentEventCount() { return persistentCalls == null ? 0 : persistentCalls.Count; }

        // Persistent calls first, then runtime ones, as in Unity. A copy, so listeners added or
        // removed while the event runs take effect on the next Invoke.
        protected void InvokeAll(object[] args, Action<Delegate> runtime)
        {
            PersistentCall[] persistent = persistentCalls == null ? Array.Empty<PersistentCall>() : persistentCalls.ToArray();
            Delegate[] current = calls == null ? Array.Empty<Delegate>() : calls.ToArray();
            foreach (PersistentCall call in persistent) call.Invoke(args);
            foreach (Delegate call in current) runtime(call);
        }

        // Removes the runtime listeners only; persistent ones stay, as in Unity.
        public void RemoveAllListeners()
        {
            if (calls != null) calls.Clear();
        }

        [Serializable]
        private class PersistentCall
        {
            public Object target;
            public string methodName;
            public bool passesArgument;

            public void Invoke(object[] args)
            {
                // A call whose target is gone does nothing.
                if (target == null) return;
                object[] passed = passesArgument ? args : Array.Empty<object>();
                MethodInfo method = null;
                for (Type k = target.GetType(); k != null && method == null; k = k.BaseType)
                    foreach (MethodInfo m in k.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        if (m.Name == methodName && m.GetParameters().Length == passed.Length) { method = m; break; }
                if (method == null)
                    throw new MissingMethodException(target.GetType().Name, methodName);
                method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, passed, null);
            }
        }
    }
}
