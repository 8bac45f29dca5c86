/*
 * NPC chatter kinds; with no explicit values, Interact is 0 and Proximity is 1.
 */
namespace LansaLix.Ares
{
	public enum NpcChatterType
	{
		Interact,
		Proximity
	}
}
