/*
 * Holds one world command of any of many kinds as a tagged pair and writes it out through
 * FlatBuffers. Type is an FbWorldCommandType tag and Value is the command object. The typed
 * accessors read Value back through As<T>, which casts with 'as', so a mismatch gives null instead
 * of an exception. Pack reads Type, picks the matching accessor and that command's own Pack,
 * passes along the shared builder and context, and returns the resulting position as an int.
 * Nothing ties Type to Value, so callers must set the two together and keep them consistent.
 */
namespace LansaLix.Ares
{

using global::System;
using global::System.Collections.Generic;
using global::FlatBuffers;

/// <summary>
/// A mutable tagged holder with no validation: both properties have public setters and can be
/// changed one at a time. Pack is static and takes an instance as its argument, so a union is
/// filled in first and packed afterward. The only reads Pack makes of it are Type and one accessor
/// call.
/// </summary>
public class FbWorldCommandTypeUnion
{
  /// <summary>
  /// This tag alone selects the branch in Pack. Nothing checks it against Value, so setting Type
  /// without a Value of the matching class leaves the pair inconsistent. Pack then forwards
  /// whatever the matching accessor yields, which is null if Value holds something else.
  /// </summary>
  public FbWorldCommandType Type { get; set; }
  /// <summary>
  /// Typed as object so one slot can carry any command kind, and the accessors recover the static
  /// type. Every command type used below is a reference type, as the class constraint on
  /// As&lt;T&gt; requires, so this holds a reference. Changes made to that command object after
  /// assignment are therefore visible to a later Pack.
  /// </summary>
  public object Value { get; set; }
  /// <summary>
  /// A new union starts empty, with Type NONE and no Value. Callers set both properties afterwards,
  /// for example with an object initializer.
  /// </summary>
  public FbWorldCommandTypeUnion() {
    // NONE is not one of the labels in Pack's switch. Unless its numeric value coincides with a
    // labelled member, an untouched union reaches the default branch and packs to 0.
    this.Type = FbWorldCommandType.NONE;
    // Null matches NONE: with no Value, every named accessor returns null, and so does As<T> for
    // any T.
    this.Value = null;
  }

  /// <summary>
  /// This is the shared cast behind all the named accessors. The class constraint limits T to
  /// reference types, which the 'as' operator needs for its null result. Any such T is accepted, so
  /// a caller can also probe Value for a type that has no named accessor.
  /// </summary>
  public T As<T>() where T : class {
    // 'as' yields the same reference when Value is a T or derives from T, and null when Value is
    // null or unrelated; it does not throw. Example: with Value = new object(),
    // As<WorldCommandSpawnUnit>() returns null, while As<object>() returns that very object.
    return this.Value as T;
  }

