/*
 * Marks a stage's objectives as complete and carries no data.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeStageObjectivesComplete : WorldStateChange
    {
        public WorldStateChangeStageObjectivesComplete()
        {
        }
    };
}
