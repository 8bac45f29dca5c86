/*
 * Repeats the SharedSOs.WorldGen enums, ConnectionColor, IConnectionDescriptor and
 * StageGenerationParameters as separate types in this namespace. The enums use implicit ordinals,
 * so a value cast by number from one copy to the other lands on the same member only while both
 * member lists keep the same order, as the SharedSOs comments require.
 */
namespace LansaLix.Ares.WorldGen
{
    public enum ChunkDevelopmentState
    {
        NotStarted,
        DesignFeedback,
        ArtFeedback,
        Complete,
        DoNotPurge
    }

    public enum ChunkType
    {
        Standard,
        Bridge,
        Lighting
    }

    public enum CombatEncounterEnemyScalingModel : byte
    {
        GeneralEnemy,
        Boss,
        Support
    }

    public enum CombatEncounterFormationRole : byte
    {
        NONE = 0,
        Vanguard,
        Front,
        Flank,
        Rear
    }

    [System.Serializable]
    public struct ConnectionColor
    {
        public int red;
        public int green;
        public int blue;
    }

    public interface IConnectionDescriptor
    {
        string Guid { get; }
        string Name { get; }
        ConnectionColor Color { get; }
    }

    [System.Serializable]
    public struct StageGenerationParameters
    {
        [ScriptableObjectToGuid("Stage", typeof(Stage))]
        public string stageGuid;
        public int seed;
        public int challengeRating;
        public bool isRanked;
        public int teamRank;
        public int tier;
    }
}
