/*
 * Gathers client-side timing, movement, input and camera tuning values into one asset that can be
 * created from the editor menu. Most values are stored as FixWrapper and converted with ToFix when
 * their property is read, so callers always receive Fix. The spawn and ability additional-wait
 * durations are stored as Fix directly. Two dialogue event references sit among the numbers and
 * are returned as stored. Nothing here checks ranges or the relation between paired values.
 */
using FixedPointy;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs;

/// <summary>
/// CreateAssetMenu adds an Artemis/ClientOnlyPropertiesData entry to the Assets Create menu, and
/// new assets get that default file name.
/// </summary>
[CreateAssetMenu(fileName = "ClientOnlyPropertiesData", menuName = "Artemis/ClientOnlyPropertiesData")]
public sealed class ClientOnlyPropertiesData : LansaLix.SharedDataLoader.UnityEngine.UnityAsset
{
    /// <summary>
    /// Field defaults apply only to newly created or reset assets; values saved in an existing
    /// asset override them.
    /// </summary>
    [SerializeField]
    private FixWrapper cameraRotationSpeed = new(100f);
    [SerializeField]
    private FixWrapper aiTargetingGridSpacingInUnits = new(0.25f);
    [SerializeField]
    private FixWrapper maxAnimationWaitBeforeCancelDuration = new(5f);
    /// <summary>
    /// Unlike most of its neighbours this is a plain Fix, so its property returns the field without
    /// conversion. It starts at Fix.One.
    /// </summary>
    [SerializeField]
    [Tooltip("After the expected animation duration, plus this number of seconds is reached, an error is logged.")]
    private Fix spawnAnimationAdditionalWaitBeforeCancelDuration = Fix.One;
    [SerializeField]
    [Tooltip("After the expected animation duration (transition in + anim + transition out), plus this number of seconds is reached, an error is logged.")]
    private Fix abilityAnimationAdditionalWaitBeforeCancelDuration = Fix.One;
    /// <summary>
    /// Its default of 12 is the longest of the wait limits here, compared with 5 for animations and
    /// 2 for entity controller creation.
    /// </summary>
    [SerializeField]
    private FixWrapper maxActionWaitForServerBeforeCancelDuration = new(12f);
    [SerializeField]
    private FixWrapper maxWaitForEntityControllerCreatedDuration = new(2f);
    [SerializeField]
    private FixWrapper afterPlayerActionPauseDuration = new(1f);

    [SerializeField]
    private FixWrapper afterPlayerActionMoveRadiusAppearDuration = new(1f);
    [SerializeField]
    private FixWrapper afterPlayerStatusEffectPauseDuration = new(1f);
    /// <summary>
    /// Defaults to 0.25, a quarter of the 1-second pauses around it.
    /// </summary>
    [SerializeField]
    private FixWrapper beforeEnemyTurnStaggeredPauseDuration = new(0.25f);
    [SerializeField]
    private FixWrapper afterEnemyActionPauseDuration = new(1f);
    [SerializeField]
    private FixWrapper defaultEnemyStatusEffectPauseDuration = new(1f);
    [SerializeField]
    private FixWrapper enemyEndTurnStatusEffectPauseDuration = new(1f);
    [SerializeField]
    private FixWrapper afterEndPlayerTurnPauseDuration = new(1f);
    [SerializeField]
    private FixWrapper afterEndEnemyTurnPauseDuration = new(1f);
    [SerializeField]
    private FixWrapper afterAiSetIntentPauseDuration = new(1f);
    [SerializeField]
    private FixWrapper movePathVelocity = new(1f);
    [SerializeField]
    private FixWrapper animationOnDeathDuration = new(1f);
    [SerializeField]
    [Tooltip("The player rotation speed in degrees per second")]
    private FixWrapper playerRotationSpeed = new(720f);
    /// <summary>
    /// With the defaults, a remote player farther than 6 from its expected position teleports
    /// there, one within 0.1 counts as arrived, and in between it moves at speed 0.1.
    /// </summary>
    [SerializeField]
    [Tooltip("The speed a remote player interpolates to its expected position")]
    private FixWrapper moveToExpectedSpeed = new(0.1f);
    [SerializeField]
    [Tooltip("If a remote player is this far from its expected position, it teleports there")]
    private FixWrapper moveToExpectedTeleportDist = new(6f);
    [SerializeField]
    [Tooltip("The distance from its expected position a remote player stops its run animation")]
    private FixWrapper moveToExpectedReachedDestDist = new(0.1f);
    /// <summary>
    /// These are the chatter timing inputs, with a default of 0.25 seconds per character and a
    /// floor of 5 seconds. How the two combine is decided by the caller.
    /// </summary>
    [SerializeField]
    private FixWrapper secondsPerChatterChar = new(0.25f);
    [SerializeField]
    private FixWrapper minSecondsChatter = new(5f);
    /// <summary>
    /// Exposed as HubInitialDialogueEvent, so the property name differs from the field name.
    /// </summary>
    [SerializeField]
    private NpcDialogueEventData initialDialogueEvent;
    [SerializeField]
    private NpcDialogueEventData prologueDialogueEvent;
    /// <summary>
    /// The default interact distance of 3.1 is greater than the 2 used for chatter.
    /// </summary>
    [SerializeField]
    private FixWrapper proximityInteractDistance = new(3.1f);
    [SerializeField]
    private FixWrapper proximityChatterDistance = new(2f);
    /// <summary>
    /// Defaults to 5 seconds, the same as the animation cancel wait.
    /// </summary>
    [SerializeField]
    private FixWrapper timeBeforeClearingAnimationErrorMessagesInSeconds = new(5f);
    [SerializeField]
    private FixWrapper abilityInputQueueTimeout = new(1f);
    /// <summary>
    /// Each input action has a minimum hold threshold and a hold threshold, both defaulting to 0.2.
    /// Separate properties read them, and nothing ties one to the other.
    /// </summary>
    [SerializeField]
    private FixWrapper endTurnMinimumHoldThreshold = new(0.2f);
    [SerializeField]
    private FixWrapper endTurnHoldThreshold = new(0.2f);
    [SerializeField]
    private FixWrapper dropItemMinimumHoldThreshold = new(0.2f);
    [SerializeField]
    private FixWrapper dropItemHoldThreshold = new(0.2f);
    [SerializeField]
    private FixWrapper skipCinematicMinimumHoldThreshold = new(0.2f);
    [SerializeField]
    private FixWrapper skipCinematicHoldThreshold = new(0.2f);
    [SerializeField]
    private FixWrapper maxVirtualReticleDistance = new(17f);
    [SerializeField]
    private FixWrapper gamepadAimDeadzone = new(0.2f);
    
