/*
 * Tags for decoration spots, such as portal, reward, and stage entrance or exit locations,
 * numbered 0 to 4.
 */
namespace LansaLix.Ares
{
    public enum DecorationTag
    {
        None = 0,
        SegmentPortalSpawnLocation = 1,
        CombatRewardSpawnLocation = 2,
        NarrativeStageEntranceLocation = 3,
        NarrativeStageExitLocation = 4,
    }
}
