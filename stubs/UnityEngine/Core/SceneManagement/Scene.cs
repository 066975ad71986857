// Stand-in for Unity's Scene: the name of the loaded scene and its root objects.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly string m_Name;

        internal Scene(string name) { m_Name = name; }

        public string name { get { return m_Name; } }

        public bool isLoaded { get { return !string.IsNullOrEmpty(m_Name); } }

        public bool IsValid() { return isLoaded; }

        // The scene's root objects, kept ones (DontDestroyOnLoad) included.
        public GameObject[] GetRootGameObjects() { return PlayerLoop.Roots().ToArray(); }
    }
}
