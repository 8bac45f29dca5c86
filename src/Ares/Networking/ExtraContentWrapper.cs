/*
 * Serializable payload naming a special reward item and the supporter pack ids to notify.
 */
using System;

namespace LansaLix.Ares.Networking;

[Serializable]
public sealed class ExtraContentWrapper
{
	public string specialRewardItemId = "";

	public string[] supporterPackIdsToNotify = new string[0];
}
