// Stand-in of the Unity engine (not the engine itself): scene loads, whose objects the host's sceneLoaded handler builds.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single, Additive
    }

    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }
    }

    public static class SceneManager
    {
        internal static Scene ActiveScene = new Scene("");

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        // Destroys every root not kept by DontDestroyOnLoad at once, then lets the host build the scene.
        public static void LoadScene(string sceneName)
        {
            foreach (GameObject go in Host.Objects.ToArray())
            {
                if (go.transform.parent == null && !go.Kept)
                {
                    Object.Destroy(go);
                }
            }

            Host.FinalizeDestroys();
            ActiveScene = new Scene(sceneName);
            sceneLoaded?.Invoke(ActiveScene, LoadSceneMode.Single);
        }

        public static Scene GetActiveScene() => ActiveScene;
    }
}
