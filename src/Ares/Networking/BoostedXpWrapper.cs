/*
 * Player-save blob that tracks boosted XP under short JSON keys. It holds the earned total, the
 * last award day of year, a partial-day deduction and the start time of the last daily-challenge
 * boost.
 */
using System;
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking
{
	public sealed class BoostedXpWrapper : IPlayerSaveJsonBlob
	{
		/// <summary>
		/// Sentinel for no award day yet; -1 lies outside the 1–366 range of DayOfYear.
		/// </summary>
		public const int DayOfYearUnset = -1;

		// IPlayerSaveJsonBlob interface
		[JsonProperty("ver")] public int version;
		/// <summary>
		/// Exposes the serialized "ver" field through the IPlayerSaveJsonBlob contract, so reads
		/// and writes hit the same storage.
		/// </summary>
		public int                       Version
		{
			get => version;
			set => version = value;
		}

		public int? OriginalVersion { get; set; }

		[JsonProperty("ern")] public int boostedXpEarned;
		[JsonProperty("lad")] public int boostedXpLastAwardDayOfYear = DayOfYearUnset;
		[JsonProperty("pdd")] public int boostedXpAccrualPartialDayDeduction;
		[JsonProperty("dcl")] public long startTimeSecondsForLastDailyChallengeXpBoost;

		public BoostedXpWrapper()
		{
		}

		/// <summary>
		/// Copies each argument into its field. Unlike the parameterless form, the last award day
		/// takes whatever is passed instead of the unset sentinel.
		/// </summary>
		public BoostedXpWrapper(int setVersion, int setBoostedXpEarned, int setBoostedXpLastAwardDayOfYear,
		                        int setBoostedXpAccrualPartialDayDeduction, long setStartTimeSecondsForLastDailyChallengeXpBoost)
		{
			version                                   = setVersion;
			boostedXpEarned                           = setBoostedXpEarned;
			boostedXpLastAwardDayOfYear               = setBoostedXpLastAwardDayOfYear;
			boostedXpAccrualPartialDayDeduction       = setBoostedXpAccrualPartialDayDeduction;
			startTimeSecondsForLastDailyChallengeXpBoost = setStartTimeSecondsForLastDailyChallengeXpBoost;
		}
	}
}
