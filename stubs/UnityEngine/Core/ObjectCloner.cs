// Part of the Unity stand-in: Instantiate's deep copy. A GameObject hierarchy is cloned with its components, whose
// serialized fields are copied the way Unity's serializer does, references inside the clone pointing at the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        // Unity's serializer stops at this nesting depth; deeper values are shared here instead.
        private const int MaxDepth = 10;
        private static readonly Dictionary<Type, FieldInfo[]> s_Plans = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, bool> s_Serializable = new Dictionary<Type, bool>();

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is Component component && component.m_GameObject != null)
            {
                Dictionary<object, object> map = CloneGameObject(component.m_GameObject, parent, worldPositionStays, position, rotation);
                return (Object)map[component];
            }
            if (original is GameObject go)
            {
                return (GameObject)CloneGameObject(go, parent, worldPositionStays, position, rotation)[go];
            }
            Object copy = original.CloneObject();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        private static Dictionary<object, object> CloneGameObject(GameObject source, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CloneTree(source, null, map, pairs);
            root.name = source.name + "(Clone)";
            // Kept out of the scene while it is put together, so nothing wakes early.
            root.m_IsTemplate = true;
            foreach (var pair in pairs) CopyFields(pair.Key, pair.Value, map, 0);
            foreach (var pair in pairs) PlayerLoop.ComponentAdded(pair.Value, false);

            Transform t = root.m_Transform;
            if (parent != null)
            {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
            }
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent == null || worldPositionStays)
            {
                t.position = source.m_Transform.position;
                t.rotation = source.m_Transform.rotation;
            }
            root.m_IsTemplate = false;
            if (parent == null) PlayerLoop.SetRoot(root, true);
            PlayerLoop.ActivationChanged(root, false);
            return map;
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var copy = new GameObject(source.name, false);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.m_ActiveSelf = source.m_ActiveSelf;
            if (source.m_Transform is RectTransform) copy.UseRectTransform();
            copy.m_Transform.CopyLocalFrom(source.m_Transform);
            map[source] = copy;
            map[source.m_Transform] = copy.m_Transform;
            if (parent != null)
            {
                copy.m_Transform.m_Parent = parent;
                parent.m_Children.Add(copy.m_Transform);
            }
            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component made = PlayerLoop.Construct(c.GetType(), copy);
                copy.m_Components.Add(made);
                map[c] = made;
                pairs.Add(new KeyValuePair<Component, Component>(c, made));
            }
            foreach (Transform child in source.m_Transform.m_Children)
                CloneTree(child.m_GameObject, copy.m_Transform, map, pairs);
            return copy;
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in Plan(source.GetType()))
                f.SetValue(target, CopyValue(f.GetValue(source), map, depth));
        }

        private static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            // Structs come back whole, so Object references inside them keep pointing at the
            // original and their class fields stay shared, and a null array, List or serializable
            // class field stays null; Unity's serializer remaps such inner references to the clone
            // and gives a null one a new empty value.
            if (value == null || value is string || value.GetType().IsValueType) return value;
            if (value is Object obj) return map.TryGetValue(obj, out object mapped) ? mapped : obj;
            if (depth >= MaxDepth) return value;
            Type type = value.GetType();
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            object made;
            try { made = Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { made = RuntimeHelpers.GetUninitializedObject(type); }
            CopyFields(value, made, map, depth + 1);
            return made;
        }

        // The fields Unity would serialize: public or [SerializeField], not [NonSerialized], not readonly,
        // of a serializable type. The stand-in's own UnityEngine types keep their state in private fields, so
        // all of theirs count. Component/Object bookkeeping is left out.
        private static FieldInfo[] Plan(Type type)
        {
            if (s_Plans.TryGetValue(type, out FieldInfo[] plan)) return plan;
            var fields = new List<FieldInfo>();
            for (Type k = type; k != null && k != typeof(Component) && k != typeof(Object) && k != typeof(object); k = k.BaseType)
            {
                bool engineType = k.Namespace != null && k.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal);
                foreach (FieldInfo f in k.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
                    if (!engineType && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (!Serializable(f.FieldType)) continue;
                    fields.Add(f);
                }
            }
            s_Plans[type] = plan = fields.ToArray();
            return plan;
        }

        /// <summary>
        /// Every value type passes here, and so do jagged arrays and lists of lists; Unity
        /// serializes a struct of its own only when it is marked [Serializable], and serializes no
        /// nested arrays or lists.
        /// </summary>
        private static bool Serializable(Type t)
        {
            if (s_Serializable.TryGetValue(t, out bool ok)) return ok;
            s_Serializable[t] = false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) ok = true;
            else if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t == typeof(object) || t.IsPointer) ok = false;
            else if (t.IsArray) ok = t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) ok = Serializable(t.GetGenericArguments()[0]);
            else if (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal)) ok = false;
            else ok = (t.Attributes & TypeAttributes.Serializable) != 0;
            s_Serializable[t] = ok;
            return ok;
        }
    }
}
