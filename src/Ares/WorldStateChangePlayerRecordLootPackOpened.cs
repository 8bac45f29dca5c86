/*
 * Records the result of opening a loot pack from a player record: the owning unit, whether the
 * open was applied, and the pack's data. The constructor asserts that the owner handle is valid,
 * and the private setters keep the values fixed afterwards.
 */
using LansaLix.Ares.SharedSOs;
using System;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangePlayerRecordLootPackOpened : WorldStateChange
    {
        public bool AppliedSuccessfully { get; private set; }
        public PlayerRecordLootPackData LootPackData { get; private set; }
        public EntityHandle OwnerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;

        public WorldStateChangePlayerRecordLootPackOpened(EntityHandle setOwnerUnitHandle, bool setAppliedSuccessfully, PlayerRecordLootPackData setLootPackData)
        {
            Log.Assert(LogGroups.Gameplay, setOwnerUnitHandle.IsValid, "Expected setOwnerUnitHandle to be valid");
            OwnerUnitHandle = setOwnerUnitHandle;
            AppliedSuccessfully = setAppliedSuccessfully;
            LootPackData = setLootPackData;
        }

        public override string ToString()
        {
            // Builds a dash-separated debug line from the owner handle, the success flag, and the
            // pack's name key and Guid, both read through LootPackData.
            return $"{nameof(WorldStateChangePlayerRecordLootPackOpened)}"
                                            + $"-{nameof(OwnerUnitHandle)}:{OwnerUnitHandle}"
                                            + $"-{nameof(AppliedSuccessfully)}:{AppliedSuccessfully}"
                                            + $"-LootPackData.Name:{LootPackData.NameKey}"
                                            + $"-LootPackData.Guid:{LootPackData.Guid}";
        }
    }
}
