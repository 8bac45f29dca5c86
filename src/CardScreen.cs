/*
 * Shows a detail card for an ability, an item or a trinket, and keeps it in step with input
 * events. Explicit opens come from an open event or from the local player right-clicking loot.
 * Transient opens come from vestige or trinket hover events and hide again on unhover, unless the
 * visual was marked as opened by an explicit click. Every path funnels into InnerOpenCardScreen,
 * which picks the data kind, builds a pooled localization context, calls the matching Set
 * overload, and then shows or clears the visual. Visual callbacks are wrapped in AddCallback and
 * turn UI hovers, closes and gamepad presses into events or navigation changes.
 */
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix;

#region ScreenDefinition

[ScreenName(ScreenName.Card)]
public sealed class CardScreen : BaseScreen<CardScreenVisual, CardScreen.Components>
{
    /// <summary>
    /// Holds the read-only world views, databases and asset sources that the event handlers and
    /// InnerOpenCardScreen read through their comps argument.
    /// </summary>
    public sealed class Components : BaseScreen<CardScreenVisual, Components>.Components
    {

        public WorldEngine.IReadonly worldEngineRo;
        public WorldState.IReadonly worldStateRo;
        public AbilityDB.IReadonly abilityDbRo;
        public EntityDB.IReadonly entityDbRo;
        public LootDB.IReadonly lootDbRo;
        public StatusEffectDB.IReadonly statusEffectDbRo;
        public UnitCombatDB.IReadonly unitCombatDbRo;
        public EquipmentDB.IReadonly equipmentDbRo;
        public AssetLibrary assetLibrary;
        public ClientAssetDB clientAssetDb;

        /// <summary>
        /// The world state view is fetched before the database getters because every database view
        /// here is obtained from it.
        /// </summary>
        public override void InitInternal(ClientApplicationState appState, GameState gameState)
        {
            worldEngineRo = appState.WorldClient.GetWorldEngineRo();
            worldStateRo = appState.WorldClient.GetWorldStateRo();
            abilityDbRo = worldStateRo.GetAbilityDBRo();
            entityDbRo = worldStateRo.GetEntityDBRo();
            lootDbRo = worldStateRo.GetLootDBRo();
            statusEffectDbRo = worldStateRo.GetStatusEffectDBRo();
            unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            equipmentDbRo = worldStateRo.GetEquipmentDBRo();
            assetLibrary = appState.AssetLibrary;
            clientAssetDb = appState.ClientAssetDB;
        }

        /// <summary>
        /// Only the world state and database views are nulled here; worldEngineRo, assetLibrary and
        /// clientAssetDb keep their references.
        /// </summary>
        public override void DeinitInternal()
        {
            worldStateRo = null;
            abilityDbRo = null;
            entityDbRo = null;
            lootDbRo = null;
            statusEffectDbRo = null;
            unitCombatDbRo = null;
            equipmentDbRo = null;
        }
    }

    /// <summary>
    /// Refreshed in UpdateInternalWithVisual, and stays false until an update gets past
    /// StandardUpdateWithVisual.
    /// </summary>
    private bool isOnGamepad = false;

    protected override SystemId EventSystemId => SystemId.CardScreen;

    public override ScreenName GetScreenName()
    {
        return ScreenName.Card;
    }

    public override string GetVisualResourceName()
    {
        return "CardScreenVisual";
    }

    public override bool DoesBlockInteractions()
    {
        // Blocks interactions only while the gamepad UI context is in UI mode and the screen is
        // open; with mouse input this is always false.
        return isOnGamepad && IsOpen();
    }

    /// <summary>
    /// Both flags are written only by the visual hover callbacks, so IsAnyElementHovered reflects
    /// the pointer over this card's elements.
    /// </summary>
    public bool IsCardHovered { get; private set; } = false;
    public bool IsVestigeHovered { get; private set; } = false;

    public bool IsAnyElementHovered => IsCardHovered || IsVestigeHovered;

    #region ScreenDefinition (Internal)

    protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
    {
        // Subscriptions for explicit open and close, for input scheme changes, and for entity
        // selection, which is used for right-clicking loot.
        EventHandlers.Subscribe<EventOpenCardScreen>(comps.events, HandleEventOpenCardScreen);
        EventHandlers.Subscribe<EventCloseCardScreen>(comps.events, HandleEventCloseCardScreen);
        EventHandlers.Subscribe<EventOnInputSchemaChanged>(comps.events, HandleEventOnInputSchemaChanged);
        EventHandlers.Subscribe<EventInputSelectEntity>(comps.events, HandleEventInputSelectEntity);

        // Hover and unhover events for vestiges and trinkets open or hide the card transiently,
        // without an explicit click.
        EventHandlers.Subscribe<EventHoverVestige>(comps.events, HandleEventHoverVestige);
        EventHandlers.Subscribe<EventUnhoverVestige>(comps.events, HandleEventUnhoverVestige);
        EventHandlers.Subscribe<EventHoverTrinket>(comps.events, HandleEventHoverTrinket);
        EventHandlers.Subscribe<EventUnhoverTrinket>(comps.events, HandleEventUnhoverTrinket);

        screenStateHelper.SetMustClose();
    }

    protected override void OnRegisterVisual(CardScreenVisual visual, Components comps)
    {
        // The close is paired with the same unhover event that the unhover callbacks raise, so the
        // card and any hover UI are dismissed together.
        visual.OnCloseScreen = () => AddCallback(a =>
        {
            a.events.AddEvent(EventCloseCardScreen.Create());
            a.events.AddEvent(EventUnhoverUI.Create());
        });

        // The vestige tooltip is anchored using the card's left and right tooltip positions, and
        // the flag is set before the event is queued.
        visual.OnVestigeIconHovered = (set, card) => AddCallback(b =>
        {
            IsVestigeHovered = true;
            b.events.AddEvent(EventHoverUI.Create(b.networkRo.LocalEntityHandleInWorld, set, card.LeftTooltipPos, card.RightTooltipPos, TooltipAnchor.RightTop));
        });

        visual.OnVestigeIconUnhovered = () => AddCallback(c =>
        {
            IsVestigeHovered = false;
            c.events.AddEvent(EventUnhoverUI.Create());
        });

        // IsCardHovered is set only when the card produces a hover event. Equipment cards also
        // raise EventHoverVestigeCard, even if no hover event was produced.
        visual.OnCardHovered = card => AddCallback(d =>
        {
            EventHoverUI eventHoverUI = card.CreateHelperHoverEvent(d.networkRo.LocalEntityHandleInWorld, d.statusEffectDbRo);
            if (eventHoverUI != null)
            {
                IsCardHovered = true;
                d.events.AddEvent(eventHoverUI);
            }

            if (card.ItemData is EquipmentData equipment)
                d.events.AddEvent(EventHoverVestigeCard.Create(equipment));
        });

        visual.OnCardUnhovered = () => AddCallback(e =>
        {
            IsCardHovered = false;
            e.events.AddEvent(EventUnhoverUI.Create());
        });

        // Moves gamepad focus to the first vestige icon whose GameObject is active and returns at
        // once. If no icon is active, focus is left where it is.
        visual.OnCardXGenericPressed = card => AddCallback(f =>
        {
            foreach (VestigeIconUI vestigeIcon in card.VestigeIcons)
            {
                if (vestigeIcon.gameObject.activeSelf)
                {
                    NavigationHelper.SetNavigationSelectable(vestigeIcon.Button.GetSelectable());
                    return;
                }
            }
        });

        // Uses the visual captured at registration to send focus back to its first gamepad
        // selectable after dismissing the hover UI.
        visual.OnVestigeIconGamepadCloseInputPressed = card => AddCallback(g =>
        {
            g.events.AddEvent(EventUnhoverUI.Create());
            NavigationHelper.SetNavigationSelectable(visual.FirstGamepadSelectable);
        });

        // The visual is initialized only after all of its callbacks have been assigned.
        visual.Initialize(comps.clientAssetDb, comps.events.GetEventDB(), comps.localizationRo);
    }
    protected override void UpdateInternalWithVisual(CardScreenVisual visual, Components comps)
    {
        // When the standard update fails, isOnGamepad keeps its previous value.
        if (!StandardUpdateWithVisual(visual, comps))
            return;

        isOnGamepad = comps.gamepadUIContextSystem.Mode == GamepadUIContextSystem.Mode.UI;
    }

