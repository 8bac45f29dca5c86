/*
 * Carries a list of blocked player ids, empty rather than null by default.
 */
namespace LansaLix.Ares.Networking
{
	public class BlockedListWrapper
	{
		public string[] blockedPlayerIds = new string[0];
	}
}
