/*
 * Resource kinds: NONE = -1 and ManaPoints = 2, so the default 0 names neither.
 */
namespace LansaLix.Ares
{
	public enum ResourceType
	{
		NONE = -1,

		ManaPoints = 2
	}
}
