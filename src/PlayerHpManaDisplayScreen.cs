/*
 * Keeps the local player's HP/energy-shield bar and mana counter up to date. Each update first
 * handles queued events; a tutorial state change decides whether the screen sorts above the
 * tutorial. It then reads current HP from client unit state and predicted HP from the combat
 * preview. A hash of these and two flags lets the visual be called only on change. InnerSetMana
 * then works out current, reservation-adjusted and per-turn maximum mana and pushes them when any
 * differ. sortOrderChanged stays set until the code that reorders screens calls
 * ClearSortOrderChanged.
 */
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using JetBrains.Annotations;

namespace LansaLix
{
    [ScreenName(ScreenName.PlayerHpManaDisplay)]
    [UsedImplicitly]
    public sealed class PlayerHpManaDisplayScreen : BaseScreen<PlayerHpManaDisplayScreenVisual, PlayerHpManaDisplayScreen.Components>
    {
        /// <summary>
        /// Read-only views bound in InitInternal from the world and app state and read on every
        /// update.
        /// </summary>
        public sealed class Components : BaseScreen<PlayerHpManaDisplayScreenVisual, Components>.Components
        {
            public UnitCombatDB.IReadonly unitCombatDbRo;
            public TargetingSystem.State.IReadonly targetingSystemRo;
            public AssetLibrary assetLibrary;
            public AbilityDB.IReadonly abilityDbRo;
            public UnitResourceDB.IReadonly unitResourceDbRo;
            public CombatPreviewSystem.State.IReadonly combatPreviewSystem;
            public ClientUnitState.IReadOnly clientUnitStateRo;
            public ScreenSystem.State.IReadonly screenSystemStateRo;
            
            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                var worldState = appState.WorldClient.GetWorldStateRo();
                unitCombatDbRo = worldState.GetUnitCombatDBRo();
                unitResourceDbRo = worldState.GetUnitResourceDBRo();
                abilityDbRo = worldState.GetAbilityDBRo();
                targetingSystemRo = appState.GetTargetingRo();
                assetLibrary = appState.GetAssetLibrary();
                combatPreviewSystem = appState.GetCombatPreviewSystemStateRo();
                clientUnitStateRo = appState.EventOrchestration.ClientUnitStateRo;
                screenSystemStateRo = appState.GetScreensRo();
            }
            
            public override void DeinitInternal()
            {
                unitCombatDbRo = null;
                unitResourceDbRo = null;
                abilityDbRo = null;
            }
        }
        
        /// <summary>
        /// The last values pushed to the visual. maxManaThisTurn also carries the displayed maximum
        /// from one update to the next during combat.
        /// </summary>
        private int lastCurrentMana = 0;
        private int lastAdjustedMana = 0;
        private int lastMaxMana = 0;
        private bool lastInCombat = false;
        private int lastHash = -1;
        private int maxManaThisTurn = -1;
        
        private bool sortAboveTutorialScreen;
        private bool sortOrderChanged;
        
        protected override SystemId EventSystemId => SystemId.PlayerHpManaDisplayScreen;
        
        public override ScreenName GetScreenName() => ScreenName.PlayerHpManaDisplay;

        public override string GetVisualResourceName() => PlayerHpManaDisplayScreenVisual.ResourceName;

        public override bool DoesBlockInteractions() => false;

        /// <summary>
        /// While the tutorial highlights health or mana, the screen sorts under the AboveTutorial
        /// name instead of its own.
        /// </summary>
        public override ScreenName GetSortScreenName() => sortAboveTutorialScreen ? ScreenName.AboveTutorial : ScreenName.PlayerHpManaDisplay;

