/*
 * Controls the party details screen through the event system. `Components` caches read-only views
 * of party, world and client unit state when it is initialized. `InitializeInternal` subscribes
 * the open and close handlers. `OnRegisterVisual` connects each visual callback to `AddCallback`,
 * which defers the work and raises card, hover or close events. Opening fills one visual entry per
 * party member other than the local player, places the alternate party button at the party
 * screen's button and shows the visual. Closing removes the gamepad layer, clears any tooltip and
 * hides the visual.
 */
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using LansaLix.EcsEventSystem;
using UnityEngine;

namespace LansaLix
{
    [ScreenName(ScreenName.PartyDetails)]
    public sealed class PartyDetailsScreen : BaseScreen<PartyDetailsScreenVisual, PartyDetailsScreen.Components>
    {
        public sealed class Components : BaseScreen<PartyDetailsScreenVisual, Components>.Components
        {
            public AssetLibrary assetLibrary;
            public ClientAssetDB clientAssetDb;

            public PartySystem.State.IReadonly partyRo;
            public WorldEngine.IReadonly worldEngineRo;
            public WorldState.IReadonly worldStateRo;
            public UnitCombatDB.IReadonly unitCombatDbRo;
            public ClientUnitState.IReadOnly clientUnitStateRo;

            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                assetLibrary = appState.AssetLibrary;
                clientAssetDb = appState.ClientAssetDB;

                partyRo = appState.GetPartyRo();
                worldEngineRo = appState.WorldClient.GetWorldEngineRo();
                worldStateRo = appState.WorldClient.GetWorldStateRo();
                // The combat DB view comes from worldStateRo, so it must be read after the line
                // above.
                unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
                clientUnitStateRo = appState.EventOrchestration.ClientUnitStateRo;
            }

            /// <summary>
            /// Only the two world-state views are released here; the other references keep their
            /// values until the next InitInternal overwrites them.
            /// </summary>
            public override void DeinitInternal()
            {
                worldStateRo = null;
                unitCombatDbRo = null;
            }
        }

        protected override SystemId EventSystemId { get; } = SystemId.PartyDetailsScreen;
        public override ScreenName GetScreenName() => ScreenName.PartyDetails;
        public override string GetVisualResourceName() => PartyDetailsScreenVisual.ResourceName;

