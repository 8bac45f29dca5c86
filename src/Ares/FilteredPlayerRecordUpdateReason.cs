namespace LansaLix.Ares
{
	/// <summary>
	/// The gameplay event a filtered player record update listens for. The _Amount members add the
	/// event's amount instead of counting the event once. Stored by value in data assets: append new
	/// members, don't renumber.
	/// </summary>
	public enum FilteredPlayerRecordUpdateReason
	{
		None = 0,
		AbilityPlayed = 1,
		AbilityDrafted = 2,
		AbilityAscended = 3,
		AbilityReducedCooldown = 4,
		ApplyStatusEffect = 5,
		ApplyStatusEffect_Amount = 6,
		DealDamage = 7,
		DealDamage_Amount = 8,
		DealUnlbockedDamage = 9,
		DealUnblockedDamage_Amount = 10,
		ReceiveDamage = 11,
		ReceiveDamage_Amount = 12,
		ReceiveUnblockedDamage = 13,
		ReceiveUnblockedDamage_Amount = 14,
		AddShield = 15,
		AddShield_Amount = 16,
		DamageShield = 17,
		DamageShield_Amount = 18,
		Heal = 19,
		Heal_Amount = 20,
		HealOthers = 21,
		HealOthers_Amount = 22,
		KilledEnemy = 23,
		Death = 24,
		CollectOrb = 25,
		UsedPotion = 26,
		UsedFish = 27,
		VestigeGained = 28,
		LegendaryVestigeGained = 29,
		RunCurrencyEarned = 30,
		RunCurrencyEarned_Amount = 31,
		RunCurrencySpent = 32,
		RunCurrencySpent_Amount = 33,
		RunFinished = 34,
		RunWon = 35,
		RunLost = 36,
	}
}
