namespace LansaLix.Ares.SharedSOs.WorldGen
{
	/// <summary>
	/// Names for the stage record variables that world generation and combat resolution check.
	/// </summary>
	public static class StageRecordVariable
	{
		/// <summary>
		/// The record an encounter adds when its boss is beaten; an encounter carrying it is the
		/// stage's boss encounter.
		/// </summary>
		public const StageRecordCustomVariable DefeatedBoss = StageRecordCustomVariable.BossEncounterDefeated;
	}
}
