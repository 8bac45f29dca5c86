/*
 * Pairs one superlative definition with the player's value for it, and folds the definition's Guid
 * and then the value into a verify hash so a changed value changes the hash.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix
{
    public sealed class PlayerSuperlativeItemWrapper : IVerifyHash
    {
        public readonly SuperlativeData superlativeData;
        public int value;

        public int GetVerifyHash(VerifyHash verifyHash)
        {
            verifyHash.Advance(superlativeData.Guid);
            verifyHash.Advance(value);
            return verifyHash.hash;
        }

        public PlayerSuperlativeItemWrapper(SuperlativeData setSuperlativeData, int setValue)
        {
            superlativeData = setSuperlativeData;
            value = setValue;
        }
    }
}