    /// <summary>
    /// Each accessor calls ToFix on every read, and none of them caches the converted value.
    /// </summary>
    public Fix CameraRotationSpeed => cameraRotationSpeed.ToFix();
    public Fix AITargetingGridSpacingInUnits => aiTargetingGridSpacingInUnits.ToFix();
    public Fix MaxAnimationWaitBeforeCancelDuration => maxAnimationWaitBeforeCancelDuration.ToFix();
    public Fix SpawnAnimationAdditionalWaitBeforeCancelDuration => spawnAnimationAdditionalWaitBeforeCancelDuration;
    public Fix AbilityAnimationAdditionalWaitBeforeCancelDuration => abilityAnimationAdditionalWaitBeforeCancelDuration;
    public Fix MaxActionWaitForServerBeforeCancelDuration => maxActionWaitForServerBeforeCancelDuration.ToFix();
    public Fix MaxWaitForEntityControllerCreatedDuration => maxWaitForEntityControllerCreatedDuration.ToFix();
    public Fix AfterPlayerActionPauseDuration => afterPlayerActionPauseDuration.ToFix();
    public Fix AfterPlayerActionMoveRadiusAppearDuration => afterPlayerActionMoveRadiusAppearDuration.ToFix();
    public Fix AfterPlayerStatusEffectPauseDuration => afterPlayerStatusEffectPauseDuration.ToFix();
    public Fix BeforeEnemyTurnStaggeredPauseDuration => beforeEnemyTurnStaggeredPauseDuration.ToFix();
    public Fix AfterEnemyActionPauseDuration => afterEnemyActionPauseDuration.ToFix();
    public Fix DefaultEnemyStatusEffectPauseDuration => defaultEnemyStatusEffectPauseDuration.ToFix();
    /// <summary>
    /// The property name reorders the field's words, so enemyEndTurn becomes EndEnemyTurn.
    /// </summary>
    public Fix EndEnemyTurnStatusEffectPauseDuration => enemyEndTurnStatusEffectPauseDuration.ToFix();
    public Fix AfterEndPlayerTurnPauseDuration => afterEndPlayerTurnPauseDuration.ToFix();
    public Fix AfterEndEnemyTurnPauseDuration => afterEndEnemyTurnPauseDuration.ToFix();
    public Fix AfterAiSetIntentPauseDuration => afterAiSetIntentPauseDuration.ToFix();
    public Fix MovePathVelocity => movePathVelocity.ToFix();
    public Fix AnimationOnDeathDuration => animationOnDeathDuration.ToFix();
    public Fix PlayerRotationSpeed => playerRotationSpeed.ToFix();
    public Fix MoveToExpectedSpeed => moveToExpectedSpeed.ToFix();
    public Fix MoveToExpectedTeleportDist => moveToExpectedTeleportDist.ToFix();
    public Fix MoveToExpectedReachedDestDist => moveToExpectedReachedDestDist.ToFix();
    public Fix SecondsPerChatterChar => secondsPerChatterChar.ToFix();
    public Fix MinSecondsChatter => minSecondsChatter.ToFix();
    public NpcDialogueEventData HubInitialDialogueEvent => initialDialogueEvent;
    public NpcDialogueEventData PrologueDialogueEvent => prologueDialogueEvent;
    public Fix ProximityInteractDistance => proximityInteractDistance.ToFix();
    public Fix ProximityChatterDistance => proximityChatterDistance.ToFix();
    public Fix TimeBeforeClearingAnimationErrorMessagesInSeconds => timeBeforeClearingAnimationErrorMessagesInSeconds.ToFix();
    public Fix AbilityInputQueueTimeout => abilityInputQueueTimeout.ToFix();
    public Fix MaxVirtualReticleDistance => maxVirtualReticleDistance.ToFix();
    public Fix GamepadAimDeadzone => gamepadAimDeadzone.ToFix();
    public Fix EndTurnMinimumHoldThreshold => endTurnMinimumHoldThreshold.ToFix();
    public Fix EndTurnHoldThreshold => endTurnHoldThreshold.ToFix();
    public Fix DropItemMinimumHoldThreshold => dropItemMinimumHoldThreshold.ToFix();
    public Fix DropItemHoldThreshold => dropItemHoldThreshold.ToFix();
    public Fix SkipCinematicMinimumHoldThreshold => skipCinematicMinimumHoldThreshold.ToFix();
    public Fix SkipCinematicHoldThreshold => skipCinematicHoldThreshold.ToFix();
}
