/*
 * Runs the class selection screen. When the visual registers, it builds one button entry per
 * character class in the asset library. Each entry is flagged unlocked, selected (the player's
 * current class) and available (unlocked, or its trackable quest is currently available), and the
 * visual then sorts and prunes the list. That list is state shared by every visual callback:
 * clicks rewrite its selection, while hover, logbook and class-change handlers read the selected
 * entry back. Each callback defers its work through AddCallback so it receives the component set,
 * and the screen closes only through EventCloseClassSelectScreen, which leads to a fade and scene
 * teardown.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using UnityEngine;
using System;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;

using static LansaLix.ResourceRegistrySystem;

namespace LansaLix
{
    /// <summary>
    /// The screen name in the attribute matches the one GetScreenName returns, which is also used
    /// to destroy the screen and to tag its gamepad UI layer.
    /// </summary>
    [ScreenName(ScreenName.ClassSelect)]
    public sealed class ClassSelectScreen : BaseScreen<ClassSelectScreenVisual, ClassSelectScreen.Components>
    {
        public override ScreenName GetScreenName()
        {
            return ScreenName.ClassSelect;
        }

        protected override SystemId EventSystemId => SystemId.ClassSelectScreen;

        /// <summary>
        /// Read-only handles to app services and world databases are cached once in InitInternal so
        /// the callbacks can use them without fetching them again.
        /// </summary>
        public sealed class Components : BaseScreen<ClassSelectScreenVisual, ClassSelectScreen.Components>.Components
        {
            public ClientAssetDB clientAssetDb;
            public AssetLibrary assetLibrary;
            public WorldClient worldClient;
            public ResourceRegistrySystem.State.IReadonly resourcesRo;
            public VisualEffectsSystem.State.IFxRequest vfxState;
            public QuestSystem.State questSystemState;

            public WorldState.IReadonly worldStateRo;
            public AbilityDB.IReadonly abilityDbRo;
            public StatusEffectDB.IReadonly statusEffectDbRo;
            public CharacterClassDB.IReadonly characterClassDbRo;
            public UnitCombatDB.IReadonly unitCombatDbRo;
            public WorldGenerationDB.IReadonly worldGenerationDbRo;
            public ClientUnitState.IReadOnly clientUnitStateRo;

            /// <summary>
            /// worldStateRo is assigned before the five database getters below, because each of
            /// them is read from it.
            /// </summary>
            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                clientAssetDb = appState.ClientAssetDB;
                assetLibrary = appState.AssetLibrary;
                resourcesRo = appState.GetResourceRegistryRo();
                worldClient = appState.WorldClient;
                vfxState = appState.VisualEffectsState;
                questSystemState = appState.QuestState;
                worldStateRo = appState.WorldClient.GetWorldStateRo();
                abilityDbRo = worldStateRo.GetAbilityDBRo();
                statusEffectDbRo = worldStateRo.GetStatusEffectDBRo();
                characterClassDbRo = worldStateRo.GetCharacterClassDBRo();
                unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
                worldGenerationDbRo = worldStateRo.GetWorldGenerationDBRo();
                clientUnitStateRo = appState.EventOrchestration.ClientUnitStateRo;
            }

            /// <summary>
            /// Only the world-state views are cleared here; the asset, client, resource, effects
            /// and quest references keep their values.
            /// </summary>
            public override void DeinitInternal()
            {
                worldStateRo = null;
                abilityDbRo = null;
                statusEffectDbRo = null;
                characterClassDbRo = null;
                unitCombatDbRo = null;
                worldGenerationDbRo = null;
            }
        }

        public override string GetVisualSceneToLoad()
        {
            return "ClassSelect";
        }

        public override string GetVisualResourceName()
        {
            return "ClassSelectScreenVisual";
        }

        public override bool ShouldDrawWorldBehind()
        {
            return false;
        }

        protected override LoadingScreen.DisplayParams GetFadeTransitionParams()
        {
            return DefaultFullScreenFadeTransition;
        }

        /// <summary>
        /// isSet is reset so the next update with a visual runs the one-time preview and visibility
        /// setup again.
        /// </summary>
        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            EventHandlers.Subscribe<EventCloseClassSelectScreen>(comps.events, HandleEventCloseClassSelectScreen);
            EventHandlers.Subscribe<EventOnPlayerClassChanged>(comps.events, HandleEventOnPlayerClassChanged);

            screenStateHelper.SetMustClose();
            isSet = false;
        }

        /// <summary>
        /// Holds one entry per class that survives the visual's pruning; IsSelected across the
        /// entries behaves as a radio group.
        /// </summary>
        private readonly List<ClassSelectButtonEntry> classButtonEntries = new List<ClassSelectButtonEntry>();
        /// <summary>
        /// A class for the character preview to apply on a later update; NONE means no override is
        /// pending.
        /// </summary>
        private CharacterClassType setCharacterClassTypeNextFrame;
        private bool isSet;

        protected override void OnRegisterVisual(ClassSelectScreenVisual visual, Components comps)
        {
            // Cleared first so registering again does not add a second set of entries.
            classButtonEntries.Clear();
            IReadOnlyList<CharacterClassData> allCurrentCharacterClassDatas = comps.assetLibrary.GetDataList<CharacterClassData>();

            // On failure the method returns before any callback is wired or visual.Initialize
            // runs, so the visual stays uninitialized.
            if (!CharacterClassDBHelper.TryGetCharacterClassData(comps.networkRo.LocalEntityHandleInWorld, comps.characterClassDbRo, comps.assetLibrary, out CharacterClassData currentClassData))
            {
                Log.Error(LogGroups.UI, $"Cannot initialize {nameof(ClassSelectScreen)}. Entity {comps.networkRo.LocalEntityHandleInWorld} has no class data.");
                return;
            }

            bool hadClassOnScreenOpen = false;
            CharacterClassData lastCharacterClassData = null;

            foreach (CharacterClassData characterClassData in allCurrentCharacterClassDatas) {
                var trackableQuest = characterClassData.TrackableQuestData;
                
                bool isUnlocked = IsClassUnlocked(characterClassData, comps);
                bool isSelected = characterClassData == currentClassData;
                // For example, a locked class whose trackable quest is in availableQuests is still
                // available; a locked class with no quest is not.
                bool isAvailable = isUnlocked || (trackableQuest != null && comps.questSystemState.availableQuests.Contains(trackableQuest));

                ClassSelectButtonEntry classSelectEntry = new ClassSelectButtonEntry (characterClassData, isUnlocked, isSelected, isAvailable);
                classButtonEntries.Add(classSelectEntry);
            }

            // The current selection is read only after sorting and pruning, since the current
            // class may be dropped or moved here.
            visual.SortAndPruneClassEntries(classButtonEntries);

            foreach (var entry in classButtonEntries) {
                if (entry.IsSelected) {
                    lastCharacterClassData = entry.characterClassData;
                    hadClassOnScreenOpen = true;
                }
            }

            // Fallback when the current class is absent. The backward loop overwrites on each
            // match, so it ends at the first unlocked entry in sorted order: with [A locked, B
            // unlocked, C unlocked], i=2 picks C and then i=1 picks B. If no entry is unlocked,
            // nothing is selected and the override stays NONE.
            if (lastCharacterClassData == null) {
                for (int i = classButtonEntries.Count - 1; i >= 0; i--) {
                    var entry = classButtonEntries[i];
                    if (entry.IsUnlocked) {
                        lastCharacterClassData = entry.characterClassData;
                    }
                }
                foreach (var entry in classButtonEntries) {
                    if (entry.characterClassData == lastCharacterClassData) {
                        entry.IsSelected = true;
                    }
                }
            }
            setCharacterClassTypeNextFrame = lastCharacterClassData?.ClassType ?? CharacterClassType.NONE;

            // The X button closes the screen only if the player's own class was still in the list;
            // otherwise it is disabled after Initialize.
            if (hadClassOnScreenOpen) {
                visual.OnXButtonSelected = () => {
                    AddCallback(_comps =>
                    {
                        _comps.events.AddEvent(EventCloseClassSelectScreen.Create());
                    });
                };
            }

            // A gamepad press that is not navigation confirms at once through
            // OnRequestClassChange; mouse clicks and gamepad navigation only redraw the details.
            // OnRequestClassChange is read when the callback runs, so its later assignment below
            // is in place by then.
            visual.OnClassButtonSelected = (CharacterClassData classData, bool fromNavigation) => {
                AddCallback(_comps =>
                {
                    foreach (ClassSelectButtonEntry entry in classButtonEntries)
                        entry.IsSelected = entry.characterClassData == classData; // radio behavior
                    if (_comps.input.IsUsingGamepad && !fromNavigation) {
                        visual.OnRequestClassChange?.Invoke();
                    }
                    else {
                        visual.Redraw(_comps.networkRo.LocalEntityHandleInWorld, classButtonEntries, _comps.abilityDbRo, _comps.statusEffectDbRo, _comps.unitCombatDbRo, _comps.worldGenerationDbRo, _comps.assetLibrary.GetOrLoadGlobalGameData());    
                    }
                });
            };

            // Shows a tooltip for the selected class's first default status effect whose UI
            // location is not None. Both breaks stop after one effect and one selected entry.
            visual.OnClassIconHovered = () =>
            {
                AddCallback(_comps =>
                {
                    EntityHandle localEntityHandle = _comps.networkRo.LocalEntityHandleInWorld;
                    foreach (ClassSelectButtonEntry entry in classButtonEntries)
                    {
                        if (entry.IsSelected)
                        {
                            foreach (StatusEffectEntryData charClassEntry in entry.characterClassData.DefaultStatusEffects)
                            {
                                StatusEffectData characterClassStatusEffectData = charClassEntry.StatusEffectData;
                                if (characterClassStatusEffectData.GetVisualizeInUILocation() != VisualizeInUILocation.None)
                                {
                                    // The localization context comes from a pool and is returned
                                    // when the using block ends, so it is only valid inside
                                    // ShowTooltip.
                                    using (StatusEffectDataLocalizationContext.GetFromPool(characterClassStatusEffectData, localEntityHandle, localEntityHandle, _comps.worldStateRo, _comps.assetLibrary, out StatusEffectDataLocalizationContext statusEffectDataLocalizationContext))
                                    {
                                        visual.ShowTooltip(characterClassStatusEffectData, _comps.networkRo.LocalEntityHandleInWorld, _comps.clientUnitStateRo, statusEffectDataLocalizationContext);
                                    }
                                    break;
                                }
                            }
                            break;
                        }
                    }
                });
            };
            
            visual.OnAbilityHovered = (AbilityUI abilityUi) =>
            {
                AddCallback(_comps =>
                {
                    AbilityData abilityData = abilityUi.AbilityData;
                    var abilityHandle = abilityUi.AbilityHandle;
                    if (abilityData != null)
                    {
                        using (AbilityDataLocalizationContext.GetFromPool(abilityData, abilityHandle, _comps.networkRo.LocalEntityHandleInWorld, _comps.networkRo.LocalEntityHandleInWorld, DamagePreviewType.AbilityData, _comps.worldStateRo, _comps.localizationRo, _comps.assetLibrary, out var abilityDataLocalizationContext))
                        {
                            // The card previews the ability's base amount, which fits a class
                            // whose abilities the player does not hold yet.
                            abilityDataLocalizationContext.SetUseBaseAmount(true);
                            visual.ShowCard(abilityData, _comps.networkRo.LocalEntityHandleInWorld, abilityDataLocalizationContext);
                        };
                    }
                });
            };
            visual.OnCardHovered = (CardUI card) =>
            {
                AddCallback(_comps =>
                {
                    // The hover event is only raised when the card produces one; a null result
                    // adds nothing.
                    var eventHoverUI = card.CreateHelperHoverEvent(_comps.networkRo.LocalEntityHandleInWorld, _comps.statusEffectDbRo);
                    if (eventHoverUI != null)
                    {
                        _comps.events.AddEvent(eventHoverUI);
                    }
                });
            };
            visual.OnCardUnhovered = () =>
            {
                AddCallback(_comps =>
                {
                    _comps.events.AddEvent(EventUnhoverUI.Create()); 
                });
            };

            // Does nothing for a class without a trackable quest. Otherwise it locks the visual,
            // closes this screen and opens the logbook on the Quests tab at that quest.
            visual.OnShowInLogbookButtonSelected = () => {
                AddCallback(_comps => {
                    if(TryGetSelectedClass(out CharacterClassData characterClassData) == false) {
                        return;
                    }
                    
                    var questData = characterClassData.TrackableQuestData;
                    if(questData != null)
                    {
                        screenStateHelper.Lock(visual);
                        _comps.events.AddEvent(EventCloseClassSelectScreen.Create());
                        _comps.events.AddEvent(EventOpenLogbookScreen.Create(LogbookScreen.OpenReason.PlayerInput, LogbookScreenVisual.Tab.Quests, null, questData, 1, false, 0));
                    }
                });
            };

            visual.OnRequestClassChange = () =>
            {
                AddCallback(_comps =>
                {
                    // The visual is locked before the checks below, and nothing here unlocks it on
                    // the early returns.
                    screenStateHelper.Lock(visual);
                    
                    if(TryGetSelectedClass(out CharacterClassData characterClassData) == false) {
                        return;
                    }
                    
                    if (characterClassData.IsForceLocked) {
                        return;
                    }

                    // Confirming the class the player already had sends no world command and
                    // simply closes the screen.
                    if (hadClassOnScreenOpen && characterClassData == lastCharacterClassData) {
                        _comps.events.AddEvent(EventCloseClassSelectScreen.Create());
                        return;
                    }

                    // The screen does not close here; it closes when the world reports the class
                    // change for the local player (see HandleEventOnPlayerClassChanged).
                    _comps.worldClient.BufferWorldCommand(new WorldCommandSetPlayerClass(_comps.networkRo.LocalEntityHandle, characterClassData.Guid));
                });
            };

            
            visual.Initialize(classButtonEntries, comps.networkRo.LocalEntityHandleInWorld, comps.clientAssetDb, comps.events.GetEventDB(), comps.abilityDbRo, comps.statusEffectDbRo, comps.unitCombatDbRo, comps.worldGenerationDbRo, comps.resourcesRo, comps.localizationRo, comps.assetLibrary);
            if(!hadClassOnScreenOpen)
                visual.DisableXButton();
        }

        /// <summary>
        /// The first update that gets past the standard checks binds the preview, shows the visual
        /// and adds a gamepad layer, then returns. A pending class override is therefore applied
        /// one update later, and UpdateUI runs on every update after the first.
        /// </summary>
        protected override void UpdateInternalWithVisual(ClassSelectScreenVisual visual, Components comps)
        {
            if (!StandardUpdateWithVisual(visual, comps))
                return;

            if (!isSet) 
            {
                visual.CharacterPreview.Set(comps.networkRo.LocalEntityHandleInWorld, true, comps.vfxState, comps.worldStateRo, false, false, false, false, false);
                visual.SetVisible(true);
                comps.events.AddEvent(EventGamepadUILayerAdded.Create(GetScreenName()));
                isSet = true;
                return;
            }
            else if (setCharacterClassTypeNextFrame != CharacterClassType.NONE)
            {
                // Applied once and then cleared, so the preview shows the starting class without
                // this call being repeated on each frame.
                visual.CharacterPreview.SetCharacterClassTypeOverride(setCharacterClassTypeNextFrame);
                setCharacterClassTypeNextFrame = CharacterClassType.NONE;
            }
            visual.CharacterPreview.UpdateUI(comps.vfxState, comps.worldStateRo);
        }

        /// <summary>
        /// Returns the first selected entry's class; false and an error log when no entry is
        /// selected, for example when no class was unlocked at open.
        /// </summary>
        private bool TryGetSelectedClass(out CharacterClassData outCharacterClassData) {
            outCharacterClassData = null;
            foreach (ClassSelectButtonEntry entry in classButtonEntries) {
                if (entry.IsSelected) {
                    outCharacterClassData = entry.characterClassData;
                    break;
                }
            }
            if (outCharacterClassData == null) {
                Log.Error(LogGroups.UI, $"Trying to set our class to null; this is a big problem. |classButtonEntries| = {classButtonEntries.Count}");
            }
            return outCharacterClassData != null;
        }
        
        /// <summary>
        /// The force lock overrides both paths. In the world's intro stage only the first-run class
        /// list counts; in any other stage the class needs all of its player record conditions to
        /// be true for the local player.
        /// </summary>
        private static bool IsClassUnlocked(CharacterClassData classData, Components comps) {
            if (WorldGenerationHelper.IsCurrentWorldIntroStage(comps.worldStateRo.GetWorldGenerationDBRo(), comps.assetLibrary.GetOrLoadGlobalGameData())) {
                return !classData.IsForceLocked && comps.assetLibrary.GetOrLoadGlobalGameData().GetClassesAvailableOnFirstRun().Contains(classData);
            }
            return !classData.IsForceLocked && PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrue(comps.networkRo.LocalEntityHandleInWorld, classData.PlayerRecordConditions, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
        }

        /// <summary>
        /// Unload, destroy, preview close and gamepad layer removal are queued only inside the fade
        /// callback, so teardown happens after the fade starts rather than right away.
        /// </summary>
        private void HandleEventCloseClassSelectScreen(EventCloseClassSelectScreen ev, bool wasQueued, Components comps)
        {
            DoFadeTransitionToCloseScreen(comps, _comps =>
            {
                _comps.events.AddEvent(EventUnloadScene.Create(GetVisualSceneToLoad()));
                _comps.events.AddEvent(EventScreenDestroy.Create(GetScreenName()));
                _comps.events.AddEvent(EventCloseCharacterPreview.Create(CharacterPreviewUI.ScreenLoc.ClassSelect));
                _comps.events.AddEvent(EventGamepadUILayerRemoved.Create());
            });
        }

        private void HandleEventOnPlayerClassChanged(EventOnPlayerClassChanged ev, bool wasQueued, Components comps)
        {
            // Class changes for other players are ignored; only the local player's own change
            // closes the screen.
            if (ev.WorldStateChange.PlayerUnitHandle == comps.networkRo.LocalEntityHandleInWorld) {
                comps.events.AddEvent(EventCloseClassSelectScreen.Create());
            }
        }
    }
}
