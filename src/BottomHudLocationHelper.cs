/*
 * Maps bottom HUD slots to the ability indices and paperdoll slots used elsewhere, through
 * extension methods on BottomHudLocation. Each method with an out value first sets it to a
 * sentinel (-1 or NONE) and fills it from a switch. It then returns whether the value moved off
 * that sentinel, so a caller can test the bool and read the mapped slot in one call.
 */
using LansaLix.Ares;

namespace LansaLix
{
    public static class BottomHudLocationHelper
    {
        /// <summary>
        /// Ability1 to Ability5 map to zero-based slots 0 to 4. For example, Ability3 gives
        /// slotIndex 2 and true, while any other location leaves -1 and returns false.
        /// </summary>
        public static bool IsAbility( this BottomHudLocation location, out int slotIndex )
        {
            slotIndex = -1;
            switch ( location )
            {
                case BottomHudLocation.Ability1: slotIndex = 0; break;
                case BottomHudLocation.Ability2: slotIndex = 1; break;
                case BottomHudLocation.Ability3: slotIndex = 2; break;
                case BottomHudLocation.Ability4: slotIndex = 3; break;
                case BottomHudLocation.Ability5: slotIndex = 4; break;
            }

            return slotIndex != -1;
        }

        public static bool IsConsumable( this BottomHudLocation location, out PaperdollLocationType paperdollLocation )
        {
            paperdollLocation = PaperdollLocationType.NONE;
            switch ( location )
            {
                case BottomHudLocation.Consumable1: paperdollLocation = PaperdollLocationType.WorldItem1; break;
                case BottomHudLocation.Consumable2: paperdollLocation = PaperdollLocationType.WorldItem2; break;
            }

            return paperdollLocation != PaperdollLocationType.NONE;
        }

        /// <summary>
        /// Includes both consumable mappings from IsConsumable, so Consumable1 returns true with
        /// WorldItem1 from either method. It also maps Vestige1 to Vestige7 onto Accessory1 to
        /// Accessory7 in order.
        /// </summary>
        public static bool IsInventoryItem( this BottomHudLocation location, out PaperdollLocationType paperdollLocation )
        {
            paperdollLocation = PaperdollLocationType.NONE;
            switch ( location )
            {
                case BottomHudLocation.Consumable1: paperdollLocation = PaperdollLocationType.WorldItem1; break;
                case BottomHudLocation.Consumable2: paperdollLocation = PaperdollLocationType.WorldItem2; break;
                case BottomHudLocation.Vestige1: paperdollLocation = PaperdollLocationType.Accessory1; break;
                case BottomHudLocation.Vestige2: paperdollLocation = PaperdollLocationType.Accessory2; break;
                case BottomHudLocation.Vestige3: paperdollLocation = PaperdollLocationType.Accessory3; break;
                case BottomHudLocation.Vestige4: paperdollLocation = PaperdollLocationType.Accessory4; break;
                case BottomHudLocation.Vestige5: paperdollLocation = PaperdollLocationType.Accessory5; break;
                case BottomHudLocation.Vestige6: paperdollLocation = PaperdollLocationType.Accessory6; break;
                case BottomHudLocation.Vestige7: paperdollLocation = PaperdollLocationType.Accessory7; break;
            }

            return paperdollLocation != PaperdollLocationType.NONE;
        }

        /// <summary>
        /// True only for the five damage and end-turn stat locations listed. There is no out value
        /// because these locations have no slot mapping here.
        /// </summary>
        public static bool IsEndTurnScreen( this BottomHudLocation location )
        {
            return location == BottomHudLocation.DamageDone ||
                location == BottomHudLocation.DamageReceived ||
                location == BottomHudLocation.EndTurnStats_HealingDone ||
                location == BottomHudLocation.EndTurnStats_DamageMitigated ||
                location == BottomHudLocation.EndTurnStats_EffectsReceived;
        }
    }
}
