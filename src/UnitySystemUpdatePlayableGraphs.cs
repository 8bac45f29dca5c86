using System.Collections.Generic;
using UnityEngine;
using UnityEngine.LowLevel;

namespace LansaLix {

    public static class UnitySystemUpdatePlayableGraphs {
        public static bool IsUpdating { get; private set; }

        private static HashSet<IPlayableGraphUpdater> playableGraphUpdaters = new HashSet<IPlayableGraphUpdater>();
        /// <summary>
        /// A snapshot is taken on each Invoke so updaters can add or remove themselves inside
        /// UpdatePlayableGraph without changing the set being enumerated.
        /// </summary>
        private static HashSet<IPlayableGraphUpdater> playableGraphUpdatersUpdating = new HashSet<IPlayableGraphUpdater>();

        public static void InsertSystem(ref PlayerLoopSystem[] systems) {
            PlayerLoopSystem playableGraphSystem = new PlayerLoopSystem() { type = typeof(UnitySystemUpdatePlayableGraphs), updateDelegate = Invoke };
            CustomUnityLoop.Insert(insertBefore: false, systemTypeExisting: typeof(UnityEngine.PlayerLoop.Update.DirectorUpdate), playableGraphSystem, ref systems);
        }

        public static void Invoke() {
            // When exiting play mode, can't create the context due to trying to create a new System.Random() instance for there ReplayRand class.
            // Right after exiting playmode will still run one more frame, but we haven't registered any playableGraphUpdaters since no compoments are enabled,
            // so no need to run any code.
            if (!Application.isPlaying) {
                return;
            }

            using (new ThreadUtil.Context(ThreadUtil.ArtemisContext)) {
                // Usually time is advanced by ReplaySystem.ReplayUpdate in custom play loop, but not during HomeScreen playables.
                float deltaTime = ReplaySystem.UnityTime.Time.deltaTime;
                playableGraphUpdatersUpdating.Clear();
                playableGraphUpdatersUpdating.UnionWith(playableGraphUpdaters);
                // Lets other code tell whether it is running inside this loop.
                IsUpdating = true;

                foreach (IPlayableGraphUpdater updater in playableGraphUpdatersUpdating) {
                    // Destroyed updaters can stay in the set. They are skipped here but not
                    // removed.
                    if (!updater.IsNullOrDestroyed()) {
                        updater.UpdatePlayableGraph(deltaTime);
                    }
                }
                IsUpdating = false;
            }
        }

        // Player's PlayableGraphs like dialog lines, HUD anims, etc are hooked into a custom Update that's called at the correct spot in the Unity main loop.
        // Pass them in so they can be unregistered as the PlayableGraphs are destroyed.
        public static void AddUpdater(IPlayableGraphUpdater updater) {
            playableGraphUpdaters.Add(updater);
        }

        public static void RemoveUpdater(IPlayableGraphUpdater updater) {
            playableGraphUpdaters.Remove(updater);
        }
    }
}
