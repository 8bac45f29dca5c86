/*
 * Plays NPC dialogue animations through the blackboard's animation service and tests which
 * animation is currently active. The play helpers return early when the blackboard lacks dialogue
 * anim data or an animation service. The player-record path looks up the record variable,
 * evaluates it as a bool for the local player, and plays the true or false animation. The active
 * checks compare anim data against the clip and state hash that the blackboard records.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LansaLix.Ares
{
	using FixedPointy;
	using Playables;
	using Ares.SharedSOs;
	using SharedDataLoader;

	public static class BotBrainNpcUtils
	{
		public static void PlayDefaultIdle(BotBlackboard blackboard) {
			if (blackboard.NpcDialogueAnims == null || blackboard.AnimationService == null)
				return;
			blackboard.NpcDialogueAnims.DefaultIdleAnim.PlayAnimatorParamOrState(blackboard.AnimationService);
		}

		public static void PlayDefaultInteractionIdle(BotBlackboard blackboard) {
			if (blackboard.NpcDialogueAnims == null || blackboard.AnimationService == null)
				return;
			blackboard.NpcDialogueAnims.DefaultInteractionIdleAnim.PlayAnimatorParamOrState(blackboard.AnimationService);
		}

		public static void InitNpcDialogueAnims(EntityHandle localPlayer, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, BotBlackboard blackboard) {
			if (blackboard.NpcDialogueAnims == null || blackboard.AnimationService == null)
				return;
			if (worldEngineRo == null || worldStateRo == null || assetLibrary == null)
				return;

			// Passes the anim data's own record id, so on this path the id comparison in
			// TryPlayNpcDialogueAnimForPlayerRecord always matches.
			var npcDialogueAnims = blackboard.NpcDialogueAnims.PR_Anims;
			if (!npcDialogueAnims.IsValid)
				return;
			TryPlayNpcDialogueAnimForPlayerRecord(localPlayer, npcDialogueAnims.PR_Guid, worldEngineRo, worldStateRo, assetLibrary, blackboard);
		}
		public static bool TryPlayNpcDialogueAnimForPlayerRecord(EntityHandle localPlayer, string playerRecordGuid, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, BotBlackboard blackboard) {
			if (blackboard.NpcDialogueAnims == null || blackboard.AnimationService == null)
				return false;

			var npcDialogueAnims = blackboard.NpcDialogueAnims.PR_Anims;
			if (!npcDialogueAnims.IsValid)
				return false;

			bool validPlayerRecordAnimFound = false;
			PlayerRecordVariableData playerRecordVarData;
			// Returns false without playing anything when the id differs from the anim data's
			// record or the record data is not found. Otherwise it returns whatever the chosen
			// animation's play call reports.
			if (npcDialogueAnims.PR_Guid == playerRecordGuid && assetLibrary.TryGetData(npcDialogueAnims.PR_Guid, out playerRecordVarData)) {
				bool variableCheckResult = PlayerRecordQuerySystem.MakeSimpleBoolVariableQuery(localPlayer, playerRecordVarData, worldEngineRo, worldStateRo, assetLibrary);
				if (variableCheckResult)
					validPlayerRecordAnimFound = npcDialogueAnims.pr_TrueAnim.PlayAnimatorParamOrState(blackboard.AnimationService);
				else
					validPlayerRecordAnimFound = npcDialogueAnims.pr_FalseAnim.PlayAnimatorParamOrState(blackboard.AnimationService);
			}
			return validPlayerRecordAnimFound;
		}

		public static bool IsAnimDataCurrentlyActive(BotBlackboard blackboard, FxAnimData animData) {
			// A matching clip or a matching full-path state hash counts as active, whichever of
			// the two the anim data defines.
			if (animData.IsValidClip() && animData.clip == blackboard.currentAnimClip)
				return true;
			if (animData.IsValidAnimatorState() && animData.GetFullPathHash() == blackboard.currentAnimFullPathHash)
				return true;
			return false;
		}

		public static bool IsAnyAnimDataCurrentlyActive(BotBlackboard blackboard, List<FxAnimData> animList) {
			// A null or empty list reports nothing active; otherwise the first match ends the
			// scan.
			if (animList == null || animList.Count == 0)
				return false;
			foreach (var animData in animList) {
				if (IsAnimDataCurrentlyActive(blackboard, animData))
					return true;
			}
			return false;
		}
	} // class
} // namespace
