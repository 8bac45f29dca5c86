/*
 * Commands a sequencing event can issue, split by name prefix into commands for the instigating
 * client and commands for all clients. Values are implicit from None = 0, so OpenUiScreen is 1,
 * RestoreCharacterCustomizationInPrologue is 31 and ResumeCampaignMap is 41. Inserting or
 * reordering any member changes every later value.
 */
namespace LansaLix.Ares
{
	public enum SequencingEventCommand
	{
		None = 0,

		//Client Commands
		ForInstigatorClient_OpenUiScreen,
		ForInstigatorClient_SetWorldState,
		ForInstigatorClient_SetPlayerRecordVar,
		ForInstigatorClient_IncrementPlayerRecordVar,
		ForInstigatorClient_UpdateQuestVisibility,
		ForInstigatorClient_EvaluateQuestChanges,
		ForInstigatorClient_UpdateUnlockVisibility,
		ForInstigatorClient_HandleQuest,
		ForInstigatorClient_HandleDialog,
		ForInstigatorClient_TurnInPassiveQuestsAndDailies,
		ForInstigatorClient_AbilityUpgradeDraft,
		ForInstigatorClient_PassiveUpgradeDraft,
		ForInstigatorClient_ItemDraft,
		ForInstigatorClient_AbilityUnlockForRunDraft,
		ForInstigatorClient_PassiveUpgradeSingleRandom,
		ForInstigatorClient_AbilityAscensionDraft,
		ForInstigatorClient_SeaBreachStart,
		ForInstigatorClient_SpawnActions,
		ForInstigatorClient_PartyStartVote,
		ForInstigatorClient_GenerateLoot,
		ForInstigatorClient_ApplyStatusEffect,
		ForInstigatorClient_RequestPlacement,
		ForInstigatorClient_RequestPlacementRanked,
		ForInstigatorClient_ApplyRandomAbilityUpgrades,
		ForInstigatorClient_SeaBreachRollForSuccess,
		ForInstigatorClient_SeaBreachFeedback,
		ForInstigatorClient_ChangeClassForDailyChallenge,
		ForInstigatorClient_ModifyEquipmentFromInteractable,
		ForInstigatorClient_GrantCosmeticVaultReward,
		ForInstigatorClient_ExitNarrativeStage,
		/// <summary>
		/// This is the last member of the instigator-client block, with value 31;
		/// ForAllClients_PlaySound follows at 32.
		/// </summary>
		ForInstigatorClient_RestoreCharacterCustomizationInPrologue,

		//Server Only commands
		ForAllClients_PlaySound,
		ForAllClients_SetEntityCollisionEnabled,
		ForAllClients_RemoveEntityFromWorld,
		ForAllClients_SpawnActions,
		ForAllClients_GenerateLoot,
		ForAllClients_OpenChest,
		ForAllClients_ApplyStatusEffect,
		ForAllClients_IncrementStageObjective,
		/// <summary>
		/// These two keep the ForInstigatorClient_ prefix but follow the ForAllClients_ members, so
		/// they take values 40 and 41.
		/// </summary>
		ForInstigatorClient_ChooseCampaignMap,
		ForInstigatorClient_ResumeCampaignMap

    }
}
