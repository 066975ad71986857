// Stand-in for Unity's Component: something attached to a GameObject. One made with `new` is a plain object.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        // Set by AddComponent/Instantiate just before the constructor runs, so a constructor already
        // sees its gameObject.
        [ThreadStatic] internal static GameObject s_PendingOwner;
        [ThreadStatic] internal static Type s_PendingType;

        internal GameObject m_GameObject;
        // Lifecycle bookkeeping for the player loop.
        internal bool m_Awoken, m_EnableCalled, m_Started;

        public Component()
        {
            if (s_PendingType == GetType())
            {
                m_GameObject = s_PendingOwner;
                s_PendingOwner = null;
                s_PendingType = null;
            }
        }

        // Called once the component sits on its GameObject (cameras and colliders list themselves).
        internal virtual void OnAttached() { }

        public GameObject gameObject { get { return m_GameObject; } }

        public Transform transform { get { return m_GameObject != null ? m_GameObject.m_Transform : null; } }

        public override string name
        {
            get { return m_GameObject != null ? m_GameObject.name : base.name; }
            set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; }
        }

        public string tag
        {
            get { return m_GameObject != null ? m_GameObject.tag : "Untagged"; }
            set { if (m_GameObject != null) m_GameObject.tag = value; }
        }

        public bool CompareTag(string tag) { return this.tag == tag; }

        public T GetComponent<T>() { return m_GameObject != null ? m_GameObject.GetComponent<T>() : default(T); }
        public Component GetComponent(Type type) { return m_GameObject != null ? m_GameObject.GetComponent(type) : null; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() { return m_GameObject != null ? m_GameObject.GetComponents<T>() : new T[0]; }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject != null ? m_GameObject.GetComponentInChildren<T>(includeInactive) : default(T); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject != null ? m_GameObject.GetComponentsInChildren<T>(includeInactive) : new T[0]; }
        public T GetComponentInParent<T>() { return m_GameObject != null ? m_GameObject.GetComponentInParent<T>() : default(T); }
    }
}
