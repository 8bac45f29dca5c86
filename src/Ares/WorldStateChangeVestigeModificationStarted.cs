/*
 * Announces the start of a vestige modification: which entity starts it, at which interactable,
 * the modification type, the allowed rarity range and two rule flags. The values are held in
 * get-only properties. GetVerifyHash folds them into the VerifyHash passed in and returns its
 * hash, while ToString lists them by nameof for logs.
 */
using FixedPointy;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeVestigeModificationStarted : WorldStateChange, IVerifyHash
    {
        public EntityHandle EntityHandle { get; }
        public EntityHandle InteractableHandle { get; }
        public RarityType MinRarity { get; }
        public RarityType MaxRarity { get; }
        public VestigeModificationType VestigeModificationType { get; }
        public bool AllowUntouchableModification { get; }
        public bool RequireModificationTaken { get; }

        /// <summary>
        /// No argument is asserted here, unlike the other handle-carrying changes. MinRarity and
        /// MaxRarity are stored as given, with no check on their order.
        /// </summary>
        public WorldStateChangeVestigeModificationStarted(EntityHandle setEntityHandle, EntityHandle setInteractableHandle, VestigeModificationType setVestigeModificationType, FixVec2 setPosInteractable, RarityType setMinRarityType, RarityType setMaxRarityType, bool setAllowUntouchableModification, bool setRequireModificationTaken)
        {
            EntityHandle = setEntityHandle;
            InteractableHandle = setInteractableHandle;
            MinRarity = setMinRarityType;
            MaxRarity = setMaxRarityType;
            VestigeModificationType = setVestigeModificationType;
            AllowUntouchableModification = setAllowUntouchableModification;
            RequireModificationTaken = setRequireModificationTaken;
        }

        /// <summary>
        /// Advances seven values in a fixed order, casting the enums to int first. A property that
        /// is not advanced here does not affect the returned hash.
        /// </summary>
        public int GetVerifyHash(VerifyHash verifyHash)
        {
            verifyHash.Advance(EntityHandle);
            verifyHash.Advance(InteractableHandle);
            verifyHash.Advance((int) MinRarity);
            verifyHash.Advance((int) MaxRarity);
            verifyHash.Advance((int) VestigeModificationType);
            verifyHash.Advance(AllowUntouchableModification);
            verifyHash.Advance(RequireModificationTaken);
            return verifyHash.hash;
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeVestigeModificationStarted)}-{nameof(EntityHandle)}:{EntityHandle} --{nameof(InteractableHandle)}:{InteractableHandle} --{nameof(VestigeModificationType)}:{VestigeModificationType} --{nameof(MinRarity)}:{MinRarity} --{nameof(MaxRarity)}:{MaxRarity} --{nameof(AllowUntouchableModification)}:{AllowUntouchableModification} --{nameof(RequireModificationTaken)}:{RequireModificationTaken}";
        }
    }
}
