// Stand-in for Unity's Scene: the name of the loaded scene.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly string m_Name;

        internal Scene(string name) { m_Name = name; }

        public string name { get { return m_Name; } }

        public bool isLoaded { get { return !string.IsNullOrEmpty(m_Name); } }

        public bool IsValid() { return isLoaded; }
    }
}
