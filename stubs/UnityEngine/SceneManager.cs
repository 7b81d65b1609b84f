// Stands in for the Unity engine: scene loading, carried out by EngineLoop at the end of the frame.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = EngineLoop.sceneName };
        public static void LoadScene(string sceneName) => EngineLoop.RequestScene(sceneName, null);

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            EngineLoop.RequestScene(sceneName, op);
            return op;
        }
    }
}
