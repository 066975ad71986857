// Stand-in for Unity's UnityEngine.Object: names, Instantiate/Destroy, and "a destroyed object equals null".
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextId;
        private readonly int m_InstanceId = Interlocked();
        private string m_Name = "";
        // Set once the object is destroyed; from then on it compares equal to null, as in Unity.
        internal bool m_Destroyed;

        private static int Interlocked() { return System.Threading.Interlocked.Increment(ref s_NextId); }

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public int GetInstanceID() { return m_InstanceId; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }

        public static implicit operator bool(Object exists) { return !IsNull(exists); }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public override bool Equals(object other)
        {
            if (other == null) return IsNull(this);
            return other is Object o && this == o;
        }

        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }

        // A copy of a non-scene object (a mesh, a material ...); Mesh deepens it.
        internal virtual Object CloneObject()
        {
            var copy = (Object)MemberwiseClone();
            copy.m_Destroyed = false;
            return copy;
        }

        public static Object Instantiate(Object original) { return ObjectCloner.Clone(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return ObjectCloner.Clone(original, parent, false, null, null); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return ObjectCloner.Clone(original, parent, instantiateInWorldSpace, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return ObjectCloner.Clone(original, null, false, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return ObjectCloner.Clone(original, parent, false, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)ObjectCloner.Clone(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)ObjectCloner.Clone(original, parent, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)ObjectCloner.Clone(original, parent, worldPositionStays, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)ObjectCloner.Clone(original, null, false, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)ObjectCloner.Clone(original, parent, false, position, rotation); }

        // Destroy takes effect at the end of the frame; DestroyImmediate at once.
        public static void Destroy(Object obj) { PlayerLoop.DestroyLater(obj); }
        public static void DestroyImmediate(Object obj) { PlayerLoop.DestroyNow(obj); }
        /// <summary>
        /// allowDestroyingAssets is ignored, so this stub destroys an asset either way; Unity's
        /// DestroyImmediate refuses an asset unless it is true, and logs an error.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { PlayerLoop.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.m_DontDestroyOnLoad = true;
        }
    }
}
