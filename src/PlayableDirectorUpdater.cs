/*
 * Lets UnitySystemUpdatePlayableGraphs advance a sibling PlayableDirector's graph. Awake finds the
 * director, asserts it is set up and registers, and OnDestroy unregisters. Each
 * UpdatePlayableGraph call evaluates the graph by the given delta when it is valid and both
 * components are active.
 */
using LansaLix.ReplaySystem;
using UnityEngine;
using UnityEngine.Playables;

namespace LansaLix
{
    [UnityEngine.DisallowMultipleComponent]
    [UnityEngine.RequireComponent(typeof(UnityEngine.Playables.PlayableDirector))]
    public class PlayableDirectorUpdater : MonoBehaviour, IPlayableGraphUpdater, IHasUnityObjectNullCheck
    {
        private PlayableDirector playableDirector;

        // Register PlayableDirectorUpdater to Update
        private void Awake()
        {
            playableDirector = gameObject.GetComponent<PlayableDirector>();
            // The message tells a missing director apart from a graph that exists but is not in
            // Manual update mode.
            Log.Assert(LogGroups.Engine, IsValid(), playableDirector == null
                ? $"PlayableDirector was not found next to {nameof(PlayableDirectorUpdater)} {GameObjectUtil.GetPath(gameObject)}"
                : $"{nameof(PlayableDirectorUpdater)} not set up correctly: {GameObjectUtil.GetPath(playableDirector.gameObject)}, graph valid {playableDirector.playableGraph.IsValid()}, update mode {(playableDirector.playableGraph.IsValid() ? playableDirector.playableGraph.GetTimeUpdateMode().ToString() : "")}");
            UnitySystemUpdatePlayableGraphs.AddUpdater(this);
        }
        private void OnDestroy()
        {
            UnitySystemUpdatePlayableGraphs.RemoveUpdater(this);
        }

        /// <summary>
        /// True when the director exists and its graph is either not built yet or set to Manual
        /// mode, so it is not also advanced automatically.
        /// </summary>
        public bool IsValid()
        {
            if (playableDirector != null)
            {
                if (playableDirector.playableGraph.IsValid())
                {
                    return playableDirector.playableGraph.GetTimeUpdateMode() == DirectorUpdateMode.Manual;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        public void UpdatePlayableGraph(float deltaTime)
        {
            if (IsValid())
            {
                // IsValid passes for an unbuilt graph, so graph validity is checked again before
                // evaluating.
                if (playableDirector.playableGraph.IsValid() && playableDirector.isActiveAndEnabled && isActiveAndEnabled)
                {
                    playableDirector.playableGraph.Evaluate(deltaTime);
                }
            }
        }
    }
}
