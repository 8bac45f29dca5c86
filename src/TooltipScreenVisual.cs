/*
 * Turns hover events into the content of a single serialized TooltipUI. ShowWorldUnitTooltips
 * handles hovered world entities and ShowUITooltips handles hovered UI elements; each checks its
 * input, resolves asset data through the AssetLibrary and read-only world databases, then sends
 * the result to a private Render method. Every Render method ends in one primaryTooltip.Set
 * overload, together with the default position, flipped position and anchor it was given. Some
 * Render methods first take a pooled localization context, scoped with using so that it lasts only
 * for the Set call. The ability and status paths also fill the shared abilityHelperDatas list and
 * clear it after Set.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using UnityEngine;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix
{
    /// <summary>
    /// Thin routing layer over a single TooltipUI. Every Show and Render call writes to the same
    /// primaryTooltip, so a new hover replaces the previous content and never adds a second
    /// tooltip.
    /// </summary>
    public sealed class TooltipScreenVisual : BaseScreenVisual
    {
        /// <summary>
        /// Returned by GetResourceName, which lets callers find this screen's resource by name.
        /// </summary>
        public const string ResourceName = "TooltipScreenVisual";
        
        /// <summary>
        /// The only tooltip widget this class drives. Initialize, HideTooltips, UpdateVisibilities
        /// and every Render path all reach it.
        /// </summary>
        [SerializeField] TooltipUI primaryTooltip;
        /// <summary>
        /// Serialized offset that is exposed read-only through WorldTooltipOffset. This class never
        /// applies it to a position itself.
        /// </summary>
        [SerializeField] private Vector2 worldTooltipOffset = Vector2.zero;
        
        public override string GetResourceName() => ResourceName;
        public Vector2 WorldTooltipOffset => worldTooltipOffset;
        /// <summary>
        /// Scratch list reused across renders so that a new list is not allocated on every hover.
        /// Each path that fills it clears it again after calling Set, so it should be empty
        /// whenever a render starts.
        /// </summary>
        readonly List<HelperData> abilityHelperDatas = new();

        /// <summary>
        /// Passes the asset, event, localization and gamepad-context dependencies through to the
        /// tooltip. It then clears the tooltip so that the screen starts out showing nothing.
        /// </summary>
        public void Initialize(ClientAssetDB setClientAssetDb, LansaLix.EcsEventSystem.EventDB setEventDb, LocalizationSystem.State.IReadonly setLocalizationRo, GamepadUIContextSystem.State.IReadonly setGamepadUIContextSystemRo)
        {
            primaryTooltip.Initialize(setClientAssetDb, setEventDb, setLocalizationRo, setGamepadUIContextSystemRo);
            HideTooltips();
        }

        /// <summary>
        /// Clears the one tooltip. Because there is only primaryTooltip, this removes everything
        /// this screen shows.
        /// </summary>
        public void HideTooltips()
        {
            primaryTooltip.Clear();
        }

        /// <summary>
        /// The targeting flag is passed straight to the tooltip, which decides how its own
        /// visibility reacts to it.
        /// </summary>
        public void UpdateVisibilities(bool isPlayerTargeting)
        {
            primaryTooltip.UpdateVisibilities(isPlayerTargeting);
        }

        /// <summary>
        /// attachedUnitHandle is the unit this tooltip screen belongs to. It is used both to skip
        /// self-hover and as the owner or player handle for the Render calls below.
        /// </summary>
        public void ShowWorldUnitTooltips(
            EntityHandle attachedUnitHandle,
            EntityHandle localPlayerUnitHandle,
            LansaLix.EcsEventSystem.EventInputHoverEntity eventInputHoverEntityUI,
            ClientUnitState.IReadOnly clientUnitStateRo,
            WorldState.IReadonly worldState,
            AssetLibrary assetLibrary,
            Vector3 defaultPos,
            Vector3 flippedPos,
            TooltipAnchor anchor)
        {
            // The event only contributes the hovered entity. Position and anchor come from the
            // caller's defaultPos, flippedPos and anchor arguments.
            EntityHandle unitEntityHandle = eventInputHoverEntityUI.EntHandleHovered;
            // Handles are compared by value. Hovering the attached unit itself ends here before
            // any database is queried.
            if(unitEntityHandle == attachedUnitHandle)
            {
                // Don't display tooltips for our own unit!
                return;
            }

            // All five read-only databases are fetched up front, although each switch branch below
            // uses only one or two of them.
            EntityDB.IReadonly entityDb = worldState.GetEntityDBRo();
            TotemDB.IReadonly totemDb = worldState.GetTotemDBRo();
            InteractableDB.IReadonly interactableDb = worldState.GetInteractableDBRo();
            PickupDB.IReadonly pickupDb = worldState.GetPickupDBRo();
            UnitCombatDB.IReadonly unitCombatDb = worldState.GetUnitCombatDBRo();

            // Don't attempt to show any status effect information on friendly unit
            if(unitCombatDb.GetHasEntity(unitEntityHandle) && unitCombatDb.GetTeam(unitEntityHandle) == Team.Friendly)
            {
                // The team check runs only when the combat DB knows the entity. Interactables,
                // totems and pickups without combat data pass on to the type switch.
                return;
            }

            // Only Interactable, Totem and Pickup produce a tooltip. Every other entity type falls
            // out of the switch and leaves the tooltip as it was.
            EntityType entityType = entityDb.GetEntityType(unitEntityHandle);
            switch(entityType)
            {
                case EntityType.Interactable:
                {
                    // The interactable stores a data GUID, not the data itself, so the asset
                    // library has to resolve it. An unknown GUID silently skips the tooltip.
                    string interactableDataGuid = interactableDb.GetInteractableDataGuid(unitEntityHandle);
                    if(!assetLibrary.TryGetData<InteractableData>(interactableDataGuid, out InteractableData interactableData))
                    {
                        break;
                    }
                    StatusEffectEntryData statusEffectEntryData = interactableData.GetStatusEffectEntryData();
                    // Both the entry and its StatusEffectData may be missing. An interactable
                    // without a status effect shows nothing rather than an empty tooltip.
                    if(statusEffectEntryData == null || statusEffectEntryData.StatusEffectData == null)
                    {
                        break;
                    }
                    // The interactable's status effect is rendered as static data
                    // (RenderStatusEffectData), not as a live state, so no stack list or X-hide
                    // control is shown.
                    RenderStatusEffectData(attachedUnitHandle, localPlayerUnitHandle, statusEffectEntryData.StatusEffectData, clientUnitStateRo, worldState, assetLibrary, defaultPos, flippedPos, anchor);
                    break;
                }
                case EntityType.Totem:
                {
                    // Short-circuit order matters here: the asset lookup runs only after the totem
                    // DB has produced a GUID. Failure at either step breaks out without rendering.
                    if(!totemDb.TryGetTotemDataGuid(unitEntityHandle, out string totemDataGuid) 
                       || !assetLibrary.TryGetData<TotemData>(totemDataGuid, out TotemData totemData))
                    {
                        break;
                    }

                    RenderTotem(attachedUnitHandle, totemData, worldState, assetLibrary, defaultPos, flippedPos, anchor);
                    break;
                }
                case EntityType.Pickup:
                {
                    // All three checks must pass: the pickup DB has a GUID, the asset library
                    // resolves it, and the data's ShowTooltips flag is set. Pickups with
                    // ShowTooltips off never reach RenderPickup.
                    if (pickupDb.TryGetPickupDataGuid(unitEntityHandle, out string pickupDataGuid) &&
                        assetLibrary.TryGetData<PickupData>(pickupDataGuid, out var pickupData) && pickupData.ShowTooltips)
                        RenderPickup(attachedUnitHandle, unitEntityHandle, pickupData, worldState, assetLibrary, defaultPos, flippedPos, anchor);
                    break;
                }
            }

        }

        /// <summary>
        /// Single entry point for UI hovers. The event carries what was hovered (HoverItemType and
        /// its payload), whose context it is (OwnerEntityHandle), the related source entity, and
        /// where to place the tooltip.
        /// </summary>
        public void ShowUITooltips(LansaLix.EcsEventSystem.EventHoverUI ev,
            EntityHandle localPlayerUnitHandle,
            ClientUnitState.IReadOnly clientUnitStateRo,
            LocalizationSystem.State.IReadonly localizationRo,
            WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldStateRo,
            AssetLibrary assetLibrary)
        {
            // The default and flipped positions plus the anchor are passed unchanged to every
            // Render call, so the tooltip can choose between the two positions.
            Vector3 defaultPos = ev.TooltipPositionDefault;
            Vector3 flippedPos = ev.TooltipPositionFlipped;
            TooltipAnchor anchor = ev.Anchor;
            // playerEntHandle is the event's owner, which can differ from localPlayerUnitHandle.
            // The localization contexts receive both handles.
            EntityHandle playerEntHandle = ev.OwnerEntityHandle;
            // The source entity is only used by the TotemAuraState branch, where it is passed as
            // the caster.
            EntityHandle abilityEntHandle = ev.SourceEntityHandle;
            bool allowRightClickHelper = ev.AllowRightClickHelper;
            string manualHelperTitle = ev.ManualHelperTitle;
            string manualHelperDescription = ev.ManualHelperDescription;

            // These three read-only DBs are fetched for every event. Only CosmeticData uses the
            // ability and combat DBs directly, and generationDbRo is not read here.
            AbilityDB.IReadonly abilityDbRo = worldStateRo.GetAbilityDBRo();
            UnitCombatDB.IReadonly unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            WorldGenerationDB.IReadonly generationDbRo = worldStateRo.GetWorldGenerationDBRo();
            
            // One pooled unit localization context with no damage preview is shared by every
            // branch that takes unitEntityLocContext. It is disposed when this method returns, so
            // it must not be kept after the switch.
            using var _ = UnitEntityLocalizationContext.GetFromPool(localPlayerUnitHandle, playerEntHandle, DamagePreviewType.None, assetLibrary, worldStateRo, out var unitEntityLocContext);
            
            switch (ev.HoverItemType)
            {
                case LansaLix.EcsEventSystem.HoverItemType.GenericText:
                {
                    // Text and sprite come from the event, resolved through localization. If the
                    // event has no generic text, the tooltip is left untouched.
                    if (ev.TryGetGenericText(localizationRo, out string title, out string description))
                        RenderGenericText(playerEntHandle, title, description, ev.GetManualSpriteNullable(),  defaultPos, flippedPos, anchor);
                    break;
                }
                case LansaLix.EcsEventSystem.HoverItemType.AbilityState:
                {
                    // An invalid ability handle skips rendering. RenderAbilityState repeats the
                    // same check before its database lookup.
                    if (ev.AbilityHandle.IsValid)
                        RenderAbilityState(playerEntHandle, ev.AbilityHandle, ev.ShowXHide, clientUnitStateRo, localizationRo, worldStateRo, assetLibrary,
                            defaultPos, flippedPos, anchor, ev.UseAbilityBaseData);
                    break;
                }
                case LansaLix.EcsEventSystem.HoverItemType.AbilityData:
                {
                    if (ev.TryGetAbilityData(out AbilityData abilityData))
                    {
                        // Ability data with no in-use instance: the Invalid handle tells the
                        // context and RenderAbilityData that there are no upgrades or ascension to
                        // read. The context uses the AbilityData damage preview and is disposed at
                        // the end of this block.
                        using var __ = AbilityDataLocalizationContext.GetFromPool(abilityData, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, localPlayerUnitHandle, playerEntHandle, DamagePreviewType.AbilityData, worldStateRo, localizationRo, assetLibrary, out var abilityDataLocalizationContext);
                        // Set before rendering, so that any values the tooltip resolves through
                        // this context use the base-amount setting requested by the event.
                        abilityDataLocalizationContext.SetUseBaseAmount(ev.UseAbilityBaseData);
                        // showXHide is fixed at false for raw ability data, unlike the
                        // AbilityState path, which forwards ev.ShowXHide.
                        RenderAbilityData(playerEntHandle, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, abilityData,
                            false, clientUnitStateRo, worldStateRo, assetLibrary, abilityDataLocalizationContext, defaultPos, flippedPos, anchor);
                    }
                    break;
                }
                case LansaLix.EcsEventSystem.HoverItemType.StatusEffectState:
                {
                    // StatusEffectState and StatusEffectData both use TryGetStatusEffectData. The
                    // hover type alone decides whether live stacks and X-hide are shown or only
                    // the static data.
                    if (ev.TryGetStatusEffectData(out StatusEffectData statusEffectData))
                        RenderStatusEffectState(playerEntHandle, localPlayerUnitHandle, statusEffectData, ev.ShowXHide, clientUnitStateRo, worldStateRo, assetLibrary,
                            defaultPos, flippedPos, anchor);
                    break;
                }
                case LansaLix.EcsEventSystem.HoverItemType.StatusEffectData:
                {
                    if (ev.TryGetStatusEffectData(out StatusEffectData statusEffectData))
                        RenderStatusEffectData(playerEntHandle, localPlayerUnitHandle, statusEffectData, clientUnitStateRo, worldStateRo, assetLibrary,
                            defaultPos, flippedPos, anchor);
                    break;
                }
                case LansaLix.EcsEventSystem.HoverItemType.TotemAuraState:
                {
                    // Argument order is easy to misread here: the owner goes in as the attached
                    // totem, the local player as the viewer, and the event's source entity as the
                    // caster.
                    if (ev.TryGetTotemAuraData(out TotemAuraData totemAuraData))
                        RenderTotemAuraState(playerEntHandle, localPlayerUnitHandle, abilityEntHandle, totemAuraData, worldStateRo, assetLibrary,
                            defaultPos, flippedPos, anchor);
                    break;
                }
                case LansaLix.EcsEventSystem.HoverItemType.ItemData:
                {
                    // The event yields a stateless item description plus an optional handle.
                    // RenderItem uses the handle only to look up live equipment stats.
                    if (ev.TryGetStatelessItem(out IItemable statelessItem, out EntityHandle itemHandle))
                        RenderItem(playerEntHandle, statelessItem, itemHandle, allowRightClickHelper, ev.AllowQuestRewardHelper, ev.ForceFancyFrame, manualHelperTitle, manualHelperDescription, worldEngineRo, worldStateRo, assetLibrary, unitEntityLocContext,
                            defaultPos, flippedPos, anchor);
                    break;
                }
                case LansaLix.EcsEventSystem.HoverItemType.CosmeticData:
                {
                    // Cosmetic hovers use the ability and combat DBs fetched above rather than a
                    // localization context.
                    if (ev.TryGetCosmeticData(out var cosmeticData))
                        RenderCosmeticData(playerEntHandle, abilityDbRo, unitCombatDbRo, cosmeticData,
                            manualHelperTitle, manualHelperDescription, 
                            defaultPos, flippedPos, anchor);
                    break;
                }
                case LansaLix.EcsEventSystem.HoverItemType.StatData:
                {
                    if (ev.TryGetStatData(out var statData))
                        RenderStatData(playerEntHandle, statData, unitEntityLocContext, defaultPos, flippedPos, anchor);
                    break;
                }
                case LansaLix.EcsEventSystem.HoverItemType.HelperDatas:
                {
                    // Helper lists get their own context with the HelperData damage preview
                    // instead of the shared no-preview context, so values inside helper text are
                    // resolved for that preview type.
                    if (ev.TryGetHelperAndStatDatas(out var helperDatas, out var statDatas))
                    {
                        using var ___ = UnitEntityLocalizationContext.GetFromPool(localPlayerUnitHandle,  
                            playerEntHandle, DamagePreviewType.HelperData, assetLibrary, worldStateRo, out var unitEntityLocalizationContext);
                        
                        RenderHelperDatas(playerEntHandle, helperDatas, statDatas, unitEntityLocalizationContext, defaultPos, flippedPos, anchor);
                    }
                    break;
                }
                case LansaLix.EcsEventSystem.HoverItemType.ValueType:
                    // No payload check: the raw long value and its value type are always rendered,
                    // even when the event carries no other data.
                    RenderValue(playerEntHandle, ev.Value, ev.HoverItemValueType, manualHelperTitle, manualHelperDescription,
                        unitEntityLocContext, defaultPos, flippedPos, anchor);
                    break;
                case LansaLix.EcsEventSystem.HoverItemType.VillainAndDifficultyTierData:
                {
                    // All three lookups run, with no short-circuit, so each out variable is
                    // assigned. The tooltip is built if at least one succeeds, and the rest are
                    // passed along as whatever their Try method left.
                    bool villainSuccess = ev.TryGetVillainData(out VillainData villainData);
                    bool difficultySuccess = ev.TryGetDifficultyTierData(out DifficultyTierData difficultyTierData);
                    bool challengeRunSuccess = ev.TryGetChallengeRunData(out ChallengeRunData challengeRunData);

                    if (villainSuccess || difficultySuccess || challengeRunSuccess)
                    {
                        StatusEffectData challengeBuffData = null;
                        // The boss challenge buff is looked up only when villain data exists. For
                        // example, a hover that has only difficulty tier data renders with
                        // challengeBuffData still null.
                        if (villainData != null && DifficultyHelper.TryGetBossChallengeBuffAffix(villainData.VillainUnit, worldStateRo, assetLibrary,
                                out var challengeBuffStatusEntryData))
                        {
                            challengeBuffData = challengeBuffStatusEntryData.StatusEffectData;
                        }

                        RenderVillainAndDifficultyTierData(playerEntHandle, villainData, challengeBuffData, difficultyTierData, challengeRunData,
                            manualHelperTitle, manualHelperDescription, unitEntityLocContext, defaultPos, flippedPos, anchor);
                    }

                    break;
                }
                case LansaLix.EcsEventSystem.HoverItemType.StageMutatorData:
                {
                    if (ev.TryGetStageMutatorData(out StageMutatorData stageMutatorData))
                    {
                        // Mutators flagged IsHiddenFromUI are resolved but never rendered, so
                        // hovering one leaves the current tooltip unchanged.
                        if (!stageMutatorData.IsHiddenFromUI)
                            RenderStageMutatorData(playerEntHandle, stageMutatorData, unitEntityLocContext, defaultPos, flippedPos, anchor);
                    }
                    
                    break;
                }
                case LansaLix.EcsEventSystem.HoverItemType.SeaBreachEventChoice:
                {
                    if (ev.TryGetSeaBreachEventChoice(out SeaBreachEventChoice seaBreachEventChoice))
                        RenderSeaBreachEventChoice(playerEntHandle, seaBreachEventChoice, unitEntityLocContext, defaultPos, flippedPos, anchor);
                    break;
                }
                case LansaLix.EcsEventSystem.HoverItemType.CharacterClassData:
                {
                    // The Try method name is used exactly as declared on the event.
                    if (ev.TryGetCharacterClasssData(out CharacterClassData cls))
                        RenderCharacterClassData(playerEntHandle, cls, defaultPos, flippedPos, anchor);
                    break;
                }
                case LansaLix.EcsEventSystem.HoverItemType.TrinketData:
                {
                    // The second out value decides whether the trinket's hover section is shown.
                    // It is passed on to the tooltip unchanged.
                    if (ev.TryGetTrinketData(out TrinketData trinketData, out bool showTrinketHover))
                        RenderTrinketData(playerEntHandle, trinketData, showTrinketHover, 
                            unitEntityLocContext, defaultPos, flippedPos, anchor);
                    break;
                }
                case LansaLix.EcsEventSystem.HoverItemType.VestigeSetState:
                {
                    // The vestige set is passed as live state, together with the shared unit
                    // localization context.
                    if (ev.TryGetVestigeSetState(out VestigeSetState vestigeSetState))
                        RenderVestigeSet(playerEntHandle, vestigeSetState, unitEntityLocContext, defaultPos, flippedPos, anchor);
                    break;
                }
            }
        }

        void RenderGenericText(EntityHandle playerEntHandle, string title, string description, Sprite manualSprite,
            Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
        {
            // The false flag and the two empty strings fill the frame and manual-helper
            // parameters, which a plain text tooltip does not use.
            primaryTooltip.Set(playerEntHandle, title, description, manualSprite, false, string.Empty, string.Empty, defaultPos, flippedPos, anchor);
        }

        /// <summary>
        /// Branches on the stateless item's entity type. Each supported type resolves its own data
        /// class by GUID, and any other type is logged and ignored.
        /// </summary>
        void RenderItem(
            EntityHandle playerEntHandle, 
            IItemable statelessItem,
            EntityHandle itemHandle,
            bool allowRightClickHelper,
            bool allowQuestRewardHelper,
            bool useCosmeticFrame,
            string manualHelperTitle,
            string manualHelperDescription,
            WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldStateRo,
            AssetLibrary assetLibrary,
            ILocalizationParameterContext localizationContext,
            Vector3 defaultPos,
            Vector3 flippedPos,
            TooltipAnchor anchor)
        {
            switch (statelessItem.EntityType)
            {
                case EntityType.Equipment:
                {
                    if (assetLibrary.TryGetData<EquipmentData>(statelessItem.Guid, out var equipmentData))
                    {
                        // Pooled list of (stat, value) pairs, disposed at the end of this block.
                        // It stays empty when there is no live equipment instance.
                        using var _ = GenericPools.GetList(out List<(StatData StatData, int Stacks)> dynamicStats);

                        var equipmentDb = worldStateRo.GetEquipmentDBRo();
                        // Live rolled stats exist only for a valid handle that the equipment DB
                        // knows. A shop or reward preview with an invalid handle shows the base
                        // equipment data and no dynamic stats.
                        if (itemHandle.IsValid && equipmentDb.GetHasEntity(itemHandle))
                        {
                            var equipmentStats = equipmentDb.GetEquipmentDynamicStats(itemHandle);
                            foreach (var equipmentStat in equipmentStats.GetDynamicStatsRo())
                            {
                                // Stats whose GUID the library cannot resolve are dropped
                                // silently, so the list can be shorter than the item's stored stat
                                // list.
                                if (assetLibrary.TryGetData<StatData>(equipmentStat.StatDataGuid, out var statData))
                                {
                                    dynamicStats.Add((statData, equipmentStat.StatValue));
                                }
                            }
                        }
                        
                        // The quest-reward helper is shown only when it was requested and the
                        // player has not unlocked the item. For example, true requested and item
                        // already unlocked gives false.
                        allowQuestRewardHelper = allowQuestRewardHelper && !InventoryDBHelper.IsItemUnlocked(playerEntHandle, equipmentData, worldEngineRo, worldStateRo, assetLibrary);
                        primaryTooltip.Set(playerEntHandle, equipmentData, dynamicStats, allowRightClickHelper, allowQuestRewardHelper, useCosmeticFrame, manualHelperTitle, manualHelperDescription, 
                            localizationContext, defaultPos, flippedPos, anchor);
                    }
                    break;
                }
                case EntityType.PlainItem:
                {
                    if (assetLibrary.TryGetData<PlainItemData>(statelessItem.Guid, out var plainItemData))
                    {
                        // Plain items are passed the ability and combat DBs directly and no
                        // localization context.
                        primaryTooltip.Set(playerEntHandle, worldStateRo.GetAbilityDBRo(), worldStateRo.GetUnitCombatDBRo(),
                            plainItemData, useCosmeticFrame, manualHelperTitle, manualHelperDescription,
                            defaultPos, flippedPos, anchor);
                    }
                    break;
                }
                case EntityType.Cosmetic:
                {
                    if (assetLibrary.TryGetData<CosmeticData>(statelessItem.Guid, out var cosmeticData))
                    {
                        // Cosmetics render as keyed name and description text with no sprite
                        // (null). useCosmeticFrame is passed where plain text passes false.
                        primaryTooltip.Set(playerEntHandle, cosmeticData.NameKey, cosmeticData.DescriptionKey, null, useCosmeticFrame, manualHelperTitle,
                            manualHelperDescription, defaultPos, flippedPos, anchor);
                    }
                    break;
                }
                default:
                {
                    // Unsupported types produce a warning and leave the tooltip unchanged rather
                    // than throwing.
                    Log.Warning(LogGroups.UI, $"We do not support stateless item tooltips for entity type {statelessItem.EntityType}", LogOptions.None);
                    break;
                }
            }
        }

        /// <summary>
        /// Resolves a live ability slot to its data, builds an AbilityState localization context,
        /// and then renders through the same path as raw ability data.
        /// </summary>
        void RenderAbilityState(EntityHandle playerEntHandle, WorldHandle.Handle<WorldHandle.AbilityInUse> abilityHandle, bool showXHide, 
            ClientUnitState.IReadOnly clientUnitStateRo, LocalizationSystem.State.IReadonly localizationRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, 
            Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor, bool useAbilityBaseData)
        {
            if (abilityHandle.IsInvalid)
            {
                return;
            }

            AbilityDB.IReadonly abilityDbRo = worldStateRo.GetAbilityDBRo();
            // The in-use ability is looked up under the owner's handle. If either the GUID lookup
            // or the asset lookup fails, nothing is rendered.
            if (abilityDbRo.TryGetAbilityInUseDataId(playerEntHandle, abilityHandle, out string abilityGuid) &&
                assetLibrary.TryGetData(abilityGuid, out AbilityData data))
            {
                // playerEntHandle is passed as both viewer and owner here, so values are previewed
                // from the owner's point of view.
                using var _ = AbilityDataLocalizationContext.GetFromPool(data, 
                    abilityHandle, playerEntHandle, playerEntHandle, DamagePreviewType.AbilityState, worldStateRo, localizationRo, assetLibrary, out var abilityLocalizationContext);
                abilityLocalizationContext.SetUseBaseAmount(useAbilityBaseData);
                RenderAbilityData(playerEntHandle, abilityHandle, data, showXHide, clientUnitStateRo, worldStateRo, assetLibrary,
                    abilityLocalizationContext, defaultPos, flippedPos, anchor);
            }
        }

        /// <summary>
        /// Builds the ability tooltip from three sources: the ability's own helper entries, the
        /// applied upgrades (each turned into a socket entry carrying its rarity), and the helper
        /// entries of those upgrades' status effects.
        /// </summary>
        void RenderAbilityData(EntityHandle playerEntHandle, WorldHandle.Handle<WorldHandle.AbilityInUse> abilityHandle, AbilityData abilityData, bool showXHide, 
            ClientUnitState.IReadOnly clientUnitStateRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary,
            ILocalizationParameterContext localizationContext, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
        {
            AbilityDB.IReadonly abilityDbRo = worldStateRo.GetAbilityDBRo();
            StatusEffectDB.IReadonly statusEffectDbRo = worldStateRo.GetStatusEffectDBRo();
            UnitCombatDB.IReadonly unitCombatRo = worldStateRo.GetUnitCombatDBRo();
            
            // Adds the ability's helper datas to the shared scratch list. The merge below appends
            // upgrade helpers to this list.
            StatusEffectHelper.PopulateAdditionalHelperDatasFromAbilityData(abilityData, playerEntHandle, statusEffectDbRo, abilityHelperDatas);
            
            // With an invalid handle (raw ability data) there are no upgrades to read, so an empty
            // array keeps the loop below free of null checks.
            IReadOnlyList<AbilityUpgradeState.IReadonly> appliedAbilityUpgrades = abilityHandle.IsValid 
                ? abilityDbRo.GetUpgrades(playerEntHandle, abilityHandle) 
                : Array.Empty<AbilityUpgradeState.IReadonly>();
            bool abilityAscended = abilityHandle.IsValid && abilityDbRo.GetAbilityAscended(playerEntHandle, abilityHandle);
            // In combat only when the client state has a value and that value is true. A failed
            // lookup counts as not in combat.
            bool inCombat = clientUnitStateRo.TryGetUnitIsInCombat(playerEntHandle, out bool isInCombat, true) && isInCombat;
            
            using var _ = GenericPools.GetList(out List<StatusEffectData> upgradeStatusDataList);
            using var __ = GenericPools.GetList(out List<TooltipSocketEntry> upgradeDataTooltipSocketEntries);
            
            // Each upgrade whose data resolves adds its status effect to both lists in the same
            // order, so socket entry i belongs to status effect i. Upgrades that do not resolve
            // are skipped in both lists.
            foreach (var upgradeState in appliedAbilityUpgrades)
            {
                var upgradeId = upgradeState.GetAbilityUpgradeGuid();
                if (assetLibrary.TryGetData<AbilityUpgradeData>(upgradeId, out var upgradeData, false))
                {
                    var statusEffect = upgradeData.StatusEffect;
                    upgradeStatusDataList.Add(statusEffect);
                    upgradeDataTooltipSocketEntries.Add(new TooltipSocketEntry(statusEffect, upgradeState.GetRarity()));
                }
            }

            // Merges upgrade helpers into the ability's helpers without adding duplicates. For
            // example, ability helpers [A] and upgrade helpers [A, B] give [A, B].
            foreach (var upgradeStatData in upgradeStatusDataList)
            {
                var helperDatas = upgradeStatData.GetAdditionalHelperDatas();
                foreach (var helperData in helperDatas)
                {
                    if (!abilityHelperDatas.Contains(helperData))
                        abilityHelperDatas.Add(helperData);
                }
            }
            
            primaryTooltip.Set(playerEntHandle, abilityData, upgradeDataTooltipSocketEntries, abilityHelperDatas, abilityAscended, inCombat, showXHide, abilityDbRo, unitCombatRo, statusEffectDbRo,
                localizationContext, worldStateRo, assetLibrary, defaultPos, flippedPos, anchor);

            // Cleared after Set so that the next render starts from an empty shared list.
            abilityHelperDatas.Clear();
        }

        void RenderCosmeticData(
            EntityHandle playerEntHandle,
            AbilityDB.IReadonly abilityDbRo,
            UnitCombatDB.IReadonly unitCombatDbRo,
            CosmeticData cosmeticData,
            string manualHelperTitle,
            string manualHelperDescription,
            Vector3 defaultPos,
            Vector3 flippedPos,
            TooltipAnchor anchor)
        {
            // Cosmetic data reaches the tooltip through the overload that takes the ability and
            // combat DBs. The manual helper text is passed on unchanged.
            primaryTooltip.Set(playerEntHandle, abilityDbRo, unitCombatDbRo,
                cosmeticData, manualHelperTitle, manualHelperDescription, defaultPos, flippedPos, anchor);
        }

        void RenderStatData(EntityHandle playerEntHandle, StatData statData, ILocalizationParameterContext localizationContext,
            Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
        {
            primaryTooltip.Set(playerEntHandle, statData, localizationContext, defaultPos, flippedPos, anchor);
        }

        void RenderVillainAndDifficultyTierData(EntityHandle playerEntHandle, VillainData villainData, StatusEffectData challengeBuffData, DifficultyTierData difficultyTierData, ChallengeRunData challengeRunData, string manualHelperTitle,
            string manualHelperDescription, ILocalizationParameterContext localizationContext, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
        {
            // Any of villainData, difficultyTierData and challengeRunData may be null here,
            // because the caller renders when at least one lookup succeeds.
            primaryTooltip.Set(playerEntHandle, villainData, challengeBuffData, difficultyTierData, challengeRunData, manualHelperTitle, manualHelperDescription, localizationContext, defaultPos, flippedPos, anchor);
        }

        void RenderStageMutatorData(EntityHandle playerEntHandle, StageMutatorData stageMutatorData,
            ILocalizationParameterContext localizationContext, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
        {
            primaryTooltip.Set(playerEntHandle, stageMutatorData, localizationContext, defaultPos, flippedPos, anchor);
        }

        void RenderSeaBreachEventChoice(EntityHandle playerEntHandle, SeaBreachEventChoice seaBreachEventChoice,
            ILocalizationParameterContext localizationContext, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
        {
            primaryTooltip.Set(playerEntHandle, seaBreachEventChoice, localizationContext, defaultPos, flippedPos, anchor);
        }

        void RenderCharacterClassData(EntityHandle playerEntHandle, CharacterClassData characterClassData,
            Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
        {
            primaryTooltip.Set(playerEntHandle, characterClassData, defaultPos, flippedPos, anchor);
        }
        
        void RenderTrinketData(EntityHandle playerEntHandle, TrinketData trinketData, bool showTrinketHover,
            ILocalizationParameterContext localizationContext, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
        {
            primaryTooltip.Set(playerEntHandle, trinketData, showTrinketHover, localizationContext, defaultPos, flippedPos, anchor);
        }
        /// <summary>
        /// Live status tooltip. attachedUnitHandle is the unit carrying the effect, and
        /// localPlayerUnitHandle is the viewer used for localization.
        /// </summary>
        void RenderStatusEffectState(EntityHandle attachedUnitHandle, EntityHandle localPlayerUnitHandle, StatusEffectData statusEffectData, bool showXHide,
            ClientUnitState.IReadOnly clientUnitStateRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, 
            Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
        {
            StatusEffectDB.IReadonly statusDb = worldStateRo.GetStatusEffectDBRo();
            UnitCombatDB.IReadonly unitCombatDb = worldStateRo.GetUnitCombatDBRo();

            using var _ = GenericPools.GetList(out List<(EntityHandle EntityHandle, string Name, int Stacks)> stackEntries);
            // Per-source stacks are listed only for effects that create a separate instance per
            // applying unit. Other effects pass an empty list.
            if (statusEffectData.CreateNewInstancePerUnit)
            {
                foreach (var status in statusDb.GetStatusEffects(attachedUnitHandle))
                {
                    // Each matching instance becomes one row with its source's display name and
                    // stacks. For example, two enemies applying the same effect with 3 and 1
                    // stacks give two rows.
                    if (status.StatusDataId == statusEffectData.Guid)
                    {
                        string displayName = unitCombatDb.GetDisplayName(status.SourceUnitEntityHandle);
                        int stacks = status.Stacks;
                        stackEntries.Add((status.SourceUnitEntityHandle, displayName, stacks));
                    }
                }
            }

            using var __ = StatusEffectStateLocalizationContext.GetFromPool(statusEffectData, localPlayerUnitHandle, attachedUnitHandle, worldStateRo, assetLibrary, out var statusEffectStateLocalizationContext);
            
            // AddRange does not remove duplicates, unlike the merge in RenderAbilityData. The list
            // is cleared after Set.
            abilityHelperDatas.AddRange(statusEffectData.GetAdditionalHelperDatas());

            primaryTooltip.Set(attachedUnitHandle, localPlayerUnitHandle, statusEffectData, stackEntries, abilityHelperDatas, clientUnitStateRo, statusEffectStateLocalizationContext, defaultPos, flippedPos, anchor, showXHide);
            abilityHelperDatas.Clear();
        }

        /// <summary>
        /// Static status tooltip. It passes null in place of the stack list and false for X-hide,
        /// so no per-source rows or hide control appear.
        /// </summary>
        void RenderStatusEffectData(EntityHandle attachedUnitHandle, EntityHandle localPlayerUnitHandle, StatusEffectData statusEffectData, ClientUnitState.IReadOnly clientUnitStateRo, 
            WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
        {
            using var _ = StatusEffectDataLocalizationContext.GetFromPool(statusEffectData, localPlayerUnitHandle, attachedUnitHandle, worldStateRo, assetLibrary, out var statusDataLocalizationContext);
            
            abilityHelperDatas.AddRange(statusEffectData.GetAdditionalHelperDatas());

            primaryTooltip.Set(attachedUnitHandle, localPlayerUnitHandle, statusEffectData, null, abilityHelperDatas, clientUnitStateRo, statusDataLocalizationContext, defaultPos, flippedPos, anchor, false);
            abilityHelperDatas.Clear();
        }

        void RenderTotemAuraState(EntityHandle attachedTotemHandle, EntityHandle localPlayerUnitHandle, EntityHandle casterUnitHandle, TotemAuraData totemAuraData, 
            WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
        {
            // The totem aura context receives the viewer, the caster and the totem separately, so
            // aura values can be resolved for the caster's stats.
            using var _ =TotemAuraDataLocalizationContext.GetFromPool(totemAuraData, localPlayerUnitHandle, casterUnitHandle, attachedTotemHandle, DamagePreviewType.TotemAuraState, worldStateRo, assetLibrary, out var totemAuraDataLocalizationContext);
            
            primaryTooltip.Set(attachedTotemHandle, totemAuraData, totemAuraDataLocalizationContext, defaultPos, flippedPos, anchor);
            abilityHelperDatas.Clear();
        }

        void RenderHelperDatas(EntityHandle playerEntHandle, IReadOnlyList<HelperData> setHelperDatas, IReadOnlyList<StatData> setStatDatas,
            ILocalizationParameterContext localizationContext, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
        {
            primaryTooltip.Set(playerEntHandle, setHelperDatas, setStatDatas, localizationContext, defaultPos, flippedPos, anchor);
        }

        void RenderValue(EntityHandle playerEntHandle, long value, LansaLix.EcsEventSystem.HoverItemValueType valueType, string manualHelperTitle,
            string manualHelperDescription, ILocalizationParameterContext localizationContext, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
        {
            primaryTooltip.Set(playerEntHandle, value, valueType, manualHelperTitle, manualHelperDescription, localizationContext, defaultPos, flippedPos, anchor);
        }

        void RenderTotem(EntityHandle playerEntHandle, TotemData totemData, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary,
            Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
        {
            // The same handle is passed as both viewer and owner, with the TotemState damage
            // preview. For world hovers this is the attached unit.
            using var _ = UnitEntityLocalizationContext.GetFromPool(playerEntHandle, playerEntHandle, DamagePreviewType.TotemState, assetLibrary, worldStateRo, out var unitEntityLocalizationContext);
            primaryTooltip.Set(playerEntHandle, totemData, unitEntityLocalizationContext, defaultPos, flippedPos, anchor);
        }
        
        void RenderPickup(EntityHandle playerEntHandle, EntityHandle pickupHandle, PickupData pickupData, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary,
            Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
        {
            // The pickup context gets the pickup's own entity handle, so it can read values from
            // that specific pickup instance.
            using var _ = PickupLocalizationContext.GetFromPool(playerEntHandle, pickupHandle, assetLibrary, worldStateRo, out var pickupLocalizationContext);
            primaryTooltip.Set(playerEntHandle, pickupData, pickupLocalizationContext, defaultPos, flippedPos, anchor);
        }

        void RenderVestigeSet(EntityHandle playerEntHandle, VestigeSetState vestigeSetState,
            ILocalizationParameterContext localizationContext, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
        {
            primaryTooltip.Set(playerEntHandle, vestigeSetState, localizationContext, defaultPos, flippedPos, anchor);
        }
    }
}
