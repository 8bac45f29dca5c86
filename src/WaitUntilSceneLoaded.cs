using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Can yield on FG initialization loading scenes before continuing (ignores no-longer-loaded scenes)
    /// ie. yield return new WaitUntilSceneLoaded(gameState.scenes, Constants.Scene.FG_GAMEPLAY);
    /// </summary>
    public class WaitUntilSceneLoaded : CustomYieldInstruction
    {
        private SceneSystem.State.IReadonly _scenes;
        private string _sceneName;

        /// <summary>
        /// Polled each frame until the named scene reports loaded; unloading afterwards does not
        /// affect a wait already finished.
        /// </summary>
        public override bool keepWaiting => !_scenes.IsSceneLoaded(_sceneName);

        /// <summary>
        /// The scene state view is read on every poll, so it must remain valid until loading
        /// finishes.
        /// </summary>
        public WaitUntilSceneLoaded(SceneSystem.State.IReadonly scenes, string sceneName)
        {
            _scenes = scenes;
            _sceneName = sceneName;
        }
    }
}
