/*
 * Collects client-side tuning values into one ScriptableObject asset that can be created from the
 * Unity create-asset menu. It covers camera and player rotation speeds, animation and server wait
 * timeouts, pauses between turn steps, remote player smoothing, NPC chatter timing, proximity
 * distances, input hold thresholds, aim settings and two dialogue events. Most values are stored
 * as FixWrapper fields and converted through ToFix on every read, so callers only ever receive
 * FixedPointy.Fix numbers. Two additional-wait fields are stored directly as Fix and returned
 * unchanged, and the two dialogue events are plain asset references.
 */
using UnityEngine;

namespace LansaLix.Ares
{
    [CreateAssetMenu(fileName = "ClientOnlyPropertiesData", menuName = "Artemis/ClientOnlyPropertiesData")]
    public sealed class ClientOnlyPropertiesData : ScriptableObject
    {
        #region Graphics
        /// <summary>
        /// Starts at 100; like the other FixWrapper fields, it is converted to Fix only when its
        /// getter is read.
        /// </summary>
        [SerializeField]
        private FixWrapper cameraRotationSpeed = new FixWrapper(100f);
        #endregion

        /// <summary>
        /// Starts at 0.25 units and is exposed as AITargetingGridSpacingInUnits.
        /// </summary>
        [SerializeField]
        private FixWrapper aiTargetingGridSpacingInUnits = new FixWrapper(0.25f);

        #region Animations

        /// <summary>
        /// Starts at 5 seconds, longer than the 1-second additional waits below that apply to spawn
        /// and ability animations.
        /// </summary>
        [SerializeField]
        private FixWrapper maxAnimationWaitBeforeCancelDuration = new FixWrapper(5.0f);
        /// <summary>
        /// Unlike its neighbours, this field is stored as a raw Fix rather than a FixWrapper, so
        /// its getter returns it without calling ToFix. It starts at Fix.One, which is one second.
        /// </summary>
        [Tooltip("After the expected animation duration, plus this number of seconds is reached, an error is logged.")]
        [SerializeField]
        private FixedPointy.Fix spawnAnimationAdditionalWaitBeforeCancelDuration = FixedPointy.Fix.One;
        /// <summary>
        /// Also stored as a raw Fix that starts at Fix.One. Per the tooltip, the expected duration
        /// includes the transition in, the animation and the transition out before this extra
        /// second is added.
        /// </summary>
        [Tooltip("After the expected animation duration (transition in + anim + transition out), plus this number of seconds is reached, an error is logged.")]
        [SerializeField]
        private FixedPointy.Fix abilityAnimationAdditionalWaitBeforeCancelDuration = FixedPointy.Fix.One;
        /// <summary>
        /// Starts at 12 seconds, the largest default among the wait and cancel durations in this
        /// group.
        /// </summary>
        [SerializeField]
        private FixWrapper maxActionWaitForServerBeforeCancelDuration = new FixWrapper(12.0f);
        /// <summary>
        /// Starts at 2 seconds.
        /// </summary>
        [SerializeField]
        private FixWrapper maxWaitForEntityControllerCreatedDuration = new FixWrapper(2.0f);

        #endregion

        #region Turn Transitions

        /// <summary>
        /// Every turn transition pause starts at 1 second except
        /// beforeEnemyTurnStaggeredPauseDuration, which starts at 0.25. Each pause is read
        /// independently through its own getter below.
        /// </summary>
        [SerializeField]
        private FixWrapper afterPlayerActionPauseDuration = new FixWrapper(1f);
        [SerializeField]
        private FixWrapper afterPlayerActionMoveRadiusAppearDuration = new FixWrapper(1f);
        [SerializeField]
        private FixWrapper afterPlayerStatusEffectPauseDuration = new FixWrapper(1f);
        [SerializeField]
        private FixWrapper beforeEnemyTurnStaggeredPauseDuration = new FixWrapper(0.25f);
        [SerializeField]
        private FixWrapper afterEnemyActionPauseDuration = new FixWrapper(1f);
        [SerializeField]
        private FixWrapper defaultEnemyStatusEffectPauseDuration = new FixWrapper(1f);
        /// <summary>
        /// Its getter is named EndEnemyTurnStatusEffectPauseDuration, with the words in a different
        /// order from this field's name, so search by the getter name when tracing its use.
        /// </summary>
        [SerializeField]
        private FixWrapper enemyEndTurnStatusEffectPauseDuration = new FixWrapper(1f);
        [SerializeField]
        private FixWrapper afterEndPlayerTurnPauseDuration = new FixWrapper(1f);
        [SerializeField]
        private FixWrapper afterEndEnemyTurnPauseDuration = new FixWrapper(1f);
        [SerializeField]
        private FixWrapper afterAiSetIntentPauseDuration = new FixWrapper(1f);
        #endregion

