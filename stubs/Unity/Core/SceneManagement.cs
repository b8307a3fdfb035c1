// Stand-in for UnityEngine.SceneManagement and AsyncOperation: scenes by build index, built by the host.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal int index;
        internal string sceneName;
        public int buildIndex => index;
        public string name => sceneName;
        /// <summary>
        /// The scene's index is ignored: all parentless objects not marked DontDestroyOnLoad are
        /// returned, where Unity returns only this scene's roots.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            foreach (GameObject go in StandInEngine.SceneObjects())
                if (go.transform.parentTransform == null && !go.dontDestroyOnLoad) list.Add(go);
            return list.ToArray();
        }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => StandInEngine.ActiveScene;
        public static void LoadScene(int sceneBuildIndex) => StandInEngine.RequestScene(sceneBuildIndex);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => StandInEngine.RequestScene(sceneBuildIndex);
    }
}
