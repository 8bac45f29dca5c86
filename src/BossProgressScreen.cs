/*
 * Drives the boss health panel during combat. Once the intro cinematic has ended, each update
 * finds the local player's objective unit and gathers the data the panel needs from the world
 * databases, client unit state, combat preview and AI intent state: its name key, active phase
 * thresholds, current and predicted HP/shield, hover state, intent damage and status effects. It
 * hands these to BossProgressScreenVisual. A hash of those inputs is kept between updates, so the
 * visual's Set runs only when one of them changes. Status-effect hovers on the visual come back
 * through callbacks registered in OnRegisterVisual and are raised as UI hover events.
 */
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using UnityEngine;
using EventDB = LansaLix.EcsEventSystem.EventDB;

namespace LansaLix
{
    [ScreenName(ScreenName.BossProgress)]
    public sealed class BossProgressScreen : BaseScreen<BossProgressScreenVisual, BossProgressScreen.Components>
    {
        protected override SystemId EventSystemId => SystemId.BossProgressScreen;

        /// <summary>
        /// Only read in this class, through Contains on the boss handle; while it holds no entries,
        /// isHovered stays false.
        /// </summary>
        private readonly List<EntityHandle> hoveredEntities = new List<EntityHandle>();

        /// <summary>
        /// Gates every update after StandardUpdateWithVisual; it stays false until
        /// HandleEventCinematicPlaying sees the intro cinematic stop.
        /// </summary>
        private bool cinematicHasFinishedPlaying;
        /// <summary>
        /// Hash of the inputs last passed to visual.Set; -1 marks "nothing sent yet" and is
        /// restored whenever a visual registers.
        /// </summary>
        private int lastHash = -1;

        public sealed class Components : BaseScreen<BossProgressScreenVisual, Components>.Components
        {
            public CombatZoneDB.IReadonly combatZoneDbRo;
            public ScriptableObjectDB.IReadonly scriptableObjectDbRo;
            public StatusEffectDB.IReadonly statusEffectDbRo;
            public UnitCombatDB.IReadonly unitCombatDbRo;
            public AIIntentUISystem.State.IReadonly aiIntentUiSystemRo;
            public SharedDataLoader.AssetLibrary assetLibrary;
            public ClientAssetDB clientAssetDb;
            public WorldState.IReadonly worldStateRo;
            public VisualEffectsSystem.State.IFxRequest vfxRequest;
            public InputSystem.State.IReadonly inputSystemRo;
            public CombatPreviewSystem.State.IReadonly combatPreviewStateRo;
            public ClientUnitState.IReadOnly clientUnitStateRo;

            /// <summary>
            /// Caches the read-only views once per init; UpdateInternalWithVisual reads them
            /// through comps instead of asking appState each frame.
            /// </summary>
            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                combatZoneDbRo = appState.WorldClient.GetWorldStateRo().GetCombatZoneDBRo();
                scriptableObjectDbRo = appState.WorldClient.GetWorldStateRo().GetScriptableObjectDBRo();
                statusEffectDbRo = appState.WorldClient.GetWorldStateRo().GetStatusEffectDBRo();
                unitCombatDbRo = appState.WorldClient.GetWorldStateRo().GetUnitCombatDBRo();
                assetLibrary = appState.AssetLibrary;
                clientAssetDb = appState.ClientAssetDB;
                aiIntentUiSystemRo = appState.GetAIIntentSystemRo();
                worldStateRo = appState.WorldClient.GetWorldStateRo();
                vfxRequest = appState.GetVisualEffectsStateRequest();
                inputSystemRo = appState.GetInputRo();
                combatPreviewStateRo = appState.GetCombatPreviewSystemStateRo();
                clientUnitStateRo = appState.EventOrchestration.ClientUnitStateRo;
            }

            public override void DeinitInternal()
            {
                combatZoneDbRo = null;
                scriptableObjectDbRo = null;
                statusEffectDbRo = null;
                unitCombatDbRo = null;
                worldStateRo = null;
            }
        }

        public override ScreenName GetScreenName()
        {
            return ScreenName.BossProgress;
        }

        public override string GetVisualResourceName()
        {
            return BossProgressScreenVisual.ResourceName;
        }

        public override bool DoesBlockInteractions()
        {
            return false;
        }

        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            // Without this subscription cinematicHasFinishedPlaying would never become true and
            // the panel would never be filled.
            EventHandlers.Subscribe<EventCinematicPlaying>(comps.events, HandleEventCinematicPlaying);

