/*
 * Holds one owner's lore points and the ordered ids of the lore elements they own, with copying
 * and hashing for world state.
 */
using System.Collections.Generic;

namespace LansaLix.Ares
{
    public class LoreContext : IVerifyHash, ICopyTo<LoreContext>, LoreContext.IReadonly
    {
        private EntityHandle ownerEntHandle = EntityHandle.InvalidEntity;
        private int lorePoints = 0;
        /// <summary>
        /// AddOwnedLoreElement appends without checking for duplicates, so the same id can appear
        /// more than once.
        /// </summary>
        private List<string> ownedLoreElements = new List<string>();

        #region Getters
        public EntityHandle GetOwnerEntHandle()
        { 
            return ownerEntHandle; 
        }

        public int GetLorePoints()
        { 
            return lorePoints; 
        }

        /// <summary>
        /// Returns the live list behind a read-only interface, so later additions show through.
        /// </summary>
        public IReadOnlyList<string> GetOwnedLoreElements()
        { 
            return ownedLoreElements; 
        }
        #endregion

        #region Lifecycle
        public LoreContext() { }

        public LoreContext(EntityHandle setOwnerEntHandle)
        {
            ownerEntHandle = setOwnerEntHandle;
        }
        #endregion

        #region Mutators
        public void SetLorePoints(int setLorePoints)
        {
            lorePoints = setLorePoints;
        }

        public void AddOwnedLoreElement(string loreElementGuid)
        {
            ownedLoreElements.Add(loreElementGuid);
        }
        #endregion

        public LoreContext CopyTo(LoreContext dest)
        {
            dest.ownerEntHandle = ownerEntHandle;
            dest.lorePoints = lorePoints;
            // Fills dest's own list object instead of handing over this one, so a later add on
            // either side does not reach the other.
            ownedLoreElements.ShallowCopyTo(dest.ownedLoreElements);
            return dest;
        }

        /// <summary>
        /// The element order is part of the hash, so the same ids in a different order hash
        /// differently.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(ownerEntHandle);
            hash.Advance(lorePoints);
            hash.AdvanceList(ownedLoreElements);
            return hash.hash;
        }

        public interface IReadonly
        {
            EntityHandle GetOwnerEntHandle();
            int GetLorePoints();
            IReadOnlyList<string> GetOwnedLoreElements();
        }

    }
}
