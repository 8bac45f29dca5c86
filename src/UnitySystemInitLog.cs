/*
 * Adds a player-loop step before XREarlyUpdate in the Initialization phase that, only while the
 * application is playing, enters the ThreadUtil context and calls Log.NoOp.
 */
using UnityEngine;
using UnityEngine.LowLevel;

namespace LansaLix {
public static class UnitySystemInitLog {
    public static void InsertSystem(ref PlayerLoopSystem[] systems) {
        PlayerLoopSystem replayInput = new PlayerLoopSystem() { type = typeof(UnitySystemInitLog), updateDelegate = Invoke };
        CustomUnityLoop.Insert(insertBefore: true, systemTypeExisting: typeof(UnityEngine.PlayerLoop.Initialization.XREarlyUpdate), replayInput, ref systems);
    }

    public static void Invoke() {
        if (Application.isPlaying) {
            using (new ThreadUtil.Context(ThreadUtil.ArtemisContext)) {
                Log.NoOp();
            }
        }
    }
}

}