        public bool GetSortOrderChanged()
        {
            return sortOrderChanged;
        }

        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            EventHandlers.Subscribe<EventOnTutorialStateChanged>(comps.events, HandleEventOnTutorialStateChanged);
        }

        protected override void UpdateInternalWithVisual(PlayerHpManaDisplayScreenVisual visual, Components comps)
        {
            // We are desinging this to show the 'local' player only for now.
            
            // validate that the local exists and return early.
            var localPlayerEntityHandle = comps.networkRo.LocalEntityHandleInWorld;
            if (localPlayerEntityHandle.IsInvalid)
                return;
            
            // Events are handled before unit data is read, so a tutorial change in this batch is
            // applied in the same update.
            EventHandlers.HandleEvents(comps.events, comps, false);

            ClientUnitState.ClientUnitStateData clientUnitData; 
            // Without client data for the local unit, the update returns early, and the mana
            // update is skipped too.
            if (!comps.clientUnitStateRo.HasUnit(localPlayerEntityHandle) || !comps.clientUnitStateRo.TryGetCurrentUnitStateData(localPlayerEntityHandle, out clientUnitData))
                return;
            
            comps.clientUnitStateRo.TryGetUnitIsInCombat(localPlayerEntityHandle, out var isInCombat);
            
            // for now we are just showing our 'local' player (me).
            var isPlayerTurn = comps.combatPreviewSystem.IsPlayerTurn;
            var isAltHeld = comps.combatPreviewSystem.DisplayFullPreviewInformation;
            var currHpEnergyShield = clientUnitData.hpEnergyShield; // code picks effected stats if dead (because that's how predictions previews work) which is not whats expected
            
            var predictedHpEnergyShield = currHpEnergyShield; // not using ClientUnitStateRo since it hasn't evolved resource changes (nor picks proper stats if dead (because that's how predictions previews work))
            // A dead unit, or a missing preview, keeps the predicted value equal to the current
            // one.
            if (!comps.unitCombatDbRo.GetIsDead(localPlayerEntityHandle) && comps.combatPreviewSystem.TryGetPredictedTurnPhaseHpEnergyShield(localPlayerEntityHandle, out var previewHpEnergyShield))
            {
                predictedHpEnergyShield = previewHpEnergyShield;
            }
            
            // The hash covers both HP values and the two flags, so a change in turn or preview
            // mode also redraws the bar.
            var verifyHash = new VerifyHash(null);
            verifyHash.AdvanceStruct(currHpEnergyShield);
            verifyHash.AdvanceStruct(predictedHpEnergyShield);
            verifyHash.Advance(isPlayerTurn);
            verifyHash.Advance(isAltHeld);
            var hash = verifyHash.hash;
            if (lastHash != hash)
            {
                lastHash = hash;
                visual.Set(predictedHpEnergyShield, currHpEnergyShield, isPlayerTurn, isAltHeld);
            }
            
            InnerSetMana(visual, comps);
        }

        /// <summary>
        /// The displayed maximum is raised to current mana and to the stat. In combat it starts
        /// from the last value and so never falls. For example, with a last max of 5, a stat of 4
        /// and current mana of 6, it becomes 6. Out of combat it restarts from the stat.
        /// </summary>
        private void InnerSetMana(PlayerHpManaDisplayScreenVisual visual, Components comps)
        {
            // We are desinging this to show the 'local' player only for now.
            
            // validate that the local exists and return early.
            var localPlayerEntityHandle = comps.networkRo.LocalEntityHandleInWorld;
            if (localPlayerEntityHandle.IsInvalid)
                return;
            
            var currentMana = comps.unitResourceDbRo.GetResourceCount(localPlayerEntityHandle, ResourceType.ManaPoints);
            var currentManaAdjustedForReservations = comps.unitResourceDbRo.GetResourceCountAdjustedForReservations(localPlayerEntityHandle, ResourceType.ManaPoints);
            var maxMana = comps.unitCombatDbRo.GetFunctionalStat(localPlayerEntityHandle, "bFwnYuVx");
            var maxManaAdjusted = maxManaThisTurn;
            
            comps.clientUnitStateRo.TryGetUnitIsInCombat(localPlayerEntityHandle, out var isInCombat);
            if (!isInCombat)
            {
                maxManaAdjusted = maxMana;
            }
            
            if (currentMana > maxManaAdjusted)
            {
                maxManaAdjusted = currentMana;
            }

            if (maxMana > maxManaAdjusted)
            {
                maxManaAdjusted = maxMana;
            }
            

            // While an ability is being targeted, its cost is taken off. With 5 mana, 1 reserved
            // and a cost of 2, the label shows 2.
            currentManaAdjustedForReservations -= GetAbilityManaCost(comps);
            
            // update if they have changed? 
            if (currentMana != lastCurrentMana ||
                lastAdjustedMana != currentManaAdjustedForReservations ||
                maxMana != lastMaxMana ||
                maxManaThisTurn !=  maxManaAdjusted ||
                isInCombat != lastInCombat // need this case since mana is recovered between combats
                )
            {
                // maxManaThisTurn was compared with the new maximum before this assignment, so a
                // rise in the maximum alone also triggers a push.
                lastCurrentMana = currentMana;
                lastMaxMana = maxMana;
                lastAdjustedMana = currentManaAdjustedForReservations;
                maxManaThisTurn = maxManaAdjusted;
                lastInCombat = isInCombat;
                
                visual.SetMana(currentMana, currentManaAdjustedForReservations, maxManaThisTurn, isInCombat);
            }
        }

        /// <summary>
        /// Returns 0 unless targeting is active. Otherwise the cost of the targeted ability is
        /// computed for the local player.
        /// </summary>
        private int GetAbilityManaCost(Components comps)
        {
            var localPlayerEntityHandle = comps.networkRo.LocalEntityHandleInWorld;
            var manaCost = 0;
            
            if (comps.targetingSystemRo.GetIsTargeting())
            {
                var abilityUsedHandle = comps.targetingSystemRo.AbilityHandle;
                return AbilityDBHelper.GetAbilityManaCost(localPlayerEntityHandle, abilityUsedHandle, comps.abilityDbRo, comps.unitCombatDbRo, comps.assetLibrary);
            }

            return manaCost;
        }

        private void HandleEventOnTutorialStateChanged(EventOnTutorialStateChanged ev, bool wasQueued, Components comps)
        {
            var tutorialState = ev.CurrentState;
            var previousSortState = sortAboveTutorialScreen;
            sortAboveTutorialScreen = tutorialState.HighlightHealth || tutorialState.HighlightMana;

            // The flag is OR-ed in, so a change survives until ClearSortOrderChanged, even when a
            // later event in the batch returns to the previous sort.
            sortOrderChanged |= sortAboveTutorialScreen != previousSortState;
        }
        
        public void ClearSortOrderChanged()
        {
            sortOrderChanged = false;
        }
    }
}
