// Stand-in for Unity's UnityEngine.LowLevel.PlayerLoop and the UnityEngine.PlayerLoop system types (the engine can't
// be had here). The default loop holds Unity's phases and the built-in steps that EngineLoop acts on; systems added
// through SetPlayerLoop run their updateDelegate in their place, each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.LowLevel
{
    public struct PlayerLoopSystem
    {
        public delegate void UpdateFunction();

        public Type type;
        public PlayerLoopSystem[] subSystemList;
        /// <summary>
        /// Built-in steps in the default loop hold only their type and a null updateDelegate,
        /// whereas Unity's also carry native updateFunction and loopConditionFunction pointers,
        /// which this struct lacks.
        /// </summary>
        public UpdateFunction updateDelegate;

        public override string ToString() => type?.Name ?? "null";
    }

    public class PlayerLoop
    {
        private static PlayerLoopSystem s_Current = CreateDefault();

        /// <summary>
        /// Unlike GetCurrentPlayerLoop, this gives the stored tree itself without a copy, so its
        /// arrays are the live ones.
        /// </summary>
        internal static PlayerLoopSystem CurrentLoopForRun => s_Current;

        public static PlayerLoopSystem GetCurrentPlayerLoop() => Copy(s_Current);

        public static void SetPlayerLoop(PlayerLoopSystem loop) => s_Current = Copy(loop);

        private static PlayerLoopSystem Copy(PlayerLoopSystem system)
        {
            PlayerLoopSystem copy = system;
            if (system.subSystemList != null)
            {
                copy.subSystemList = new PlayerLoopSystem[system.subSystemList.Length];
                for (int i = 0; i < system.subSystemList.Length; i++)
                    copy.subSystemList[i] = Copy(system.subSystemList[i]);
            }
            return copy;
        }

        private static PlayerLoopSystem Phase(Type type, params Type[] steps)
        {
            PlayerLoopSystem[] subs = new PlayerLoopSystem[steps.Length];
            for (int i = 0; i < steps.Length; i++) subs[i] = new PlayerLoopSystem { type = steps[i] };
            return new PlayerLoopSystem { type = type, subSystemList = subs };
        }

        /// <summary>
        /// Each phase here holds only a subset of the steps in Unity's default loop, so code that
        /// looks up a step Unity has may not find it.
        /// </summary>
        private static PlayerLoopSystem CreateDefault()
        {
            return new PlayerLoopSystem
            {
                type = null,
                subSystemList = new[]
                {
                    Phase(typeof(UnityEngine.PlayerLoop.TimeUpdate),
                        typeof(UnityEngine.PlayerLoop.TimeUpdate.WaitForLastPresentationAndUpdateTime)),
                    Phase(typeof(UnityEngine.PlayerLoop.Initialization),
                        typeof(UnityEngine.PlayerLoop.Initialization.ProfilerStartFrame),
                        typeof(UnityEngine.PlayerLoop.Initialization.UpdateCameraMotionVectors),
                        typeof(UnityEngine.PlayerLoop.Initialization.DirectorSampleTime),
                        typeof(UnityEngine.PlayerLoop.Initialization.AsyncUploadTimeSlicedUpdate),
                        typeof(UnityEngine.PlayerLoop.Initialization.SynchronizeInputs),
                        typeof(UnityEngine.PlayerLoop.Initialization.SynchronizeState),
                        typeof(UnityEngine.PlayerLoop.Initialization.XREarlyUpdate)),
                    Phase(typeof(UnityEngine.PlayerLoop.EarlyUpdate),
                        typeof(UnityEngine.PlayerLoop.EarlyUpdate.PollPlayerConnection),
                        typeof(UnityEngine.PlayerLoop.EarlyUpdate.UpdatePreloading),
                        typeof(UnityEngine.PlayerLoop.EarlyUpdate.UpdateInputManager),
                        typeof(UnityEngine.PlayerLoop.EarlyUpdate.ProcessRemoteInput),
                        typeof(UnityEngine.PlayerLoop.EarlyUpdate.ScriptRunDelayedStartupFrame),
                        typeof(UnityEngine.PlayerLoop.EarlyUpdate.ExecuteMainThreadJobs)),
                    Phase(typeof(UnityEngine.PlayerLoop.FixedUpdate),
                        typeof(UnityEngine.PlayerLoop.FixedUpdate.ClearLines),
                        typeof(UnityEngine.PlayerLoop.FixedUpdate.DirectorFixedSampleTime),
                        typeof(UnityEngine.PlayerLoop.FixedUpdate.AudioFixedUpdate),
                        typeof(UnityEngine.PlayerLoop.FixedUpdate.ScriptRunBehaviourFixedUpdate),
                        typeof(UnityEngine.PlayerLoop.FixedUpdate.DirectorFixedUpdate),
                        typeof(UnityEngine.PlayerLoop.FixedUpdate.LegacyFixedAnimationUpdate),
                        typeof(UnityEngine.PlayerLoop.FixedUpdate.XRFixedUpdate),
                        typeof(UnityEngine.PlayerLoop.FixedUpdate.PhysicsFixedUpdate),
                        typeof(UnityEngine.PlayerLoop.FixedUpdate.Physics2DFixedUpdate),
                        typeof(UnityEngine.PlayerLoop.FixedUpdate.DirectorFixedUpdatePostPhysics),
                        typeof(UnityEngine.PlayerLoop.FixedUpdate.ScriptRunDelayedFixedFrameRate)),
                    Phase(typeof(UnityEngine.PlayerLoop.PreUpdate),
                        typeof(UnityEngine.PlayerLoop.PreUpdate.PhysicsUpdate),
                        typeof(UnityEngine.PlayerLoop.PreUpdate.Physics2DUpdate),
                        typeof(UnityEngine.PlayerLoop.PreUpdate.CheckTexFieldInput),
                        typeof(UnityEngine.PlayerLoop.PreUpdate.IMGUISendQueuedEvents),
                        typeof(UnityEngine.PlayerLoop.PreUpdate.SendMouseEvents),
                        typeof(UnityEngine.PlayerLoop.PreUpdate.AIUpdatePreUpdate),
                        typeof(UnityEngine.PlayerLoop.PreUpdate.WindUpdate),
                        typeof(UnityEngine.PlayerLoop.PreUpdate.UpdateVideo)),
                    Phase(typeof(UnityEngine.PlayerLoop.Update),
                        typeof(UnityEngine.PlayerLoop.Update.ScriptRunBehaviourUpdate),
                        typeof(UnityEngine.PlayerLoop.Update.ScriptRunDelayedDynamicFrameRate),
                        typeof(UnityEngine.PlayerLoop.Update.ScriptRunDelayedTasks),
                        typeof(UnityEngine.PlayerLoop.Update.DirectorUpdate)),
                    Phase(typeof(UnityEngine.PlayerLoop.PreLateUpdate),
                        typeof(UnityEngine.PlayerLoop.PreLateUpdate.AIUpdatePostScript),
                        typeof(UnityEngine.PlayerLoop.PreLateUpdate.DirectorUpdateAnimationBegin),
                        typeof(UnityEngine.PlayerLoop.PreLateUpdate.LegacyAnimationUpdate),
                        typeof(UnityEngine.PlayerLoop.PreLateUpdate.DirectorUpdateAnimationEnd),
                        typeof(UnityEngine.PlayerLoop.PreLateUpdate.DirectorDeferredEvaluate),
                        typeof(UnityEngine.PlayerLoop.PreLateUpdate.EndGraphicsJobsAfterScriptUpdate),
                        typeof(UnityEngine.PlayerLoop.PreLateUpdate.ParticleSystemBeginUpdateAll),
                        typeof(UnityEngine.PlayerLoop.PreLateUpdate.ScriptRunBehaviourLateUpdate)),
                    Phase(typeof(UnityEngine.PlayerLoop.PostLateUpdate),
                        typeof(UnityEngine.PlayerLoop.PostLateUpdate.PlayerSendFrameStarted),
                        typeof(UnityEngine.PlayerLoop.PostLateUpdate.DirectorLateUpdate),
                        typeof(UnityEngine.PlayerLoop.PostLateUpdate.ScriptRunDelayedDynamicFrameRate),
                        typeof(UnityEngine.PlayerLoop.PostLateUpdate.UpdateAllRenderers),
                        typeof(UnityEngine.PlayerLoop.PostLateUpdate.UpdateAllSkinnedMeshes),
                        typeof(UnityEngine.PlayerLoop.PostLateUpdate.DirectorRenderImage),
                        typeof(UnityEngine.PlayerLoop.PostLateUpdate.PlayerUpdateCanvases),
                        typeof(UnityEngine.PlayerLoop.PostLateUpdate.UpdateAudio),
                        typeof(UnityEngine.PlayerLoop.PostLateUpdate.PlayerSendFrameComplete),
                        typeof(UnityEngine.PlayerLoop.PostLateUpdate.PresentAfterDraw),
                        typeof(UnityEngine.PlayerLoop.PostLateUpdate.ProfilerEndFrame)),
                }
            };
        }
    }
}

