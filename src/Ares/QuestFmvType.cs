/*
 * FMV kinds with None = -1, so the default value 0 is Default, not None.
 */
namespace LansaLix.Ares
{
	public enum QuestFmvType
	{
		None = -1,

		Default = 0
	}


}
