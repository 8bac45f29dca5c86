/*
 * Treats damage, enemy damage, armour removal and healing as impact animations; every other HP
 * animation type is not one.
 */
namespace LansaLix.Ares
{
	public static class HpAnimationTypeHelper
	{
		public static bool IsImpact(this HpAnimationType animType)
		{
			if (animType == HpAnimationType.Damage || animType == HpAnimationType.DamageEnemy || animType == HpAnimationType.RemoveArmor || animType == HpAnimationType.Heal)
			{
				return true;
			}
			return false;
		}
	}
}
