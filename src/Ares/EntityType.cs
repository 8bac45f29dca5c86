/*
 * Entity kinds in a byte; most count up by one, but StageChunk is set to 9, leaving 8 unused, and
 * later values run on to WorldDynamic at 19.
 */
namespace LansaLix.Ares
{
    public enum EntityType : byte
    {
        None,
        Unit,
        Decoration,
        Interactable,
        Loot,
        CombatZone,
        Equipment,
        PlainItem,
        StageChunk = 9,
        Currency,
        QuestRewardLootPack,
        HealthPod,
        PlayerRecordLootPack,
        Cosmetic,
        Pickup,
        Totem,
        DraftContext,
        WorldGeneration = 18,
        WorldDynamic = 19
    }
}
