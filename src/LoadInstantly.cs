/*
 * Defines a loading task that finishes at once: StartTask runs the base start and immediately
 * marks the task done, so only its screen style, tags and done callback have any effect.
 */
namespace LansaLix
{
    public class LoadInstantly : LoadingTask
    {
        public LoadInstantly(LoadingScreen.DisplayParams screenStyle, LoadingScreen.Tags tags, System.Action doneCallback)
            : base(screenStyle, tags, doneCallback)
        {
        }

        public LoadInstantly(LoadingScreen.DisplayStyle screenStyle, LoadingScreen.Tags tags, System.Action doneCallback)
            : this(LoadingScreen.DisplayParams.CreateDefault(screenStyle), tags, doneCallback)
        {
        }

        public override void StartTask()
        {
            base.StartTask();
            SetDone();
        }
    }
}
