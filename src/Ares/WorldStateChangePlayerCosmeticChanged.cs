/*
 * Records a cosmetic change on a player unit: the unit handle, the character class, the cosmetic
 * data id, and the Attached flag. The constructor asserts a valid handle, a class other than NONE,
 * and a non-empty id. Properties are declared after the constructor, but their initializers still
 * run before its body.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangePlayerCosmeticChanged : WorldStateChange
    {
        public WorldStateChangePlayerCosmeticChanged(EntityHandle unitPlayerHandle, CharacterClassType classType, string cosmeticDataId, bool attached)
        {
            Log.Assert(LogGroups.Gameplay, unitPlayerHandle.IsValid, "");
            Log.Assert(LogGroups.Gameplay, classType != CharacterClassType.NONE, "");
            // Rejects both null and "" ids.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(cosmeticDataId), "");

            UnitEntityHandle = unitPlayerHandle;
            ClassType = classType;
            CosmeticDataId = cosmeticDataId;
            Attached = attached;
        }

        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public CharacterClassType ClassType { get; private set; }
        public string CosmeticDataId { get; private set; } = string.Empty;
        /// <summary>
        /// Stores the flag exactly as passed; no check ties it to the other values.
        /// </summary>
        public bool Attached { get; private set; }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangePlayerCosmeticChanged)}-EntityHandle:{UnitEntityHandle}-ClassType:{ClassType}-CosmeticDataId:{CosmeticDataId}-Attached:{Attached}";
        }
    }
}