namespace UnityEngine.PlayerLoop
{
    public struct TimeUpdate
    {
        public struct WaitForLastPresentationAndUpdateTime { }
    }

    public struct Initialization
    {
        public struct ProfilerStartFrame { }
        public struct UpdateCameraMotionVectors { }
        public struct DirectorSampleTime { }
        public struct AsyncUploadTimeSlicedUpdate { }
        public struct SynchronizeInputs { }
        public struct SynchronizeState { }
        public struct XREarlyUpdate { }
    }

    public struct EarlyUpdate
    {
        public struct PollPlayerConnection { }
        public struct UpdatePreloading { }
        public struct UpdateInputManager { }
        public struct ProcessRemoteInput { }
        public struct ScriptRunDelayedStartupFrame { }
        public struct ExecuteMainThreadJobs { }
    }

    public struct FixedUpdate
    {
        public struct ClearLines { }
        public struct DirectorFixedSampleTime { }
        public struct AudioFixedUpdate { }
        public struct ScriptRunBehaviourFixedUpdate { }
        public struct DirectorFixedUpdate { }
        public struct LegacyFixedAnimationUpdate { }
        public struct XRFixedUpdate { }
        public struct PhysicsFixedUpdate { }
        public struct Physics2DFixedUpdate { }
        public struct DirectorFixedUpdatePostPhysics { }
        public struct ScriptRunDelayedFixedFrameRate { }
    }

