/*
 * Tags for specific effect uses, from ground clicks and targeting to spawns, loot and tutorial
 * highlights. UNTAGGED is zero, so an unset tag reads as untagged. Values are implicit, so
 * inserting a member renumbers every member after it.
 */
namespace LansaLix
{
    public enum FxAssetTag
    {
        UNTAGGED,
        EnviroMote,
        InputClickGround,
        PingBasic,
        PlayerAbilityTargeting,
        EnemyAbilityTargeting,
        EnemyDeath,
        PlayerMoveIndicator,
        ActionPointsIndicator,
        LevelUp,
        ProjectileMiss,
        PlayerSpawn,
        PlayerDespawn,
        EnemySpawn,
        EnemySpawnReinforcement,
        EnemySpawnPuddle,
        LootSpawnItem,
        LootSpawnItemWithRarity,
        LootSpawnCurrency,
        LootSpawnRunCurrency,
        TotemSpawn,
        TotemDespawn,
        PlayerVoting,
        PlayerClassChange,
        PlayerGrantedCosmetic,
        TutorialPositionHighlight,
    }
}
