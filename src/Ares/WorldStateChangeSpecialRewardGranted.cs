/*
 * Records that a special reward, identified by its data guid, was granted to a player unit, along
 * with whether it came from the cosmetic vault. The handle and the guid are asserted before
 * anything is stored. The vault flag defaults to false when the caller omits it.
 */
namespace LansaLix.Ares
{
    public class WorldStateChangeSpecialRewardGranted : WorldStateChange
    {
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public string SpecialRewardDataGuid { get; private set; } = string.Empty;
        public bool IsFromCosmeticVault { get; private set; }

        public WorldStateChangeSpecialRewardGranted(EntityHandle setPlayerUnitHandle, string specialRewardDataGuid, bool isFromCosmeticVault = false)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(specialRewardDataGuid), "Expected specialRewardDataGuid to be valid");


            PlayerUnitHandle = setPlayerUnitHandle;
            SpecialRewardDataGuid = specialRewardDataGuid;
            IsFromCosmeticVault = isFromCosmeticVault;
        }

        public override string ToString()
        {
            // The vault flag prints as True or False with no label after a final dash, e.g.
            // ...-SpecialRewardDataGuid:<guid>-False.
            return $"{nameof(WorldStateChangeSpecialRewardGranted)}-SpecialRewardDataGuid:{SpecialRewardDataGuid}-{IsFromCosmeticVault}";
        }
    }
}
