/*
 * Byte-sized proc trigger kinds, each numbered explicitly so a member's value never depends on its
 * position; values run from 1 to 57 with NONE = 0, and 15 is left unassigned.
 */
namespace LansaLix.Ares
{
	public enum ProcType : byte
	{
		NONE = 0,
		OnTurnStart = 1,
		OnTurnEnd = 2,
		OnStatusInstanceRemoved = 3,
		OnKill = 4,
		OnHitting = 5,
		OnBeingHit = 6,
		OnActionEnd = 7,
		OnHealthThreshold = 8,
		OnActionStart = 9,
		OnMoved = 10,
		OnCrit = 11,
		OnEnergyShieldDepleted = 12,
		OnFirstTurnInCombat = 13,
		OnOtherStatusEffectAdded = 14,
		/// <summary>
		/// OnDeath jumps from 14 to 16; casting 15 to ProcType yields an unnamed value that matches
		/// no member.
		/// </summary>
		OnDeath = 16,
		OnHealthOrbPickedUp = 17,
		OnHeal = 18,
		OnPlayAbilityStart = 19,
		OnPlayAbilityEnd = 20,
		OnHealthAmountChanged = 21,
		OnDodging = 22,
		OnEnergyShieldAdded = 23,
		OnCombatComplete = 24,
		OnAllyDied = 25,
		OnEnemyDied = 26,
		OnPlayerRecordUpdated = 27,
		OnStatusEffectOwnerDied = 28,
		OnDamageDoneToUnit = 29,
		OnDamageDoneByUnit = 30,
		OnEndEnemyTurnCleanup = 31,
		OnStatusEffectAdded = 32,
		OnEquipmentConsumed = 33,
		Countdown = 34,
		OnBeingCrit = 35,
		OnGainingCrit = 36,
		OnAbilityPlayPerTargetEnemy = 37,
		OnAllyRevived = 38,
		OnAbilityPlayPerTargetAlly = 39,
		OnAbilityHitAnyAlly = 40,
		OnAbilityHitAnyEnemy = 41,
		OnChunkUnlocked = 42,
		OnBookSelected = 43,
		OnAttachedAddsStatusEffect = 44,
		OnPlayAbilityEndCleanup = 45,
		OnHitDamageFullyMitigated = 46,
		OnFriendlyPlayAbilityEndPerUnit = 47,
		HPUpdateCheckpoint = 48,
		OnBossTriggeredPhase = 49,
		OnBossPhaseTransition = 50,
		OnPlayerMoved = 51,
		OnEnemyPlayAbilityEndPerUnit = 52,
		OnRunGoldModified = 53,
		OnLastSkillUsedDuringPreviousTurn = 54,
		OnBecomingIdle = 55,
		OnUnitSpawnedFromAbility = 56,
		/// <summary>
		/// AnyUnitDied = 57 is the highest value; a byte holds up to 255, so the next member can
		/// take 58.
		/// </summary>
		AnyUnitDied = 57
	}
}
