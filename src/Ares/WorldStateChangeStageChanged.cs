/*
 * Signals a switch to the stage with the given guid and notes whether a vote caused it; neither
 * value is checked, and ToString prints only the guid.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeStageChanged : WorldStateChange
    {
        public string StageGuid { get; private set; } = string.Empty;
        public bool IsFromVote { get; private set; }

        public WorldStateChangeStageChanged(string stageGuid, bool isFromVote)
        {
            StageGuid = stageGuid;
            IsFromVote = isFromVote;
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeStageChanged)}-Guid:{StageGuid}";
        }
    }
};
