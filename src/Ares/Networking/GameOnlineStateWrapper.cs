/*
 * Serializable online flag with the UTC time it was last updated.
 */
using System;

namespace LansaLix.Ares.Networking;

[Serializable]
public class GameOnlineStateWrapper
{
	public bool isOnline;

	public DateTime lastUpdatedUtc = DateTime.MinValue;
}
