namespace LansaLix.Ares
{
	/// <summary>
	/// What caused a stat, resource or hp change. Bit flags, so an fx filter can name several
	/// contexts at once: a filter matches a change when they share a bit. Default is every bit, the
	/// filter that matches any change. Sent as a uint in world commands, so the values must not be
	/// renumbered.
	/// </summary>
	[System.Flags]
	public enum GameplayChangeContext : uint
	{
		NONE = 0,
		ActionNode = 1 << 0,
		Initialization = 1 << 1,
		EquippedItem = 1 << 2,
		UnequippedItem = 1 << 3,
		Respawn = 1 << 4,
		Cheat = 1 << 5,
		LevelUp = 1 << 6,
		StartOfCombatTurn = 1 << 7,
		EndOfCombatTurn = 1 << 8,
		Movement = 1 << 9,
		StatusEffectAdded = 1 << 10,
		StatusEffectRemoved = 1 << 11,
		DamageResolution = 1 << 12,
		ReviveNearDeath = 1 << 13,
		QuestComplete = 1 << 14,
		AbilityPlayed = 1 << 15,
		Default = 0xFFFFFFFF,
	}
}
