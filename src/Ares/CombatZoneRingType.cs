/*
 * Ring styles for a combat zone; Default is 0 and Kraken is 1.
 */
namespace LansaLix.Ares
{
    public enum CombatZoneRingType : byte
    {
        Default = 0,
        Kraken,
    }
}