        #region Performance Taps
        /// <summary>
        /// Both performance values start at 1.
        /// </summary>
        [SerializeField]
        private FixWrapper movePathVelocity = new FixWrapper(1f);
        [SerializeField]
        private FixWrapper animationOnDeathDuration = new FixWrapper(1f);
        #endregion

        #region Rotation
        /// <summary>
        /// At the default of 720 degrees per second, the player turns through two full circles each
        /// second (720 / 360 = 2).
        /// </summary>
        [SerializeField, Tooltip("The player rotation speed in degrees per second")]
        private FixWrapper playerRotationSpeed = new FixWrapper(720f);
        #endregion

        #region MoveToExpected
        [Tooltip("The speed a remote player interpolates to its expected position")]
        [SerializeField]
        private FixWrapper moveToExpectedSpeed = new FixWrapper(0.1f);
        /// <summary>
        /// The teleport distance starts at 6 units, sixty times the 0.1-unit default for both the
        /// interpolation speed and the reached-destination distance.
        /// </summary>
        [Tooltip("If a remote player is this far from its expected position, it teleports there")]
        [SerializeField]
        private FixWrapper moveToExpectedTeleportDist = new FixWrapper(6f);
        [Tooltip("The distance from its expected position a remote player stops its run animation")]
        [SerializeField]
        private FixWrapper moveToExpectedReachedDestDist = new FixWrapper(0.1f);
        #endregion

        #region NPC chatter bubble
        /// <summary>
        /// Chatter timing starts at 0.25 seconds per character, with a separate minimum of 5
        /// seconds. The two values are exposed as separate getters and are not combined here.
        /// </summary>
        [SerializeField]
        private FixWrapper secondsPerChatterChar = new FixWrapper(0.25f);
        [SerializeField]
        private FixWrapper minSecondsChatter = new FixWrapper(5f);
        #endregion

        /// <summary>
        /// The interact distance starts at 3.1 units, farther than the 2-unit chatter distance that
        /// follows.
        /// </summary>
        [SerializeField]
        private FixWrapper proximityInteractDistance = new FixWrapper(3.1f);
        [SerializeField]
        private FixWrapper proximityChatterDistance = new FixWrapper(2f);
        [SerializeField]
        private FixWrapper timeBeforeClearingAnimationErrorMessagesInSeconds = new FixWrapper(5.0f);
        /// <summary>
        /// Starts at 1 second.
        /// </summary>
        [SerializeField]
        private FixWrapper abilityInputQueueTimeout = new FixWrapper(1f);

        /// <summary>
        /// Exposed as HubInitialDialogueEvent, a getter name that differs from this field's name.
        /// </summary>
        [SerializeField]
        private NpcDialogueEventData initialDialogueEvent;

        [SerializeField]
        private NpcDialogueEventData prologueDialogueEvent;

        #region Input Hold Deadzones
        /// <summary>
        /// Each hold action (end turn, drop item, skip cinematic) has a minimum and a full
        /// threshold, and all six start at 0.2. Each value is read independently through its own
        /// getter.
        /// </summary>
        [SerializeField]
        private FixWrapper endTurnMinimumHoldThreshold = new FixWrapper(0.2f);
        [SerializeField]
        private FixWrapper endTurnHoldThreshold = new FixWrapper(0.2f);
        [SerializeField]
        private FixWrapper dropItemMinimumHoldThreshold = new FixWrapper(0.2f);
        [SerializeField]
        private FixWrapper dropItemHoldThreshold = new FixWrapper(0.2f);
        [SerializeField]
        private FixWrapper skipCinematicMinimumHoldThreshold = new FixWrapper(0.2f);
        [SerializeField]
        private FixWrapper skipCinematicHoldThreshold = new FixWrapper(0.2f);
        #endregion

        /// <summary>
        /// Starts at 17 units.
        /// </summary>
        [SerializeField]
        private FixWrapper maxVirtualReticleDistance = new FixWrapper(17f);

        /// <summary>
        /// Starts at 0.2.
        /// </summary>
        [SerializeField]
        private FixWrapper gamepadAimDeadzone = new FixWrapper(0.2f);

        /// <summary>
        /// Each FixWrapper getter calls ToFix on every read instead of caching the result, so an
        /// inspector edit is picked up on the next read.
        /// </summary>
        public FixedPointy.Fix CameraRotationSpeed => this.cameraRotationSpeed.ToFix();
        public FixedPointy.Fix AITargetingGridSpacingInUnits => this.aiTargetingGridSpacingInUnits.ToFix();

