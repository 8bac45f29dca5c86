/*
 * Holds the game's global tuning values and references to other data assets in a single Unity
 * ScriptableObject asset. Values are entered in the inspector, serialized into the asset, and read
 * back through getters and expression-bodied properties; there are no setters. Numeric tuning is
 * stored either as FixWrapper fields, which are converted with ToFix on every read, or as raw
 * FixedPointy Fix, FixVec2 and int fields, which are returned as stored. Other assets are held
 * either as direct references or as GUID strings that callers must resolve themselves. The only
 * member with real logic is IsGrinderEasterEgg, a linear membership test over one of those GUID
 * lists.
 */
using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares.WorldGen;
using UnityEngine;
using UnityEngine.Serialization;

namespace LansaLix.Ares
{
  /// <summary>
  /// CreateAssetMenu adds an Artemis/GlobalGameData entry to the editor's Create menu, and new
  /// assets are named GlobalGameData. The initializers below only seed a freshly created asset.
  /// After that, the values saved in the asset win over these defaults, so editing a default here
  /// does not change assets that already exist.
  /// </summary>
  [CreateAssetMenu(fileName = "GlobalGameData", menuName = "Artemis/GlobalGameData")]
  public sealed class GlobalGameData : ScriptableObject
  {
    /// <summary>
    /// Header only groups fields in the inspector. This group runs down to the grinder GUIDs, with
    /// the Turn Pickup Data and End Combat Sequencing headers further down starting subgroups
    /// inside it.
    /// </summary>
    [Header("Shared client-server properties")]
    [SerializeField] private FixWrapper playerNonCombatSpeed = new FixWrapper((FixedPointy.Fix)9);
    [SerializeField] private FixWrapper playerCombatSpeed = new FixWrapper((FixedPointy.Fix)9);
    /// <summary>
    /// Fix.Ratio(3, 1) is three over one, so both the currency and health pod collect radii start
    /// at 3.
    /// </summary>
    [SerializeField] private FixWrapper playerCurrencyCollectRadius = new FixWrapper(FixedPointy.Fix.Ratio(3, 1));
    [SerializeField] private FixWrapper playerHealthPodCollectRadius = new FixWrapper(FixedPointy.Fix.Ratio(3, 1));
    /// <summary>
    /// This timer is seeded from the plain int 5 rather than a Fix or float, and it is read back
    /// through ToFix like the other FixWrapper fields.
    /// </summary>
    [SerializeField] private FixWrapper playerEnterCombatTimerDuration = new FixWrapper(5);
    [SerializeField] private List<PurchasableStatusEffectEntryData> playerPurchasableStatusEffects = new();
    [SerializeField] private EquipmentTypeToReservedAbilitySlotIndexMapData equipmentTypeToReservedAbilitySlotIndexMap = new();
    [SerializeField] private EnemyBalanceData enemyBalanceData;
    [SerializeField] private int layerSuffixesStartBeingAdded;
    [SerializeField, AssertNotNull] private PartySpawnPositionsData partySpawnPositionsData;
    /// <summary>
    /// With the defaults, the front plane sits at 0 and the rear plane at -0.5. The left and right
    /// flank planes mirror each other at -0.25 and 0.25. Nothing in this class checks that ordering
    /// once the values are edited.
    /// </summary>
    [SerializeField] private FixWrapper enemyFormationFrontPlane = new FixWrapper(0);
    [SerializeField] private FixWrapper enemyFormationRearPlane = new FixWrapper(-0.5f);
    [SerializeField] private FixWrapper enemyFormationLeftFlankPlane = new FixWrapper(-0.25f);
    [SerializeField] private FixWrapper enemyFormationRightFlankPlane = new FixWrapper(0.25f);
    /// <summary>
    /// Patrol delay bounds default to 1.5 and 3. Each is returned on its own, and nothing here
    /// keeps the min below the max.
    /// </summary>
    [SerializeField] private FixWrapper enemyPatrolMinTimeBetween = new FixWrapper(1.5f);
    [SerializeField] private FixWrapper enemyPatrolMaxTimeBetween = new FixWrapper(3);
    /// <summary>
    /// Reinforcement edge distances default to 1 and 4. As with the other min/max pairs, no
    /// ordering check happens here.
    /// </summary>
    [SerializeField] private FixWrapper enemyReinforcementMinDistFromEdge = new FixWrapper(1);
    [SerializeField] private FixWrapper enemyReinforcementMaxDistFromEdge = new FixWrapper(4);
    /// <summary>
    /// The value is handed out through GetEnemySpawnWaveWhenPrevWavePercent as a Fix. It is not
    /// clamped to the tooltip's range anywhere in this class.
    /// </summary>
    [SerializeField, Tooltip("An enemy wave will spawn when this percent of the previous wave has been killed. Value is 0-1.")]
    private FixWrapper enemySpawnWaveWhenPrevWavePercent = new FixWrapper(0.8f);
    [SerializeField] private FixWrapper interactionDistance = new FixWrapper(2);
    /// <summary>
    /// Interaction distance (default 2) and this inset (default 0.15) are returned by separate
    /// getters. Any combining of the two is left to the caller.
    /// </summary>
    [SerializeField, Tooltip("When the player clicks an entity to move to it, how far inside the Interaction Distance should it go.")]
    private FixWrapper clickMoveDistInsideInteractionDistance = new FixWrapper(0.15f);
    /// <summary>
    /// The pickup and loot activation distances are raw Fix fields built from the float 2f, not
    /// FixWrappers. Their getters return the stored value with no ToFix step.
    /// </summary>
    [SerializeField] private FixedPointy.Fix pickupActivationDistance = new FixedPointy.Fix(2f);
    [SerializeField] private FixedPointy.Fix lootActivationDistance = new FixedPointy.Fix(2f);
    /// <summary>
    /// The default loot collision is built from CollisionType.Object and CollisionShape.Capsule
    /// plus the numbers 0.35 and 0.8. GetDefaultLootCollisionData returns this field as is.
    /// </summary>
    [SerializeField] private CollisionData defaultLootCollisionData = new CollisionData(CollisionType.Object, CollisionShape.Capsule, 0.35f, 0.8f);
    /// <summary>
    /// Like the other Range fields here, this one defaults to Zero through One until it is edited
    /// in the asset.
    /// </summary>
    [SerializeField, Tooltip("This determines how far away interactables spawn from the combat center")]
    private Range rewardSpawningRadiusMinMax = new Range(FixedPointy.Fix.Zero, FixedPointy.Fix.One);
    /// <summary>
    /// Both reward spawn-location lists start empty. They are exposed as List rather than
    /// IReadOnlyList, so any caller can add or remove entries on the asset's own list, and every
    /// later reader sees the change.
    /// </summary>
    [SerializeField, Tooltip("Arc-distance coordinates for rewards")]
    private List<FixedPointy.FixVec2> endCombatRewardsSpawnLocations = new List<FixedPointy.FixVec2>();
    [SerializeField, Tooltip("Arc-distance coordinates for rewards")]
    private List<FixedPointy.FixVec2> endCombatInteractableSpawnLocations = new List<FixedPointy.FixVec2>();
    [SerializeField, Tooltip("This determines how far away loot items spawn from a loot chest")]
    private Range lootSpawningRadiusMinMax = new Range(FixedPointy.Fix.Zero, FixedPointy.Fix.One);
    [SerializeField, Tooltip("This determines the radial arc within which loot will spawn from an interactable")]
    private Range interactableLootSpawningArcMinMax = new Range(FixedPointy.Fix.Zero, FixedPointy.Fix.One);
    /// <summary>
    /// Seeded from the static preset FixWrapper.Quarter rather than a constructor call, and read
    /// back through ToFix.
    /// </summary>
    [SerializeField, Tooltip("This determines how far away loot items will spawn from each other when spawned from a loot chest")]
    private FixWrapper lootSpawningCollisionRadius = FixWrapper.Quarter;
    /// <summary>
    /// Stored as a plain int with a default of 2 and returned unchanged. No lower bound is applied
    /// here.
    /// </summary>
    [SerializeField, Tooltip("The number of talent points that must be spent to unlock each additional row")]
    private int talentPointsSpendPerRow = 2;
    /// <summary>
    /// The standard, ranked and daily challenge run configurations are three separate references,
    /// each with its own getter. Which one applies is chosen by the caller.
    /// </summary>
    [SerializeField, AssertNotNull] private RunConfigurationData standardRunConfigurationData;
    /// <summary>
    /// Exposed as a mutable List through GetFirstStageCompletionRecordUpdates, so changes made by a
    /// caller land in the shared asset list.
    /// </summary>
    [SerializeField] private List<PlayerRecordVariableData> firstStageCompletionRecordUpdates = new List<PlayerRecordVariableData>();
    [SerializeField, AssertNotNull] private RunConfigurationData rankedRunConfigurationData;
    [SerializeField, AssertNotNull] private RunConfigurationData dailyChallengeRunConfigurationData;
    [SerializeField, AssertNotNull] private FinalVillainConfigurationData finalVillainConfigurationData;
    [SerializeField, AssertNotNull] private DailyChallengeScoringData dailyChallengeScoringData;
    [SerializeField, AssertNotNull] private DailyChallengeGenerationData dailyChallengeGenerationData;
    [SerializeField, AssertNotNull] private Stage worldGenFirstRunStage;
    [SerializeField, AssertNotNull] private GlobalPlayerRecordUpdateListData filteredPlayerRecordUpdates;
    [SerializeField, AssertNotNull] private PlayerRecordPatchData playerRecordPatchData;
    [SerializeField, AssertNotNull] private NarrativeStageTransportData narrativeStageTransportData;
    /// <summary>
    /// Returned as a mutable List, whereas allCharacterClassData further down is handed out as
    /// IReadOnlyList. The two lists are separate, and nothing here ties one to the other.
    /// </summary>
    [SerializeField] private List<CharacterClassData> classesAvailableOnFirstRun = new List<CharacterClassData>();
    [SerializeField, AssertNotNull] private UnitData playerUnitData;
    [SerializeField, AssertNotNull] private ActionData finishStatusEffectActionData;
    [SerializeField, AssertNotNull] private ActionData enemyEndTurnFinishStatusEffectActionData;
    [SerializeField, AssertNotNull] private InteractableData objectiveHubPortal;
    [SerializeField, AssertNotNull] private InteractableData abilityUpgradeDraft;
    [SerializeField, AssertNotNull] private ItemDraftCostData itemDraftCostData;
    /// <summary>
    /// This field's serialized name starts with a capital letter. Renaming it to match its
    /// neighbours would drop the value already saved in assets, unless a FormerlySerializedAs
    /// attribute carries the old name, as logbookUnlockCondition does.
    /// </summary>
    [SerializeField] private Range ObjectivePortalRadiusMinMax = new Range(FixedPointy.Fix.Zero, FixedPointy.Fix.One);
    [SerializeField, AssertNotNull] private InteractableData partyJoinRunPortal;
    [SerializeField, AssertNotNull] private InteractableData mapTable;
    [SerializeField, AssertNotNull] private InteractableData rankedMapTable;
    [SerializeField, AssertNotNull] private InteractableData combatStartVote;
    [SerializeField, AssertNotNull] private DecorationData chunkProgressBlocker;
    /// <summary>
    /// The list is handed out as IReadOnlyList through GetDamageTypeActionTags. That is the same
    /// list instance, not a copy.
    /// </summary>
    [SerializeField, AssertNotNull] private List<ActionTagData> damageTypeActionTags = new List<ActionTagData>();
    /// <summary>
    /// Players and enemies each default to Fix.Ratio(3, 1), which is 3 units per movement point.
    /// They are separate fields, so they can diverge in the asset.
    /// </summary>
    [SerializeField, Tooltip("The distance in units (meters) to move per movement point spent")]
    private FixWrapper distancePlayerUnitsPerMovementPoint = new FixWrapper(FixedPointy.Fix.Ratio(3, 1));
    [SerializeField, Tooltip("The distance in units (meters) to move per movement point spent")]
    private FixWrapper distanceEnemyUnitsPerMovementPoint = new FixWrapper(FixedPointy.Fix.Ratio(3, 1));
    /// <summary>
    /// Fix.Ratio(1, 3) makes the default grace one third of a unit.
    /// </summary>
    [SerializeField, Tooltip("The distance that can be moved without spending mana")]
    private FixWrapper distancePlayerGrace = new FixWrapper(FixedPointy.Fix.Ratio(1, 3));
    [SerializeField] private LifePointsData lifePointsData = new LifePointsData();
    [SerializeField] private LootGenData lootGenData = new LootGenData();
    [SerializeField, AssertNotNull] private UnitData respawnOrbUnitData;
    /// <summary>
    /// These Localize strings hold lookup keys, not display text. RequiresTargetNotifKey and the
    /// two Get...FormatKey methods return the key unchanged, and turning it into text is up to the
    /// caller.
    /// </summary>
    [SerializeField, Tooltip("Text of Requires Target notif"), Localize] private string requiresTargetNotif = "Msg_RequiresTarget";
    [SerializeField, Localize] private string currencyRequiredDescriptionFormat = "Msg_Unaffordable";
    [SerializeField, Localize] private string statusEffectRequiredDescriptionFormat = "Msg_StatusEffectRequired";
    [SerializeField, AssertNotNull] private KnownStatusEffectsData knownStatusEffectsData;
    [SerializeField, AssertNotNull] private AbilityData killLocalPlayerAbilityData;
    [SerializeField, AssertNotNull] private RarityTicketListData abilityDraftUpgradeChanceData;
    [SerializeField, AssertNotNull] private RarityTicketListData statusEffectDraftUpgradeChanceData;
    [SerializeField, AssertNotNull] private StatusDamageBonusesData globalStatusDamageBonusesData;
    [SerializeField] private ItemValueBalanceData itemValueBalanceData = new ItemValueBalanceData();
    [SerializeField, AssertNotNull] private PlayerLevelBalanceData playerLevelBalanceData;
    [SerializeField, AssertNotNull] private BoostedXpBalanceData boostedXpBalanceData;
    [SerializeField, AssertNotNull] private CosmeticVaultData cosmeticVaultData;
    /// <summary>
    /// Defaults to Fix.Zero, so a fresh asset returns 0 from GetDailyChallengeXpMultiplier until a
    /// value is set.
    /// </summary>
    [SerializeField] private FixedPointy.Fix dailyChallengeXpMultiplier = FixedPointy.Fix.Zero;
    [SerializeField] private HealthOrbData healthOrbData;
    [SerializeField] private AbilityGlobalUnlockData abilityGlobalUnlockData = new AbilityGlobalUnlockData();
    [SerializeField] private NpcDialogueDataListData npcListData;
    [SerializeField] private PlayerRecordManifestData playerRecordManifestData;
    [SerializeField] private QuestData initialQuest;
    /// <summary>
    /// Both active-set lists are handed out as IReadOnlyList views of these same instances.
    /// </summary>
    [SerializeField] private List<QuestSetContainerData> activeQuestSetContainers = new List<QuestSetContainerData>();
    [SerializeField] private List<SuperlativeSetData> activeSuperlativeSetDatas = new List<SuperlativeSetData>();
    /// <summary>
    /// Solo and multiplayer daily quest counts default to 3 and 2. The multiplayer one is read
    /// through GetNumMultiplayerDayQuestsPerDay, whose name differs from this field's.
    /// </summary>
    [SerializeField] private int numDailyQuestsPerDay = 3;
    [SerializeField] private int numMultiplayerDailyQuestsPerDay = 2;
    [SerializeField] private ClockTime dailyQuestRefreshTimeUtc = new ClockTime();
    [SerializeField] private QuestSetData dailyQuestSetData;
    [SerializeField] private QuestSetData achievementQuestSetData;
    /// <summary>
    /// Plain int cap with a default of 4, returned unchanged by GetMaxTrackedQuests.
    /// </summary>
    [SerializeField] private int maxTrackedQuests = 4;
    [SerializeField] private PlayerRecordVariableData taskQuestUnlockRecord;
    /// <summary>
    /// FormerlySerializedAs makes Unity load data saved under the old name questsUnlockCondition
    /// into this field. Removing the attribute before every asset has been re-saved would reset the
    /// condition in assets still holding the old name.
    /// </summary>
    [SerializeField, FormerlySerializedAs("questsUnlockCondition")] private PlayerRecordCondition logbookUnlockCondition;
    [SerializeField] private PlayerRecordCondition prologueCompleteCondition;
    [SerializeField, AssertNotNull] private SeasonData currentSeasonData;
    [SerializeField, AssertNotNull] private VillainKillRankListData villainKillRankListData;
    [SerializeField, AssertNotNull] private SeasonItemUnlockRewardListData seasonItemUnlockRewardListData;
    [SerializeField] private StatTagData statTagData;
    [SerializeField] private LootListData innateBodyArmorListData;
    [SerializeField] private LootListData innateWeaponListData;
    [SerializeField] private List<EquipmentData> defaultEquipment = new List<EquipmentData>();
    [SerializeField] private List<CosmeticData> defaultCosmetics = new List<CosmeticData>();
    /// <summary>
    /// Trinkets are held as GUID strings rather than object references. GetDefaultTrinketDataIds
    /// returns those strings, so callers get identifiers and must resolve them to TrinketData
    /// themselves.
    /// </summary>
    [SerializeField, ScriptableObjectToGuidList("Default Trinkets", typeof(TrinketData))] private List<string> defaultTrinketDataIds = new List<string>();
    /// <summary>
    /// The three default emotes are GUID strings typed to CosmeticData. They are returned as raw
    /// strings by their getters, with no resolution here.
    /// </summary>
    [SerializeField, ScriptableObjectToGuid(typeof(CosmeticData))] private string defaultVictoryEmote = "";
    [SerializeField, ScriptableObjectToGuid(typeof(CosmeticData))] private string defaultDefeatEmote = "";
    [SerializeField, ScriptableObjectToGuid(typeof(CosmeticData))] private string defaultEndTurnEmote = "";
    [SerializeField] private ChallengeRatingStageDifficultyMap challengeRatingStageDifficultyMap;
    /// <summary>
    /// No initializer, so a freshly created asset holds 0 here until it is edited.
    /// </summary>
    [SerializeField] private int maxChallengeRating;
    /// <summary>
    /// The tolerance (default 5) and the per-point magic find (0.5), gold (0.1) and XP (0.1)
    /// factors are each returned separately. No scaling is applied in this class.
    /// </summary>
    [SerializeField] private int stageDifficultyMutatorTolerance = 5;
    [SerializeField] private FixWrapper magicFindPerMutatorDifficultyPoint = new FixWrapper(0.5f);
    [SerializeField] private FixWrapper goldMultiplierPerMutatorDifficultyPoint = new FixWrapper(0.1f);
    [SerializeField] private FixWrapper xpMultiplierPerMutatorDifficultyPoint = new FixWrapper(0.1f);
    [SerializeField, AssertNotNull] private CharacterClassData defaultCharacterClass;
    [SerializeField, Tooltip("The multiplier of RespawnHpPercent when friend activates respawn orb")]
    private int respawnHpPercentMultiplier = 2;
    /// <summary>
    /// All three character tints default to FixColor3.Black.
    /// </summary>
    [SerializeField] private FixColor3 defaultCharacterBodyTint = FixColor3.Black;
    [SerializeField] private FixColor3 defaultCharacterPrimaryHairTint = FixColor3.Black;
    [SerializeField] private FixColor3 defaultCharacterSecondaryHairTint = FixColor3.Black;
    /// <summary>
    /// The full face decal list and the default list are independent. Nothing here checks that
    /// every default entry also appears in the full list.
    /// </summary>
    [SerializeField] private List<CharacterFaceDecalData> allCharacterFaceDecals = new List<CharacterFaceDecalData>();
    [SerializeField] private List<CharacterFaceDecalData> defaultCharacterFaceDecals = new List<CharacterFaceDecalData>();
    /// <summary>
    /// Face decal bounds default to a scale of 0.75 to 1.5, and to extents from (0, 0.35) to (1,
    /// 0.5), converted from floats with ToFix. Eye separation runs 0.25 to 0.45 and eye Y runs 0.35
    /// to 0.5. Each bound has its own getter, and no pair is checked for order.
    /// </summary>
    [SerializeField] private FixedPointy.Fix minCharacterFaceDecalScale = new FixedPointy.Fix(0.75f);
    [SerializeField] private FixedPointy.Fix maxCharacterFaceDecalScale = new FixedPointy.Fix(1.5f);
    [SerializeField] private FixedPointy.FixVec2 minCharacterStandardFaceDecalExtents = new FixedPointy.FixVec2(0.0f.ToFix(), 0.35f.ToFix());
    [SerializeField] private FixedPointy.FixVec2 maxCharacterStandardFaceDecalExtents = new FixedPointy.FixVec2(1.0f.ToFix(), 0.5f.ToFix());
    [SerializeField] private FixedPointy.Fix minCharacterEyesDecalSeparation = new FixedPointy.Fix(0.25f);
    [SerializeField] private FixedPointy.Fix maxCharacterEyesDecalSeparation = new FixedPointy.Fix(0.45f);
    [SerializeField] private FixedPointy.Fix minCharacterEyesDecalY = new FixedPointy.Fix(0.35f);
    [SerializeField] private FixedPointy.Fix maxCharacterEyesDecalY = new FixedPointy.Fix(0.5f);
    [SerializeField, AssertNotNull] private DifficultyData rankedDifficultyData;
    /// <summary>
    /// The maximum ranked level defaults to 2200 and the season transition clamp to 1300, which is
    /// below it. The class returns both unchanged and does not enforce that relation.
    /// </summary>
    [SerializeField, Tooltip("Max ranked difficulty level")] private int maxRankedDifficultyLevel = 2200;
    [SerializeField, Tooltip("During a season transition, the level ranked difficulty is clamped to.")] private int seasonTransitionRankDifficultyLevelClamp = 1300;
    [SerializeField, Tooltip("Name of 'Near Death' State")] private string nearDeathStateName = "NearDeath";
    [SerializeField, Tooltip("Text of Recenter Player Notification State"), Localize] private string recenterPlayerNotifText = "Msg_RecenterPlayerNotif";
    [SerializeField, Tooltip("Text of not in range notification"), Localize] private string notInRangeNotifText = "Msg_NotInRangeNotif";
    /// <summary>
    /// Both ranked delta values are whole-number ints, 80 and 30 by default, and this class does no
    /// division by 100. The gain value is exposed as RankedDeltaGainFlatMultiplier even though the
    /// field is named rankedDeltaGainFlatPercent.
    /// </summary>
    [SerializeField, Tooltip("Compounding Multiplier percent for ranked level difference penalty")]
    private int rankedDeltaReductionCompoundingMultiplier = 80;
    [SerializeField, Tooltip("Flat Multiplier percent for ranked level difference bonus")] private int rankedDeltaGainFlatPercent = 30;
    [SerializeField, AssertNotNull] private PlayerRecordWhitelistData playerRecordWhitelistData;
    /// <summary>
    /// An int with a default of 1024, returned by MaxActionStackSize. The cap itself is applied by
    /// whoever reads it.
    /// </summary>
    [SerializeField, Tooltip("Failsafe max size of the queued actions before an error is thrown (recursive cap). ")]
    private int maxActionStackSize = 1024;
    /// <summary>
    /// Defaults to 3 turns and is returned by WaveTurnThreshold unchanged.
    /// </summary>
    [SerializeField, Tooltip("Number of turns before a new wave is forced even if enemies are still alive")]
    private int waveTurnThreshold = 3;
    [SerializeField, ScriptableObjectToGuid(typeof(StatusEffectData))] private string bossPhaseStatusEffectId;
    /// <summary>
    /// Seeded by casting the int 10 to Fix. It is read through GetGlobalBlightAvoidance, which is a
    /// property despite its Get prefix.
    /// </summary>
    [SerializeField, Tooltip("Global Enemy bligth avoidance movement weight")]
    private FixedPointy.Fix globalBlightAvoidance = (FixedPointy.Fix)10;
    /// <summary>
    /// This GUID field is exposed as SpawnOrbPickupDataGuid, not under its own name.
    /// </summary>
    [SerializeField, Header("Turn Pickup Data"), ScriptableObjectToGuid(typeof(PickupData))] private string manaOrbPickupData = "";
    /// <summary>
    /// The spawn range defaults to (0, 0). The player search range defaults to (3, 6) and the
    /// combat center search range to (2, 5). Each is a FixVec2 returned as stored.
    /// </summary>
    [SerializeField] private FixedPointy.FixVec2 pickupSpawnRange = new FixedPointy.FixVec2((FixedPointy.Fix)0, (FixedPointy.Fix)0);
    [SerializeField] private FixedPointy.FixVec2 pickupSearchRangePlayer = new FixedPointy.FixVec2((FixedPointy.Fix)3, (FixedPointy.Fix)6);
    [SerializeField] private FixedPointy.FixVec2 pickupSearchRangeCombatCenter = new FixedPointy.FixVec2((FixedPointy.Fix)2, (FixedPointy.Fix)5);
    /// <summary>
    /// Both buffer radii default to 0.5 and are raw Fix fields returned without conversion.
    /// </summary>
    [SerializeField, Tooltip("Buffer radius used when moving units for pushOrPullActionNode")]
    private FixedPointy.Fix pushOrPullActionNodeBufferRadius = new FixedPointy.Fix(0.5f);
    [SerializeField, Tooltip("Buffer radius used when spawning units, this is in addition to their collision radius")]
    private FixedPointy.Fix spawnUnitBufferRadius = new FixedPointy.Fix(0.5f);
    /// <summary>
    /// All four end combat delays default to 0 and are exposed as Fix properties through ToFix.
    /// </summary>
    [SerializeField, Header("End Combat Sequencing"), Tooltip("End Combat Sequencing Delays")] private FixWrapper endCombatUIDisplayDelay = new FixWrapper((FixedPointy.Fix)0);
    [SerializeField, Tooltip("End Combat Sequencing Delays")] private FixWrapper endCombatRespawnPlayerDelay = new FixWrapper((FixedPointy.Fix)0);
    [SerializeField, Tooltip("End Combat Sequencing Delays")] private FixWrapper endCombatZoneDeletionDelay = new FixWrapper((FixedPointy.Fix)0);
    [SerializeField, Tooltip("End Combat Sequencing Delays")] private FixWrapper endCombatDefeatUIDelay = new FixWrapper((FixedPointy.Fix)0);
    [SerializeField] private List<CharacterClassData> allCharacterClassData = new List<CharacterClassData>();
    [SerializeField] private List<CosmeticSetData> allCosmeticSets = new List<CosmeticSetData>();
    [SerializeField] private FixWrapper gamepadVirtualReticleSpeed = new FixWrapper((FixedPointy.Fix)0);
    /// <summary>
    /// Constructed inline and returned through DefaultAiMovementBehavior as this field's value.
    /// </summary>
    [SerializeField] private AIMovementBehavior defaultAIMovementBehavior = new AIMovementBehavior();
    [SerializeField, AssertNotNull] private SetBonusListData setBonuses;
    [SerializeField, ScriptableObjectToGuid(typeof(StatusEffectData))] private string dynamicStatStatusEffectGuid;
    /// <summary>
    /// This GUID list is what IsGrinderEasterEgg scans. It is also exposed as a mutable List
    /// through GrinderEasterEggItemGuids.
    /// </summary>
    [SerializeField, ScriptableObjectToGuidList("grinderEasterEggItemGuid", typeof(EquipmentData))] private List<string> grinderEasterEggItemGuids = new List<string>();
    [SerializeField, ScriptableObjectToGuid("grinderActionDataGuid", typeof(ActionData))] private string grinderActionDataGuid = string.Empty;
    [SerializeField, ScriptableObjectToGuid("grinderEasterEggActionData", typeof(ActionData))] private string grinderEasterEggActionDataGuid = string.Empty;

