using UnityEngine;
using UnityEngine.SceneManagement;

namespace Start
{
    /// <summary>
    /// Registers the scenes the engine would load by name and creates the boot scene, whose
    /// Startup loads "GameScene" and hands over to the game. Tests call the same code.
    /// </summary>
    public static class GameHost
    {
        public const string BootScene = "Boot";
        public const string GameSceneName = "GameScene";

        /// <summary>
        /// Starts from nothing: clears the engine, registers the scenes and loads the boot scene.
        /// </summary>
        public static void Boot()
        {
            EngineHost.Reset();
            RegisterScenes();
            SceneManager.LoadScene(BootScene);
        }

        public static void RegisterScenes()
        {
            SceneManager.RegisterScene(BootScene, Scenes.BuildBoot);
            SceneManager.RegisterScene(GameSceneName, Scenes.BuildGameScene);
            foreach (var level in Levels.All)
                SceneManager.RegisterScene(level.Key, level.Value);
        }
    }
}
