// The example of the AbstractSceneManager library class: a loader kept across scenes that the host's
// `load SCENE` command goes through. Each hook only logs.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public class SceneLoader : AbstractSceneManager
    {
        static SceneLoader instance;

        /// <summary>Switches to <paramref name="sceneName"/> through the loader's state machine.</summary>
        public static void Load(string sceneName)
        {
            // The loader only knows the scenes it loaded itself: after the game changed scene on its own,
            // a fresh loader starts from the active one.
            if (instance == null || (instance.SceneState == SceneStateEnum.Run && instance.CurrentSceneName != SceneManager.GetActiveScene().name))
            {
                if (instance != null) Destroy(instance.gameObject);
                instance = new GameObject("SceneLoader").AddComponent<SceneLoader>();
            }
            instance.SwitchScene(sceneName);
        }

        protected override void OnCurrentSceneClose() { Debug.Log("SceneLoader close " + CurrentSceneName); }
        protected override void OnNextScenePreload() { Debug.Log("SceneLoader preload " + NextSceneName); }
        protected override void OnNextSceneLoadProgressUpdate(float progress) { Debug.Log("SceneLoader load " + NextSceneName + " " + progress); }
        protected override void OnCurrentScenePreUnLoad() { Debug.Log("SceneLoader unload " + CurrentSceneName); }
        protected override void OnNextScenePostLoad() { Debug.Log("SceneLoader postload " + NextSceneName); }
        protected override void OnCurrentSceneReadyAndRunning() { Debug.Log("SceneLoader running " + CurrentSceneName); }
    }
}