            screenStateHelper.SetMustClose();
        }

        protected override void UpdateInternalWithVisual(BossProgressScreenVisual visual, Components comps)
        {
            if (!StandardUpdateWithVisual(visual, comps))
            {
                return;
            }

            // Until the intro ends, the visual keeps its last state; right after Initialize that
            // is the cleared, hidden state.
            if (!cinematicHasFinishedPlaying)
            {
                return;
            }

            EntityHandle playerHandle = comps.networkRo.LocalEntityHandleInWorld;
            ClientUnitState.IReadOnly clientUnitStateRo = comps.clientUnitStateRo;
            CombatPreviewSystem.State.IReadonly combatPreviewStateRo = comps.combatPreviewStateRo;
            CombatZoneDB.IReadonly combatZoneDbRo = comps.combatZoneDbRo;
            ScriptableObjectDB.IReadonly scriptableObjectDbRo = comps.scriptableObjectDbRo;
            StatusEffectDB.IReadonly statusEffectDbRo = comps.statusEffectDbRo;
            UnitCombatDB.IReadonly unitCombatDbRo = comps.unitCombatDbRo;
            SharedDataLoader.AssetLibrary assetLibrary = comps.assetLibrary;
            using UsingGenericPoolObject<List<int>> phaseThresholdsPoolHandle = GenericPools.GetList(out List<int> phaseHpThresholds);

            bool isHovered = false;
            bool isPlayerTurn = combatPreviewStateRo.IsPlayerTurn;
            // Fixed at true, so the visual's IsPredicting flag and predicted-phase glow are always
            // enabled, whatever the hover state.
            bool displayPredictionKeyHeld = true;
            HpEnergyShield uiHpEnergyShield = default;
            HpEnergyShield predictedHpEnergyShield = default;
            List<ClientUnitState.ClientUnitStatusEffectStateData> allStatusEffectStates = new List<ClientUnitState.ClientUnitStatusEffectStateData>();
            // These defaults are what reaches the visual and the hash when the player has no
            // objective unit.
            string bossNameKey = string.Empty;
            int incomingDamageValue = 0;

            if (CombatZoneDBHelper.TryGetObjectiveUnitEntityHandle(playerHandle, unitCombatDbRo, combatZoneDbRo, out EntityHandle bossHandle))
            {
                if (scriptableObjectDbRo.TryGetGuid(bossHandle, out string bossGuid, true)
                    && assetLibrary.TryGetData(bossGuid, out UnitData bossUnitData))
                {
                    bossNameKey = bossUnitData.NameKey;
                    // A phase is listed only when it has no status-effect condition or the boss
                    // carries at least one stack of that effect.
                    foreach (AIPhase phase in bossUnitData.AIPhasesRo(bossHandle, comps.worldStateRo))
                    {
                        if (phase.StatusEffectCondition == null || statusEffectDbRo.GetNumStacks(bossHandle, phase.StatusEffectCondition.Guid) > 0)
                        {
                            // Literal thresholds are raw HP and are turned into a whole percent
                            // with integer division, e.g. HpThreshold 250 with max health 1000
                            // gives 250*100/1000 = 25; other thresholds are already percents.
                            if (phase.UseLiteralHpThreshold)
                            {
                                int maxHealth = UnitCombatDBHelper.GetUnitMaxHealth(bossHandle, unitCombatDbRo);
                                phaseHpThresholds.Add(phase.HpThreshold * 100 / maxHealth);
                            }
                            else
                            {
                                phaseHpThresholds.Add(phase.HpThreshold);
                            }
                        }
                    }
                }

                // Client unit state is preferred; the combat DB is the fallback only for a living
                // boss, so a dead boss with no client state keeps the default HP/shield.
                if (clientUnitStateRo.HasUnit(bossHandle) && clientUnitStateRo.TryGetCurrentUnitStateData(bossHandle, out ClientUnitState.ClientUnitStateData bossUnitStateData))
                {
                    // A boss with no status-effect entry gets null rather than an empty list,
                    // which the visual treats as nothing to show.
                    if (clientUnitStateRo.TryGetUnitStatusEffects(bossHandle, out IReadOnlyList<ClientUnitState.ClientUnitStatusEffectStateData> statusEffects))
                    {
                        allStatusEffectStates.AddRange(statusEffects);
                    }
                    else
                    {
                        allStatusEffectStates = null; // instead of providing and empty list, we are clear the overhead display
                    }

                    uiHpEnergyShield = bossUnitStateData.hpEnergyShield;
                }
                else if (!unitCombatDbRo.GetIsDead(bossHandle))
                {
                    uiHpEnergyShield = UnitCombatDBHelper.GetHpEnergyShieldStats(bossHandle, unitCombatDbRo);
                    allStatusEffectStates = null; // instead of providing and empty list, we are clear the overhead
                }

                if (combatPreviewStateRo.TryGetPredictedHpEnergyShield(bossHandle, out predictedHpEnergyShield))
                {
                    if (combatPreviewStateRo.TryGetPreviewEntityIsNearDeath(bossHandle))
                    {
                        // Zeroing the predicted HP makes the visual show its predicted-death icon,
                        // since predicted then differs from current and is at or below 0.
                        predictedHpEnergyShield.hp = 0;
                    }
                }
                else
                {
                    // With no preview, predicted equals current, so the visual shows neither the
                    // death icon nor phase glow.
                    predictedHpEnergyShield = uiHpEnergyShield;
                }

                isHovered = hoveredEntities.Contains(bossHandle);
                incomingDamageValue = comps.aiIntentUiSystemRo.GetIntentDamage(bossHandle);
            }

            // Hash Verification
            VerifyHash verifyHash = new VerifyHash(null);
            // The values are mixed in a fixed order, so a change to any of them changes the hash
            // and triggers a new Set.
            verifyHash.Advance(playerHandle);
            verifyHash.Advance(bossHandle);
            verifyHash.AdvanceStruct(uiHpEnergyShield);
            verifyHash.AdvanceStruct(predictedHpEnergyShield);
            verifyHash.Advance(isPlayerTurn);
            verifyHash.Advance(displayPredictionKeyHeld);
            verifyHash.Advance(isHovered);
            verifyHash.AdvanceList(phaseHpThresholds); // Phases
            verifyHash.Advance(incomingDamageValue);
            if (allStatusEffectStates != null)
            {
                verifyHash.AdvanceList(allStatusEffectStates);
            }
            else
            {
                // Mixing in -1 keeps a null status list from hashing the same as an empty one, so
                // moving between the two still triggers Set.
                verifyHash.Advance(-1);
            }

            int hash = verifyHash.hash;
            if (lastHash != hash)
            {
                lastHash = hash;
                visual.Set(bossHandle, uiHpEnergyShield, predictedHpEnergyShield, isPlayerTurn, displayPredictionKeyHeld, isHovered, bossNameKey, phaseHpThresholds, incomingDamageValue, playerHandle, allStatusEffectStates);
            }
        }

        protected override void OnRegisterVisual(BossProgressScreenVisual visual, Components comps)
        {
            // A newly registered visual has not received any data, so the hash is reset to make
            // the next update call Set.
            lastHash = -1;
            visual.OnStatusEffectHovered = (ui, pos) =>
            {
                // Capture the boss status effect data
                Ares.SharedSOs.StatusEffectData statusEffectData = ui.StatusEffectData;
                var statusEffectInstanceHandle = ui.InstanceHandle;

                // Effects with no data raise no hover event, so no tooltip is requested.
                if (statusEffectData == null)
                    return;

                // The tooltip is placed at the position the visual passes in, used for both
                // position arguments and anchored at its middle top.
                AddCallback(a => a.events.AddEvent(EventHoverUI.Create(ui.OwnerEntityHandle,
                                                                       ui.SourceEntityHandle,
                                                                       statusEffectData,
                                                                       statusEffectInstanceHandle,
                                                                       pos,
                                                                       pos,
                                                                       TooltipAnchor.MiddleTop)));
            };

            visual.OnStatusEffectUnhovered = () => { AddCallback(a => a.events.AddEvent(EventUnhoverUI.Create())); };

            // Initialize ends by clearing and hiding the visual until the first Set.
            visual.Initialize(comps.clientAssetDb, comps.events.GetEventDB());
        }

        private void HandleEventCinematicPlaying(EventCinematicPlaying ev, bool wasQueued, Components comps)
        {
            // Any event sets the flag: it is true only for the intro cinematic once it stops
            // playing, e.g. a later start of a cinematic sets it back to false.
            cinematicHasFinishedPlaying= ev.Type == FxState.CinematicIntro && !ev.IsPlaying;
        }
    }
}