    [Header("Combat Simulated Prediction")]
    [SerializeField, Tooltip("the max frequency in seconds a combat simulated event may run")] private int maxCombatSimulationFrequencyMs = 500;
    [SerializeField, Tooltip("Whether combat simulation is enabled")] private bool combatSimulationIsEnabled = true;

    /// <summary>
    /// Client-only settings are not stored on this class. They are all reached through the one
    /// ClientOnlyPropertiesData reference returned by GetClientOnlyPropertiesData.
    /// </summary>
    [Header("Client-only properties")]
    [SerializeField, AssertNotNull] private ClientOnlyPropertiesData clientOnlyPropertiesData;

    /// <summary>
    /// FixWrapper-backed accessors call ToFix on every read, so they reflect the asset's current
    /// serialized value. Accessors for fields declared as Fix or FixVec2 return the field directly.
    /// </summary>
    public FixedPointy.Fix EndCombatUIDisplayDelay => endCombatUIDisplayDelay.ToFix();
    public FixedPointy.Fix EndCombatZoneDeletionDelay => endCombatZoneDeletionDelay.ToFix();
    public FixedPointy.Fix EndCombatRespawnPlayerDelay => endCombatRespawnPlayerDelay.ToFix();
    public FixedPointy.Fix EndCombatDefeatUIDelay => endCombatDefeatUIDelay.ToFix();
    public int MaxCombatSimulationFrequencyMs => maxCombatSimulationFrequencyMs;
    public bool CombatSimulationIsEnabled => combatSimulationIsEnabled;
    /// <summary>
    /// The accessors mix two call styles: Get... methods that need parentheses, and properties that
    /// do not. A caller has to match whichever form each one uses.
    /// </summary>
    public FixedPointy.Fix GetPlayerNonCombatSpeed() => playerNonCombatSpeed.ToFix();
    public FixedPointy.Fix GetPlayerCombatSpeed()    => playerCombatSpeed.ToFix();
    public FixedPointy.Fix GetPlayerCurrencyCollectRadius() => playerCurrencyCollectRadius.ToFix();
    public FixedPointy.Fix GetPlayerHealthPodCollectRadius() => playerHealthPodCollectRadius.ToFix();
    public FixedPointy.Fix PlayerEnterCombatTimerDuration => playerEnterCombatTimerDuration.ToFix();
    /// <summary>
    /// Returning the List as IReadOnlyList hands out the same list instance. Callers cannot modify
    /// it through the interface, but any change made through the field or a cast shows up for every
    /// reader.
    /// </summary>
    public IReadOnlyList<PurchasableStatusEffectEntryData> GetPlayerPurchasableStatusEffects() => playerPurchasableStatusEffects;
    public EquipmentTypeToReservedAbilitySlotIndexMapData GetEquipmentTypeToReservedAbilitySlotIndexMap() => equipmentTypeToReservedAbilitySlotIndexMap;
    public EnemyBalanceData EnemyBalanceData => enemyBalanceData;
    public int GetLayerSuffixesStartBeingAdded() => layerSuffixesStartBeingAdded;
    public PartySpawnPositionsData PartySpawnPositionsData => partySpawnPositionsData;
    public FixedPointy.Fix GetEnemyFormationFrontPlane() => enemyFormationFrontPlane.ToFix();
    public FixedPointy.Fix GetEnemyFormationRearPlane() => enemyFormationRearPlane.ToFix();
    public FixedPointy.Fix GetEnemyFormationLeftFlankPlane() => enemyFormationLeftFlankPlane.ToFix();
    public FixedPointy.Fix GetEnemyFormationRightFlankPlane() => enemyFormationRightFlankPlane.ToFix();
    public FixedPointy.Fix GetEnemyPatrolMinTimeBetween() => enemyPatrolMinTimeBetween.ToFix();
    public FixedPointy.Fix GetEnemyPatrolMaxTimeBetween() => enemyPatrolMaxTimeBetween.ToFix();
    public FixedPointy.Fix GetEnemyReinforcementMinDistFromEdge() => enemyReinforcementMinDistFromEdge.ToFix();
    public FixedPointy.Fix GetEnemyReinforcementMaxDistFromEdge() => enemyReinforcementMaxDistFromEdge.ToFix();
    public FixedPointy.Fix GetEnemySpawnWaveWhenPrevWavePercent() => enemySpawnWaveWhenPrevWavePercent.ToFix();
    public FixedPointy.Fix GetInteractionDistance() => interactionDistance.ToFix();
    public FixedPointy.Fix GetClickMoveDistInsideInteractionDistance() => clickMoveDistInsideInteractionDistance.ToFix();
    public FixedPointy.Fix GetPickupActivationDistance() => pickupActivationDistance;
    public FixedPointy.Fix GetLootActivationDistance()   => lootActivationDistance;
    public CollisionData GetDefaultLootCollisionData() => defaultLootCollisionData;
    public Range GetRewardSpawningRadiusMinMax() => rewardSpawningRadiusMinMax;
    /// <summary>
    /// These two accessors return the mutable List itself, unlike most list accessors here.
    /// </summary>
    public List<FixedPointy.FixVec2> EndCombatRewardsSpawnLocations => endCombatRewardsSpawnLocations;
    public List<FixedPointy.FixVec2> EndCombatInteractableSpawnLocations => endCombatInteractableSpawnLocations;
    public Range GetLootSpawningRadiusMinMax() => lootSpawningRadiusMinMax;
    public Range GetInteractableLootSpawningArcMinMax() => interactableLootSpawningArcMinMax;
    public FixedPointy.Fix GetLootSpawningCollisionRadius() => lootSpawningCollisionRadius.ToFix();
    public int GetTalentPointsSpendPerRow() => talentPointsSpendPerRow;
    public RunConfigurationData GetStandardRunConfigurationData() => standardRunConfigurationData;
    public RunConfigurationData GetRankedRunConfigurationData() => rankedRunConfigurationData;
    public RunConfigurationData GetDailyChallengeRunConfigurationData() => dailyChallengeRunConfigurationData;
    public FinalVillainConfigurationData GetFinalVillainConfigurationData() => finalVillainConfigurationData;
    public DailyChallengeScoringData GetDailyChallengeScoringData() => dailyChallengeScoringData;
    public DailyChallengeGenerationData GetDailyChallengeGenerationData() => dailyChallengeGenerationData;
    public Stage GetWorldGenFirstRunStage() => worldGenFirstRunStage;
    public List<PlayerRecordVariableData> GetFirstStageCompletionRecordUpdates() => firstStageCompletionRecordUpdates;
    public GlobalPlayerRecordUpdateListData GetFilteredPlayerRecordUpdates() => filteredPlayerRecordUpdates;
    public PlayerRecordPatchData GetPlayerRecordPatchData() => playerRecordPatchData;
    public NarrativeStageTransportData GetNarrativeStageTransportData() => narrativeStageTransportData;
    public List<CharacterClassData> GetClassesAvailableOnFirstRun() => classesAvailableOnFirstRun;
    public UnitData GetPlayerUnitData() => playerUnitData;
    public ActionData GetFinishStatusEffectActionData() => finishStatusEffectActionData;
    public ActionData GetEnemyEndTurnFinishStatusEffectActionData() => enemyEndTurnFinishStatusEffectActionData;
    public InteractableData GetObjectiveHubPortal() => objectiveHubPortal;
    public InteractableData GetAbilityUpgradeDraft() => abilityUpgradeDraft;
    public ItemDraftCostData GetItemDraftCostData() => itemDraftCostData;
    /// <summary>
    /// Returns the capitalized field ObjectivePortalRadiusMinMax, the one Range without a tooltip.
    /// </summary>
    public Range GetObjectivePortalRadiusMinMax() => ObjectivePortalRadiusMinMax;
    public InteractableData GetPartyJoinRunPortal() => partyJoinRunPortal;
    public InteractableData GetMapTable() => mapTable;
    public InteractableData GetRankedMapTable() => rankedMapTable;
    public InteractableData GetCombatStartVote() => combatStartVote;
    public UnitData GetRespawnOrbUnitData() => respawnOrbUnitData;
    public FixedPointy.Fix DistancePlayerUnitsPerMovementPoint => distancePlayerUnitsPerMovementPoint.ToFix();
    public FixedPointy.Fix DistanceEnemyUnitsPerMovementPoint => distanceEnemyUnitsPerMovementPoint.ToFix();
    public FixedPointy.Fix DistancePlayerGrace => distancePlayerGrace.ToFix();
    public LifePointsData GetLifePointsData() => lifePointsData;
    public LootGenData GetLootGenData() => lootGenData;
    /// <summary>
    /// Returns the localization key stored in requiresTargetNotif, not resolved text.
    /// </summary>
    public string RequiresTargetNotifKey => requiresTargetNotif;
    public string GetCurrencyRequiredDescriptionFormatKey() => currencyRequiredDescriptionFormat;
    public string GetStatusEffectRequiredDescriptionFormatKey() => statusEffectRequiredDescriptionFormat;
    public ItemValueBalanceData GetItemValueBalanceData() => itemValueBalanceData;
    public PlayerLevelBalanceData GetPlayerLevelBalanceData() => playerLevelBalanceData;
    public BoostedXpBalanceData GetBoostedXpBalanceData() => boostedXpBalanceData;
    public CosmeticVaultData GetCosmeticVaultData() => cosmeticVaultData;
    public FixedPointy.Fix GetDailyChallengeXpMultiplier() => dailyChallengeXpMultiplier;
    public HealthOrbData GetHealthOrbData() => healthOrbData;
    public AbilityGlobalUnlockData GetAbilityGlobalUnlockData() => abilityGlobalUnlockData;
    public DecorationData GetChunkProgressBlocker() => chunkProgressBlocker;
    public KnownStatusEffectsData GetKnownStatusEffectsData() => knownStatusEffectsData;
    public AbilityData GetKillLocalPlayerAbilityData() => killLocalPlayerAbilityData;
    public RarityTicketListData GetAbilityDraftUpgradeChanceData() => abilityDraftUpgradeChanceData;
    public RarityTicketListData GetStatusEffectDraftUpgradeChanceData() => statusEffectDraftUpgradeChanceData;
    public StatusDamageBonusesData GetGlobalStatusDamageBonusesData() => globalStatusDamageBonusesData;
    public IReadOnlyList<ActionTagData> GetDamageTypeActionTags() => damageTypeActionTags;
    public NpcDialogueDataListData GetNpcListData() => npcListData;
    public PlayerRecordManifestData GetPlayerRecordManifestData() => playerRecordManifestData;
    public QuestData GetInitialQuest() => initialQuest;
    public IReadOnlyList<QuestSetContainerData> GetActiveQuestSetContainers() => activeQuestSetContainers;
    public IReadOnlyList<SuperlativeSetData> GetActiveSuperlativeSetDatas() => activeSuperlativeSetDatas;
    public int GetNumDailyQuestsPerDay() => numDailyQuestsPerDay;
    public QuestSetData GetDailyQuestSetData() => dailyQuestSetData;
    public QuestSetData GetAchievementQuestSetData() => achievementQuestSetData;
    /// <summary>
    /// Reads numMultiplayerDailyQuestsPerDay; the "Day" in this method name stands where the field
    /// says "Daily".
    /// </summary>
    public int GetNumMultiplayerDayQuestsPerDay() => numMultiplayerDailyQuestsPerDay;
    public ClockTime GetDailyQuestRefreshTimeUtc() => dailyQuestRefreshTimeUtc;
    public SeasonData GetCurrentSeasonData() => currentSeasonData;
    public VillainKillRankListData GetVillainKillRankListData() => villainKillRankListData;
    /// <summary>
    /// Returns seasonItemUnlockRewardListData, even though the method name drops the "Season"
    /// prefix.
    /// </summary>
    public SeasonItemUnlockRewardListData GetItemUnlockRewardListData() => seasonItemUnlockRewardListData;
    public PlayerRecordVariableData GetTaskQuestUnlockRecord() => taskQuestUnlockRecord;
    public PlayerRecordCondition GetLogbookUnlockCondition() => logbookUnlockCondition;
    public PlayerRecordCondition GetPrologueCompleteCondition() => prologueCompleteCondition;
    public int GetMaxTrackedQuests() => maxTrackedQuests;
    public StatTagData GetStatTagData() => statTagData;
    public LootListData GetInnateBodyArmorListData() => innateBodyArmorListData;
    public LootListData GetInnateWeaponListData() => innateWeaponListData;
    public IReadOnlyList<EquipmentData> GetDefaultEquipment() => defaultEquipment;
    public IReadOnlyList<CosmeticData> GetDefaultCosmetics() => defaultCosmetics;
    public IReadOnlyList<string> GetDefaultTrinketDataIds() => defaultTrinketDataIds;
    public string GetDefaultVictoryEmote() => defaultVictoryEmote;
    public string GetDefaultDefeatEmote() => defaultDefeatEmote;
    public string GetDefaultEndTurnEmote() => defaultEndTurnEmote;
    public ChallengeRatingStageDifficultyMap GetChallengeRatingStageDifficultyMap() => challengeRatingStageDifficultyMap;
    public int MaxChallengeRating => maxChallengeRating;
    public int GetStageDifficultyMutatorTolerance() => stageDifficultyMutatorTolerance;
    public FixedPointy.Fix GetMagicFindPerMutatorDifficultyPoint() => magicFindPerMutatorDifficultyPoint.ToFix();
    public FixedPointy.Fix GetGoldMultiplierPerMutatorDifficultyPoint() => goldMultiplierPerMutatorDifficultyPoint.ToFix();
    public FixedPointy.Fix GetXPMultiplierPerMutatorDifficultyPoint() => xpMultiplierPerMutatorDifficultyPoint.ToFix();
    public int GetRespawnHpPercentMultiplier() => respawnHpPercentMultiplier;
    public CharacterClassData GetDefaultCharacterClassData() => defaultCharacterClass;
    public FixColor3 GetDefaultCharacterBodyTint() => defaultCharacterBodyTint;
    public FixColor3 GetDefaultCharacterPrimaryHairTint() => defaultCharacterPrimaryHairTint;
    public FixColor3 GetDefaultCharacterSecondaryHairTint() => defaultCharacterSecondaryHairTint;
    public IReadOnlyList<CharacterFaceDecalData> GetAllCharacterFaceDecals() => allCharacterFaceDecals;
    public IReadOnlyList<CharacterFaceDecalData> GetDefaultCharacterFaceDecals() => defaultCharacterFaceDecals;
    public FixedPointy.Fix GetMinCharacterFaceDecalScale() => minCharacterFaceDecalScale;
    public FixedPointy.Fix GetMaxCharacterFaceDecalScale() => maxCharacterFaceDecalScale;
    public FixedPointy.FixVec2 GetMinCharacterStandardFaceDecalExtents() => minCharacterStandardFaceDecalExtents;
    public FixedPointy.FixVec2 GetMaxCharacterStandardFaceDecalExtents() => maxCharacterStandardFaceDecalExtents;
    public FixedPointy.Fix GetMinCharacterEyesDecalSeparation() => minCharacterEyesDecalSeparation;
    public FixedPointy.Fix GetMaxCharacterEyesDecalSeparation() => maxCharacterEyesDecalSeparation;
    public FixedPointy.Fix GetMinCharacterEyesDecalY() => minCharacterEyesDecalY;
    public FixedPointy.Fix GetMaxCharacterEyesDecalY() => maxCharacterEyesDecalY;
    public DifficultyData RankedDifficultyData => rankedDifficultyData;
    public int MaxRankedDifficultyLevel => maxRankedDifficultyLevel;
    /// <summary>
    /// Backed by seasonTransitionRankDifficultyLevelClamp, whose name uses "Rank" where this
    /// property says "Ranked".
    /// </summary>
    public int SeasonTransitionRankedDifficultyLevelClamp => seasonTransitionRankDifficultyLevelClamp;
    public int RankedDeltaReductionCompoundingMultiplier => rankedDeltaReductionCompoundingMultiplier;
    public int RankedDeltaGainFlatMultiplier => rankedDeltaGainFlatPercent;
    public string NearDeathStateName => nearDeathStateName;
    public int MaxActionStackSize => maxActionStackSize;
    public PlayerRecordWhitelistData PlayerRecordWhitelistData => playerRecordWhitelistData;
    public int WaveTurnThreshold => waveTurnThreshold;
    public string RecenterPlayerNotifTextKey => recenterPlayerNotifText;
    public string NotInRangeNotifTextKey => notInRangeNotifText;
    /// <summary>
    /// This is a property, so callers read it without parentheses, unlike the other Get-prefixed
    /// members.
    /// </summary>
    public FixedPointy.Fix GetGlobalBlightAvoidance => globalBlightAvoidance;
    /// <summary>
    /// Returns the manaOrbPickupData GUID string.
    /// </summary>
    public string SpawnOrbPickupDataGuid => manaOrbPickupData;
    public string BossPhaseStatusEffectId => bossPhaseStatusEffectId;
    public FixedPointy.FixVec2 PickupSpawnRange => pickupSpawnRange;
    public FixedPointy.FixVec2 PickupSearchRangePlayer => pickupSearchRangePlayer;
    public FixedPointy.FixVec2 PickupSearchRangeCombatCenter => pickupSearchRangeCombatCenter;
    public FixedPointy.Fix PushOrPullActionNodeBufferRadius => pushOrPullActionNodeBufferRadius;
    public FixedPointy.Fix SpawnUnitBufferRadius => spawnUnitBufferRadius;
    public IReadOnlyList<CharacterClassData> AllCharacterClassData => allCharacterClassData;
    public IReadOnlyList<CosmeticSetData> AllCosmeticSets => allCosmeticSets;
    public FixedPointy.Fix GamepadVirtualReticleSpeed => gamepadVirtualReticleSpeed.ToFix();
    public AIMovementBehavior DefaultAiMovementBehavior => defaultAIMovementBehavior;
    public SetBonusListData SetBonuses => setBonuses;
    public string DynamicStatStatusEffectGuid => dynamicStatStatusEffectGuid;
    /// <summary>
    /// This returns the same list that IsGrinderEasterEgg scans, so adding or removing entries
    /// through it changes that method's answers.
    /// </summary>
    public List<string> GrinderEasterEggItemGuids => grinderEasterEggItemGuids;
    public string GrinderActionDataGuid => grinderActionDataGuid;
    public string GrinderEasterEggActionDataGuid => grinderEasterEggActionDataGuid;
    /// <summary>
    /// Checks whether the given GUID appears in grinderEasterEggItemGuids by scanning the list in
    /// order, so its cost grows with the list length. It uses string equality, which is ordinal and
    /// case-sensitive. For example, with entries "a1" and "b2", the input "b2" matches on the
    /// second pass and returns true, while "B2" returns false. A null argument matches only a null
    /// entry, and duplicate entries change nothing.
    /// </summary>
    public bool IsGrinderEasterEgg(string guid)
    {
      foreach (var item in grinderEasterEggItemGuids)
      {
        // Returns on the first match, so any later entries, duplicates included, are never looked
        // at.
        if (guid == item) return true;
      }

      // Reached only when no entry equals guid, which includes the case of an empty list.
      return false;
    }
    /// <summary>
    /// The single entry point to the client-only settings asset referenced above.
    /// </summary>
    public ClientOnlyPropertiesData GetClientOnlyPropertiesData() => clientOnlyPropertiesData;
  }
}
