/*
 * Loads a scene as a loading task. StartTask posts a scene-load event to the event system, then
 * starts a coroutine on the global MonoBehaviour. The coroutine yields until the read-only scene
 * state reports the named scene loaded, then marks the task done. The task only requests the load
 * and watches for it; other code handles the event.
 */
using System;
using System.Collections;
using LansaLix.EcsEventSystem;

namespace LansaLix
{
    public class LoadScene : LoadingTask
    {
        private string _sceneName;
        private EventSystemState _events;
        private SceneSystem.State.IReadonly _scenes;

        public LoadScene(
            string sceneName,
            EventSystemState eventSystemState,
            SceneSystem.State.IReadonly scenes,
            LoadingScreen.DisplayParams screenStyle,
            Action doneCallback)
            : base(screenStyle, LoadingScreen.Tags.None, doneCallback)
        {
            _sceneName = sceneName;
            _events = eventSystemState;
            _scenes = scenes;
        }

        public LoadScene(
            string sceneName,
            EventSystemState eventSystemState,
            SceneSystem.State.IReadonly scenes,
            LoadingScreen.DisplayStyle screenStyle,
            Action doneCallback)
            : this(sceneName, eventSystemState, scenes, LoadingScreen.DisplayParams.CreateDefault(screenStyle), doneCallback)
        {
        }

        public override void StartTask()
        {
            base.StartTask();

            // The load event is queued before the coroutine starts, so the wait always follows the
            // request.
            _events.AddEvent(EventLoadScene.Create(_sceneName));
            GlobalMonoBehavior.Inst.StartCoroutine(RunCoroutine());
        }

        private IEnumerator RunCoroutine()
        {
            // If the named scene never loads, this yield never returns and the task never
            // completes.
            yield return new WaitUntilSceneLoaded(_scenes, _sceneName);

            SetDone();
        }

        public override string ToString() => base.ToString() + " [" + _sceneName + "]";
    }
}
