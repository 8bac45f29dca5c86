namespace LansaLix.Ares
{
	/// <summary>
	/// Implicit values starting at 0. Add new triggers at the end so existing mappings keep their
	/// numbers.
	/// </summary>
	public enum TutorialStateTransitionTrigger
	{
		TutorialModalDialogConfirmed = 0,   // Because some Modals are simple "got it" things
		FirstPrologueCombatReady,
		EnteredTargetZone,                  // These should be generic enough to reuse on all momo boxes
		ExitedTargetZone,
		SelectedAbility,
		CanceledAbility,
		UsedAbility,
		AllWillConsumed,
		TurnEnded,
		EnemyTurnFinished,
		CollectedPowerOrb,
		GunkDealtDamage,
		PotionDropped,
		FishDropped,
		VestigeDropped,
		CritReady,
		StatBoosted,
		StatScreenOpened,
		HubEnteredAfterFirstRun_ForPartyScreenTutorial,
		PartyInviteScreenOpened,
		/// <summary>
		/// Only fires in the second prologue combat, unlike EnemyTurnFinished.
		/// </summary>
		EnemyTurnFinishedOnSecondPrologueCombat,
		VestigeEquipped
	}
}