  /// <summary>
  /// The named accessors start here. There are 146 of them, in the same order as the 146 cases in
  /// Pack, so the two lists can be compared side by side. None of them reads Type; each only
  /// attempts the cast on Value, so a caller that needs to know which one applies should branch on
  /// Type first.
  /// </summary>
  public WorldCommandNone AsFbWorldCommandNone() { return this.As<WorldCommandNone>(); }
  /// <summary>
  /// Example: after Type = FbWorldCommandType.FbWorldCommandPlayAbility and Value = a
  /// WorldCommandPlayAbility instance w, this returns w itself rather than a copy. Pack's
  /// FbWorldCommandPlayAbility case then hands w to the matching Pack.
  /// </summary>
  public WorldCommandPlayAbility AsFbWorldCommandPlayAbility() { return this.As<WorldCommandPlayAbility>(); }
  /// <summary>
  /// If Type says FbWorldCommandSpawnUnit but Value holds an object of an unrelated class, this
  /// returns null without complaint. The mismatch goes unnoticed here, and that null is what the
  /// SpawnUnit case in Pack forwards.
  /// </summary>
  public WorldCommandSpawnUnit AsFbWorldCommandSpawnUnit() { return this.As<WorldCommandSpawnUnit>(); }
  /// <summary>
  /// The list and the switch share one naming rule. Enum member FbWorldCommandX pairs with accessor
  /// AsFbWorldCommandX, result type WorldCommandX, and the Pack reached as
  /// WorldCommandX.FbWorldCommandX. The only entry that departs from this rule is the plain
  /// FbWorldCommand accessor further down.
  /// </summary>
  public WorldCommandSpawnInteractable AsFbWorldCommandSpawnInteractable() { return this.As<WorldCommandSpawnInteractable>(); }
  public WorldCommandCheatAddFriendshipPoints AsFbWorldCommandCheatAddFriendshipPoints() { return this.As<WorldCommandCheatAddFriendshipPoints>(); }
  public WorldCommandCheatResetPlayerLevel AsFbWorldCommandCheatResetPlayerLevel() { return this.As<WorldCommandCheatResetPlayerLevel>(); }
  /// <summary>
  /// Accessors only read Value and change nothing, so probing a union with several of them in turn
  /// leaves it as it was.
  /// </summary>
  public WorldCommandCheatResetSeason AsFbWorldCommandCheatResetSeason() { return this.As<WorldCommandCheatResetSeason>(); }
  public WorldCommandCheatSetSeasonTimeShiftHours AsFbWorldCommandCheatSetSeasonTimeShiftHours() { return this.As<WorldCommandCheatSetSeasonTimeShiftHours>(); }
  public WorldCommandCheatSetMana AsFbWorldCommandCheatSetMana() { return this.As<WorldCommandCheatSetMana>(); }
  /// <summary>
  /// Each wrapper fixes its return type at compile time, so call sites need no cast. The runtime
  /// type check still happens inside As&lt;T&gt;, which is why a wrong Value shows up as null
  /// rather than as a compile error.
  /// </summary>
  public WorldCommandCheatGodMode AsFbWorldCommandCheatGodMode() { return this.As<WorldCommandCheatGodMode>(); }
  public WorldCommandCheatStatus AsFbWorldCommandCheatStatus() { return this.As<WorldCommandCheatStatus>(); }
  public WorldCommandCheatAddOrRemoveItems AsFbWorldCommandCheatAddOrRemoveItems() { return this.As<WorldCommandCheatAddOrRemoveItems>(); }
  /// <summary>
  /// If one command type derives from another, the accessor for the base type also returns an
  /// instance of the derived type, because 'as' accepts subclasses. In that case only Type tells
  /// the two kinds apart.
  /// </summary>
  public WorldCommandCheatSpawnItem AsFbWorldCommandCheatSpawnItem() { return this.As<WorldCommandCheatSpawnItem>(); }
  public WorldCommandCheatResetPlayerRecord AsFbWorldCommandCheatResetPlayerRecord() { return this.As<WorldCommandCheatResetPlayerRecord>(); }
  public WorldCommandCheatCompleteQuest AsFbWorldCommandCheatCompleteQuest() { return this.As<WorldCommandCheatCompleteQuest>(); }
  /// <summary>
  /// Adding a command kind takes three coordinated edits: an enum member in FbWorldCommandType, an
  /// accessor here, and a case in Pack. An accessor without a case is never called by Pack, and a
  /// Type without a case packs to 0.
  /// </summary>
  public WorldCommandCheatApplyAbilityUpgrade AsFbWorldCommandCheatApplyAbilityUpgrade() { return this.As<WorldCommandCheatApplyAbilityUpgrade>(); }
  public WorldCommandCheatApplyAbilityAscension AsFbWorldCommandCheatApplyAbilityAscension() { return this.As<WorldCommandCheatApplyAbilityAscension>(); }
  public WorldCommandConsumeEquipment AsFbWorldCommandConsumeEquipment() { return this.As<WorldCommandConsumeEquipment>(); }
  public WorldCommandRemoveUnit AsFbWorldCommandRemoveUnit() { return this.As<WorldCommandRemoveUnit>(); }
  public WorldCommandAddCombatZone AsFbWorldCommandAddCombatZone() { return this.As<WorldCommandAddCombatZone>(); }
  public WorldCommandModifyInventoryCurrency AsFbWorldCommandModifyInventoryCurrency() { return this.As<WorldCommandModifyInventoryCurrency>(); }
  public WorldCommandModifyStat AsFbWorldCommandModifyStat() { return this.As<WorldCommandModifyStat>(); }
  public WorldCommandCheatModifyBoostedXp AsFbWorldCommandCheatModifyBoostedXp() { return this.As<WorldCommandCheatModifyBoostedXp>(); }
  public WorldCommandCheatModifyBoostedXpLastAwardDay AsFbWorldCommandCheatModifyBoostedXpLastAwardDay() { return this.As<WorldCommandCheatModifyBoostedXpLastAwardDay>(); }
  public WorldCommandCheatModifyBoostedXpPartialDayDeduction AsFbWorldCommandCheatModifyBoostedXpPartialDayDeduction() { return this.As<WorldCommandCheatModifyBoostedXpPartialDayDeduction>(); }
  /// <summary>
  /// Wrappers whose names begin with Cheat go through exactly the same As&lt;T&gt; cast and Pack
  /// route as the rest. Nothing in this class separates or filters them.
  /// </summary>
  public WorldCommandCheatKillEnemies AsFbWorldCommandCheatKillEnemies() { return this.As<WorldCommandCheatKillEnemies>(); }
  public WorldCommandCheatKillUnit AsFbWorldCommandCheatKillUnit() { return this.As<WorldCommandCheatKillUnit>(); }
  public WorldCommandCheatKillPlayer AsFbWorldCommandCheatKillPlayer() { return this.As<WorldCommandCheatKillPlayer>(); }
  public WorldCommandCheatWinRun AsFbWorldCommandCheatWinRun() { return this.As<WorldCommandCheatWinRun>(); }
  public WorldCommandCheatSkipPrologue AsFbWorldCommandCheatSkipPrologue() { return this.As<WorldCommandCheatSkipPrologue>(); }
  public WorldCommandCheatWinBook AsFbWorldCommandCheatWinBook() { return this.As<WorldCommandCheatWinBook>(); }
  public WorldCommandCheatAdvanceToVillain AsFbWorldCommandCheatAdvanceToVillain() { return this.As<WorldCommandCheatAdvanceToVillain>(); }
  public WorldCommandCheatAddStageMutator AsFbWorldCommandCheatAddStageMutator() { return this.As<WorldCommandCheatAddStageMutator>(); }
  public WorldCommandCheatClearClaimedRewards AsFbWorldCommandCheatClearClaimedRewards() { return this.As<WorldCommandCheatClearClaimedRewards>(); }
  public WorldCommandCheatEnterNarrativeStage AsFbWorldCommandCheatEnterNarrativeStage() { return this.As<WorldCommandCheatEnterNarrativeStage>(); }
  public WorldCommandCheatGenerateLoot AsFbWorldCommandCheatGenerateLoot() { return this.As<WorldCommandCheatGenerateLoot>(); }
  public WorldCommandAddStatusEffect AsFbWorldCommandAddStatusEffect() { return this.As<WorldCommandAddStatusEffect>(); }
  public WorldCommandRemoveStatusEffect AsFbWorldCommandRemoveStatusEffect() { return this.As<WorldCommandRemoveStatusEffect>(); }
  public WorldCommandApplyPlayerPurchasedStatusEffects AsFbWorldCommandApplyPlayerPurchasedStatusEffects() { return this.As<WorldCommandApplyPlayerPurchasedStatusEffects>(); }
  public WorldCommandPickUpAndDropLoot AsFbWorldCommandPickUpAndDropLoot() { return this.As<WorldCommandPickUpAndDropLoot>(); }
  public WorldCommandSwapInventorySlots AsFbWorldCommandSwapInventorySlots() { return this.As<WorldCommandSwapInventorySlots>(); }
  public WorldCommandActivatePickup AsFbWorldCommandActivatePickup() { return this.As<WorldCommandActivatePickup>(); }
  public WorldCommandCheatDeleteInventory AsFbWorldCommandCheatDeleteInventory() { return this.As<WorldCommandCheatDeleteInventory>(); }
  public WorldCommandCheatUpdatePlayerRecord AsFbWorldCommandCheatUpdatePlayerRecord() { return this.As<WorldCommandCheatUpdatePlayerRecord>(); }
  public WorldCommandCheatSetPlayerRecord AsFbWorldCommandCheatSetPlayerRecord() { return this.As<WorldCommandCheatSetPlayerRecord>(); }
  public WorldCommandEntityInteractionStateChange AsFbWorldCommandEntityInteractionStateChange() { return this.As<WorldCommandEntityInteractionStateChange>(); }
  public WorldCommandOpenQuestRewardLootPack AsFbWorldCommandOpenQuestRewardLootPack() { return this.As<WorldCommandOpenQuestRewardLootPack>(); }
  public WorldCommandOpenPlayerRecordLootPack AsFbWorldCommandOpenPlayerRecordLootPack() { return this.As<WorldCommandOpenPlayerRecordLootPack>(); }
  public WorldCommandSetSpawnPoint AsFbWorldCommandSetSpawnPoint() { return this.As<WorldCommandSetSpawnPoint>(); }
  public WorldCommandConfigureSuspendedUnit AsFbWorldCommandConfigureSuspendedUnit() { return this.As<WorldCommandConfigureSuspendedUnit>(); }
  public WorldCommandSuspendUnit AsFbWorldCommandSuspendUnit() { return this.As<WorldCommandSuspendUnit>(); }
  public WorldCommandStartQuest AsFbWorldCommandStartQuest() { return this.As<WorldCommandStartQuest>(); }
  public WorldCommandShuffleDailyQuests AsFbWorldCommandShuffleDailyQuests() { return this.As<WorldCommandShuffleDailyQuests>(); }
  public WorldCommandChangeQuestTracking AsFbWorldCommandChangeQuestTracking() { return this.As<WorldCommandChangeQuestTracking>(); }
  public WorldCommandChangeQuestDirty AsFbWorldCommandChangeQuestDirty() { return this.As<WorldCommandChangeQuestDirty>(); }
  public WorldCommandUpdateSeason AsFbWorldCommandUpdateSeason() { return this.As<WorldCommandUpdateSeason>(); }
  public WorldCommandPendingSeasonRewardGrantFailed AsFbWorldCommandPendingSeasonRewardGrantFailed() { return this.As<WorldCommandPendingSeasonRewardGrantFailed>(); }
  public WorldCommandAcknowledgeSeasonReward AsFbWorldCommandAcknowledgeSeasonReward() { return this.As<WorldCommandAcknowledgeSeasonReward>(); }
  public WorldCommandAcknowledgePendingQuestReward AsFbWorldCommandAcknowledgePendingQuestReward() { return this.As<WorldCommandAcknowledgePendingQuestReward>(); }
  public WorldCommandPendingQuestRewardGrantFailed AsFbWorldCommandPendingQuestRewardGrantFailed() { return this.As<WorldCommandPendingQuestRewardGrantFailed>(); }
  public WorldCommandTurnInQuest AsFbWorldCommandTurnInQuest() { return this.As<WorldCommandTurnInQuest>(); }
  /// <summary>
  /// The draft wrappers below come as start, end and reroll variants. This class holds only one
  /// command at a time and keeps no history, so it neither orders nor pairs them; each is cast on
  /// its own like any other.
  /// </summary>
  public WorldCommandAbilityUpgradeDraftStart AsFbWorldCommandAbilityUpgradeDraftStart() { return this.As<WorldCommandAbilityUpgradeDraftStart>(); }
  public WorldCommandAbilityUpgradeDraftEnd AsFbWorldCommandAbilityUpgradeDraftEnd() { return this.As<WorldCommandAbilityUpgradeDraftEnd>(); }
  public WorldCommandRerollAbilityUpgradeDraft AsFbWorldCommandRerollAbilityUpgradeDraft() { return this.As<WorldCommandRerollAbilityUpgradeDraft>(); }
  public WorldCommandAbilityUnlockForRunDraftStart AsFbWorldCommandAbilityUnlockForRunDraftStart() { return this.As<WorldCommandAbilityUnlockForRunDraftStart>(); }
  public WorldCommandAbilityUnlockForRunDraftEnd AsFbWorldCommandAbilityUnlockForRunDraftEnd() { return this.As<WorldCommandAbilityUnlockForRunDraftEnd>(); }
  public WorldCommandRerollAbilityUnlockForRunDraft AsFbWorldCommandRerollAbilityUnlockForRunDraft() { return this.As<WorldCommandRerollAbilityUnlockForRunDraft>(); }
  public WorldCommandItemDraftStart AsFbWorldCommandItemDraftStart() { return this.As<WorldCommandItemDraftStart>(); }
  public WorldCommandItemDraftEnd AsFbWorldCommandItemDraftEnd() { return this.As<WorldCommandItemDraftEnd>(); }
  public WorldCommandRerollItemDraft AsFbWorldCommandRerollItemDraft() { return this.As<WorldCommandRerollItemDraft>(); }
  public WorldCommandPassiveUpgradeDraftEnd AsFbWorldCommandPassiveUpgradeDraftEnd() { return this.As<WorldCommandPassiveUpgradeDraftEnd>(); }
  public WorldCommandRerollPassiveDraft AsFbWorldCommandRerollPassiveDraft() { return this.As<WorldCommandRerollPassiveDraft>(); }
  public WorldCommandPassAndHealFromPassiveDraft AsFbWorldCommandPassAndHealFromPassiveDraft() { return this.As<WorldCommandPassAndHealFromPassiveDraft>(); }
  public WorldCommandAbilityAscensionDraftStart AsFbWorldCommandAbilityAscensionDraftStart() { return this.As<WorldCommandAbilityAscensionDraftStart>(); }
  public WorldCommandAbilityAscensionDraftEnd AsFbWorldCommandAbilityAscensionDraftEnd() { return this.As<WorldCommandAbilityAscensionDraftEnd>(); }
  public WorldCommandRerollAbilityAscensionDraft AsFbWorldCommandRerollAbilityAscensionDraft() { return this.As<WorldCommandRerollAbilityAscensionDraft>(); }
  public WorldCommandSeaBreachEventTriggered AsFbWorldCommandSeaBreachEventTriggered() { return this.As<WorldCommandSeaBreachEventTriggered>(); }
  public WorldCommandMaxPlayerCount AsFbWorldCommandMaxPlayerCount() { return this.As<WorldCommandMaxPlayerCount>(); }
  /// <summary>
  /// Because a mismatch returns null instead of throwing, the usual way to read a union is a null
  /// test. For example: var c = u.AsFbWorldCommandUnlockChunk(); if (c != null) use c.
  /// Alternatively, switch on u.Type first and call only the accessor it names.
  /// </summary>
  public WorldCommandUnlockChunk AsFbWorldCommandUnlockChunk() { return this.As<WorldCommandUnlockChunk>(); }
  public WorldCommandSetStageStarted AsFbWorldCommandSetStageStarted() { return this.As<WorldCommandSetStageStarted>(); }
  public WorldCommandSetBattleStarted AsFbWorldCommandSetBattleStarted() { return this.As<WorldCommandSetBattleStarted>(); }
  public WorldCommandChangeStage AsFbWorldCommandChangeStage() { return this.As<WorldCommandChangeStage>(); }
  public WorldCommandCheatChangeStage AsFbWorldCommandCheatChangeStage() { return this.As<WorldCommandCheatChangeStage>(); }
  public WorldCommandCheatUnlockAllChunkChoices AsFbWorldCommandCheatUnlockAllChunkChoices() { return this.As<WorldCommandCheatUnlockAllChunkChoices>(); }
  public WorldCommandCheatApplyQuestCheatProgressData AsFbWorldCommandCheatApplyQuestCheatProgressData() { return this.As<WorldCommandCheatApplyQuestCheatProgressData>(); }
  public WorldCommandSetLifePoints AsFbWorldCommandSetLifePoints() { return this.As<WorldCommandSetLifePoints>(); }
  public WorldCommandSetPlayerClass AsFbWorldCommandSetPlayerClass() { return this.As<WorldCommandSetPlayerClass>(); }
  public WorldCommandSetPlayerCustomization AsFbWorldCommandSetPlayerCustomization() { return this.As<WorldCommandSetPlayerCustomization>(); }
  public WorldCommandPingWorldPosition AsFbWorldCommandPingWorldPosition() { return this.As<WorldCommandPingWorldPosition>(); }
  public WorldCommandPingAbilityHotbar AsFbWorldCommandPingAbilityHotbar() { return this.As<WorldCommandPingAbilityHotbar>(); }
  public WorldCommandPingTargetEntity AsFbWorldCommandPingTargetEntity() { return this.As<WorldCommandPingTargetEntity>(); }
  public WorldCommandSpawnDecoration AsFbWorldCommandSpawnDecoration() { return this.As<WorldCommandSpawnDecoration>(); }
  public WorldCommandCheatSetCorruption AsFbWorldCommandCheatSetCorruption() { return this.As<WorldCommandCheatSetCorruption>(); }
  public WorldCommandLoadCosmeticsOwned AsFbWorldCommandLoadCosmeticsOwned() { return this.As<WorldCommandLoadCosmeticsOwned>(); }
  public WorldCommandLoadPremiumPassOwned AsFbWorldCommandLoadPremiumPassOwned() { return this.As<WorldCommandLoadPremiumPassOwned>(); }
  public WorldCommandAttachCosmetics AsFbWorldCommandAttachCosmetics() { return this.As<WorldCommandAttachCosmetics>(); }
  public WorldCommandPurchaseTrinket AsFbWorldCommandPurchaseTrinket() { return this.As<WorldCommandPurchaseTrinket>(); }
  public WorldCommandUnequipTrinket AsFbWorldCommandUnequipTrinket() { return this.As<WorldCommandUnequipTrinket>(); }
  public WorldCommandSetEquippedTrinkets AsFbWorldCommandSetEquippedTrinkets() { return this.As<WorldCommandSetEquippedTrinkets>(); }
  public WorldCommandToggleTrinketFavorited AsFbWorldCommandToggleTrinketFavorited() { return this.As<WorldCommandToggleTrinketFavorited>(); }
  public WorldCommandLinkInteractable AsFbWorldCommandLinkInteractable() { return this.As<WorldCommandLinkInteractable>(); }
  public WorldCommandTeleportInteractable AsFbWorldCommandTeleportInteractable() { return this.As<WorldCommandTeleportInteractable>(); }
  public WorldCommandLoadCharacter AsFbWorldCommandLoadCharacter() { return this.As<WorldCommandLoadCharacter>(); }
  public WorldCommandCheatDraftAbility AsFbWorldCommandCheatDraftAbility() { return this.As<WorldCommandCheatDraftAbility>(); }
  public WorldCommandCheatDropAbilityInUse AsFbWorldCommandCheatDropAbilityInUse() { return this.As<WorldCommandCheatDropAbilityInUse>(); }
  public WorldCommandPlayCosmetic AsFbWorldCommandPlayCosmetic() { return this.As<WorldCommandPlayCosmetic>(); }
  public WorldCommandAnalyticsReferenceResetLevelDuration AsFbWorldCommandAnalyticsReferenceResetLevelDuration() { return this.As<WorldCommandAnalyticsReferenceResetLevelDuration>(); }
  public WorldCommandCheatClearCooldowns AsFbWorldCommandCheatClearCooldowns() { return this.As<WorldCommandCheatClearCooldowns>(); }
  public WorldCommandMarkDialogEventAsSeen AsFbWorldCommandMarkDialogEventAsSeen() { return this.As<WorldCommandMarkDialogEventAsSeen>(); }
  public WorldCommandNotifyInteractableSystemReady AsFbWorldCommandNotifyInteractableSystemReady() { return this.As<WorldCommandNotifyInteractableSystemReady>(); }
  public WorldCommandAbandonRunParty AsFbWorldCommandAbandonRunParty() { return this.As<WorldCommandAbandonRunParty>(); }
  /// <summary>
  /// Unlike its neighbours, this accessor returns FbWorldCommandT and its name has no suffix after
  /// FbWorldCommand. Pack pairs it with FbWorldCommand.Pack called directly, not through a
  /// WorldCommand type. A Value meant for this case must be an FbWorldCommandT or derive from it.
  /// </summary>
  public FbWorldCommandT AsFbWorldCommand() { return this.As<FbWorldCommandT>(); }
  public WorldCommandRunCreationFailed AsFbWorldCommandRunCreationFailed() { return this.As<WorldCommandRunCreationFailed>(); }
  public WorldCommandEndTurnAction AsFbWorldCommandEndTurnAction() { return this.As<WorldCommandEndTurnAction>(); }
  public WorldCommandResumeTurnAction AsFbWorldCommandResumeTurnAction() { return this.As<WorldCommandResumeTurnAction>(); }
  public WorldCommandCheatRecenterCombatPlayer AsFbWorldCommandCheatRecenterCombatPlayer() { return this.As<WorldCommandCheatRecenterCombatPlayer>(); }
  public WorldCommandReTargetAIAction AsFbWorldCommandReTargetAIAction() { return this.As<WorldCommandReTargetAIAction>(); }
  public WorldCommandClearUnitMovementLock AsFbWorldCommandClearUnitMovementLock() { return this.As<WorldCommandClearUnitMovementLock>(); }
  public WorldCommandSetPlayerParty AsFbWorldCommandSetPlayerParty() { return this.As<WorldCommandSetPlayerParty>(); }
  /// <summary>
  /// SetPlayerRecord here and CheatSetPlayerRecord earlier are distinct types with their own
  /// accessors and cases, as are SpawnUnit and CheatSpawnUnit, and ChangeStage and
  /// CheatChangeStage. A Value of one kind does not satisfy the other's accessor unless one type
  /// derives from the other.
  /// </summary>
  public WorldCommandSetPlayerRecord AsFbWorldCommandSetPlayerRecord() { return this.As<WorldCommandSetPlayerRecord>(); }
  public WorldCommandCheatSetPlayerUpgradeState AsFbWorldCommandCheatSetPlayerUpgradeState() { return this.As<WorldCommandCheatSetPlayerUpgradeState>(); }
  public WorldCommandCheatLockTrinket AsFbWorldCommandCheatLockTrinket() { return this.As<WorldCommandCheatLockTrinket>(); }
  public WorldCommandCheatUnlockTrinket AsFbWorldCommandCheatUnlockTrinket() { return this.As<WorldCommandCheatUnlockTrinket>(); }
  public WorldCommandCheatEquipTrinket AsFbWorldCommandCheatEquipTrinket() { return this.As<WorldCommandCheatEquipTrinket>(); }
  public WorldCommandCheatUnlockAllTrinkets AsFbWorldCommandCheatUnlockAllTrinkets() { return this.As<WorldCommandCheatUnlockAllTrinkets>(); }
  public WorldCommandCheatLockAllTrinkets AsFbWorldCommandCheatLockAllTrinkets() { return this.As<WorldCommandCheatLockAllTrinkets>(); }
  public WorldCommandCheatUnlockAllVestiges AsFbWorldCommandCheatUnlockAllVestiges() { return this.As<WorldCommandCheatUnlockAllVestiges>(); }
  public WorldCommandCheatSpawnUnit AsFbWorldCommandCheatSpawnUnit() { return this.As<WorldCommandCheatSpawnUnit>(); }
  public WorldCommandCheatWinBattle AsFbWorldCommandCheatWinBattle() { return this.As<WorldCommandCheatWinBattle>(); }
  public WorldCommandRecenterCombatPosition AsFbWorldCommandRecenterCombatPosition() { return this.As<WorldCommandRecenterCombatPosition>(); }
  public WorldCommandSetActiveDailyChallenges AsFbWorldCommandSetActiveDailyChallenges() { return this.As<WorldCommandSetActiveDailyChallenges>(); }
  public WorldCommandCheatTriggerNextBossPhase AsFbWorldCommandCheatTriggerNextBossPhase() { return this.As<WorldCommandCheatTriggerNextBossPhase>(); }
  public WorldCommandSpawnPickup AsFbWorldCommandSpawnPickup() { return this.As<WorldCommandSpawnPickup>(); }
  public WorldCommandSetPlayerSelectedRewardsSeason AsFbWorldCommandSetPlayerSelectedRewardsSeason() { return this.As<WorldCommandSetPlayerSelectedRewardsSeason>(); }
  public WorldCommandShareLoot AsFbWorldCommandShareLoot() { return this.As<WorldCommandShareLoot>(); }
  public WorldCommandPingInventoryHotbar AsFbWorldCommandPingInventoryHotbar() { return this.As<WorldCommandPingInventoryHotbar>(); }
  public WorldCommandModifyEquippedItemFromInteractable AsFbWorldCommandModifyEquippedItemFromInteractable() { return this.As<WorldCommandModifyEquippedItemFromInteractable>(); }
  public WorldCommandRefundInventoryCurrency AsFbWorldCommandRefundInventoryCurrency() { return this.As<WorldCommandRefundInventoryCurrency>(); }
  public WorldCommandAcknowledgeCosmeticVaultReward AsFbWorldCommandAcknowledgeCosmeticVaultReward() { return this.As<WorldCommandAcknowledgeCosmeticVaultReward>(); }
  public WorldCommandCheatRandomizeAllowedBooks AsFbWorldCommandCheatRandomizeAllowedBooks() { return this.As<WorldCommandCheatRandomizeAllowedBooks>(); }
  public WorldCommandCharacterRename AsFbWorldCommandCharacterRename() { return this.As<WorldCommandCharacterRename>(); }
  public WorldCommandCancelItemSwap AsFbWorldCommandCancelItemSwap() { return this.As<WorldCommandCancelItemSwap>(); }
  public WorldCommandChangeInputSchema AsFbWorldCommandChangeInputSchema() { return this.As<WorldCommandChangeInputSchema>(); }
  public WorldCommandTriggerInteractionStateChangeFromInk AsFbWorldCommandTriggerInteractionStateChangeFromInk() { return this.As<WorldCommandTriggerInteractionStateChangeFromInk>(); }
  public WorldCommandNotifyPartyRankChange AsFbWorldCommandNotifyPartyRankChange() { return this.As<WorldCommandNotifyPartyRankChange>(); }
  /// <summary>
  /// This is the last accessor, and it pairs with the final case of Pack. A new kind appended here
  /// should get its case appended there, so the two lists stay aligned.
  /// </summary>
  public WorldCommandGrantAuthoredChallengeRewards AsFbWorldCommandGrantAuthoredChallengeRewards() { return this.As<WorldCommandGrantAuthoredChallengeRewards>(); }

