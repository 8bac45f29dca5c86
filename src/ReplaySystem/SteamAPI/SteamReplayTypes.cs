/*
 * Serializes Steam auth tickets and friends to and from a replay stream with BinaryWriter and
 * BinaryReader. Each Read must consume fields in exactly the order its Write produced them.
 */
using System.IO;
using Steamworks;

namespace LansaLix.ReplaySystem.SteamAPI
{
	public sealed class AuthTicketWrapper : IReplayEntry
	{
		public AuthTicket authTicket;

		public AuthTicketWrapper( AuthTicket authTicket )
		{
			this.authTicket = authTicket;
		}

		public void WriteToReplay(BinaryWriter writer)
		{
			// The layout is a present flag, then the handle, a data-present flag, then length and
			// bytes, so a null ticket or null data costs one bool each.
			writer.Write(authTicket != null);
			if (authTicket != null)
			{
				writer.Write(authTicket.Handle);
				writer.Write(authTicket.Data != null);
				if (authTicket.Data != null)
				{
					writer.Write(authTicket.Data.Length);
					writer.Write(authTicket.Data);
				}
			}
		}

		public void ReadFromReplay(BinaryReader reader)
		{
			authTicket = null;
			if (reader.ReadBoolean())
			{
				authTicket = new AuthTicket();
				authTicket.Handle = reader.ReadUInt32();
				authTicket.Data = null;
				if (reader.ReadBoolean())
				{
					authTicket.Data = reader.ReadBytes(reader.ReadInt32());
				}
			}
		}
	}

	public sealed class SteamFriendWrapper : IReplayEntry
	{
		public Friend friend;

		public SteamFriendWrapper( Friend friend )
		{
			this.friend = friend;
		}

		public void WriteToReplay(BinaryWriter writer)
		{
			// Only the 64-bit Steam ID is stored, and reading rebuilds a Friend from that ID
			// alone.
			writer.Write(friend.Id.Value);
		}

		public void ReadFromReplay(BinaryReader reader)
		{
			ulong friendIdValue = reader.ReadUInt64();
			friend = new Friend(new SteamId(){Value = friendIdValue});
		}
	}
}
