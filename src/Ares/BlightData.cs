/*
 * Defines blight as an ordered list of levels. Each level holds an amount of corruption, counted
 * from the previous level, and a set of possible effects. Each effect lists status effects with
 * stack counts to apply to enemies and to players, plus units to spawn.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
	public sealed class BlightData : BaseData
	{
		[SerializeField]
		private List<BlightLevelData> blightLevelData = new List<BlightLevelData>();
		
		public IReadOnlyList<BlightLevelData> BlightLevelData => blightLevelData;
	}
	
	[System.Serializable]
	public class BlightLevelData
	{
		[SerializeField]
		private int corruptionToApplyRelativeToPreviousBlight = 0;
		
		[SerializeField]
		private List<BlightEffect> possibleEffects = new List<BlightEffect>();

		public int CorruptionToApplyRelativeToPreviousBlight => corruptionToApplyRelativeToPreviousBlight;
		public IReadOnlyList<BlightEffect> PossibleEffects => possibleEffects;
	}

	[System.Serializable]
	public class BlightEffect
	{
		[SerializeField]
		private List<StatusEffectStackPair> statusEffectsToApplyToEnemies = new List<StatusEffectStackPair>();
		
		[SerializeField]
		private List<StatusEffectStackPair> statusEffectsToApplyToPlayers = new List<StatusEffectStackPair>();

		[SerializeField]
		private List<BlightEnemyData> spawnableUnits = new List<BlightEnemyData>();

		public IReadOnlyList<StatusEffectStackPair> StatusEffectsToApplyToEnemies => statusEffectsToApplyToEnemies;
		public IReadOnlyList<StatusEffectStackPair> StatusEffectsToApplyToPlayers => statusEffectsToApplyToPlayers;
		/// <summary>
		/// Exposed under a different name from the field it wraps, spawnableUnits.
		/// </summary>
		public IReadOnlyList<BlightEnemyData> UnitsToSpawn => spawnableUnits;
	}

	[System.Serializable]
	public class StatusEffectStackPair
	{
		[SerializeField]
		[AssertNotNull]
		private StatusEffectData statusEffectData;
		
		/// <summary>
		/// Defaults to one stack when it is not set in the editor.
		/// </summary>
		[SerializeField]
		private int stacks = 1;
		
		public StatusEffectData StatusEffectData => statusEffectData;
		public int Stacks => stacks;
	}
}