        /// <summary>
        /// Interactions are blocked exactly while this screen is open.
        /// </summary>
        public override bool DoesBlockInteractions()
        {
            return IsOpen();
        }

        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            EventHandlers.Subscribe<EventOpenPartyDetailsScreen>(comps.events, HandleEventOpenPartyDetailsScreen);
            EventHandlers.Subscribe<EventClosePartyDetailsScreen>(comps.events, HandleEventClosePartyDetailsScreen);
            screenStateHelper.SetMustClose();
        }

        protected override void OnRegisterVisual(PartyDetailsScreenVisual visual, Components comps)
        {
            visual.OnXButtonPressed = () =>
            {
                // Closing goes through EventClosePartyDetailsScreen, not a direct hide, so the X
                // button and other closers share one close path.
                AddCallback(a => a.events.AddEvent(EventClosePartyDetailsScreen.Create()));
            };

            visual.OnAbilityDetailsRequested = (ui, ownerEntHandle) =>
            {
                AddCallback(b =>
                {
                    // Empty or invalid ability slots do nothing; a card opens only for a valid
                    // ability handle.
                    if (ui.AbilityHandle is { IsValid: true } abilityInUseHandle)
                    {
                        b.events.AddEvent(EventOpenCardScreen.Create(ownerEntHandle, abilityInUseHandle));
                    }
                });
            };
            visual.OnAbilityHovered = (ui, ownerEntHandle) =>
            {
                AddCallback(c =>
                {
                    if (ui.AbilityHandle is { IsValid: true } abilityInUseHandle)
                    {
                        // Ability tooltips are placed 64 units to the right of the slot, anchored
                        // at their left-center, so they extend away from the slot.
                        GetTooltipPositions(ui.transform, out _, out _, out _, out Vector3 right);
                        c.events.AddEvent(EventHoverUI.Create(ownerEntHandle, abilityInUseHandle, false, right, right,
                            TooltipAnchor.LeftCenter));
                    }
                });
            };
            visual.OnAbilityUnhovered = () =>
            {
                AddCallback(g => g.events.AddEvent(EventUnhoverUI.Create()));
            };
            
            visual.OnItemDetailsRequested = (ui, ownerEntHandle) =>
            {
                AddCallback(h =>
                {
                    if (ui.ItemData is var itemable and not null)
                    {
                        h.events.AddEvent(EventOpenCardScreen.Create(ownerEntHandle, itemable, ui.ItemEntityHandle));
                    }
                });
            };
            visual.OnItemHovered = (ui, ownerEntHandle) =>
            {
                AddCallback(i =>
                {
                    IItemable itemData = ui.ItemData;
                    EntityHandle itemEntityHandle = ui.ItemEntityHandle;

                    if (itemData != null)
                    {
                        // Items default to a tooltip 64 units left of the slot, anchored
                        // right-center. Consumable equipment flips to the right side, anchored
                        // left-center. For a slot at x=500, a normal item uses x=436 and a
                        // consumable uses x=564.
                        GetTooltipPositions(ui.transform, out Vector3 _, out Vector3 _, out Vector3 left, out Vector3 right);
                        TooltipAnchor anchor = TooltipAnchor.RightCenter;
                        Vector3 pos = left;

                        if (itemData is EquipmentData {CanConsume:true})
                        {
                            anchor = TooltipAnchor.LeftCenter;
                            pos = right;
                        }

                        i.events.AddEvent(EventHoverUI.Create(ownerEntHandle, itemData, itemEntityHandle, pos, pos,
                            anchor));
                    }
                });
            };
            visual.OnItemUnhovered = () =>
            {
                AddCallback(l => l.events.AddEvent(EventUnhoverUI.Create()));
            };

            visual.OnVestigeSetHovered = (vestigeSet, ownerEntHandle, transform) =>
            {
                AddCallback(m =>
                {
                    // Vestige sets, and trinkets below, use the point 64 units above their
                    // transform with a right-center anchor.
                    GetTooltipPositions(transform, out _, out _, out Vector3 up, out _);
                    m.events.AddEvent(EventHoverUI.Create(ownerEntHandle, vestigeSet, up, up, TooltipAnchor.RightCenter));
                });
            };
            visual.OnVestigeSetUnhovered = () =>
            {
                AddCallback(o => o.events.AddEvent(EventUnhoverUI.Create()));
            };
            
            visual.OnClassHovered = (characterClass, ownerEntHandle, transform) =>
            {
                AddCallback(p =>
                {
                    GetTooltipPositions(transform, out _, out _, out _, out Vector3 right);
                    p.events.AddEvent(EventHoverUI.Create(ownerEntHandle, characterClass, right, right,
                        TooltipAnchor.LeftCenter));
                });
            };
            visual.OnClassUnhovered = () =>
            {
                AddCallback(q => q.events.AddEvent(EventUnhoverUI.Create()));
            };

            visual.OnTrinketHovered = (trinket, ownerEntHandle, transform) =>
            {
                AddCallback(r =>
                {
                    GetTooltipPositions(transform, out _, out _, out Vector3 up, out _);
                    r.events.AddEvent(EventHoverUI.Create(ownerEntHandle, trinket, true, up, up, TooltipAnchor.RightCenter));
                });
            };
            visual.OnTrinketUnhovered = () =>
            {
                AddCallback(s => s.events.AddEvent(EventUnhoverUI.Create()));
            };
            
            visual.OnPassiveHovered = (status, statusHandle, ownerEntHandle, transform) =>
            {
                AddCallback(t =>
                {
                    // The fourth out parameter is the right-hand offset, so despite the local
                    // name, passive tooltips sit 64 units to the right of the transform.
                    GetTooltipPositions(transform, out _, out _, out _, out Vector3 up);
                    t.events.AddEvent(EventHoverUI.Create(ownerEntHandle, ownerEntHandle, status, statusHandle, up, up, 
                        TooltipAnchor.LeftCenter, false));
                });
            };
            visual.OnPassiveUnhovered = () =>
            {
                AddCallback(u => u.events.AddEvent(EventUnhoverUI.Create()));
            };
            
            // This must run after all callbacks above are assigned: the visual's Initialize copies
            // each delegate value into its entries, so later reassignment would not reach them.
            visual.Initialize(comps.clientAssetDb, comps.events.GetEventDB());
        }

        protected override bool UseStandardUpdateWithVisual { get; } = true;

        private void HandleEventOpenPartyDetailsScreen(EventOpenPartyDetailsScreen ev, bool wasQueued, Components comps)
        {
            // Without a local player entity the open event is dropped entirely, including the
            // gamepad layer below.
            EntityHandle localPlayer = comps.networkRo.LocalEntityHandleInWorld;
            if (localPlayer.IsInvalid)
            {
                return;
            }
            
            // The gamepad layer is added before the visual check, so it is pushed even when no
            // visual exists; the close handler always removes one.
            comps.events.AddEvent(EventGamepadUILayerAdded.Create(GetScreenName()));

            PartyDetailsScreenVisual visual = GetVisualSpecific();
            if (visual != null)
            {
                PartyMember[] partyMembers = comps.partyRo.Members;
                visual.Clear();

                // entryIndex is kept apart from i because the local player is skipped. Members
                // [local, A, B] fill entries 0 and 1 with A and B.
                int entryIndex = 0;
                for (int i = 0; i < partyMembers.Length; ++i)
                {
                    PartyMember member = partyMembers[i];                    
                    EntityHandle partyMemberEntityHandle = comps.unitCombatDbRo.GetEntityHandleByPlayerIdCharacterId(member.playerId, member.characterId);
                    if (partyMemberEntityHandle == localPlayer)
                    {
                        continue;
                    }

                    // Full details are shown only when the entity is valid, known to the client
                    // unit state and has status effects available. Otherwise the entry falls back
                    // to the member's stored display name.
                    if (partyMemberEntityHandle.IsValid && comps.clientUnitStateRo.HasUnit(partyMemberEntityHandle) &&
                        comps.clientUnitStateRo.TryGetUnitStatusEffects(partyMemberEntityHandle, out var statusEffects))
                    {
                        visual.Set(entryIndex, partyMemberEntityHandle, comps.worldEngineRo, comps.worldStateRo, 
                            statusEffects, comps.localizationRo, comps.assetLibrary);
                    }
                    else
                    {
                        string unitName = member.characterDisplayName;
                        visual.Set(entryIndex, unitName);
                    }
                    ++entryIndex;
                }

                // If no party screen is found, the alternate party button is moved offscreen.
                Vector3 partyButtonPosition = FixedPointyUnityExtensions.OffscreenVector;
                if (comps.screens.FindScreen(ScreenName.Party) is PartyScreen partyScreen)
                {
                    partyButtonPosition = partyScreen.GetWorldPositionForPartyButton();
                }
                visual.SetPartyButtonPosition(partyButtonPosition);
                visual.SetVisible(true);
            }
        }

        private void HandleEventClosePartyDetailsScreen(EventClosePartyDetailsScreen ev, bool wasQueued, Components comps)
        {
            // These mirror the open handler: the gamepad layer added there is removed, and any
            // tooltip left from a hover is cleared.
            comps.events.AddEvent(EventGamepadUILayerRemoved.Create());
            comps.events.AddEvent(EventUnhoverUI.Create());
            var visual = GetVisualSpecific();
            if (visual != null)
            {
                visual.SetVisible(false);
            }
        }

        /// <summary>
        /// Returns four points offset by a fixed 64 units along world x or y from the transform's
        /// position. For a position of (100, 200, 0), up is (100, 264, 0) and left is (36, 200, 0);
        /// z is unchanged.
        /// </summary>
        public static void GetTooltipPositions(Transform t, out Vector3 up, out Vector3 down, out Vector3 left, out Vector3 right)
        {
            Vector3 t_pos = t.transform.position;
            up = new Vector3(t_pos.x, t_pos.y + 64, t_pos.z);
            down = new Vector3(t_pos.x, t_pos.y - 64, t_pos.z);
            left = new Vector3(t_pos.x - 64, t_pos.y, t_pos.z);
            right = new Vector3(t_pos.x + 64, t_pos.y, t_pos.z);
        }
    }
}
