/*
 * Season reward modes: Solo is 0 and Multiplayer is 1, implicitly.
 */
namespace LansaLix.Ares
{
	public enum SeasonRewardType
	{
		Solo,
		Multiplayer
	}
}
