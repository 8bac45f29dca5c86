/*
 * Waits until the application's scene state reports the named scene loaded, polling on every
 * update including the first. It only watches and never requests the load, so other code must load
 * the scene, as LoadScene does by posting its event.
 */
namespace LansaLix
{
    public class WaitSceneLoaded : LoadingWait
    {
        private string _sceneName;
        
        public WaitSceneLoaded(string sceneName, LoadingScreen.DisplayParams screenStyle, LoadingWait.DoneCallback doneCallback = null)
            : base(doneCallback, LoadingScreen.Tags.None, screenStyle)
        {
            _sceneName = sceneName;
        }
        
        public WaitSceneLoaded(string sceneName, LoadingWait.DoneCallback doneCallback = null, LoadingScreen.DisplayStyle screenStyle = LoadingScreen.DisplayStyle.FullScreen)
            : this(sceneName, LoadingScreen.DisplayParams.CreateDefault(screenStyle), doneCallback)
        {
        }
        
        protected override void UpdateInternal(LoadingWaitList.Components comps)
        {
            if (comps.appState.GetScenesRo().IsSceneLoaded(_sceneName))
            {
                SetDone();
            }
        }

        public override string ToString() => base.ToString() + " [" + _sceneName + "]";
    }
}
