using System;

namespace LansaLix.Ares.Networking
{
	/// <summary>
	/// The backend's suspension state for a player. suspension holds a SuspensionStatus name, and
	/// suspensionChecked tells whether the backend checked it at all.
	/// </summary>
	[Serializable]
	public sealed class PlayerSuspension
	{
		public enum SuspensionStatus
		{
			None,
			TimeScoped,
			Permanent,
		}

		public bool suspensionChecked;
		public string suspension = "";
		public string reason = "";
		public DateTime suspensionEndDateTimeUtc = DateTime.MinValue;

		public PlayerSuspension()
		{
		}
	}

	public static class PlayerSuspensionStatus
	{
		/// <summary>
		/// The status of a player who is not suspended.
		/// </summary>
		public const PlayerSuspension.SuspensionStatus Default = PlayerSuspension.SuspensionStatus.None;
	}
}
