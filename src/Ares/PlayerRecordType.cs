namespace LansaLix.Ares
{
	/// <summary>
	/// Stored as a byte, with values in declaration order. Only append new members, because
	/// inserting one would shift stored records.
	/// </summary>
	public enum PlayerRecordType : byte
	{
		//world state record types: these types correspond directly to changes in state of the run
		RunStarted = 0,
		RunCompleted,

		EnemyKilled,
		PlayerKilled,

		CombatStarted,
		CombatCompleted,

		SetIntVariable,
		SetBoolVariable,
		SetStringVariable,
		
		/// <summary>
		/// An increment, unlike the Set members, which overwrite. Replaying the same increment
		/// twice counts twice.
		/// </summary>
		IncrementIntVariable,
		
		DialogEventSeen,

		DialogEventsRolled
	}
}
