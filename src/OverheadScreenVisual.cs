/*
 * Keeps a pool of OverheadUI widgets under one RectTransform, each bound to one entity, plus a
 * single shared nameplate, and drives both every frame. Initialize fills the pool and stores the
 * viewer and totem state. The owning screen then calls UpdateVisibilitiesAndPolledAttributes,
 * which pushes names, health, previews, status effects and totem auras into each bound widget and
 * caches the input and interactable state that LateUpdate needs. LateUpdate projects each active
 * widget's world anchor to the screen and fades it near the edges. Widgets are claimed through
 * FindOrGetFreeOverheadUI, which grows the pool when none is free.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using LansaLix;
using LansaLix.Ares;
using UnityEngine;
using SharedSOs = LansaLix.Ares.SharedSOs;

namespace LansaLix
{
    public sealed class OverheadScreenVisual : BaseScreenVisual
    {
        /// <summary>
        /// Value returned by GetResourceName.
        /// </summary>
        public const string ResourceName = "OverheadScreenVisual";

        /// <summary>
        /// Size of the batch Initialize creates when the pool holds fewer widgets than this.
        /// </summary>
        [Range(0, 100)]
        [SerializeField] private int defaultInstanceCount = 30;
        /// <summary>
        /// Number of widgets GetFreeOverheadUI adds at once when every pooled widget is bound to an
        /// entity.
        /// </summary>
        [Range(0, 10)]
        [SerializeField] private int instanceGrowthRate = 5;

        /// <summary>
        /// Single nameplate shared by proximity and ping interactions; LateUpdateNameplate moves it
        /// with the mouse.
        /// </summary>
        [SerializeField]
        private NameplateUI nameplateUi;
        /// <summary>
        /// Parent for every instantiated widget, both the initial batch and later growth.
        /// </summary>
        [SerializeField]
        private RectTransform rt;
        [SerializeField]
        private OverheadUI overheadUiPrefab;

        /// <summary>
        /// Pixel width of the fade band at the left and right edges (x) and the bottom and top
        /// edges (y); see GetAlphaForPosition.
        /// </summary>
        [SerializeField]
        private Vector2 screenBoundary = new Vector2(50, 20);

        /// <summary>
        /// Both delegates are copied onto each widget when it is initialized or created, so they
        /// must be assigned before Initialize; reassigning them later does not reach widgets
        /// already set up.
        /// </summary>
        public Action<StatusEffectUI, Vector3, Vector3, TooltipAnchor> OnStatusHovered;
        public Action OnStatusUnhovered;

        /// <summary>
        /// Set by Initialize and null until then, which makes LateUpdateOverheadUI skip its work.
        /// </summary>
        private AppViewersDB viewers;
        /// <summary>
        /// Totem state captured at Initialize for LateUpdate, separate from the totem state passed
        /// to each update call.
        /// </summary>
        private ClientTotemState.IReadOnly lateUpdateClientTotemStateRo;
        /// <summary>
        /// Cached from the latest UpdateVisibilitiesAndPolledAttributes call so LateUpdate can read
        /// the mouse position.
        /// </summary>
        private InputSystem.State.IReadonly inputSystemRo;
        /// <summary>
        /// Also cached from the latest update call; LateUpdateOverheadUI waits until it is set.
        /// </summary>
        private LansaLix.Ares.InteractableDB.IReadonly interactableDbRo;

        /// <summary>
        /// Widget pool; a widget whose AttachedEntityHandle is invalid counts as free and can be
        /// claimed.
        /// </summary>
        private readonly List<OverheadUI> overheadUiInstances = new List<OverheadUI>();

        /// <summary>
        /// Entity whose widget supplies FirstGamepadSelectable; starts as the invalid handle.
        /// </summary>
        private EntityHandle gamepadNavigationEntity = EntityHandle.InvalidEntity;

        public override string GetResourceName()
        {
            return ResourceName;
        }

        public void SetGamepadNavigationEntity(EntityHandle entityHandle)
        {
            this.gamepadNavigationEntity = entityHandle;
        }

        /// <summary>
        /// Scans the pool in order and returns the selectable of the first widget bound to
        /// gamepadNavigationEntity, or null when no widget matches.
        /// </summary>
        public override UnityEngine.UI.Selectable FirstGamepadSelectable
        {
            get
            {
                UnityEngine.UI.Selectable result = null;

                foreach (OverheadUI overhead in overheadUiInstances)
                {
                    if (overhead.AttachedEntityHandle == gamepadNavigationEntity)
                    {
                        result = overhead.FirstGamepadSelectable;
                        break;
                    }
                }

                return result;
            }
        }

        private void LateUpdate()
        {
            // The overhead pass runs before the nameplate pass, but the two share no state.
            LateUpdateOverheadUI();
            LateUpdateNameplate();
        }

        private void LateUpdateOverheadUI()
        {
            // These references come from different calls (Initialize and the update method), so
            // nothing is positioned until both have run at least once.
            if (viewers == null ||
                lateUpdateClientTotemStateRo == null ||
                interactableDbRo == null)
            {
                return;
            }

            foreach (OverheadUI overHeadUi in overheadUiInstances)
            {
                // Inactive widgets are skipped; the update method deactivates free widgets, so
                // they are not positioned here.
                if (overHeadUi.gameObject.activeSelf)
                {
                    EntityHandle attachedEntityHandle = overHeadUi.AttachedEntityHandle;

                    if (!attachedEntityHandle.IsInvalid)
                    {
                        // A widget whose entity has a viewer gets placed; one without a viewer may
                        // be released in the branch below.
                        if (viewers.TryGetViewer(attachedEntityHandle, out IDataViewerEntityTransform targetUnitTransform))
                        {
                            WorldUnitController worldUnitController = targetUnitTransform as WorldUnitController;
                            // Viewers that are not unit controllers pass straight through, while
                            // unit controllers wait until fully initialized; until then the widget
                            // keeps its previous position and alpha.
                            if (worldUnitController == null || worldUnitController.GetIsControllerFullyInitialized())
                            {
                                if (targetUnitTransform.GetCanShowOverheadUi() && Camera.main != null)
                                {
                                    // The anchor is the entity-space offset rotated by the
                                    // entity's rotation, then moved to its world position; with
                                    // offset (0,2,0), identity rotation and position (5,0,3), the
                                    // anchor is (5,2,3).
                                    Vector3 overheadWorldPosition = targetUnitTransform.GetEntityRotation() * targetUnitTransform.GetOverheadUiOffset();
                                    overheadWorldPosition += targetUnitTransform.GetEntityWorldPosition().ToVector3();

                                    // Widgets flagged this way take the viewer's own world anchor
                                    // instead and are moved last among their siblings, so they
                                    // draw above the others.
                                    if (overHeadUi.UseTransformWorldPosition)
                                    {
                                        overheadWorldPosition = targetUnitTransform.GetOverheadUiWorldPosition(viewers);
                                        overHeadUi.transform.SetAsLastSibling();
                                    }

                                    // WorldToScreenPoint gives pixel coordinates measured from the
                                    // bottom-left, which is the frame GetAlphaForPosition works
                                    // in.
                                    Vector3 screenPosition = Camera.main.WorldToScreenPoint(overheadWorldPosition);
                                    overHeadUi.transform.position = screenPosition;
                                    overHeadUi.SetNextAlpha(GetAlphaForPosition(screenPosition.x, screenPosition.y));
                                }
                                else
                                {
                                    // The widget is hidden through zero alpha but stays bound to
                                    // its entity.
                                    overHeadUi.SetNextAlpha(0.0f);
                                }
                            }
                        }
                        else if (!(overHeadUi.IsCostedNameplateSet() && interactableDbRo.GetHasEntity(attachedEntityHandle)) &&
                        !lateUpdateClientTotemStateRo.HasTotem(attachedEntityHandle))
                        {
                            // A widget with no viewer is released unless it is a costed nameplate
                            // whose entity is still in the interactable database, or its entity is
                            // a totem in the client totem state; in those cases it keeps its
                            // binding.
                            overHeadUi.Clear();
                        }
                    }
                }
            }
        }

        private void LateUpdateNameplate()
        {
            // Skipped until the first update call supplies the input state.
            if (inputSystemRo != null)
            {
                nameplateUi.UpdatePosition(inputSystemRo.MousePos);
            }
        }

        // px
        private float GetAlphaForPosition(float xPos, float yPos)
        {
            // Builds a 0 to 1 fade factor per axis that is 1 away from the edges and drops
            // linearly to 0 across the band at either edge, then multiplies the two. With
            // screenBoundary.x 50 and width 1920, x=25 gives 25/50=0.5, x=1900 gives
            // (1920-1900)/50=0.4, and x=-10 gives -0.2, which Clamp01 turns into 0.
            float horizontalValue = screenBoundary.x;

            float xBot = horizontalValue;

            if (xPos < horizontalValue)
            {
                // Here xPos is already below horizontalValue, so Min yields xPos; a negative value
                // survives until the final Clamp01.
                xBot = Mathf.Min(xPos, horizontalValue);
            }
            else if (xPos > Screen.width - horizontalValue)
            {
                // On the right side the distance to the right edge is used, floored at 0 for
                // points past the edge.
                xBot = Mathf.Max(Screen.width - xPos, 0);
            }
            xBot /= horizontalValue;

            float verticalValue = screenBoundary.y;
            float yBot = verticalValue;
            // Shifting y down by half the band moves the bottom fade up: with a band of 20, y=15
            // becomes 5 and gives 5/20=0.25 instead of 0.75, and full opacity starts at y=30. A
            // point exactly on the top edge lands 10 px inside the top band and gets 0.5 on this
            // axis.
            yPos -= (verticalValue / 2.0f); // using BL coords
            if (yPos < verticalValue)
            {
                yBot = Mathf.Min(yPos, verticalValue);
            }
            else if (yPos > Screen.height - verticalValue)
            {
                yBot = Mathf.Max(Screen.height - yPos, 0);
            }
            yBot /= verticalValue;

            // The axes combine by multiplication, so x factor 0.5 and y factor 0.25 give alpha
            // 0.125.
            return Mathf.Clamp01(xBot) * Mathf.Clamp01(yBot);
        }

        /// <summary>
        /// Stores the viewer and totem state, grows the pool if needed, then wires delegates into
        /// every pooled widget, initializes it with the given services and clears it. Widgets added
        /// earlier by GetFreeOverheadUI are also reset when this runs again.
        /// </summary>
        public void Initialize(AppViewersDB setViewers, ClientTotemState.IReadOnly setClientTotemStateRo, ClientAssetDB setClientAssetDb, LansaLix.EcsEventSystem.EventDB setEventDb, LocalizationSystem.State.IReadonly setLocalizationRo)
        {
            viewers = setViewers;
            lateUpdateClientTotemStateRo = setClientTotemStateRo;

            // When the pool is short, a full defaultInstanceCount batch is added, not only the
            // difference: 10 existing widgets and a default of 30 give 40.
            if (overheadUiInstances.Count < defaultInstanceCount)
            {
                for (int i = 0; i < defaultInstanceCount; i++)
                {
                    OverheadUI overhead = Instantiate(overheadUiPrefab, rt);
                    overheadUiInstances.Add(overhead);
                }
            }

            foreach (OverheadUI overheadUi in overheadUiInstances)
            {
                // Delegate fields are read at this moment, so assigning them later does not reach
                // these widgets.
                overheadUi.OnStatusHovered = OnStatusHovered;
                overheadUi.OnStatusUnhovered = OnStatusUnhovered;

                overheadUi.Initialize(setClientAssetDb, setEventDb, setLocalizationRo);
                overheadUi.Clear();
            }
        }

        /// <summary>
        /// Caches the input and interactable state for LateUpdate and sets the nameplate modes,
        /// then walks the pool. Free widgets are deactivated. Friendly units get identification and
        /// chat flags, and the local player also gets a damage preview. Other units get health,
        /// status effects, name and an enemy preview. Totems get auras. Each bound widget then
        /// decides its own visibility.
        /// </summary>
        public void UpdateVisibilitiesAndPolledAttributes(EntityHandle playerUnitEntHandle, bool isPlayerTurn, AIIntentUISystem.State.IReadonly aiIntentUISystemRo, CombatPreviewSystem.State.IReadonly combatPreviewStateRo, ClientUnitState.IReadOnly clientUnitStateRo, ClientTotemState.IReadOnly clientTotemStateRo, LansaLix.Ares.WorldState.IReadonly worldStateRo, InputSystem.State.IReadonly setInputSystemRo, InteractableSystem.State.IReadonly interactableSystemRo, TargetingSystem.State.IReadonly targetingRo, GamepadUIContextSystem.State.IReadonly gamepadContextRo, LansaLix.SharedDataLoader.AssetLibrary assetLibrary)
        {
            // The sub-databases are fetched once per call instead of once per widget.
            LansaLix.Ares.PlayerPropertyDB.IReadonly playerPropsRo = worldStateRo.GetPlayerPropertyDBRo();
            LansaLix.Ares.ScriptableObjectDB.IReadonly scriptableDbRo = worldStateRo.GetScriptableObjectDBRo();
            LansaLix.Ares.TotemDB.IReadonly totemsRo = worldStateRo.GetTotemDBRo();
            LansaLix.Ares.WorldGenerationDB.IReadonly genDbRo = worldStateRo.GetWorldGenerationDBRo();
            LansaLix.Ares.UnitCombatDB.IReadonly unitCombatsRo = worldStateRo.GetUnitCombatDBRo();

            bool isTargeting = targetingRo.GetIsTargeting();

            bool isInPreviewMode = combatPreviewStateRo.DisplayFullPreviewInformation;

            this.inputSystemRo = setInputSystemRo;
            this.interactableDbRo = worldStateRo.GetInteractableDBRo();

            // The nameplate is superseded while targeting, or while the gamepad context sits on a
            // non-default layer other than world ping.
            nameplateUi.SetSupercededByBigDisplayOrGamepadMode(isTargeting || (!GamepadUIContextSystemModeHelper.IsDefaultLayer(gamepadContextRo.Mode) && gamepadContextRo.Mode != GamepadUIContextSystem.Mode.WorldPing));

            // Set when more than one interactable is within proximity range.
            nameplateUi.SetMultipleInteractions(interactableSystemRo.NumProximityInteractablesInRange > 1);

            foreach (OverheadUI overheadUi in overheadUiInstances)
            {
                EntityHandle uiUnitEntHandle = overheadUi.AttachedEntityHandle;

                // Free widgets are hidden and skipped here, which also keeps LateUpdate from
                // positioning them.
                if (uiUnitEntHandle.IsInvalid)
                {
                    overheadUi.gameObject.SetActive(false);
                    continue;
                }

                // While targeting, widgets stop taking raycasts.
                overheadUi.ToggleRaycasting(!isTargeting);

                // The unit branch needs both the combat record and the client record; an entity
                // that lacks either still reaches the totem check below.
                if (unitCombatsRo.GetHasEntity(uiUnitEntHandle) && clientUnitStateRo.HasUnit(uiUnitEntHandle))
                {
                    // Any team other than Friendly goes to the enemy path.
                    if (unitCombatsRo.GetTeam(uiUnitEntHandle) == Team.Friendly)
                    {
                        // The return value is not checked; the out value is used as written by the
                        // call.
                        clientUnitStateRo.TryGetUnitIsInCombat(uiUnitEntHandle, out bool unitIsInCombat);

                        // Identification is written only while the widget reports it unset, so
                        // name, level and tier are not refreshed on later updates.
                        if (!overheadUi.GetHasSetUnitIdentification())
                        {
                            string unitName = unitCombatsRo.GetDisplayName(uiUnitEntHandle);
                            int level = unitCombatsRo.GetFunctionalStat(uiUnitEntHandle, "ggntvzpF");

                            int partyTierAdjustment = unitCombatsRo.GetFunctionalStat(uiUnitEntHandle, "gQKLeQ3n");
                            int bossTierAdjustment = unitCombatsRo.GetFunctionalStat(uiUnitEntHandle, "YhryT6Wf");
                            // The larger of the two tier adjustments picks the difficulty tier;
                            // party 1 and boss 3 select tier adjustment 3.
                            int effectiveTierAdjustment = Mathf.Max(partyTierAdjustment, bossTierAdjustment);

                            SharedSOs.DifficultyTierData tierData = LansaLix.Ares.DifficultyHelper.GetDifficultyTierData(
                                assetLibrary.GetOrLoadGlobalGameData(),
                                effectiveTierAdjustment,
                                out int tierIndex
                            );

                            bool isTownTown = LansaLix.Ares.WorldGenerationHelper.IsCurrentWorldHub(genDbRo);

                            // Pass along a GUID representing the level's difficulty
                            // tier to better style the level number.

                            overheadUi.SetUnitIdentification(
                                unitName,
                                level,
                                tierData?.Guid ?? string.Empty,
                                isTownTown
                            );

                        }

                        // The in-combat flag is refreshed on every update, unlike the
                        // identification above.
                        overheadUi.SetUnitIdentificationInCombat(unitIsInCombat);

                        bool isChatting = playerPropsRo.GetIsChatting(uiUnitEntHandle);

                        bool isSubmittingFeedback = playerPropsRo.GetIsSubmittingFeedback(uiUnitEntHandle);

                        bool isSuspended = unitCombatsRo.GetIsUnitSuspended(uiUnitEntHandle);

                        // Chat, feedback and suspension states go to the widget together in one
                        // call.
                        overheadUi.UpdateChattingVisibility(isChatting, isSubmittingFeedback, isSuspended);

                        // Only the local player's widget gets the local configuration and the
                        // damage preview; other friendly units skip both.
                        if (uiUnitEntHandle == playerUnitEntHandle)
                        {
                            overheadUi.ConfigureForLocalPlayer();

                            SetPlayerCombatPreviewStats(combatPreviewStateRo, unitIsInCombat, isPlayerTurn, clientUnitStateRo, targetingRo, uiUnitEntHandle, worldStateRo, overheadUi, assetLibrary);
                        }
                    }
                    else
                    {
                        // Client-side HP and shield are preferred; without them the values are
                        // computed from the combat database.
                        if (!clientUnitStateRo.TryGetUnitCurrentHpEnergyShield(uiUnitEntHandle, out LansaLix.Ares.HpEnergyShield unitCurHpEs))
                        {
                            unitCurHpEs = LansaLix.Ares.UnitCombatDBHelper.GetHpEnergyShieldStats(uiUnitEntHandle, unitCombatsRo);
                        }

                        // The return value is ignored, and isDead is used as the call writes it.
                        clientUnitStateRo.TryGetIsDead(uiUnitEntHandle, worldStateRo, out bool isDead);

                        bool isNearDeath = unitCombatsRo.GetIsNearDeath(uiUnitEntHandle);

                        bool isInvulnerable = unitCombatsRo.GetInvulnerable(uiUnitEntHandle);

                        // When the client has no status effects for the unit, an empty array is
                        // passed instead, so the widget is updated on both paths.
                        if (clientUnitStateRo.TryGetUnitStatusEffects(uiUnitEntHandle, out IReadOnlyList<ClientUnitState.ClientUnitStatusEffectStateData> unitStatusEffects))
                        {
                            overheadUi.SetStatusEffects(unitStatusEffects, playerUnitEntHandle);
                        }
                        else
                        {
                            overheadUi.SetStatusEffects(Array.Empty<ClientUnitState.ClientUnitStatusEffectStateData>(), playerUnitEntHandle);
                        }

                        // The name stays empty when the unit has no GUID or the asset library
                        // lacks its data; the value passed is a name key.
                        string enemyName = string.Empty;
                        if (scriptableDbRo.TryGetGuid(uiUnitEntHandle, out string unitGuid))
                        {
                            if (assetLibrary.TryGetData(unitGuid, out SharedSOs.UnitData unitData))
                            {
                                enemyName = unitData.NameKey;
                            }
                        }

                        overheadUi.SetUnitEnemyDisplayName(enemyName);

                        // The enemy preview is set before the dead check below, so it runs for
                        // dead, near-death and invulnerable units too.
                        SetEnemyCombatPreviewStats(combatPreviewStateRo, uiUnitEntHandle, overheadUi);

                        // Dead, near-death or invulnerable units are cleared instead of receiving
                        // intent damage, stats, prediction and visibility.
                        if (!(isDead || isNearDeath || isInvulnerable))
                        {
                            overheadUi.SetUnitIntentDamage(aiIntentUISystemRo.GetIntentDamage(uiUnitEntHandle));
                            overheadUi.SetUnitCurrentStats(unitCurHpEs);
                            overheadUi.SetUnitDisplayPrediction(isInPreviewMode);
                            overheadUi.UpdateUnitVisiblity(isPlayerTurn);
                        }
                        else
                        {
                            overheadUi.Clear();
                        }
                    }
                }

                // The totem check is independent of the unit branch, so an entity found in both
                // databases gets both updates.
                if (totemsRo.GetHasEntity(uiUnitEntHandle))
                {
                    overheadUi.SetUnitDisplayTotems(isInPreviewMode);

                    if (clientTotemStateRo.TryGetTotemInnerAuras(uiUnitEntHandle, out IReadOnlyList<ClientTotemState.ClientTotemInnerAuraStateData> totemInnerAuras))
                    {
                        overheadUi.SetTotemAuras(totemInnerAuras);
                    }
                    else
                    {
                        overheadUi.SetTotemAuras(Array.Empty<ClientTotemState.ClientTotemInnerAuraStateData>());
                    }
                }

                // Reached by every bound widget, whichever branches ran above.
                overheadUi.SetVisibleIfAnyComponentActive();
            }
        }

        /// <summary>
        /// Shows predicted damage on the local player's widget. It returns without touching the
        /// display when the client has no HP and shield values for the unit.
        /// </summary>
        private static void SetPlayerCombatPreviewStats(CombatPreviewSystem.State.IReadonly combatPreviewStateRo, bool isInCombat, bool isPlayerTurn, ClientUnitState.IReadOnly clientUnitStateRo, TargetingSystem.State.IReadonly targetingRo, EntityHandle uiUnitEntHandle, LansaLix.Ares.WorldState.IReadonly worldStateRo, OverheadUI ui, LansaLix.SharedDataLoader.AssetLibrary assetLibrary)
        {
            if (!clientUnitStateRo.HasUnit(uiUnitEntHandle) ||
                !clientUnitStateRo.TryGetUnitCurrentHpEnergyShield(uiUnitEntHandle, out LansaLix.Ares.HpEnergyShield hpEsStats))
            {
                return;
            }

            LansaLix.Ares.WorldGenerationDB.IReadonly genDb = worldStateRo.GetWorldGenerationDBRo();
            // isInFirstStage is true when the stage mutator list does not contain the given GUID;
            // it controls whether the damage display is shown.
            bool isInFirstStage = !IEnumerableUtility.Contains<string>(genDb.GetStageMutatorsGuids(), "3h18v2kY");

            // The full preview needs combat, the player's turn and a turn-phase prediction;
            // otherwise the display is reset to zeros.
            if (isInCombat &
                isPlayerTurn &&
                combatPreviewStateRo.TryGetPredictedTurnPhaseHpEnergyShield(uiUnitEntHandle, out LansaLix.Ares.HpEnergyShield predictedTurnPhaseStats))
            {
                int predictedDamageOutcome = 0;
                // The outcome damage is the drop from current HP to the HP predicted with the
                // current targeting, and stays 0 when not targeting.
                if (targetingRo.GetIsTargeting() &&
                    combatPreviewStateRo.TryGetPredictedHpEnergyShield(uiUnitEntHandle, out LansaLix.Ares.HpEnergyShield predictedStatsWithTargeting))
                {
                    predictedDamageOutcome = hpEsStats.hp - predictedStatsWithTargeting.hp;
                }

                // With HP 40 and a turn-phase prediction of 15, predictedDamage is 25; a targeting
                // prediction of 0 makes the outcome 40, and since 40 >= 40, willKill is true.
                int predictedDamage = hpEsStats.hp - predictedTurnPhaseStats.hp;
                bool willKill = predictedDamage >= hpEsStats.hp || predictedDamageOutcome >= hpEsStats.hp;

                ui.SetPlayerDamageDisplay(isInFirstStage, predictedDamage, predictedDamageOutcome, willKill);
            }
            else
            {
                // Zero damage and no kill; the display flag is true only in the first stage, in
                // combat and on the player's turn.
                ui.SetPlayerDamageDisplay(isInFirstStage && isInCombat && isPlayerTurn, 0, 0, false);
            }
        }

        /// <summary>
        /// Returns the targeted ability's mana cost for the unit, or 0 when not targeting.
        /// </summary>
        private static int GetAbilityManaCost(EntityHandle uiUnitEntHandle, TargetingSystem.State.IReadonly targetingSystemRo, LansaLix.Ares.WorldState.IReadonly worldStateRo, LansaLix.SharedDataLoader.AssetLibrary assetLibrary)
        {
            int manaCost = 0;

            LansaLix.Ares.AbilityDB.IReadonly abilityDbRo = worldStateRo.GetAbilityDBRo();
            LansaLix.Ares.UnitCombatDB.IReadonly comboatRo = worldStateRo.GetUnitCombatDBRo();
            if (targetingSystemRo.GetIsTargeting())
            {
                return LansaLix.Ares.AbilityDBHelper.GetAbilityManaCost(uiUnitEntHandle, targetingSystemRo.AbilityHandle, abilityDbRo, comboatRo, assetLibrary);
            }

            return manaCost;
        }

        /// <summary>
        /// Gives the widget the predicted HP and shield of a non-friendly unit, or a default value
        /// and false when there is no prediction.
        /// </summary>
        private static void SetEnemyCombatPreviewStats(CombatPreviewSystem.State.IReadonly combatPreviewStateRo, EntityHandle uiUnitEntHandle, OverheadUI ui)
        {
            if (combatPreviewStateRo.TryGetPredictedHpEnergyShield(uiUnitEntHandle, out LansaLix.Ares.HpEnergyShield predictedHpEnergyShieldStats))
            {
                bool hasPreviewEntityDespawned = false;
                // hp becomes the leftover shield damage when the preview entity despawns; the
                // near-death check below runs afterwards and can still override it.
                if (combatPreviewStateRo.TryGetPreviewEntityIsDespawned(uiUnitEntHandle, out int shieldDamageLeftOver))
                {
                    hasPreviewEntityDespawned = true;
                    // Shield damage is listed as dealing additional damage to the unit.
                    // When displayed in the preview UI we show the unit's current
                    // health as the residual health left over, which avoids
                    // rewriting a large amount of the preview visual pipeline.
                    predictedHpEnergyShieldStats.hp = shieldDamageLeftOver;
                }
                // Near death forces the predicted hp to 0, replacing any despawn value set above.
                if (combatPreviewStateRo.TryGetPreviewEntityIsNearDeath(uiUnitEntHandle))
                {
                    predictedHpEnergyShieldStats.hp = 0;
                }

                ui.SetUnitPredictedStats(predictedHpEnergyShieldStats, hasPreviewEntityDespawned);
            }
            else
            {
                ui.SetUnitPredictedStats(new LansaLix.Ares.HpEnergyShield(), false);
            }
        }

        /// <summary>
        /// Clears six hover flags on every bound widget; free widgets are left alone.
        /// </summary>
        public void SetAllUnhovered()
        {
            foreach (OverheadUI overheadUi in overheadUiInstances)
            {
                if (overheadUi.AttachedEntityHandle.IsValid)
                {
                    overheadUi.SetUnitHovered(false);
                    overheadUi.SetVillainHovered(false);
                    overheadUi.SetNodeHovered(false);
                    overheadUi.SetBookHovered(false);
                    overheadUi.SetRunStartHovered(false);
                    overheadUi.SetClassSelectHovered(false);
                }
            }
        }

        /// <summary>
        /// This and the next three methods forward straight to the shared nameplate.
        /// </summary>
        public void SetNameplateLabel(string nameKey, LansaLix.Ares.RarityType rarityType, LocalizationSystem.State.IReadonly localizationRo)
        {
            nameplateUi.SetNameplateLabel(nameKey, rarityType, localizationRo);
        }

        public void SetNameplateProximityActive(Vector3 entityWorldPosition, LansaLix.Ares.NameplatePositionType nameplatePositionType, string interactionKeybindText, string toggleKeybindText, NameplateInteractionUI.InteractionType interactionType)
        {
            nameplateUi.SetProximityActive(entityWorldPosition, nameplatePositionType, interactionKeybindText, toggleKeybindText, interactionType);
        }

        public void SetNameplatePingActive(Vector3 entityWorldPosition, NameplateInteractionUI.InteractionType interactionType, bool canInspectPing)
        {
            nameplateUi.SetPingActive(entityWorldPosition, interactionType, canInspectPing);
        }

        public void SetNameplateMouseHovered(bool mouseHovered)
        {
            nameplateUi.SetMouseHovered(mouseHovered);
        }

        /// <summary>
        /// Claims the first free widget by clearing it and binding it to entHandle, with the boss
        /// flag taken from the unit data. When none is free, it adds instanceGrowthRate new
        /// widgets, set up like those in Initialize, and searches again. New widgets go at the end,
        /// so the second search returns the first of them.
        /// </summary>
        private OverheadUI GetFreeOverheadUI(LansaLix.Ares.EntityHandle entHandle, OverheadScreen.Components comps)
        {
            foreach (OverheadUI overhead in overheadUiInstances)
            {
                LansaLix.Ares.EntityHandle handle = overhead.AttachedEntityHandle;
                if (handle.IsInvalid)
                {
                    overhead.Clear();

                    bool isBoss = false;
                    // The boss flag stays false when the unit data cannot be found.
                    if (LansaLix.Ares.CombatEngineHelper.TryGetUnitData(entHandle, comps.scriptableObjectDbRo, comps.assetLibrary, out LansaLix.Ares.SharedSOs.UnitData unitData, false))
                    {
                        isBoss = unitData.IsBoss;
                    }

                    overhead.SetUnitEntityHandle(entHandle, isBoss);
                    return overhead;
                }
            }

            for (int i = 0; i < this.instanceGrowthRate; i++)
            {
                OverheadUI newOverhead = Instantiate(overheadUiPrefab, this.rt);
                newOverhead.OnStatusHovered = OnStatusHovered;
                newOverhead.OnStatusUnhovered = OnStatusUnhovered;
                newOverhead.Initialize(comps.clientAssetDb, comps.events.GetEventDB(), comps.localizationRo);
                overheadUiInstances.Add(newOverhead);
            }

            // With 30 busy widgets and a growth rate of 5, the pool becomes 35 and the widget at
            // index 30 is returned.
            return GetFreeOverheadUI(entHandle, comps);
        }

        /// <summary>
        /// Returns the widget already bound to the entity if there is one, so repeated calls for
        /// the same entity do not claim a second widget; otherwise it claims a free one.
        /// </summary>
        public OverheadUI FindOrGetFreeOverheadUI(LansaLix.Ares.EntityHandle unitEntityHandle, OverheadScreen.Components comps)
        {
            foreach (OverheadUI overheadUI in overheadUiInstances)
            {
                if (overheadUI.AttachedEntityHandle == unitEntityHandle)
                {
                    return overheadUI;
                }
            }

            return GetFreeOverheadUI(unitEntityHandle, comps);
        }

        /// <summary>
        /// Scans the whole pool without stopping early, so if several widgets carry the handle, the
        /// last one found is returned.
        /// </summary>
        public bool TryFindOverheadUI(LansaLix.Ares.EntityHandle unitEntityHandle, out OverheadUI overheadUI)
        {
            overheadUI = null;
            foreach (OverheadUI ui in overheadUiInstances)
            {
                if (ui.AttachedEntityHandle == unitEntityHandle)
                {
                    overheadUI = ui;
                }
            }
            return overheadUI != null;
        }

        public void SetIsNavigating(bool setIsNavigating)
        {
            isNavigating = setIsNavigating;
        }

        /// <summary>
        /// Clear runs on every pooled widget, bound or free.
        /// </summary>
        public void ReleaseAllDisplays()
        {
            foreach (OverheadUI overheadUi in overheadUiInstances)
            {
                overheadUi.Clear();
            }
        }

        /// <summary>
        /// Only widgets bound to a valid entity are affected.
        /// </summary>
        public void EnableAllQuestAndDialogueVisibilities()
        {
            foreach (OverheadUI overheadUi in overheadUiInstances)
            {
                if (overheadUi.AttachedEntityHandle.IsValid)
                {
                    overheadUi.EnableQuestAndDialogueVisibility();
                }
            }
        }

        private bool isNavigating;

        /// <summary>
        /// Offers the input to bound widgets in pool order; the first widget that consumes it stops
        /// the scan and makes this return true.
        /// </summary>
        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            foreach (OverheadUI overheadUi in overheadUiInstances)
            {
                if (overheadUi.AttachedEntityHandle.IsValid)
                {
                    if (overheadUi.ApplyScreenInput(inputSignal))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

    }
}
