/*
 * An action-graph node that brings a unit back from a near-death state. It reads two functional
 * stats from the unit combat database. When the unit qualifies, it strips player-applied status
 * effects, heals the unit to full and turns its enemy interactability back on. Preview runs, a
 * null world state and an invalid target handle all return the exit node without changes.
 */
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class ReviveNearDeathUnitsActionNode : ActionNodeBase
    {

        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict)] private PortControl enter = new PortControl();
        
        [SerializeField, Output(backingValue: ShowBackingValue.Never, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict)] 
        private PortControl exit = new PortControl();
        
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict)] 
        private PortEntityHandle targetEntityHandle = new PortEntityHandle();
        
        public override string GetDescription()
        {
            return "Revives any units from near death. Heals unit fully and makes interactable/vulnerable";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
                return GetExitNode();
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            var unitCombatDB = methodParams.worldState.GetUnitCombatDB();
            var worldBoardDb = methodParams.worldState.GetWorldBoardDB();
            var unitHandle = GetPortEntityHandle(nameof(targetEntityHandle), methodParams);
            
            // Stops before any database read when the target port yields the invalid entity.
            if(unitHandle == EntityHandle.InvalidEntity)
                return GetExitNode();
            
            // Both stats are looked up by fixed asset ids. The two results are compared as numbers
            // below.
            var health = unitCombatDB.GetFunctionalStat(unitHandle, "frNtAO1z");
            var nearDeath = unitCombatDB.GetFunctionalStat(unitHandle, "nJj1wHLS");

            // The unit is revived only when health is above zero and the near-death value does not
            // exceed it. For example, health 5 with near-death 5 qualifies. Health 0 does not
            // qualify, and neither does near-death 6 against health 5.
            if (health > 0 && nearDeath <= health)
            {
                //remove player applied status effects from unit
                StatusEffectHelper.RemovePlayerAppliedStatusEffects(unitHandle, methodParams.assetLibrary, 
                    methodParams.worldEngine, methodParams.worldState, worldStateChanges, false);
                
                // This second call repeats the removal with the final flag set to true, so both
                // cases the helper separates by that flag are cleared before healing.
                StatusEffectHelper.RemovePlayerAppliedStatusEffects(unitHandle, methodParams.assetLibrary, 
                    methodParams.worldEngine, methodParams.worldState, worldStateChanges, true);
                
                //set their health to full
                DamageHelper.HealUnitToFull(unitHandle, GameplayChangeContext.ReviveNearDeath, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges, true, true);
                
                //make the unit interactable
                CombatEngineHelper.ToggleEnemyInteractabilityState(unitHandle, unitCombatDB, true, worldBoardDb, worldStateChanges);
            }
            return GetExitNode();
        }
    }
}
