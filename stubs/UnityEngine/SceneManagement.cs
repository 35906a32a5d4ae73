// Stand-in for UnityEngine.SceneManagement (Unity's scene loading): plain C# that runs the game scripts here.
// Scenes are builders registered by the host (SceneManager.Register, stand-in only); a load happens at the start
// of the next frame: the old scene's objects (all but DontDestroyOnLoad) are destroyed and the builder runs.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }

        public string name { get; }
        public int buildIndex { get; }
    }

    public static class SceneManager
    {
        static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        static Scene active = new Scene("", -1);

        // Stand-in only: the build index is the order of registration.
        public static void Register(string name, Action build)
        {
            scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        public static Scene GetActiveScene() => active;
        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);
        public static void LoadScene(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex);

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            int index = scenes.FindIndex(s => s.Key == sceneName);
            if (index < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            return LoadSceneAsync(index);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= scenes.Count)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded");
                return null;
            }
            var op = new AsyncOperation();
            PlayerLoop.Enqueue(() =>
            {
                Switch(sceneBuildIndex);
                op.Complete();
            });
            return op;
        }

        static void Switch(int index)
        {
            foreach (GameObject go in PlayerLoop.objects.ToArray())
            {
                if (!go.destroyed && go.transform.parent == null && !go.keepOnLoad)
                {
                    Lifecycle.DestroyNow(go);
                }
            }
            active = new Scene(scenes[index].Key, index);
            PlayerLoop.Build(scenes[index].Value);
        }
    }
}
