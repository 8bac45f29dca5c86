/*
 * Runs the cosmetics screen, where the local player views owned cosmetics and attaches them to
 * slots for their character class. When the visual is registered, its UI callbacks are wired to
 * queued events and world commands, and a flag is set so the cosmetic list is built on the next
 * visual update. Every close path ends in EventCloseCosmeticsScreen. That event fades out, unloads
 * the cosmetics scene, destroys the screen, closes the character preview and removes the gamepad
 * layer. Confirming locks the visual and buffers a WorldCommandAttachCosmetics that lists only the
 * attached cosmetics.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using UnityEngine;

namespace LansaLix
{
    [ScreenName(ScreenName.Cosmetics)]
    public sealed class CosmeticsScreen : BaseScreen<CosmeticsScreenVisual, CosmeticsScreen.Components>
    {
        public sealed class Components : BaseScreen<CosmeticsScreenVisual, Components>.Components
        {
           public ClientAssetDB clientAssetDb;
           public LansaLix.SharedDataLoader.AssetLibrary assetLibrary;
           public WorldState.IReadonly worldStateRo;
           public InventoryDB.IReadonly inventoryDbRo;
           public CharacterClassDB.IReadonly characterClassDbRo;
           public BackendServiceSwitcher<LansaLix.Ares.Networking.BackendPlayerService> playerService;
           public VisualEffectsSystem.State.IFxRequest vfxState;
           public LansaLix.Ares.WorldClient worldClient;
           public IPlayerAccountSystemState playerAccount;
           
            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                clientAssetDb = appState.ClientAssetDB;
                assetLibrary = appState.AssetLibrary;
                worldStateRo = appState.WorldClient.GetWorldStateRo();
                inventoryDbRo = worldStateRo.GetInventoryDBRo();
                characterClassDbRo = worldStateRo.GetCharacterClassDBRo();
                playerService = appState.Network.PlayerService;
                playerAccount = appState.PlayerAccount;
                vfxState = appState.VisualEffectsState;
                worldClient = appState.WorldClient;
            }

            /// <summary>
            /// Clears only the world state views; the other references stay set until InitInternal
            /// runs again.
            /// </summary>
            public override void DeinitInternal()
            {
                worldStateRo = null;
                inventoryDbRo = null;
                characterClassDbRo = null;
            }
        }
        
        #region BaseScreen
        
        public override ScreenName GetScreenName() => ScreenName.Cosmetics;

        public override string GetVisualSceneToLoad() => "Cosmetics";

        public override string GetVisualResourceName() => "CosmeticsScreenVisual";

        public override bool ShouldDrawWorldBehind() => false;

        protected override LoadingScreen.DisplayParams GetFadeTransitionParams() => DefaultFullScreenFadeTransition;
        

        protected override SystemId EventSystemId => SystemId.CosmeticScreen;


        /// <summary>
        /// Set when the visual is registered and cleared by the first update that gets past
        /// StandardUpdateWithVisual, so the cosmetic list is built exactly once for each
        /// registration.
        /// </summary>
        private bool initializeCosmeticsNextTick = false;
        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            EventHandlers.Subscribe<EventCloseCosmeticsScreen>(comps.events, HandleEventCloseCosmeticsScreen);
            
            screenStateHelper.CheckCloseScreen();
        }
        /// <summary>
        /// Each visual callback does its work inside AddCallback and uses the Components passed to
        /// it as c, not the comps argument of this method.
        /// </summary>
        protected override void OnRegisterVisual(CosmeticsScreenVisual visual, Components comps)
        {
            visual.OnItemHovered = (cosmetic, pos, anchor) =>
            {
                // The hovered cosmetic's position is passed for both position arguments of the
                // hover event.
                AddCallback(c =>
                {
                    c.events.AddEvent(EventHoverUI.Create(c.networkRo.LocalEntityHandleInWorld, cosmetic, pos, pos,
                        anchor));
                });
            };

            visual.OnItemUnhovered = () =>
            {
                AddCallback(c =>
                {
                    c.events.AddEvent(EventUnhoverUI.Create());
                });
            };
            
            // warnAboutDirtyState decides between asking about unsaved changes and closing at
            // once.
            visual.OnXButtonClicked = (warnAboutDirtyState, audioRef) =>
            {
                AddCallback(c =>
                {
                    if (warnAboutDirtyState)
                    {
                        // Yes saves by triggering the confirm button, No closes without saving,
                        // and Cancel does nothing. Escape is mapped to Cancel, so pressing escape
                        // leaves the screen open.
                        var dialogParams = new SimpleDialogScreenVisual.OpenParams
                        {
                            titleDialogType = DialogType.UnsavedChangesConfirmation,
                            button1Option = DialogOptionType.Yes,
                            button1Callback = () =>
                            {
                                AddCallback(callbackComps =>
                                {
                                    visual.TriggerConfirmButton(true);
                                });
                            },
                            button2Option = DialogOptionType.No,
                            button2Callback = () =>
                            {
                                AddCallback(callbackComps =>
                                {
                                    callbackComps.events.AddEvent(EventCloseCosmeticsScreen.Create());
                                });
                            },
                            button3Option = DialogOptionType.Cancel,
                            button3Callback = () =>
                            {
                            },
                            escapeHotkeyAction = SimpleDialogScreenVisual.EscapeHotkeyAction.Button3
                        };
                        c.events.AddEvent(EventScreenOpen.Create(ScreenName.GeneralDialog, dialogParams));
                        // The sound and the close are skipped here; the dialog's buttons decide
                        // what happens next.
                        return;
                    }

                    if (audioRef != null)
                    {
                        c.events.AddEvent(EventPlaySound.Create(audioRef.Value));
                    }
                    c.events.AddEvent(EventCloseCosmeticsScreen.Create());
                });
            };

            // Builds the attach command from the visual's current choices for the given character
            // class.
            visual.OnConfirmButtonSelected = (characterClassType, cosmetics) =>
            {
                AddCallback(c =>
                {
                    // The visual is locked before the command is buffered.
                    screenStateHelper.Lock<CosmeticsScreenVisual>(visual);
                    var localHandle = c.networkRo.LocalEntityHandleInWorld;
                    using (GenericPools.GetList(out List<CosmeticState> attachCosmetics))
                    {
                        foreach (var kv in cosmetics)
                        {
                            // Detached entries are left out of the command.
                            if (kv.IsAttached == false)
                                continue;

                            // Each entry becomes a new CosmeticState from the cosmetic's guid and
                            // slot type, then records its chosen slot for this class.
                            var cosmeticState = new CosmeticState(kv.CosmeticData.Guid, kv.CosmeticData.CosmeticSlotType);
                            cosmeticState.SetAttachedSlot(characterClassType, kv.CosmeticSlot);
                            attachCosmetics.Add(cosmeticState);
                        }
                        // The pooled list is passed to the command and is returned to the pool
                        // when the using block ends.
                        c.worldClient.BufferWorldCommand(new WorldCommandAttachCosmetics(localHandle, characterClassType, attachCosmetics));
                    }
                });
            };
            
            this.initializeCosmeticsNextTick = true;
            visual.Initialize(comps.clientAssetDb, comps.events.GetEventDB(), comps.resources, comps.assetLibrary);
            comps.events.AddEvent(EventGamepadUILayerAdded.Create(this.GetScreenName()));
        }

        protected override void UpdateInternalWithVisual(CosmeticsScreenVisual visual, Components comps)
        {
            if (StandardUpdateWithVisual(visual, comps) == false)
                return;

            // The character preview is set and updated on every update that passes the standard
            // check.
            visual.CharacterPreview.Set(comps.networkRo.LocalEntityHandleInWorld,true,
                comps.vfxState,
                comps.worldStateRo,
                false,
                true,
                false,
                false,false);
            visual.CharacterPreview.UpdateUI(comps.vfxState, comps.worldStateRo);
            
            // Runs after the preview has been set, so the list is filled in alongside a preview
            // that is already current.
            if (this.initializeCosmeticsNextTick)
            {
                this.initializeCosmeticsNextTick = false;
                InitializeCosmetics(visual, comps);
            }
        }

        private void HandleEventCloseCosmeticsScreen(EventCloseCosmeticsScreen ev, bool wasQueued, Components comps)
        {
            DoFadeTransitionToCloseScreen(comps, c =>
            {
                c.events.AddEvent(EventUnloadScene.Create(GetVisualSceneToLoad()));
                c.events.AddEvent(EventScreenDestroy.Create(this.GetScreenName()));
                c.events.AddEvent(EventCloseCharacterPreview.Create(CharacterPreviewUI.ScreenLoc.Cosmetics));
                c.events.AddEvent(EventGamepadUILayerRemoved.Create());
            });
        }

        #endregion
        #region Local

        private void InitializeCosmetics(CosmeticsScreenVisual visual, Components comps)
        {
            // Without a player service, the screen logs an error and queues its own close instead
            // of showing an empty list.
            if (comps.playerService == null)
            {
                Log.Error(LogGroups.Networking, $"PlayerService is null. Cannot open CosmeticsScreen");
                comps.events.AddEvent(EventCloseCosmeticsScreen.Create());
                return;
            }
            
            // The flag has already been cleared, so an invalid handle means no list is built on
            // later updates either.
            var entHandle = comps.networkRo.LocalEntityHandleInWorld;
            if (entHandle.IsInvalid)
                return;

            using (GenericPools.GetList(out List<PlayerCosmeticWrapper> playerCosmeticList))
            {
                IReadOnlyList<CosmeticState> cosmeticStates = comps.inventoryDbRo.GetCosmeticStates(comps.networkRo.LocalEntityHandle);
                CharacterClassType characterClassType = CharacterClassDBHelper.GetCharacterClassType(entHandle, comps.characterClassDbRo, comps.assetLibrary);
                foreach (var cosmeticState in cosmeticStates)
                {
                    CosmeticSlotType cosmeticAttachmentSlot = cosmeticState.GetAttachedSlot(characterClassType);
                    // Cosmetics whose guid has no entry in the asset library are skipped.
                    if (comps.assetLibrary.TryGetData(cosmeticState.GetCosmeticGuid(), out CosmeticData cosmeticData))
                    {
                        playerCosmeticList.Add(new PlayerCosmeticWrapper(cosmeticData, cosmeticAttachmentSlot));
                    }

                }

                var localizationRo = comps.localizationRo;
                // Sorting rules: two emotes are ordered by emote type and then by localized name.
                // Two cosmetics in the same non-emote slot are ordered by name. Otherwise the slot
                // type order decides, which also decides between an emote and a non-emote.
                playerCosmeticList.Sort((a, b) =>
                {
                    var cosmeticDataA = a.CosmeticData;
                    var cosmeticDataB = b.CosmeticData;
                    if (cosmeticDataA.CosmeticSlotType.IsEmoteSlot()
                            && cosmeticDataB.CosmeticSlotType.IsEmoteSlot())
                    {
                        // An emote type of default is replaced by 123456, so it sorts after any
                        // emote type with a smaller int value. Example: types 2 and default
                        // compare as 2 and 123456, so type 2 comes first.
                        int emoteTypeA = (int)cosmeticDataA.EmoteType != default ? (int)cosmeticDataA.EmoteType : 123456;
                        int emoteTypeB = (int)cosmeticDataB.EmoteType != default ? (int)cosmeticDataB.EmoteType : 123456;

                        if (emoteTypeA != emoteTypeB)
                        {
                            return emoteTypeA.CompareTo(emoteTypeB);
                        }

                        string cosmeticANameLocalized = localizationRo.Localize(cosmeticDataA.NameKey);
                        string cosmeticBNameLocalized = localizationRo.Localize(cosmeticDataB.NameKey);

                        // Names are compared without regard to case or the current culture, so the
                        // order does not change with the player's locale settings.
                        return string.Compare(cosmeticANameLocalized, cosmeticBNameLocalized, StringComparison.InvariantCultureIgnoreCase);
                    }
                    else if (cosmeticDataA.CosmeticSlotType == cosmeticDataB.CosmeticSlotType)
                    {
                        string cosmeticANameLocalized = localizationRo.Localize(cosmeticDataA.NameKey);
                        string cosmeticBNameLocalized = localizationRo.Localize(cosmeticDataB.NameKey);

                        return string.Compare(cosmeticANameLocalized, cosmeticBNameLocalized, StringComparison.InvariantCultureIgnoreCase);
                    }
                    else
                    {
                        return cosmeticDataA.CosmeticSlotType.CompareTo(cosmeticDataB.CosmeticSlotType);
                    }
                    
                });
                
                // The visual receives the sorted list together with the class that slot lookups
                // were made for.
                visual.Set(comps.networkRo.LocalEntityHandleInWorld, playerCosmeticList, characterClassType);
            }
        }

        #endregion
    }
}
