// Stand-in for UnityEngine.SceneManagement: scenes that the host registers by name; LoadScene
// replaces the loaded scene at the end of the frame, keeping what is marked DontDestroyOnLoad.
using StandIn;

namespace UnityEngine.SceneManagement
{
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
        public static int sceneCount => Engine.ActiveScene == null ? 0 : 1;

        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);

        public static Scene GetActiveScene() => new Scene(Engine.ActiveScene);

        public static Scene GetSceneAt(int index) => GetActiveScene();

        public static void MoveGameObjectToScene(GameObject go, Scene scene) => go.sceneName = scene.name;
    }
}
