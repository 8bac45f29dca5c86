namespace LansaLix.Ares
{
	/// <summary>
	/// Enumerates player-record variable context needs.
	/// </summary>
	public enum PlayerRecordVariableContext
	{
		/// <summary>
		/// The default is General. The other members mark variables that need special handling.
		/// </summary>
		General = 0,
		TalentPoint = 1,
		AbilityUnlocked = 2
	}
}
