/*
 * Holds hit points, energy shield and maximum hit points as one value, and gives a validity check,
 * field-by-field equality and a hash built from the three fields in a fixed order.
 */
namespace LansaLix.Ares
{
    public struct HpEnergyShield : IVerifyHash
    {
        public int hp;
        public int energyShield;
        public int maxHp;

        /// <summary>
        /// Zero hp or shield still counts as valid, but maxHp must be at least 1; hp above maxHp is
        /// not rejected.
        /// </summary>
        public bool IsValid => this.hp >= 0 && this.energyShield >= 0 && this.maxHp > 0;

        public override string ToString()
        {
            return $"hp:{this.hp}-energyShield:{this.energyShield}-maxHp:{this.maxHp}";
        }
        public int GetVerifyHash(VerifyHash hash)
        {
            // The fields go into the hash as hp, energyShield, then maxHp; reordering them changes
            // every result.
            hash.Advance(this.hp);
            hash.Advance(this.energyShield);
            hash.Advance(this.maxHp);
            return hash.hash;
        }
        public static bool operator ==(HpEnergyShield a, HpEnergyShield b) => a.hp == b.hp && a.energyShield == b.energyShield && a.maxHp == b.maxHp;
        public static bool operator !=(HpEnergyShield a, HpEnergyShield b) => !(a == b);
        public override bool Equals(object obj) { if (obj is HpEnergyShield) { var other = (HpEnergyShield)obj; return this == other; } return false; }
        public override int GetHashCode()
        {
            // The code comes from the same three fields that == compares.
            return GetVerifyHash(new VerifyHash(null, null));
        }
    }
}
