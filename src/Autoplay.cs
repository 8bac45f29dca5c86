/*
 * Defines the base type for per-frame autoplay steps and the serializable settings that drive
 * autoplay. AutoplayConfig holds the autoplay type, heartbeat and ping timings, a nested
 * load-testing group and a nested hub-profiling group. Most of its capitalized properties return
 * the stored field but fall back to the class default when the field is exactly 0, so a zeroed
 * field in serialized data still yields a usable value. PostDeserialize must run after loading and
 * before any copy, because CopyTo writes into the nested groups rather than replacing them.
 * AutoplayConfigOld is the older flat layout, and the AutoplayConfig constructor that takes one
 * moves its load-testing fields into the nested group.
 */
using System;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// One step of autoplay. The system updates its root action every frame; an action that holds
    /// others updates them in turn.
    /// </summary>
    public abstract class AutoplayAction
    {
        /// <summary>
        /// Protected, so only derived actions can be created.
        /// </summary>
        protected AutoplayAction() { }

        /// <summary>
        /// Runs one frame of the action and returns true once it is done.
        /// </summary>
        public abstract bool Update(AutoplaySystem.Components comps);

        /// <summary>
        /// Called when the game enters a new state, so an action can drop steps that belonged to
        /// the state it left.
        /// </summary>
        public virtual void OnEnterState(AutoplaySystem.Components comps, GameState gameState) { }

        /// <summary>
        /// The default description is the concrete class name, for example "AutoplayActionNone";
        /// subclasses can override it to report their progress.
        /// </summary>
        public virtual string GetStateDesc() { return GetType().Name; }
    }

    /// <summary>
    /// Reports completion on its first Update, so it acts as an empty step.
    /// </summary>
    public class AutoplayActionNone : AutoplayAction
    {
        public override bool Update(AutoplaySystem.Components comps) { return true; }
    }

    [Serializable]
    public sealed class AutoplayConfig
    {
        /// <summary>
        /// Built with the field initializers and used only as the source of fallback values for the
        /// fixed-up properties; nothing in this class writes to it.
        /// </summary>
        private static AutoplayConfig defaultValues = new AutoplayConfig();

        public AutoplayType autoplayType;

        /// <summary>
        /// Raw serialized value; the property below maps 0 to 120.
        /// </summary>
        public float heartbeatExpectedWithinTimeSecs = 120f;
        public float HeartbeatExpectedWithinTimeSecs => FixupValue(heartbeatExpectedWithinTimeSecs, defaultValues.heartbeatExpectedWithinTimeSecs);

        /// <summary>
        /// Raw value; the property maps 0 to 30.
        /// </summary>
        public float pingBackendFrequencySecs = 30f;
        public float PingBackendFrequencySecs => FixupValue(pingBackendFrequencySecs, defaultValues.pingBackendFrequencySecs);

        /// <summary>
        /// The initializer gives a fresh config a group to write into, but deserialized data can
        /// replace it with null until PostDeserialize runs.
        /// </summary>
        public BackendLoadTesting backendLoadTestingConfig = new BackendLoadTesting();

        public HubProfiling hubProfiling = new HubProfiling();

        public AutoplayConfig()
        {
        }

        /// <summary>
        /// Any type other than None counts as autoplay.
        /// </summary>
        public bool IsAutoplay()
        {
            return autoplayType != AutoplayType.None;
        }

        /// <summary>
        /// Replaces null nested groups with default instances. Without this, CopyTo and anything
        /// that reads the groups would throw a NullReferenceException.
        /// </summary>
        public void PostDeserialize()
        {
            backendLoadTestingConfig = backendLoadTestingConfig ?? new BackendLoadTesting();
            hubProfiling = hubProfiling ?? new HubProfiling();
        }

        /// <summary>
        /// Produces a deep copy: the nested groups are copied field by field into the new
        /// instance's own groups, so later edits to the copy do not reach this config.
        /// </summary>
        public AutoplayConfig Copy()
        {
            return CopyTo(new AutoplayConfig());
        }

        /// <summary>
        /// Copies raw fields rather than fixed-up values, so a stored 0 stays 0 in the target. Both
        /// this config's groups and the target's groups must be non-null, because the groups are
        /// filled in place and are not reassigned.
        /// </summary>
        public AutoplayConfig CopyTo(AutoplayConfig copyTo)
        {
            copyTo.autoplayType = autoplayType;
            copyTo.heartbeatExpectedWithinTimeSecs = heartbeatExpectedWithinTimeSecs;
            copyTo.pingBackendFrequencySecs = pingBackendFrequencySecs;

            backendLoadTestingConfig.CopyTo(copyTo.backendLoadTestingConfig);
            hubProfiling.CopyTo(copyTo.hubProfiling);

            return copyTo;
        }

        /// <summary>
        /// Top-level timings carry over as stored, including zeros, and the flat load-testing
        /// fields move into the nested group created by the field initializer. hubProfiling keeps
        /// its all-false defaults because the old layout has no such settings.
        /// </summary>
        public AutoplayConfig(AutoplayConfigOld configOld)
        {
            autoplayType = configOld.autoplayType;

            heartbeatExpectedWithinTimeSecs = configOld.heartbeatExpectedWithinTimeSecs;
            pingBackendFrequencySecs = configOld.pingBackendFrequencySecs;

            backendLoadTestingConfig.chatFreqencySecsMin = configOld.chatFreqencySecsMin;
            backendLoadTestingConfig.chatFreqencySecsMax = configOld.chatFreqencySecsMax;
            backendLoadTestingConfig.enterRunTimeSecsMin = configOld.enterRunTimeSecsMin;
            backendLoadTestingConfig.enterRunTimeSecsMax = configOld.enterRunTimeSecsMax;
            backendLoadTestingConfig.chanceToLogOutInsteadOfEnteringRun = configOld.chanceToLogOutInsteadOfEnteringRun;
            backendLoadTestingConfig.abandonRunTimeSecsMin = configOld.abandonRunTimeSecsMin;
            backendLoadTestingConfig.abandonRunTimeSecsMax = configOld.abandonRunTimeSecsMax;
            backendLoadTestingConfig.chanceToLogOutInsteadOfAbandoningRun = configOld.chanceToLogOutInsteadOfAbandoningRun;
            backendLoadTestingConfig.leaveLoginQueueTimeSecs = configOld.leaveLoginQueueTimeSecs;
            backendLoadTestingConfig.chanceToLeaveLoginQueue = configOld.chanceToLeaveLoginQueue;
        }

        /// <summary>
        /// Only exactly 0 counts as unset. FixupValue(0, 30) gives 30, while FixupValue(-5, 30)
        /// gives -5 and FixupValue(0.001f, 30) gives 0.001.
        /// </summary>
        private static float FixupValue(float value, float defaultValue)
        {
            return value != 0 ? value : defaultValue;
        }

        [Serializable]
        public sealed class BackendLoadTesting
        {
            /// <summary>
            /// A separate default instance for this group, used the same way as the outer
            /// defaultValues.
            /// </summary>
            private static BackendLoadTesting defaultValues = new BackendLoadTesting();

            public float chatFreqencySecsMin = 4f;
            public float ChatFreqencySecsMin => FixupValue(chatFreqencySecsMin, defaultValues.chatFreqencySecsMin);

            public float chatFreqencySecsMax = 6f;
            public float ChatFreqencySecsMax => FixupValue(chatFreqencySecsMax, defaultValues.chatFreqencySecsMax);

            public float enterRunTimeSecsMin = 10f;
            public float EnterRunTimeSecsMin => FixupValue(enterRunTimeSecsMin, defaultValues.enterRunTimeSecsMin);

            public float enterRunTimeSecsMax = 20f;
            public float EnterRunTimeSecsMax => FixupValue(enterRunTimeSecsMax, defaultValues.enterRunTimeSecsMax);

            /// <summary>
            /// The property maps 0 to 0.2, so setting this chance to 0 does not turn it off. The
            /// old layout returns the same setting as stored.
            /// </summary>
            public float chanceToLogOutInsteadOfEnteringRun = 0.2f;
            public float ChanceToLogOutInsteadOfEnteringRun => FixupValue(chanceToLogOutInsteadOfEnteringRun, defaultValues.chanceToLogOutInsteadOfEnteringRun);

            public float abandonRunTimeSecsMin = 10f;
            public float AbandonRunTimeSecsMin => FixupValue(abandonRunTimeSecsMin, defaultValues.abandonRunTimeSecsMin);

            public float abandonRunTimeSecsMax = 20f;
            public float AbandonRunTimeSecsMax => FixupValue(abandonRunTimeSecsMax, defaultValues.abandonRunTimeSecsMax);

            /// <summary>
            /// Also maps 0 to 0.2, like the entering-run chance.
            /// </summary>
            public float chanceToLogOutInsteadOfAbandoningRun = 0.2f;
            public float ChanceToLogOutInsteadOfAbandoningRun => FixupValue(chanceToLogOutInsteadOfAbandoningRun, defaultValues.chanceToLogOutInsteadOfAbandoningRun);

            public float leaveLoginQueueTimeSecs = 20f;
            public float LeaveLoginQueueTimeSecs => FixupValue(leaveLoginQueueTimeSecs, defaultValues.leaveLoginQueueTimeSecs);

            public float chanceToLeaveLoginQueue = 0.1f;
            /// <summary>
            /// Returned as stored with no fallback, so a 0 here means the chance is really 0 rather
            /// than 0.1.
            /// </summary>
            public float ChanceToLeaveLoginQueue => chanceToLeaveLoginQueue;

            /// <summary>
            /// Fills an existing instance and returns it, which lets the outer CopyTo call it on
            /// the target's own group.
            /// </summary>
            public BackendLoadTesting CopyTo(BackendLoadTesting copyTo)
            {
                copyTo.chatFreqencySecsMin = chatFreqencySecsMin;
                copyTo.chatFreqencySecsMax = chatFreqencySecsMax;
                copyTo.enterRunTimeSecsMin = enterRunTimeSecsMin;
                copyTo.enterRunTimeSecsMax = enterRunTimeSecsMax;
                copyTo.chanceToLogOutInsteadOfEnteringRun = chanceToLogOutInsteadOfEnteringRun;
                copyTo.abandonRunTimeSecsMin = abandonRunTimeSecsMin;
                copyTo.abandonRunTimeSecsMax = abandonRunTimeSecsMax;
                copyTo.chanceToLogOutInsteadOfAbandoningRun = chanceToLogOutInsteadOfAbandoningRun;
                copyTo.leaveLoginQueueTimeSecs = leaveLoginQueueTimeSecs;
                copyTo.chanceToLeaveLoginQueue = chanceToLeaveLoginQueue;
                return copyTo;
            }
        }

        /// <summary>
        /// Plain flags with no fixup, since false is both the default and a meaningful setting.
        /// </summary>
        [Serializable]
        public sealed class HubProfiling
        {
            public bool changeClass;
            public bool changeCosmetic;
            public bool changeCustomization;
            public bool logInAndOut;

            public HubProfiling CopyTo(HubProfiling copyTo)
            {
                copyTo.changeClass = changeClass;
                copyTo.changeCosmetic = changeCosmetic;
                copyTo.changeCustomization = changeCustomization;
                copyTo.logInAndOut = logInAndOut;
                return copyTo;
            }
        }
    }

    // This schema is deprecated, instead use the AutoplayConfig schema.
    [Serializable]
    public sealed class AutoplayConfigOld
    {
        /// <summary>
        /// Default instance that feeds the fallbacks of the fixed-up properties below.
        /// </summary>
        private static AutoplayConfigOld defaultValues = new AutoplayConfigOld();

        public AutoplayType autoplayType;

        public float heartbeatExpectedWithinTimeSecs = 120f;
        public float HeartbeatExpectedWithinTimeSecs => FixupValue(heartbeatExpectedWithinTimeSecs, defaultValues.heartbeatExpectedWithinTimeSecs);

        public float pingBackendFrequencySecs = 30f;
        public float PingBackendFrequencySecs => FixupValue(pingBackendFrequencySecs, defaultValues.pingBackendFrequencySecs);

        public float chatFreqencySecsMin = 4f;
        public float ChatFreqencySecsMin => FixupValue(chatFreqencySecsMin, defaultValues.chatFreqencySecsMin);

        public float chatFreqencySecsMax = 6f;
        public float ChatFreqencySecsMax => FixupValue(chatFreqencySecsMax, defaultValues.chatFreqencySecsMax);

        public float enterRunTimeSecsMin = 10f;
        public float EnterRunTimeSecsMin => FixupValue(enterRunTimeSecsMin, defaultValues.enterRunTimeSecsMin);

        public float enterRunTimeSecsMax = 20f;
        public float EnterRunTimeSecsMax => FixupValue(enterRunTimeSecsMax, defaultValues.enterRunTimeSecsMax);

        public float chanceToLogOutInsteadOfEnteringRun = 0.2f;
        /// <summary>
        /// Unlike AutoplayConfig.BackendLoadTesting, this returns the stored value, so 0 stays 0
        /// and is not replaced with 0.2.
        /// </summary>
        public float ChanceToLogOutInsteadOfEnteringRun => chanceToLogOutInsteadOfEnteringRun;

        public float abandonRunTimeSecsMin = 10f;
        public float AbandonRunTimeSecsMin => FixupValue(abandonRunTimeSecsMin, defaultValues.abandonRunTimeSecsMin);

        public float abandonRunTimeSecsMax = 20f;
        public float AbandonRunTimeSecsMax => FixupValue(abandonRunTimeSecsMax, defaultValues.abandonRunTimeSecsMax);

        public float chanceToLogOutInsteadOfAbandoningRun = 0.2f;
        /// <summary>
        /// Returned as stored, like the entering-run chance above.
        /// </summary>
        public float ChanceToLogOutInsteadOfAbandoningRun => chanceToLogOutInsteadOfAbandoningRun;

        public float leaveLoginQueueTimeSecs = 20f;
        public float LeaveLoginQueueTimeSecs => FixupValue(leaveLoginQueueTimeSecs, defaultValues.leaveLoginQueueTimeSecs);

        public float chanceToLeaveLoginQueue = 0.1f;
        public float ChanceToLeaveLoginQueue => chanceToLeaveLoginQueue;

        public bool IsAutoplay()
        {
            return autoplayType != AutoplayType.None;
        }

        public AutoplayConfigOld Copy()
        {
            return CopyTo(new AutoplayConfigOld());
        }

        /// <summary>
        /// Copies every raw field with no fixup, so the target's properties apply the same
        /// fallbacks as this instance.
        /// </summary>
        public AutoplayConfigOld CopyTo(AutoplayConfigOld copyTo)
        {
            copyTo.autoplayType = autoplayType;
            copyTo.heartbeatExpectedWithinTimeSecs = heartbeatExpectedWithinTimeSecs;
            copyTo.pingBackendFrequencySecs = pingBackendFrequencySecs;
            copyTo.chatFreqencySecsMin = chatFreqencySecsMin;
            copyTo.chatFreqencySecsMax = chatFreqencySecsMax;
            copyTo.enterRunTimeSecsMin = enterRunTimeSecsMin;
            copyTo.enterRunTimeSecsMax = enterRunTimeSecsMax;
            copyTo.chanceToLogOutInsteadOfEnteringRun = chanceToLogOutInsteadOfEnteringRun;
            copyTo.abandonRunTimeSecsMin = abandonRunTimeSecsMin;
            copyTo.abandonRunTimeSecsMax = abandonRunTimeSecsMax;
            copyTo.chanceToLogOutInsteadOfAbandoningRun = chanceToLogOutInsteadOfAbandoningRun;
            copyTo.leaveLoginQueueTimeSecs = leaveLoginQueueTimeSecs;
            copyTo.chanceToLeaveLoginQueue = chanceToLeaveLoginQueue;
            return copyTo;
        }

        /// <summary>
        /// Same rule as AutoplayConfig.FixupValue: only exactly 0 is replaced by the default.
        /// </summary>
        private float FixupValue(float value, float defaultValue)
        {
            return value != 0 ? value : defaultValue;
        }
    }
}
