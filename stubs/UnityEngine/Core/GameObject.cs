// Stand-in for Unity's GameObject: a named node of the hierarchy holding components, found by name or path.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        // A root marked as template (a prefab, or a clone still being built) is outside the scene:
        // never active in the hierarchy, never found, never updated.
        internal bool m_IsTemplate;
        internal bool m_DontDestroyOnLoad;

        /// <summary>
        /// The tag is a plain field here, so any string is accepted; in Unity, setting a tag that
        /// is not defined in the project throws.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// Any int is accepted here; Unity's layer setter logs an error for a value outside 0 to
        /// 31.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var type in components) AddComponent(type);
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            m_Transform = (Transform)PlayerLoop.Construct(typeof(Transform), this);
            m_Components.Add(m_Transform);
            if (inScene) PlayerLoop.SetRoot(this, true);
        }

        public Transform transform { get { return m_Transform; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed) return false;
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                {
                    GameObject go = t.m_GameObject;
                    if (!go.m_ActiveSelf) return false;
                    if (t.m_Parent == null && go.m_IsTemplate) return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            PlayerLoop.ActivationChanged(this, was);
        }

        /// <summary>
        /// Any tag is compared as a plain string here; Unity logs an error when the tag is not
        /// defined in the project.
        /// </summary>
        public bool CompareTag(string tag) { return this.tag == tag; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null) throw new ArgumentNullException(nameof(componentType));
            if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract || componentType.ContainsGenericParameters)
            {
                Debug.LogError("AddComponent: " + componentType.Name + " is abstract or not a component, so it can't be added to " + name + ".");
                return null;
            }
            if (componentType == typeof(Transform)) return null;
            if (componentType == typeof(RectTransform)) return UseRectTransform();
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (needed == null || needed.IsAbstract || GetComponent(needed) != null) continue;
                    AddComponent(needed);
                }
            }
            Component component = PlayerLoop.Construct(componentType, this);
            m_Components.Add(component);
            PlayerLoop.ComponentAdded(component, true);
            return component;
        }

        // A RectTransform replaces the plain Transform, keeping its place, values and children.
        internal RectTransform UseRectTransform()
        {
            if (m_Transform is RectTransform existing) return existing;
            Transform old = m_Transform;
            var rect = (RectTransform)PlayerLoop.Construct(typeof(RectTransform), this);
            rect.CopyLocalFrom(old);
            rect.m_Parent = old.m_Parent;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rect;
            rect.m_Children.AddRange(old.m_Children);
            foreach (Transform child in rect.m_Children) child.m_Parent = rect;
            old.m_Children.Clear();
            old.m_Destroyed = true;
            m_Components[m_Components.IndexOf(old)] = rect;
            m_Transform = rect;
            return rect;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (c is T t && !c.m_Destroyed) return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component c in m_Components)
                if (c is T t && !c.m_Destroyed) found.Add(t);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        // Depth first from this object; inactive objects count only with includeInactive, as in Unity.
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default(T);
            T own = GetComponent<T>();
            if (own != null) return own;
            foreach (Transform child in m_Transform.m_Children.ToArray())
            {
                T found = child.m_GameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            CollectInChildren(found, includeInactive);
            return found.ToArray();
        }

        private void CollectInChildren<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(GetComponents<T>());
            foreach (Transform child in m_Transform.m_Children.ToArray())
                child.m_GameObject.CollectInChildren(found, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!t.m_GameObject.activeInHierarchy) continue;
                T found = t.m_GameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        // By name, or by a "a/b/c" path whose first part may sit at any depth ("/a/b" starts at a root).
        // Only active objects are found, as in Unity.
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name[0] == '/';
            string[] parts = (rooted ? name.Substring(1) : name).Split('/');
            foreach (GameObject root in PlayerLoop.Roots())
            {
                GameObject found = FindIn(root.m_Transform, parts, rooted);
                if (found != null) return found;
            }
            return null;
        }

        private static GameObject FindIn(Transform t, string[] parts, bool rooted)
        {
            if (!t.m_GameObject.m_ActiveSelf) return null;
            if (t.m_GameObject.name == parts[parts.Length - 1] && PathMatches(t, parts, rooted)) return t.m_GameObject;
            foreach (Transform child in t.m_Children)
            {
                GameObject found = FindIn(child, parts, rooted);
                if (found != null) return found;
            }
            return null;
        }

        private static bool PathMatches(Transform t, string[] parts, bool rooted)
        {
            Transform p = t.m_Parent;
            for (int i = parts.Length - 2; i >= 0; i--)
            {
                if (p == null || p.m_GameObject.name != parts[i]) return false;
                p = p.m_Parent;
            }
            return !rooted || p == null;
        }
    }
}
