/*
 * Holds a replay's header plus BuildNumber, CommitHash, LogFileName, NumClientEnterWorlds and
 * IsFullReplayDisabledRightAway. The string fields default to empty, and the Has checks treat
 * empty and null alike as absent.
 */
namespace LansaLix.ReplaySystem
{
    public sealed class ReplayMetadata
    {
        public ReplayHeader Header { get; set; } = new ReplayHeader();
        public string BuildNumber { get; set; } = "";
        public string CommitHash { get; set; } = "";
        public int NumClientEnterWorlds { get; set; }
        public string LogFileName { get; set; } = "";
        public bool IsFullReplayDisabledRightAway { get; set; }
        
        public ReplayMetadata()
        {
        }

        public bool HasBuildNumber()
        {
            return !string.IsNullOrEmpty(BuildNumber);
        }

        public bool HasCommitHash()
        {
            return !string.IsNullOrEmpty(CommitHash);
        }

        /// <summary>
        /// This is a shallow copy: the new metadata shares the same ReplayHeader instance with the
        /// original.
        /// </summary>
        public ReplayMetadata Copy()
        {
            return new ReplayMetadata()
            {
                Header = Header,
                BuildNumber = BuildNumber,
                CommitHash = CommitHash,
                NumClientEnterWorlds = NumClientEnterWorlds,
                LogFileName = LogFileName,
                IsFullReplayDisabledRightAway = IsFullReplayDisabledRightAway,
            };
        }
    }
}
