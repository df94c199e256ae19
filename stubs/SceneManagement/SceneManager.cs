// Stand-in for the engine's scene manager (UnityEngine.SceneManagement): the host loads a scene and the event tells it.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>The host loads a scene: sceneLoaded is raised.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) =>
            sceneLoaded?.Invoke(new Scene { name = sceneName }, mode);
    }
}