    #endregion

    /// <summary>
    /// The invalid ability handle steers InnerOpenCardScreen into the item branch. This is the only
    /// caller that forwards a focusNavigation request.
    /// </summary>
    private void HandleEventHoverVestige(EventHoverVestige ev, bool wasQueued, Components comps)
    {
        CardScreenVisual theVisual = GetVisualSpecific();
        if (theVisual != null)
        {
            InnerOpenCardScreen(
            theVisual: theVisual,
            ownerEntHandle: comps.networkRo.LocalEntityHandleInWorld,
            abilityHandle: WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid,
            itemEntHandle: ev.ItemHandle,
            itemData: ev.ItemData,
            trinketData: null,
            fromExplicitClick: false,
            comps: comps,
            focusNavigation: ev.FocusNavigation
            );
        }
    }

    /// <summary>
    /// A card pinned by an explicit click survives hover-out; only hover-opened cards are hidden
    /// here.
    /// </summary>
    private void HandleEventUnhoverVestige(EventUnhoverVestige ev, bool wasQueued, Components comps)
    {
        CardScreenVisual theVisual = GetVisualSpecific();
        if (theVisual != null)
        {
            if (!theVisual.FromExplicitClick)
            {
                theVisual.SetVisible(false);
            }
        }
    }

    /// <summary>
    /// Passes no item handle and no item data, so with a valid owner only the trinket branch can
    /// run.
    /// </summary>
    private void HandleEventHoverTrinket(EventHoverTrinket ev, bool wasQueued, Components comps)
    {
        CardScreenVisual theVisual = GetVisualSpecific();
        if (theVisual != null)
        {
            InnerOpenCardScreen(
            theVisual: theVisual,
            ownerEntHandle: comps.networkRo.LocalEntityHandleInWorld,
            abilityHandle: WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid,
            itemEntHandle: EntityHandle.InvalidEntity,
            itemData: null,
            trinketData: ev.TrinketData,
            fromExplicitClick: false,
            comps: comps
            );
        }
    }

    private void HandleEventUnhoverTrinket(EventUnhoverTrinket ev, bool wasQueued, Components comps)
    {
        CardScreenVisual theVisual = GetVisualSpecific();
        if (theVisual != null)
        {
            if (!theVisual.FromExplicitClick)
            {
                theVisual.SetVisible(false);
            }
        }
    }

    /// <summary>
    /// Takes every field from the event. If the event carries a valid ability handle, the ability
    /// wins over any item or trinket data.
    /// </summary>
    private void HandleEventOpenCardScreen(EventOpenCardScreen ev, bool wasQueued, Components comps)
    {
        CardScreenVisual theVisual = GetVisualSpecific();
        if (theVisual != null)
        {
            InnerOpenCardScreen(theVisual, ev.OwnerEntityHandle, ev.AbilityHandle, ev.ItemHandle, ev.ItemData, ev.TrinketData, fromExplicitClick: true, comps);
        }
    }

    private void HandleEventCloseCardScreen(EventCloseCardScreen ev, bool wasQueued, Components comps)
    {
        CardScreenVisual theVisual = GetVisualSpecific();
        if (theVisual != null)
        {
            theVisual.SetVisible(false);
        }
    }

    /// <summary>
    /// Closes through an event rather than hiding directly, so the close is handled by
    /// HandleEventCloseCardScreen like any other close.
    /// </summary>
    private void HandleEventOnInputSchemaChanged(EventOnInputSchemaChanged ev, bool wasQueued, Components comps)
    {
        CardScreenVisual theVisual = GetVisualSpecific();
        if (theVisual != null && theVisual.IsVisible())
        {
            comps.events.AddEvent(EventCloseCardScreen.Create());
        }
    }

