using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking
{
	/// <summary>
	/// One saved stat: the stat data guid and its value.
	/// </summary>
	[Serializable]
	public sealed class Stat : Stat.IReadonly
	{
		public interface IReadonly
		{
			string StatDataGuid { get; }
			int    Value        { get; }
		}

		[JsonProperty("id")]  public string statDataGuid = "";
		[JsonProperty("val")] public int value;

		// IReadonly interface
		public string StatDataGuid => statDataGuid;
		public int    Value        => value;

		public Stat()
		{
		}
	}

	/// <summary>
	/// Saved blob holding the stats of a player or of a character.
	/// </summary>
	[Serializable]
	public sealed class StatsWrapper : IPlayerSaveJsonBlob, StatsWrapper.IReadonly
	{
		public interface IReadonly
		{
			IEnumerable<Stat.IReadonly> EnumerateStatsRo();
		}

		// IPlayerSaveJsonBlob interface
		[JsonProperty("ver")] public int version;
		public int Version
		{
			get => version;
			set => version = value;
		}

		public int? OriginalVersion { get; set; }

		[JsonProperty("sts")] public Stat[] stats = new Stat[0];

		public StatsWrapper()
		{
		}

		public StatsWrapper(int setVersion, Stat[] setStats)
		{
			version = setVersion;
			stats = setStats;
		}

		// IReadonly interface
		public IEnumerable<Stat.IReadonly> EnumerateStatsRo()
		{
			return stats;
		}
	}
}
