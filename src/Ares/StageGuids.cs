/*
 * Const string keys for stage nodes, socket tags and content sets. Because they are const, the
 * values compile into each referencing assembly, so a changed value needs those assemblies
 * rebuilt.
 */
namespace LansaLix.Ares {
    public static class StageGuids
    {
        public const string Prologue = "9EwO1TCC";
        public const string Hub = "r3xJS9yy";
        public const string StartingNode = "SxzuGgoT";
        public const string EndingNode = "AXDVJUTp";
        public const string ChunkChoiceSocketTag = "wmmGqgHH";
        public const string BookChoiceSocketTag = "oUyDBzJj";
        public const string VillainChoiceSocketTag = "P5h7fIYb";
        public const string ClassChoiceSocketTag = "K6lGRY9m";
        public const string ChunkChoiceSocketContentSet = "d7B011gC";
        public const string EndChunkGameplayTag = "NN2sVTju";
    }
}
