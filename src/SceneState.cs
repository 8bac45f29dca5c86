using LansaLix.Ares.SharedSOs;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;

namespace LansaLix
{
    /// <summary>
    /// Info about a scene both before and after it is loaded
    /// </summary>
    public sealed class SceneState : SceneState.IReadonly
    {
        // Scene reference, which is only valid after LoadSceneAsync is fully completed
        private Scene? _scene;

        // Definition version of the scene that was/desired to be loaded
        private readonly SceneDefinition _sceneDef;

        // Scene loading op object is only non-null while scene is being loaded (loading done when op.isDone is true)
        private AsyncOperation _loadingOp;

        /// <summary>
        /// The loading op may be in flight; the scene itself is only set later through SetScene.
        /// </summary>
        public SceneState(SceneDefinition sceneDef, AsyncOperation loadingOp)
        {
            _sceneDef = sceneDef;
            _loadingOp = loadingOp;
        }


        #region Readonly

        /// <summary>
        /// Read-only view that exposes only the definition, not the scene or loading op.
        /// </summary>
        public interface IReadonly
        {
            SceneDefinition GetSceneDef();
        }

        /// <summary>
        /// Null until SetScene is called, which should happen only after loading completes.
        /// </summary>
        public Scene? GetScene() => _scene;
        public SceneDefinition GetSceneDef() => _sceneDef;

        #endregion

        #region Methods

        /// <summary>
        /// Once the scene is loaded, caller should clear the loading op so that the state result can be relied on
        /// </summary>
        public void ClearLoadingOp() => _loadingOp = null;

        /// <summary>
        /// Call this only after the load operation is done, since the Scene handle is not valid
        /// before then.
        /// </summary>
        public void SetScene(Scene scene) => _scene = scene;

        #endregion
    }
}
