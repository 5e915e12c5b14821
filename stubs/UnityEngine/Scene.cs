// Stand-in for the Unity engine (not the engine itself): the one scene; loading a scene empties it at the end of the frame and lets the host build it again (EngineLoop.SceneLoaded).
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene active = new Scene { name = "Main", buildIndex = 0 };

        public static Scene GetActiveScene()
        {
            return active;
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            Load(new Scene { name = active.name, buildIndex = sceneBuildIndex });
        }

        public static void LoadScene(string sceneName)
        {
            Load(new Scene { name = sceneName, buildIndex = active.buildIndex });
        }

        // At the end of the frame every object is destroyed, then the host builds the scene again.
        static void Load(Scene scene)
        {
            Debug.Log("SceneManager: loading " + scene.name);
            EngineLoop.AtEndOfFrame(() =>
            {
                EngineLoop.Reset();
                active = scene;
                if (EngineLoop.SceneLoaded != null) EngineLoop.SceneLoaded();
            });
        }
    }
}