        public FixedPointy.Fix MaxAnimationWaitBeforeCancelDuration => this.maxAnimationWaitBeforeCancelDuration.ToFix();
        /// <summary>
        /// These two return their Fix fields as stored, because those fields are not wrapped.
        /// </summary>
        public FixedPointy.Fix SpawnAnimationAdditionalWaitBeforeCancelDuration => this.spawnAnimationAdditionalWaitBeforeCancelDuration;
        public FixedPointy.Fix AbilityAnimationAdditionalWaitBeforeCancelDuration => this.abilityAnimationAdditionalWaitBeforeCancelDuration;
        public FixedPointy.Fix MaxActionWaitForServerBeforeCancelDuration => this.maxActionWaitForServerBeforeCancelDuration.ToFix();
        public FixedPointy.Fix MaxWaitForEntityControllerCreatedDuration => this.maxWaitForEntityControllerCreatedDuration.ToFix();

        public FixedPointy.Fix AfterPlayerActionPauseDuration => this.afterPlayerActionPauseDuration.ToFix();
        public FixedPointy.Fix AfterPlayerActionMoveRadiusAppearDuration => this.afterPlayerActionMoveRadiusAppearDuration.ToFix();
        public FixedPointy.Fix AfterPlayerStatusEffectPauseDuration => this.afterPlayerStatusEffectPauseDuration.ToFix();
        public FixedPointy.Fix BeforeEnemyTurnStaggeredPauseDuration => this.beforeEnemyTurnStaggeredPauseDuration.ToFix();
        public FixedPointy.Fix AfterEnemyActionPauseDuration => this.afterEnemyActionPauseDuration.ToFix();
        public FixedPointy.Fix DefaultEnemyStatusEffectPauseDuration => this.defaultEnemyStatusEffectPauseDuration.ToFix();
        public FixedPointy.Fix EndEnemyTurnStatusEffectPauseDuration => this.enemyEndTurnStatusEffectPauseDuration.ToFix();
        public FixedPointy.Fix AfterEndPlayerTurnPauseDuration => this.afterEndPlayerTurnPauseDuration.ToFix();
        public FixedPointy.Fix AfterEndEnemyTurnPauseDuration => this.afterEndEnemyTurnPauseDuration.ToFix();
        public FixedPointy.Fix AfterAiSetIntentPauseDuration => afterAiSetIntentPauseDuration.ToFix();

        public FixedPointy.Fix MovePathVelocity => this.movePathVelocity.ToFix();
        public FixedPointy.Fix AnimationOnDeathDuration => this.animationOnDeathDuration.ToFix();

        public FixedPointy.Fix PlayerRotationSpeed => this.playerRotationSpeed.ToFix();

        public FixedPointy.Fix MoveToExpectedSpeed => this.moveToExpectedSpeed.ToFix();
        public FixedPointy.Fix MoveToExpectedTeleportDist => this.moveToExpectedTeleportDist.ToFix();
        public FixedPointy.Fix MoveToExpectedReachedDestDist => this.moveToExpectedReachedDestDist.ToFix();

        public FixedPointy.Fix SecondsPerChatterChar => this.secondsPerChatterChar.ToFix();
        public FixedPointy.Fix MinSecondsChatter => this.minSecondsChatter.ToFix();

        /// <summary>
        /// Maps to the initialDialogueEvent field, under a name that adds "Hub".
        /// </summary>
        public NpcDialogueEventData HubInitialDialogueEvent => this.initialDialogueEvent;

        public NpcDialogueEventData PrologueDialogueEvent => this.prologueDialogueEvent;

        public FixedPointy.Fix ProximityInteractDistance => this.proximityInteractDistance.ToFix();

        public FixedPointy.Fix ProximityChatterDistance => this.proximityChatterDistance.ToFix();

        public FixedPointy.Fix TimeBeforeClearingAnimationErrorMessagesInSeconds => this.timeBeforeClearingAnimationErrorMessagesInSeconds.ToFix();

        public FixedPointy.Fix AbilityInputQueueTimeout => this.abilityInputQueueTimeout.ToFix();
        public FixedPointy.Fix MaxVirtualReticleDistance => this.maxVirtualReticleDistance.ToFix();
        public FixedPointy.Fix GamepadAimDeadzone => this.gamepadAimDeadzone.ToFix();
        /// <summary>
        /// The hold threshold getters come in minimum and full pairs that match the six serialized
        /// fields above.
        /// </summary>
        public FixedPointy.Fix EndTurnMinimumHoldThreshold => this.endTurnMinimumHoldThreshold.ToFix();
        public FixedPointy.Fix EndTurnHoldThreshold => this.endTurnHoldThreshold.ToFix();
        public FixedPointy.Fix DropItemMinimumHoldThreshold => this.dropItemMinimumHoldThreshold.ToFix();
        public FixedPointy.Fix DropItemHoldThreshold => this.dropItemHoldThreshold.ToFix();
        public FixedPointy.Fix SkipCinematicMinimumHoldThreshold => this.skipCinematicMinimumHoldThreshold.ToFix();
        public FixedPointy.Fix SkipCinematicHoldThreshold => this.skipCinematicHoldThreshold.ToFix();
    }
}
