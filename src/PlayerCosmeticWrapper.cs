/*
 * Pairs a cosmetic with its equipped slot, None meaning unequipped. Only the slot can change after
 * construction.
 */
namespace LansaLix {
    using LansaLix.Ares;
    using LansaLix.Ares.SharedSOs;

    public sealed class PlayerCosmeticWrapper : IVerifyHash {
        public CosmeticData CosmeticData { get; private set; }
        public CosmeticSlotType CosmeticSlot { get; private set; }
        public bool IsAttached => CosmeticSlot != CosmeticSlotType.None;

        public PlayerCosmeticWrapper(CosmeticData setCosmeticData, CosmeticSlotType setCosmeticSlot) {
            CosmeticData = setCosmeticData;
            CosmeticSlot = setCosmeticSlot;
        }

        public void SetCosmeticSlot(CosmeticSlotType setCosmeticSlot) {
            CosmeticSlot = setCosmeticSlot;
        }
        
        /// <summary>
        /// Feeds the cosmetic's Guid, then the slot as an int, so moving a cosmetic changes the
        /// hash.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash) {
            hash.Advance(CosmeticData.Guid);
            hash.Advance((int)CosmeticSlot);
            return hash.hash;
        }
    }
}
