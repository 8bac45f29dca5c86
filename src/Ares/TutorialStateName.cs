namespace LansaLix.Ares
{
	/// <summary>
	/// Implicit values. The prologue steps must stay in sequence, and new states are appended after
	/// the modals.
	/// </summary>
	public enum TutorialStateName
	{
		None = 0,

		/// <summary>
		/// 1 marks a finished tutorial. 0 means no tutorial state.
		/// </summary>
		Finished,

		Modal_CombatIntroduction,    //Combat introduction text
		TeachingMovement1,           //Text inviting player to try moving. Points at movement indicator and a portion of the map inviting movement
		TeachingMovement2,           //Text inviting player to try moving. Most of the map shaded and a movement indicator overlay. Highlights here simplify images to not detract from focus
		MovementAndWill,             //Player is self-guided to move around and attack a few times while confirming understanding of Will as resource
		MovementToAttackPosition,    //Player is invited to move around and confirm they understand attacks are only possible from a unique space, try again if fail
		TeachingBindings,            //A bunch of text fonting, consider skipping
		TeachingAiming,              //Text inviting user to try aiming, active attack targetting line
		BindingsAndWill,             //Similar to MovementAndWill, player is self-guided to attack multiple time while confirming understanding bindings and Will as a resource
		EndTurn,                     //Letting player specifically understand they need to end the turn now
		WaitingOnEnemyTurn,          //Letting player know what will happen during this time and help them avoid spacebar presses that don't do anything
		EnemyTurn,                   //Letting player see their first and only incoming attack in the tutorial. A slow one, so player feels confident they will see the mechanic
		TeachingPowerOrbs,           //Directing player to gather a power orb, giving them an opportunity to understand another reward
		LettingPlayerLoose,          //Let the player be done with the tutorial, go mad, gain some experience

		// Fonting modals
		Gunk,
		/// <summary>
		/// Modal states, each opened by its matching trigger, such as PotionDropped.
		/// </summary>
		Potions,
		Fish,
		Vestiges,
		Crit,
		FontOfWisdom,
		PartyScreen,

		Movement, // For Multiplayer MVP (MMP) only.
		VestigeSet
	}
}