    public struct PreUpdate
    {
        public struct PhysicsUpdate { }
        public struct Physics2DUpdate { }
        public struct CheckTexFieldInput { }
        public struct IMGUISendQueuedEvents { }
        public struct SendMouseEvents { }
        public struct AIUpdatePreUpdate { }
        public struct WindUpdate { }
        public struct UpdateVideo { }
    }

    public struct Update
    {
        public struct ScriptRunBehaviourUpdate { }
        public struct ScriptRunDelayedDynamicFrameRate { }
        public struct ScriptRunDelayedTasks { }
        public struct DirectorUpdate { }
    }

    public struct PreLateUpdate
    {
        public struct AIUpdatePostScript { }
        public struct DirectorUpdateAnimationBegin { }
        public struct LegacyAnimationUpdate { }
        public struct DirectorUpdateAnimationEnd { }
        public struct DirectorDeferredEvaluate { }
        public struct EndGraphicsJobsAfterScriptUpdate { }
        public struct ParticleSystemBeginUpdateAll { }
        public struct ScriptRunBehaviourLateUpdate { }
    }

    public struct PostLateUpdate
    {
        public struct PlayerSendFrameStarted { }
        public struct DirectorLateUpdate { }
        public struct ScriptRunDelayedDynamicFrameRate { }
        public struct UpdateAllRenderers { }
        public struct UpdateAllSkinnedMeshes { }
        public struct DirectorRenderImage { }
        public struct PlayerUpdateCanvases { }
        public struct UpdateAudio { }
        public struct PlayerSendFrameComplete { }
        public struct PresentAfterDraw { }
        public struct ProfilerEndFrame { }
    }
}
