/*
 * Graph node that brings one target unit back from a near-death state. It clears player-applied
 * status effects, restores health to full, and turns the unit's interactability back on. These
 * three steps run only when the target handle is valid and two functional stats pass a range
 * check. The combat and board databases are read from the world state once and reused for the
 * check and for the final toggle.
 */
using LansaLix.Ares.WorldState;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes {
	[NodeTint("#00A0A0")]
	public sealed class ReviveNearDeathUnitsActionNode : ActionNodeBase {
		[SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)] 
		private PortControl enter = new PortControl();
		[SerializeField, Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)] 
		private PortControl exit = new PortControl();
		[SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)] 
		private PortEntityHandle targetEntityHandle = new PortEntityHandle();

		public override string GetDescription() {
			return "Revives any units from near death. Heals unit fully and makes interactable/vulnerable";
		}

		public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges) {
			if (methodParams.isPreview) {
				return GetExitNode();
			}

			if (methodParams.worldState == null) {
				Log.Warning(LogGroups.ActionStack,
				            "Resolve called with a null world state, in non-preview mode");
				return GetExitNode();
			}

			var unitCombatDBRo = methodParams.worldState.GetUnitCombatDB();
			var worldBoardDB = methodParams.worldState.GetWorldBoardDB();

			var targetEntity = GetPortEntityHandle("targetEntityHandle", methodParams);
			// An invalid target ends the node with no changes.
			if (targetEntity == EntityHandle.InvalidEntity) {
				return GetExitNode();
			}

			// The two stat keys are used as given; the guard below relies on the first being
			// stored in targetMaxHp and the second in targetCurrentHp.
			var targetMaxHp = unitCombatDBRo.GetFunctionalStat(targetEntity, "frNtAO1z");
			var targetCurrentHp = unitCombatDBRo.GetFunctionalStat(targetEntity, "nJj1wHLS");


			// Revival is skipped when the maximum is zero or less, or when the current value is
			// above the maximum. For example, max 50 with current 60 returns early, while max 50
			// with current 0 goes on to revive.
			if (targetMaxHp <= 0 || targetCurrentHp > targetMaxHp) {
				return GetExitNode();
			}
			
			// The helper is called twice, first with false and then with true as its last
			// argument, so both variants of the removal run before the heal.
			StatusEffectHelper.RemovePlayerAppliedStatusEffects(targetEntity, methodParams.assetLibrary, methodParams.worldEngine, methodParams.worldState, worldStateChanges, false);
			StatusEffectHelper.RemovePlayerAppliedStatusEffects(targetEntity, methodParams.assetLibrary, methodParams.worldEngine, methodParams.worldState, worldStateChanges, true);
			// Healing comes after the status removal and is tagged with the ReviveNearDeath
			// context.
			DamageHelper.HealUnitToFull(targetEntity, GameplayChangeContext.ReviveNearDeath, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary,
				worldStateChanges);

			// Passing true turns interactability back on, using the same combat and board
			// databases fetched at the top.
			CombatEngineHelper.ToggleEnemyInteractabilityState(targetEntity, unitCombatDBRo, true, worldBoardDB, worldStateChanges);

			return GetExitNode();
		}
	}
}
