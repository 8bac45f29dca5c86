/*
 * Pairs a cosmetic guid string with its slot; a default instance has a null guid and slot None.
 */
namespace LansaLix.Ares
{
    public struct CosmeticStateInit
    {
        public string               cosmeticGuid;
        public CosmeticSlotType     cosmeticSlot;
    }
}