  /// <summary>
  /// Writes the held command into builder and returns its position as a plain int. It reads _o.Type
  /// to choose a case, then forwards the matching accessor's result, builder and context to that
  /// command's own Pack; _o itself is not changed. A null _o throws NullReferenceException at the
  /// switch, since Type is read before anything else.
  /// </summary>
  public static int Pack(FlatBufferBuilder builder, FbWorldCommandTypeUnion _o, IFlatBufferContext context) {
    // Only Type drives the choice; the switch does not look at Value, so a Value of the wrong
    // class is not detected at this level. C# rejects duplicate case labels, so each enum member
    // has at most one branch.
    switch (_o.Type) {
      // Covers every Type without a label, including integers cast to the enum that name no
      // member. This branch writes nothing to builder and returns 0. Listing default first does
      // not change matching, because C# case matching does not depend on the order of the labels.
      default: return 0;
      // Each case returns at once, so none falls through. Example: for Type = FbWorldCommandNone,
      // AsFbWorldCommandNone() supplies Value (or null), and
      // WorldCommandNone.FbWorldCommandNone.Pack writes it. The .Value of what that call returns
      // becomes this method's result.
      case FbWorldCommandType.FbWorldCommandNone: return WorldCommandNone.FbWorldCommandNone.Pack(builder, _o.AsFbWorldCommandNone(), context).Value;
      // The plain int taken through .Value keeps no record of which command kind was written. A
      // caller storing it must keep Type alongside it, as a FlatBuffers union stores a type field
      // next to the offset; otherwise a reader cannot tell which table the offset leads to.
      case FbWorldCommandType.FbWorldCommandPlayAbility: return WorldCommandPlayAbility.FbWorldCommandPlayAbility.Pack(builder, _o.AsFbWorldCommandPlayAbility(), context).Value;
      // builder is shared by the caller and the type-specific Pack, so whatever that Pack writes
      // accumulates in the same buffer the caller is assembling.
      case FbWorldCommandType.FbWorldCommandSpawnUnit: return WorldCommandSpawnUnit.FbWorldCommandSpawnUnit.Pack(builder, _o.AsFbWorldCommandSpawnUnit(), context).Value;
      // context is passed to every branch unchanged. This method neither reads it nor checks it
      // for null, so any use of it is left to the type-specific Pack.
      case FbWorldCommandType.FbWorldCommandSpawnInteractable: return WorldCommandSpawnInteractable.FbWorldCommandSpawnInteractable.Pack(builder, _o.AsFbWorldCommandSpawnInteractable(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatAddFriendshipPoints: return WorldCommandCheatAddFriendshipPoints.FbWorldCommandCheatAddFriendshipPoints.Pack(builder, _o.AsFbWorldCommandCheatAddFriendshipPoints(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatResetPlayerLevel: return WorldCommandCheatResetPlayerLevel.FbWorldCommandCheatResetPlayerLevel.Pack(builder, _o.AsFbWorldCommandCheatResetPlayerLevel(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatResetSeason: return WorldCommandCheatResetSeason.FbWorldCommandCheatResetSeason.Pack(builder, _o.AsFbWorldCommandCheatResetSeason(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatSetSeasonTimeShiftHours: return WorldCommandCheatSetSeasonTimeShiftHours.FbWorldCommandCheatSetSeasonTimeShiftHours.Pack(builder, _o.AsFbWorldCommandCheatSetSeasonTimeShiftHours(), context).Value;
      // In FlatBuffers a table cannot be started while another is still being built. The caller
      // should therefore run this Pack before starting the table that will store the returned
      // offset and the Type.
      case FbWorldCommandType.FbWorldCommandCheatSetMana: return WorldCommandCheatSetMana.FbWorldCommandCheatSetMana.Pack(builder, _o.AsFbWorldCommandCheatSetMana(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatGodMode: return WorldCommandCheatGodMode.FbWorldCommandCheatGodMode.Pack(builder, _o.AsFbWorldCommandCheatGodMode(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatStatus: return WorldCommandCheatStatus.FbWorldCommandCheatStatus.Pack(builder, _o.AsFbWorldCommandCheatStatus(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatAddOrRemoveItems: return WorldCommandCheatAddOrRemoveItems.FbWorldCommandCheatAddOrRemoveItems.Pack(builder, _o.AsFbWorldCommandCheatAddOrRemoveItems(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatSpawnItem: return WorldCommandCheatSpawnItem.FbWorldCommandCheatSpawnItem.Pack(builder, _o.AsFbWorldCommandCheatSpawnItem(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatResetPlayerRecord: return WorldCommandCheatResetPlayerRecord.FbWorldCommandCheatResetPlayerRecord.Pack(builder, _o.AsFbWorldCommandCheatResetPlayerRecord(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatCompleteQuest: return WorldCommandCheatCompleteQuest.FbWorldCommandCheatCompleteQuest.Pack(builder, _o.AsFbWorldCommandCheatCompleteQuest(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatApplyAbilityUpgrade: return WorldCommandCheatApplyAbilityUpgrade.FbWorldCommandCheatApplyAbilityUpgrade.Pack(builder, _o.AsFbWorldCommandCheatApplyAbilityUpgrade(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatApplyAbilityAscension: return WorldCommandCheatApplyAbilityAscension.FbWorldCommandCheatApplyAbilityAscension.Pack(builder, _o.AsFbWorldCommandCheatApplyAbilityAscension(), context).Value;
      case FbWorldCommandType.FbWorldCommandConsumeEquipment: return WorldCommandConsumeEquipment.FbWorldCommandConsumeEquipment.Pack(builder, _o.AsFbWorldCommandConsumeEquipment(), context).Value;
      // Nothing is cached here. Calling Pack a second time on the same union runs the
      // type-specific Pack again and returns whatever offset that run yields.
      case FbWorldCommandType.FbWorldCommandRemoveUnit: return WorldCommandRemoveUnit.FbWorldCommandRemoveUnit.Pack(builder, _o.AsFbWorldCommandRemoveUnit(), context).Value;
      case FbWorldCommandType.FbWorldCommandAddCombatZone: return WorldCommandAddCombatZone.FbWorldCommandAddCombatZone.Pack(builder, _o.AsFbWorldCommandAddCombatZone(), context).Value;
      case FbWorldCommandType.FbWorldCommandModifyInventoryCurrency: return WorldCommandModifyInventoryCurrency.FbWorldCommandModifyInventoryCurrency.Pack(builder, _o.AsFbWorldCommandModifyInventoryCurrency(), context).Value;
      case FbWorldCommandType.FbWorldCommandModifyStat: return WorldCommandModifyStat.FbWorldCommandModifyStat.Pack(builder, _o.AsFbWorldCommandModifyStat(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatModifyBoostedXp: return WorldCommandCheatModifyBoostedXp.FbWorldCommandCheatModifyBoostedXp.Pack(builder, _o.AsFbWorldCommandCheatModifyBoostedXp(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatModifyBoostedXpLastAwardDay: return WorldCommandCheatModifyBoostedXpLastAwardDay.FbWorldCommandCheatModifyBoostedXpLastAwardDay.Pack(builder, _o.AsFbWorldCommandCheatModifyBoostedXpLastAwardDay(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatModifyBoostedXpPartialDayDeduction: return WorldCommandCheatModifyBoostedXpPartialDayDeduction.FbWorldCommandCheatModifyBoostedXpPartialDayDeduction.Pack(builder, _o.AsFbWorldCommandCheatModifyBoostedXpPartialDayDeduction(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatKillEnemies: return WorldCommandCheatKillEnemies.FbWorldCommandCheatKillEnemies.Pack(builder, _o.AsFbWorldCommandCheatKillEnemies(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatKillUnit: return WorldCommandCheatKillUnit.FbWorldCommandCheatKillUnit.Pack(builder, _o.AsFbWorldCommandCheatKillUnit(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatKillPlayer: return WorldCommandCheatKillPlayer.FbWorldCommandCheatKillPlayer.Pack(builder, _o.AsFbWorldCommandCheatKillPlayer(), context).Value;
      // A mismatched Value reaches this point as null from the accessor. The type-specific Pack
      // receives that null as given, and what follows depends on that method, not on this class.
      case FbWorldCommandType.FbWorldCommandCheatWinRun: return WorldCommandCheatWinRun.FbWorldCommandCheatWinRun.Pack(builder, _o.AsFbWorldCommandCheatWinRun(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatSkipPrologue: return WorldCommandCheatSkipPrologue.FbWorldCommandCheatSkipPrologue.Pack(builder, _o.AsFbWorldCommandCheatSkipPrologue(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatWinBook: return WorldCommandCheatWinBook.FbWorldCommandCheatWinBook.Pack(builder, _o.AsFbWorldCommandCheatWinBook(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatAdvanceToVillain: return WorldCommandCheatAdvanceToVillain.FbWorldCommandCheatAdvanceToVillain.Pack(builder, _o.AsFbWorldCommandCheatAdvanceToVillain(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatAddStageMutator: return WorldCommandCheatAddStageMutator.FbWorldCommandCheatAddStageMutator.Pack(builder, _o.AsFbWorldCommandCheatAddStageMutator(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatClearClaimedRewards: return WorldCommandCheatClearClaimedRewards.FbWorldCommandCheatClearClaimedRewards.Pack(builder, _o.AsFbWorldCommandCheatClearClaimedRewards(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatEnterNarrativeStage: return WorldCommandCheatEnterNarrativeStage.FbWorldCommandCheatEnterNarrativeStage.Pack(builder, _o.AsFbWorldCommandCheatEnterNarrativeStage(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatGenerateLoot: return WorldCommandCheatGenerateLoot.FbWorldCommandCheatGenerateLoot.Pack(builder, _o.AsFbWorldCommandCheatGenerateLoot(), context).Value;
      case FbWorldCommandType.FbWorldCommandAddStatusEffect: return WorldCommandAddStatusEffect.FbWorldCommandAddStatusEffect.Pack(builder, _o.AsFbWorldCommandAddStatusEffect(), context).Value;
      case FbWorldCommandType.FbWorldCommandRemoveStatusEffect: return WorldCommandRemoveStatusEffect.FbWorldCommandRemoveStatusEffect.Pack(builder, _o.AsFbWorldCommandRemoveStatusEffect(), context).Value;
      case FbWorldCommandType.FbWorldCommandApplyPlayerPurchasedStatusEffects: return WorldCommandApplyPlayerPurchasedStatusEffects.FbWorldCommandApplyPlayerPurchasedStatusEffects.Pack(builder, _o.AsFbWorldCommandApplyPlayerPurchasedStatusEffects(), context).Value;
      case FbWorldCommandType.FbWorldCommandPickUpAndDropLoot: return WorldCommandPickUpAndDropLoot.FbWorldCommandPickUpAndDropLoot.Pack(builder, _o.AsFbWorldCommandPickUpAndDropLoot(), context).Value;
      case FbWorldCommandType.FbWorldCommandSwapInventorySlots: return WorldCommandSwapInventorySlots.FbWorldCommandSwapInventorySlots.Pack(builder, _o.AsFbWorldCommandSwapInventorySlots(), context).Value;
      case FbWorldCommandType.FbWorldCommandActivatePickup: return WorldCommandActivatePickup.FbWorldCommandActivatePickup.Pack(builder, _o.AsFbWorldCommandActivatePickup(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatDeleteInventory: return WorldCommandCheatDeleteInventory.FbWorldCommandCheatDeleteInventory.Pack(builder, _o.AsFbWorldCommandCheatDeleteInventory(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatUpdatePlayerRecord: return WorldCommandCheatUpdatePlayerRecord.FbWorldCommandCheatUpdatePlayerRecord.Pack(builder, _o.AsFbWorldCommandCheatUpdatePlayerRecord(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatSetPlayerRecord: return WorldCommandCheatSetPlayerRecord.FbWorldCommandCheatSetPlayerRecord.Pack(builder, _o.AsFbWorldCommandCheatSetPlayerRecord(), context).Value;
      case FbWorldCommandType.FbWorldCommandEntityInteractionStateChange: return WorldCommandEntityInteractionStateChange.FbWorldCommandEntityInteractionStateChange.Pack(builder, _o.AsFbWorldCommandEntityInteractionStateChange(), context).Value;
      case FbWorldCommandType.FbWorldCommandOpenQuestRewardLootPack: return WorldCommandOpenQuestRewardLootPack.FbWorldCommandOpenQuestRewardLootPack.Pack(builder, _o.AsFbWorldCommandOpenQuestRewardLootPack(), context).Value;
      case FbWorldCommandType.FbWorldCommandOpenPlayerRecordLootPack: return WorldCommandOpenPlayerRecordLootPack.FbWorldCommandOpenPlayerRecordLootPack.Pack(builder, _o.AsFbWorldCommandOpenPlayerRecordLootPack(), context).Value;
      // The only result this method decides for itself is 0, from the default branch. Every other
      // value comes from a type-specific Pack.
      case FbWorldCommandType.FbWorldCommandSetSpawnPoint: return WorldCommandSetSpawnPoint.FbWorldCommandSetSpawnPoint.Pack(builder, _o.AsFbWorldCommandSetSpawnPoint(), context).Value;
      case FbWorldCommandType.FbWorldCommandConfigureSuspendedUnit: return WorldCommandConfigureSuspendedUnit.FbWorldCommandConfigureSuspendedUnit.Pack(builder, _o.AsFbWorldCommandConfigureSuspendedUnit(), context).Value;
      case FbWorldCommandType.FbWorldCommandSuspendUnit: return WorldCommandSuspendUnit.FbWorldCommandSuspendUnit.Pack(builder, _o.AsFbWorldCommandSuspendUnit(), context).Value;
      case FbWorldCommandType.FbWorldCommandStartQuest: return WorldCommandStartQuest.FbWorldCommandStartQuest.Pack(builder, _o.AsFbWorldCommandStartQuest(), context).Value;
      case FbWorldCommandType.FbWorldCommandShuffleDailyQuests: return WorldCommandShuffleDailyQuests.FbWorldCommandShuffleDailyQuests.Pack(builder, _o.AsFbWorldCommandShuffleDailyQuests(), context).Value;
      case FbWorldCommandType.FbWorldCommandChangeQuestTracking: return WorldCommandChangeQuestTracking.FbWorldCommandChangeQuestTracking.Pack(builder, _o.AsFbWorldCommandChangeQuestTracking(), context).Value;
      case FbWorldCommandType.FbWorldCommandChangeQuestDirty: return WorldCommandChangeQuestDirty.FbWorldCommandChangeQuestDirty.Pack(builder, _o.AsFbWorldCommandChangeQuestDirty(), context).Value;
      case FbWorldCommandType.FbWorldCommandUpdateSeason: return WorldCommandUpdateSeason.FbWorldCommandUpdateSeason.Pack(builder, _o.AsFbWorldCommandUpdateSeason(), context).Value;
      case FbWorldCommandType.FbWorldCommandPendingSeasonRewardGrantFailed: return WorldCommandPendingSeasonRewardGrantFailed.FbWorldCommandPendingSeasonRewardGrantFailed.Pack(builder, _o.AsFbWorldCommandPendingSeasonRewardGrantFailed(), context).Value;
      case FbWorldCommandType.FbWorldCommandAcknowledgeSeasonReward: return WorldCommandAcknowledgeSeasonReward.FbWorldCommandAcknowledgeSeasonReward.Pack(builder, _o.AsFbWorldCommandAcknowledgeSeasonReward(), context).Value;
      case FbWorldCommandType.FbWorldCommandAcknowledgePendingQuestReward: return WorldCommandAcknowledgePendingQuestReward.FbWorldCommandAcknowledgePendingQuestReward.Pack(builder, _o.AsFbWorldCommandAcknowledgePendingQuestReward(), context).Value;
      case FbWorldCommandType.FbWorldCommandPendingQuestRewardGrantFailed: return WorldCommandPendingQuestRewardGrantFailed.FbWorldCommandPendingQuestRewardGrantFailed.Pack(builder, _o.AsFbWorldCommandPendingQuestRewardGrantFailed(), context).Value;
      case FbWorldCommandType.FbWorldCommandTurnInQuest: return WorldCommandTurnInQuest.FbWorldCommandTurnInQuest.Pack(builder, _o.AsFbWorldCommandTurnInQuest(), context).Value;
      case FbWorldCommandType.FbWorldCommandAbilityUpgradeDraftStart: return WorldCommandAbilityUpgradeDraftStart.FbWorldCommandAbilityUpgradeDraftStart.Pack(builder, _o.AsFbWorldCommandAbilityUpgradeDraftStart(), context).Value;
      case FbWorldCommandType.FbWorldCommandAbilityUpgradeDraftEnd: return WorldCommandAbilityUpgradeDraftEnd.FbWorldCommandAbilityUpgradeDraftEnd.Pack(builder, _o.AsFbWorldCommandAbilityUpgradeDraftEnd(), context).Value;
      case FbWorldCommandType.FbWorldCommandRerollAbilityUpgradeDraft: return WorldCommandRerollAbilityUpgradeDraft.FbWorldCommandRerollAbilityUpgradeDraft.Pack(builder, _o.AsFbWorldCommandRerollAbilityUpgradeDraft(), context).Value;
      case FbWorldCommandType.FbWorldCommandAbilityUnlockForRunDraftStart: return WorldCommandAbilityUnlockForRunDraftStart.FbWorldCommandAbilityUnlockForRunDraftStart.Pack(builder, _o.AsFbWorldCommandAbilityUnlockForRunDraftStart(), context).Value;
      case FbWorldCommandType.FbWorldCommandAbilityUnlockForRunDraftEnd: return WorldCommandAbilityUnlockForRunDraftEnd.FbWorldCommandAbilityUnlockForRunDraftEnd.Pack(builder, _o.AsFbWorldCommandAbilityUnlockForRunDraftEnd(), context).Value;
      case FbWorldCommandType.FbWorldCommandRerollAbilityUnlockForRunDraft: return WorldCommandRerollAbilityUnlockForRunDraft.FbWorldCommandRerollAbilityUnlockForRunDraft.Pack(builder, _o.AsFbWorldCommandRerollAbilityUnlockForRunDraft(), context).Value;
      case FbWorldCommandType.FbWorldCommandItemDraftStart: return WorldCommandItemDraftStart.FbWorldCommandItemDraftStart.Pack(builder, _o.AsFbWorldCommandItemDraftStart(), context).Value;
      case FbWorldCommandType.FbWorldCommandItemDraftEnd: return WorldCommandItemDraftEnd.FbWorldCommandItemDraftEnd.Pack(builder, _o.AsFbWorldCommandItemDraftEnd(), context).Value;
      case FbWorldCommandType.FbWorldCommandRerollItemDraft: return WorldCommandRerollItemDraft.FbWorldCommandRerollItemDraft.Pack(builder, _o.AsFbWorldCommandRerollItemDraft(), context).Value;
      case FbWorldCommandType.FbWorldCommandPassiveUpgradeDraftEnd: return WorldCommandPassiveUpgradeDraftEnd.FbWorldCommandPassiveUpgradeDraftEnd.Pack(builder, _o.AsFbWorldCommandPassiveUpgradeDraftEnd(), context).Value;
      case FbWorldCommandType.FbWorldCommandRerollPassiveDraft: return WorldCommandRerollPassiveDraft.FbWorldCommandRerollPassiveDraft.Pack(builder, _o.AsFbWorldCommandRerollPassiveDraft(), context).Value;
      case FbWorldCommandType.FbWorldCommandPassAndHealFromPassiveDraft: return WorldCommandPassAndHealFromPassiveDraft.FbWorldCommandPassAndHealFromPassiveDraft.Pack(builder, _o.AsFbWorldCommandPassAndHealFromPassiveDraft(), context).Value;
      case FbWorldCommandType.FbWorldCommandAbilityAscensionDraftStart: return WorldCommandAbilityAscensionDraftStart.FbWorldCommandAbilityAscensionDraftStart.Pack(builder, _o.AsFbWorldCommandAbilityAscensionDraftStart(), context).Value;
      case FbWorldCommandType.FbWorldCommandAbilityAscensionDraftEnd: return WorldCommandAbilityAscensionDraftEnd.FbWorldCommandAbilityAscensionDraftEnd.Pack(builder, _o.AsFbWorldCommandAbilityAscensionDraftEnd(), context).Value;
      case FbWorldCommandType.FbWorldCommandRerollAbilityAscensionDraft: return WorldCommandRerollAbilityAscensionDraft.FbWorldCommandRerollAbilityAscensionDraft.Pack(builder, _o.AsFbWorldCommandRerollAbilityAscensionDraft(), context).Value;
      case FbWorldCommandType.FbWorldCommandSeaBreachEventTriggered: return WorldCommandSeaBreachEventTriggered.FbWorldCommandSeaBreachEventTriggered.Pack(builder, _o.AsFbWorldCommandSeaBreachEventTriggered(), context).Value;
      case FbWorldCommandType.FbWorldCommandMaxPlayerCount: return WorldCommandMaxPlayerCount.FbWorldCommandMaxPlayerCount.Pack(builder, _o.AsFbWorldCommandMaxPlayerCount(), context).Value;
      // Type is read once at the switch, and Value is read afterwards by the accessor, in two
      // separate steps. Changing either property while Pack runs can pair the chosen case with a
      // different Value than intended.
      case FbWorldCommandType.FbWorldCommandUnlockChunk: return WorldCommandUnlockChunk.FbWorldCommandUnlockChunk.Pack(builder, _o.AsFbWorldCommandUnlockChunk(), context).Value;
      case FbWorldCommandType.FbWorldCommandSetStageStarted: return WorldCommandSetStageStarted.FbWorldCommandSetStageStarted.Pack(builder, _o.AsFbWorldCommandSetStageStarted(), context).Value;
      case FbWorldCommandType.FbWorldCommandSetBattleStarted: return WorldCommandSetBattleStarted.FbWorldCommandSetBattleStarted.Pack(builder, _o.AsFbWorldCommandSetBattleStarted(), context).Value;
      case FbWorldCommandType.FbWorldCommandChangeStage: return WorldCommandChangeStage.FbWorldCommandChangeStage.Pack(builder, _o.AsFbWorldCommandChangeStage(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatChangeStage: return WorldCommandCheatChangeStage.FbWorldCommandCheatChangeStage.Pack(builder, _o.AsFbWorldCommandCheatChangeStage(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatUnlockAllChunkChoices: return WorldCommandCheatUnlockAllChunkChoices.FbWorldCommandCheatUnlockAllChunkChoices.Pack(builder, _o.AsFbWorldCommandCheatUnlockAllChunkChoices(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatApplyQuestCheatProgressData: return WorldCommandCheatApplyQuestCheatProgressData.FbWorldCommandCheatApplyQuestCheatProgressData.Pack(builder, _o.AsFbWorldCommandCheatApplyQuestCheatProgressData(), context).Value;
      case FbWorldCommandType.FbWorldCommandSetLifePoints: return WorldCommandSetLifePoints.FbWorldCommandSetLifePoints.Pack(builder, _o.AsFbWorldCommandSetLifePoints(), context).Value;
      case FbWorldCommandType.FbWorldCommandSetPlayerClass: return WorldCommandSetPlayerClass.FbWorldCommandSetPlayerClass.Pack(builder, _o.AsFbWorldCommandSetPlayerClass(), context).Value;
      case FbWorldCommandType.FbWorldCommandSetPlayerCustomization: return WorldCommandSetPlayerCustomization.FbWorldCommandSetPlayerCustomization.Pack(builder, _o.AsFbWorldCommandSetPlayerCustomization(), context).Value;
      case FbWorldCommandType.FbWorldCommandPingWorldPosition: return WorldCommandPingWorldPosition.FbWorldCommandPingWorldPosition.Pack(builder, _o.AsFbWorldCommandPingWorldPosition(), context).Value;
      case FbWorldCommandType.FbWorldCommandPingAbilityHotbar: return WorldCommandPingAbilityHotbar.FbWorldCommandPingAbilityHotbar.Pack(builder, _o.AsFbWorldCommandPingAbilityHotbar(), context).Value;
      case FbWorldCommandType.FbWorldCommandPingTargetEntity: return WorldCommandPingTargetEntity.FbWorldCommandPingTargetEntity.Pack(builder, _o.AsFbWorldCommandPingTargetEntity(), context).Value;
      case FbWorldCommandType.FbWorldCommandSpawnDecoration: return WorldCommandSpawnDecoration.FbWorldCommandSpawnDecoration.Pack(builder, _o.AsFbWorldCommandSpawnDecoration(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatSetCorruption: return WorldCommandCheatSetCorruption.FbWorldCommandCheatSetCorruption.Pack(builder, _o.AsFbWorldCommandCheatSetCorruption(), context).Value;
      case FbWorldCommandType.FbWorldCommandLoadCosmeticsOwned: return WorldCommandLoadCosmeticsOwned.FbWorldCommandLoadCosmeticsOwned.Pack(builder, _o.AsFbWorldCommandLoadCosmeticsOwned(), context).Value;
      case FbWorldCommandType.FbWorldCommandLoadPremiumPassOwned: return WorldCommandLoadPremiumPassOwned.FbWorldCommandLoadPremiumPassOwned.Pack(builder, _o.AsFbWorldCommandLoadPremiumPassOwned(), context).Value;
      case FbWorldCommandType.FbWorldCommandAttachCosmetics: return WorldCommandAttachCosmetics.FbWorldCommandAttachCosmetics.Pack(builder, _o.AsFbWorldCommandAttachCosmetics(), context).Value;
      case FbWorldCommandType.FbWorldCommandPurchaseTrinket: return WorldCommandPurchaseTrinket.FbWorldCommandPurchaseTrinket.Pack(builder, _o.AsFbWorldCommandPurchaseTrinket(), context).Value;
      case FbWorldCommandType.FbWorldCommandUnequipTrinket: return WorldCommandUnequipTrinket.FbWorldCommandUnequipTrinket.Pack(builder, _o.AsFbWorldCommandUnequipTrinket(), context).Value;
      case FbWorldCommandType.FbWorldCommandSetEquippedTrinkets: return WorldCommandSetEquippedTrinkets.FbWorldCommandSetEquippedTrinkets.Pack(builder, _o.AsFbWorldCommandSetEquippedTrinkets(), context).Value;
      case FbWorldCommandType.FbWorldCommandToggleTrinketFavorited: return WorldCommandToggleTrinketFavorited.FbWorldCommandToggleTrinketFavorited.Pack(builder, _o.AsFbWorldCommandToggleTrinketFavorited(), context).Value;
      case FbWorldCommandType.FbWorldCommandLinkInteractable: return WorldCommandLinkInteractable.FbWorldCommandLinkInteractable.Pack(builder, _o.AsFbWorldCommandLinkInteractable(), context).Value;
      case FbWorldCommandType.FbWorldCommandTeleportInteractable: return WorldCommandTeleportInteractable.FbWorldCommandTeleportInteractable.Pack(builder, _o.AsFbWorldCommandTeleportInteractable(), context).Value;
      case FbWorldCommandType.FbWorldCommandLoadCharacter: return WorldCommandLoadCharacter.FbWorldCommandLoadCharacter.Pack(builder, _o.AsFbWorldCommandLoadCharacter(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatDraftAbility: return WorldCommandCheatDraftAbility.FbWorldCommandCheatDraftAbility.Pack(builder, _o.AsFbWorldCommandCheatDraftAbility(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatDropAbilityInUse: return WorldCommandCheatDropAbilityInUse.FbWorldCommandCheatDropAbilityInUse.Pack(builder, _o.AsFbWorldCommandCheatDropAbilityInUse(), context).Value;
      case FbWorldCommandType.FbWorldCommandPlayCosmetic: return WorldCommandPlayCosmetic.FbWorldCommandPlayCosmetic.Pack(builder, _o.AsFbWorldCommandPlayCosmetic(), context).Value;
      case FbWorldCommandType.FbWorldCommandAnalyticsReferenceResetLevelDuration: return WorldCommandAnalyticsReferenceResetLevelDuration.FbWorldCommandAnalyticsReferenceResetLevelDuration.Pack(builder, _o.AsFbWorldCommandAnalyticsReferenceResetLevelDuration(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatClearCooldowns: return WorldCommandCheatClearCooldowns.FbWorldCommandCheatClearCooldowns.Pack(builder, _o.AsFbWorldCommandCheatClearCooldowns(), context).Value;
      case FbWorldCommandType.FbWorldCommandMarkDialogEventAsSeen: return WorldCommandMarkDialogEventAsSeen.FbWorldCommandMarkDialogEventAsSeen.Pack(builder, _o.AsFbWorldCommandMarkDialogEventAsSeen(), context).Value;
      case FbWorldCommandType.FbWorldCommandNotifyInteractableSystemReady: return WorldCommandNotifyInteractableSystemReady.FbWorldCommandNotifyInteractableSystemReady.Pack(builder, _o.AsFbWorldCommandNotifyInteractableSystemReady(), context).Value;
      case FbWorldCommandType.FbWorldCommandAbandonRunParty: return WorldCommandAbandonRunParty.FbWorldCommandAbandonRunParty.Pack(builder, _o.AsFbWorldCommandAbandonRunParty(), context).Value;
      // This is the only branch that calls Pack directly on FbWorldCommand instead of through a
      // WorldCommand type, and the only one whose accessor returns FbWorldCommandT. Its output
      // still flows through the same builder and context as every other case.
      case FbWorldCommandType.FbWorldCommand: return FbWorldCommand.Pack(builder, _o.AsFbWorldCommand(), context).Value;
      case FbWorldCommandType.FbWorldCommandRunCreationFailed: return WorldCommandRunCreationFailed.FbWorldCommandRunCreationFailed.Pack(builder, _o.AsFbWorldCommandRunCreationFailed(), context).Value;
      case FbWorldCommandType.FbWorldCommandEndTurnAction: return WorldCommandEndTurnAction.FbWorldCommandEndTurnAction.Pack(builder, _o.AsFbWorldCommandEndTurnAction(), context).Value;
      case FbWorldCommandType.FbWorldCommandResumeTurnAction: return WorldCommandResumeTurnAction.FbWorldCommandResumeTurnAction.Pack(builder, _o.AsFbWorldCommandResumeTurnAction(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatRecenterCombatPlayer: return WorldCommandCheatRecenterCombatPlayer.FbWorldCommandCheatRecenterCombatPlayer.Pack(builder, _o.AsFbWorldCommandCheatRecenterCombatPlayer(), context).Value;
      case FbWorldCommandType.FbWorldCommandReTargetAIAction: return WorldCommandReTargetAIAction.FbWorldCommandReTargetAIAction.Pack(builder, _o.AsFbWorldCommandReTargetAIAction(), context).Value;
      case FbWorldCommandType.FbWorldCommandClearUnitMovementLock: return WorldCommandClearUnitMovementLock.FbWorldCommandClearUnitMovementLock.Pack(builder, _o.AsFbWorldCommandClearUnitMovementLock(), context).Value;
      case FbWorldCommandType.FbWorldCommandSetPlayerParty: return WorldCommandSetPlayerParty.FbWorldCommandSetPlayerParty.Pack(builder, _o.AsFbWorldCommandSetPlayerParty(), context).Value;
      case FbWorldCommandType.FbWorldCommandSetPlayerRecord: return WorldCommandSetPlayerRecord.FbWorldCommandSetPlayerRecord.Pack(builder, _o.AsFbWorldCommandSetPlayerRecord(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatSetPlayerUpgradeState: return WorldCommandCheatSetPlayerUpgradeState.FbWorldCommandCheatSetPlayerUpgradeState.Pack(builder, _o.AsFbWorldCommandCheatSetPlayerUpgradeState(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatLockTrinket: return WorldCommandCheatLockTrinket.FbWorldCommandCheatLockTrinket.Pack(builder, _o.AsFbWorldCommandCheatLockTrinket(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatUnlockTrinket: return WorldCommandCheatUnlockTrinket.FbWorldCommandCheatUnlockTrinket.Pack(builder, _o.AsFbWorldCommandCheatUnlockTrinket(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatEquipTrinket: return WorldCommandCheatEquipTrinket.FbWorldCommandCheatEquipTrinket.Pack(builder, _o.AsFbWorldCommandCheatEquipTrinket(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatUnlockAllTrinkets: return WorldCommandCheatUnlockAllTrinkets.FbWorldCommandCheatUnlockAllTrinkets.Pack(builder, _o.AsFbWorldCommandCheatUnlockAllTrinkets(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatLockAllTrinkets: return WorldCommandCheatLockAllTrinkets.FbWorldCommandCheatLockAllTrinkets.Pack(builder, _o.AsFbWorldCommandCheatLockAllTrinkets(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatUnlockAllVestiges: return WorldCommandCheatUnlockAllVestiges.FbWorldCommandCheatUnlockAllVestiges.Pack(builder, _o.AsFbWorldCommandCheatUnlockAllVestiges(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatSpawnUnit: return WorldCommandCheatSpawnUnit.FbWorldCommandCheatSpawnUnit.Pack(builder, _o.AsFbWorldCommandCheatSpawnUnit(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatWinBattle: return WorldCommandCheatWinBattle.FbWorldCommandCheatWinBattle.Pack(builder, _o.AsFbWorldCommandCheatWinBattle(), context).Value;
      case FbWorldCommandType.FbWorldCommandRecenterCombatPosition: return WorldCommandRecenterCombatPosition.FbWorldCommandRecenterCombatPosition.Pack(builder, _o.AsFbWorldCommandRecenterCombatPosition(), context).Value;
      case FbWorldCommandType.FbWorldCommandSetActiveDailyChallenges: return WorldCommandSetActiveDailyChallenges.FbWorldCommandSetActiveDailyChallenges.Pack(builder, _o.AsFbWorldCommandSetActiveDailyChallenges(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatTriggerNextBossPhase: return WorldCommandCheatTriggerNextBossPhase.FbWorldCommandCheatTriggerNextBossPhase.Pack(builder, _o.AsFbWorldCommandCheatTriggerNextBossPhase(), context).Value;
      case FbWorldCommandType.FbWorldCommandSpawnPickup: return WorldCommandSpawnPickup.FbWorldCommandSpawnPickup.Pack(builder, _o.AsFbWorldCommandSpawnPickup(), context).Value;
      case FbWorldCommandType.FbWorldCommandSetPlayerSelectedRewardsSeason: return WorldCommandSetPlayerSelectedRewardsSeason.FbWorldCommandSetPlayerSelectedRewardsSeason.Pack(builder, _o.AsFbWorldCommandSetPlayerSelectedRewardsSeason(), context).Value;
      case FbWorldCommandType.FbWorldCommandShareLoot: return WorldCommandShareLoot.FbWorldCommandShareLoot.Pack(builder, _o.AsFbWorldCommandShareLoot(), context).Value;
      case FbWorldCommandType.FbWorldCommandPingInventoryHotbar: return WorldCommandPingInventoryHotbar.FbWorldCommandPingInventoryHotbar.Pack(builder, _o.AsFbWorldCommandPingInventoryHotbar(), context).Value;
      case FbWorldCommandType.FbWorldCommandModifyEquippedItemFromInteractable: return WorldCommandModifyEquippedItemFromInteractable.FbWorldCommandModifyEquippedItemFromInteractable.Pack(builder, _o.AsFbWorldCommandModifyEquippedItemFromInteractable(), context).Value;
      case FbWorldCommandType.FbWorldCommandRefundInventoryCurrency: return WorldCommandRefundInventoryCurrency.FbWorldCommandRefundInventoryCurrency.Pack(builder, _o.AsFbWorldCommandRefundInventoryCurrency(), context).Value;
      case FbWorldCommandType.FbWorldCommandAcknowledgeCosmeticVaultReward: return WorldCommandAcknowledgeCosmeticVaultReward.FbWorldCommandAcknowledgeCosmeticVaultReward.Pack(builder, _o.AsFbWorldCommandAcknowledgeCosmeticVaultReward(), context).Value;
      case FbWorldCommandType.FbWorldCommandCheatRandomizeAllowedBooks: return WorldCommandCheatRandomizeAllowedBooks.FbWorldCommandCheatRandomizeAllowedBooks.Pack(builder, _o.AsFbWorldCommandCheatRandomizeAllowedBooks(), context).Value;
      case FbWorldCommandType.FbWorldCommandCharacterRename: return WorldCommandCharacterRename.FbWorldCommandCharacterRename.Pack(builder, _o.AsFbWorldCommandCharacterRename(), context).Value;
      case FbWorldCommandType.FbWorldCommandCancelItemSwap: return WorldCommandCancelItemSwap.FbWorldCommandCancelItemSwap.Pack(builder, _o.AsFbWorldCommandCancelItemSwap(), context).Value;
      case FbWorldCommandType.FbWorldCommandChangeInputSchema: return WorldCommandChangeInputSchema.FbWorldCommandChangeInputSchema.Pack(builder, _o.AsFbWorldCommandChangeInputSchema(), context).Value;
      case FbWorldCommandType.FbWorldCommandTriggerInteractionStateChangeFromInk: return WorldCommandTriggerInteractionStateChangeFromInk.FbWorldCommandTriggerInteractionStateChangeFromInk.Pack(builder, _o.AsFbWorldCommandTriggerInteractionStateChangeFromInk(), context).Value;
      case FbWorldCommandType.FbWorldCommandNotifyPartyRankChange: return WorldCommandNotifyPartyRankChange.FbWorldCommandNotifyPartyRankChange.Pack(builder, _o.AsFbWorldCommandNotifyPartyRankChange(), context).Value;
      // This is the last labelled case. A Type value outside this list falls to default and yields
      // 0 rather than an error, so a missing case for a new kind shows up only as a 0 result.
      case FbWorldCommandType.FbWorldCommandGrantAuthoredChallengeRewards: return WorldCommandGrantAuthoredChallengeRewards.FbWorldCommandGrantAuthoredChallengeRewards.Pack(builder, _o.AsFbWorldCommandGrantAuthoredChallengeRewards(), context).Value;
    }
  }
}


}
