// Stand-in for Unity's SceneManager: scenes are built by code the host registered by name; loading happens at the end of the frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
        internal static string s_ActiveScene = "";

        // For the host: the code that builds the named scene. Awake/OnEnable of everything it makes
        // run after it returns, in the order the components were made.
        public static void RegisterScene(string sceneName, Action build) { s_Scenes[sceneName] = build; }

        public static void LoadScene(string sceneName)
        {
            if (sceneName == null || !s_Scenes.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered.");
                return;
            }
            PlayerLoop.RequestScene(sceneName);
        }

        public static Scene GetActiveScene() { return new Scene(s_ActiveScene); }

        internal static Action Builder(string sceneName) { return s_Scenes.TryGetValue(sceneName, out Action build) ? build : null; }

        internal static void Clear()
        {
            s_Scenes.Clear();
            s_ActiveScene = "";
        }
    }
}
