/*
 * Slots in the bottom HUD. NONE is -1 so that real slots start at 0 and run in declared order;
 * COUNT then equals the number of real slots, 22. Inserting a member shifts every value after it.
 */
namespace LansaLix
{
    public enum BottomHudLocation
    {
        NONE = -1,
        Ability1 = 0,
        Ability2,
        Ability3,
        Ability4,
        Ability5,
        Consumable1,
        Consumable2,
        ClassPassive,
        EndTurnButton,
        Trinket,
        Vestige1,
        Vestige2,
        Vestige3,
        Vestige4,
        Vestige5,
        Vestige6,
        Vestige7,
        /// <summary>
        DamageDone,
        DamageReceived,
        EndTurnStats_HealingDone,
        EndTurnStats_DamageMitigated,
        EndTurnStats_EffectsReceived,
        COUNT,
    }
}
