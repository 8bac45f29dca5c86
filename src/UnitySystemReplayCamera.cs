/*
 * Adds a player-loop step after PhysicsUpdate in PreUpdate that records or replays the main
 * camera's position and rotation each frame while the application is playing.
 */
using UnityEngine;
using UnityEngine.LowLevel;

namespace LansaLix {
public static class UnitySystemReplayCamera {
    /// <summary>
    /// Last known pose, passed by reference to the replay call and used as the input when there is
    /// no main camera.
    /// </summary>
    private static ReplaySystem.ReplayUnityPosRot cameraTransformPrev = new ReplaySystem.ReplayUnityPosRot(Vector3.zero, Quaternion.identity);

    public static void InsertSystem(ref PlayerLoopSystem[] systems) {
        PlayerLoopSystem replayInput = new PlayerLoopSystem() { type = typeof(UnitySystemReplayCamera), updateDelegate = Invoke };
        CustomUnityLoop.Insert(insertBefore: false, systemTypeExisting: typeof(UnityEngine.PlayerLoop.PreUpdate.PhysicsUpdate), replayInput, ref systems);
    }

    public static void Invoke() {
        if (Application.isPlaying) {
            using (new ThreadUtil.Context(ThreadUtil.ArtemisContext)) {
                // Support replaying main Camera's position and rotation.  It's used by FMOD for playing event sounds at position.
                // No need to replay entire Camera class.
                var camera = UnityEngine.Camera.main;
                ReplaySystem.ReplayUnityPosRot cameraTransform = camera != null ? new ReplaySystem.ReplayUnityPosRot(camera.transform) : cameraTransformPrev;
                ReplaySystem.ReplayHelper.Replay.RecPlayCameraTransform(ref cameraTransform, ref cameraTransformPrev);
                // Writing the result back applies the replayed pose during playback; with no
                // camera the value still goes through the replay but is not applied.
                if (camera != null) {
                    cameraTransform.ToTransform(camera.transform);
                }
            }
        }
    }
}

}