    private void HandleEventInputSelectEntity(EventInputSelectEntity ev, bool wasQueued, Components comps)
    {
        CardScreenVisual theVisual = GetVisualSpecific();
        // Acts only on right-clicks by the local player. The instigator is compared with
        // LocalEntityHandle, while the card owner is LocalEntityHandleInWorld.
        if (theVisual != null && ev.IsRightClick && ev.EntityHandleInstigator == comps.networkRo.LocalEntityHandle)
        {
            EntityHandle itemEntityHandle = ev.EntityHandleSelected;
            EntityType itemEntityType = comps.entityDbRo.GetEntityType(itemEntityHandle);
            // A card opens only if all of these hold: the entity is Loot, the loot database knows
            // it, its item data resolves in the asset library, and that data is not PlainItemData.
            if (itemEntityType == EntityType.Loot)
            {
                if (comps.lootDbRo.GetHasEntity(itemEntityHandle))
                {
                    string itemDataId = comps.lootDbRo.GetItemDataId(itemEntityHandle);
                    if (comps.assetLibrary.TryGetData<IItemable>(itemDataId, out IItemable itemData, true) &&
                        itemData is not PlainItemData)
                    {
                        InnerOpenCardScreen(theVisual, comps.networkRo.LocalEntityHandleInWorld, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, itemEntityHandle, itemData, trinketData: null, fromExplicitClick: true, comps);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Branch priority is a valid ability handle first, then non-null item data, then trinket data.
    /// An invalid owner handle skips all three, so the card is cleared and hidden.
    /// </summary>
    private void InnerOpenCardScreen(CardScreenVisual theVisual,
        EntityHandle ownerEntHandle,
        WorldHandle.Handle<WorldHandle.AbilityInUse> abilityHandle,
        EntityHandle itemEntHandle,
        IItemable itemData,
        TrinketData trinketData,
        bool fromExplicitClick,
        Components comps,
        bool focusNavigation = false
    )
    {
        // Stays false whenever no branch reaches Set, for example when the ability data id does
        // not resolve in the asset library.
        bool setSuccessful = false;
        if (ownerEntHandle.IsValid)
        {
            if (abilityHandle.IsValid)
            {
                string abilityDataId = comps.abilityDbRo.GetAbilityInUseDataId(ownerEntHandle, abilityHandle);

                if (comps.assetLibrary.TryGetData<AbilityData>(abilityDataId, out AbilityData abilityData, false))
                {
                    AbilityDataVisualStateOverride abilityVisualStateOverride = null;
                    // The override may stay null if none applies; it is passed to Set either way.
                    AbilityDBHelper.TryGetAbilityVisualOverride(ownerEntHandle, abilityData, comps.statusEffectDbRo, out abilityVisualStateOverride);

                    // The owner handle is passed twice, filling two separate entity arguments. The
                    // pooled context is disposed when this block ends, right after Set returns.
                    using var abilityDataLocContext = AbilityDataLocalizationContext.GetFromPool(
                        abilityData,
                        abilityHandle,
                        ownerEntHandle,
                        ownerEntHandle,
                        DamagePreviewType.AbilityState,
                        comps.worldStateRo,
                        comps.localizationRo,
                        comps.assetLibrary,
                        out AbilityDataLocalizationContext locContext);

                    setSuccessful = theVisual.Set(abilityData, ownerEntHandle, locContext, abilityVisualStateOverride);
                }
            }
            else if (itemData != null)
            {

                if (itemData is EquipmentData equipmentData)
                {
                    using var itemLocContext = EquipmentDataLocalizationContext.GetFromPool(
                        ownerEntHandle,
                        equipmentData,
                        itemEntHandle,
                        itemEntHandle.IsValid ? DamagePreviewType.EquipmentState : DamagePreviewType.EquipmentData,
                        comps.worldStateRo,
                        comps.assetLibrary,
                        out EquipmentDataLocalizationContext locContext);

                    // The static attribute entries come from the equipment definition; the rolled
                    // values for the specific entity are collected into dynStats below.
                    IReadOnlyList<StatEntryData> attributeEntries = equipmentData.GetEquipmentAttributeStatEntries();

                    using UsingGenericPoolObject<List<(StatData, int)>> theStatArrayRaw = GenericPools.GetList<(StatData, int)>(out var dynStats);

                    if (itemEntHandle.IsValid)
                    {
                        // The equipment database is checked first for a deployed card, then the
                        // loot database. If neither holds the entity, or there is no entity,
                        // dynStats stays empty.
                        if (comps.equipmentDbRo.GetHasEntity(itemEntHandle))
                        {
                            // dynamic attributes - deployed card
                            foreach (EquipmentDynamicStat.IReadonly entry in comps.equipmentDbRo.GetEquipmentDynamicStats(itemEntHandle).GetDynamicStatsRo())
                            {
                                // Entries whose stat GUID does not resolve are skipped. For
                                // example, three dynamic stats with one unknown GUID yield two
                                // pairs.
                                if (comps.assetLibrary.TryGetData<StatData>(entry.StatDataGuid, out StatData dynStatData, true))
                                {
                                    dynStats.Add((dynStatData, entry.StatValue));
                                }
                            }
                        }
                        else if (comps.lootDbRo.GetHasEntity(itemEntHandle) && comps.lootDbRo.TryGetItemEquipmentState(itemEntHandle,
                                     out EquipmentRolls _, out StatEntryListState _, out EquipmentDynamicStats equipmentDynamicStats, out StatusEffectEntryListState _))
                        {
                            // dynamic attributes - loot card
                            foreach (EquipmentDynamicStat entry in equipmentDynamicStats.dynamicStats)
                            {
                                // Only the dynamic stats out of the loot equipment state are used;
                                // the other out values are discarded.
                                if (comps.assetLibrary.TryGetData<StatData>(entry.StatDataGuid, out StatData dynStatData, true))
                                {
                                    dynStats.Add((dynStatData, entry.StatValue));
                                }
                            }
                        }
                    }

                    // This one Set overload serves both deployed and loot equipment; the
                    // difference lies in dynStats and the preview type of the context.
                    setSuccessful = theVisual.Set(ownerEntHandle, itemData, itemEntHandle, attributeEntries, dynStats, comps.worldEngineRo, comps.worldStateRo, comps.assetLibrary, locContext);
                }
                else
                {
                    // Items other than equipment get a generic context and empty attribute and
                    // dynamic stat arrays.
                    using var genericItemLocPool = GenericItemDataLocalizationContext.GetFromPool(itemData, itemEntHandle, out GenericItemDataLocalizationContext genericItemLocContext);

                    setSuccessful = theVisual.Set(ownerEntHandle, itemData, itemEntHandle, System.Array.Empty<StatEntryData>(), System.Array.Empty<(StatData, int)>(), comps.worldEngineRo, comps.worldStateRo, comps.assetLibrary, genericItemLocContext);
                }
            }
            else if (trinketData != null)
            {
                using var trinketLocContext = TrinketDataLocalizationContext.GetFromPool(
                    ownerEntHandle,
                    trinketData,
                    DamagePreviewType.TrinketData,
                    comps.worldStateRo,
                    comps.assetLibrary,
                    out TrinketDataLocalizationContext locContext);

                // The trinket context uses the TrinketData preview type and has no entity handle.
                setSuccessful = theVisual.Set(trinketData, ownerEntHandle, locContext);
            }
        }

        // A failed Set clears the visual. A successful hover open does not call
        // SetFromExplicitClick, so a later unhover event can still hide it.
        if (!setSuccessful)
        {
            theVisual.Clear();
        }
        else if (fromExplicitClick)
        {
            theVisual.SetFromExplicitClick();
        }

        // Visibility always follows the outcome of Set: shown on success, hidden on failure.
        theVisual.SetVisible(setSuccessful);

        // Focus moves into the card only when it is actually shown and focus was requested.
        if (setSuccessful && focusNavigation)
        {
            theVisual.FocusCardNavigation();
        }
    }
}

#endregion
