// Stand-in for Facepunch.Steamworks (namespace Steamworks): the value types the code passes around.
// Steam is not running here; these only hold what is set.
using System;

namespace Steamworks
{
    public struct SteamId
    {
        public ulong Value;

        public static implicit operator SteamId(ulong value)
        {
            return new SteamId { Value = value };
        }

        public static implicit operator ulong(SteamId value)
        {
            return value.Value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    public struct AppId
    {
        public uint Value;

        public static implicit operator AppId(uint value)
        {
            return new AppId { Value = value };
        }

        public static implicit operator AppId(int value)
        {
            return new AppId { Value = (uint)value };
        }

        public static implicit operator uint(AppId value)
        {
            return value.Value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    public struct Friend
    {
        public SteamId Id;

        public Friend(SteamId steamid)
        {
            Id = steamid;
        }
    }

    /// <summary>
    /// A session ticket. The stand-in's tickets are bytes that carry nothing secret.
    /// </summary>
    public class AuthTicket : IDisposable
    {
        public byte[] Data;
        public uint Handle;

        public void Cancel()
        {
            // Only the fields are cleared here. Facepunch's Cancel also asks Steam to cancel the
            // ticket, which this stub never does.
            Handle = 0;
            Data = null;
        }

        public void Dispose()
        {
            Cancel();
        }
    }

    public enum FriendState
    {
        Offline = 0,
        Online = 1,
        Busy = 2,
        Away = 3,
        Snooze = 4,
        LookingToTrade = 5,
        LookingToPlay = 6,
        Invisible = 7,
        Max = 8,
    }

    public enum NotificationPosition
    {
        TopLeft = 0,
        TopRight = 1,
        BottomLeft = 2,
        BottomRight = 3,
    }

    public enum GamepadTextInputMode
    {
        Normal = 0,
        Password = 1,
    }

    public enum GamepadTextInputLineMode
    {
        SingleLine = 0,
        MultipleLines = 1,
    }
}
