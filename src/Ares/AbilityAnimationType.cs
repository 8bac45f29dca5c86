/*
 * Lists the kinds of ability animation; the numeric values are explicit and not in declaration
 * order.
 */
namespace LansaLix.Ares
{
    public enum AbilityAnimationType
	{
		NONE = 0,
		MeleeAttack = 1,
		SpellCastAttack = 5,
		SpellCastUp = 2,
		SpellCastDown = 6,
		Custom = 4,
		MeleeRandom = 7,
		MeleeCharged = 8,
		Projectile = 9
	}
}
