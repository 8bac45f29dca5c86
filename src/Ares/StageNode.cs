/*
 * Models one node of a stage layout whose links lead out north and east as exits and come in from
 * south and west as entrances. Each link is held twice: as a StageNode reference and as an integer
 * index defaulting to -1, and each setter changes only one of the two. CopyTo and GetVerifyHash
 * cover the same fields: id, color, the four indices and the tag ids, leaving out the references,
 * Available, Layer and DedicatedSpecialChunk. IsStart and IsEnd read only the references.
 */
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs.WorldGen;

namespace LansaLix.Ares {
    public class StageNode : IVerifyHash, ICopyTo<StageNode> {
        [WsNotCopied] public bool Available { get; set; } = true;
        public int NodeId {
            get => nodeId;
            set => nodeId = value;
        }

        [WsNotCopied] public int Layer { get; set; } = -1;
        public StageNodeColor Color {
            get => color;
            set => color = value;
        }

        private StageNodeColor color;
        private List<string> gameplayTagIds = new List<string>();

        public int NorthExitIndex {
            get => northExitIndex;
            set => northExitIndex = value;
        }

        public int EastExitIndex {
            get => eastExitIndex;
            set => eastExitIndex = value;
        }

        public int SouthEntranceIndex {
            get => southEntranceIndex;
            set => southEntranceIndex = value;
        }

        public int WestEntranceIndex {
            get => westEntranceIndex;
            set => westEntranceIndex = value;
        }

        /// <summary>
        /// Returns the live list, so additions show up in HasGameplayTags, CopyTo and the hash.
        /// </summary>
        public List<string> GameplayTagIds => gameplayTagIds;

        [WsNotCopied] public Chunk DedicatedSpecialChunk { get; set; }

        /// <summary>
        /// Both can be true at once: with SouthEntrance set and WestEntrance null, a node has one
        /// used and one open entrance.
        /// </summary>
        public bool HasAnyUsedEntrances => SouthEntrance != null || WestEntrance != null;
        public bool HasAnyOpenEntrances => SouthEntrance == null || WestEntrance == null;

        // exits
        [WsNotCopied] private StageNode northExit = null;
        [WsNotCopied] private StageNode eastExit = null;

        // entrances
        [WsNotCopied] private StageNode southEntrance = null;
        [WsNotCopied] private StageNode westEntrance = null;

        private int nodeId = -1;
        /// <summary>
        /// Indices are set apart from the matching references, so an index of -1 alongside a set
        /// reference, or the reverse, can occur.
        /// </summary>
        [WsDontRand] private int northExitIndex = -1;
        [WsDontRand] private int eastExitIndex = -1;
        [WsDontRand] private int southEntranceIndex = -1;
        [WsDontRand] private int westEntranceIndex = -1;

        // note these will return true/false based on the node "layout", not on if any chunks have been spawned in
        [WsNotCopied] public bool IsStart => WestEntrance == null && SouthEntrance == null;
        /// <summary>
        /// A node with neither exit counts as an end, just as IsStart needs neither entrance, so a
        /// node with no links is both.
        /// </summary>
        [WsNotCopied] public bool IsEnd => EastExit == null && NorthExit == null;
        public bool HasGameplayTags => gameplayTagIds.Count > 0;

        public StageNode NorthExit {
            get => northExit;
            set => northExit = value;
        }

        public StageNode EastExit {
            get => eastExit;
            set => eastExit = value;
        }

        public StageNode SouthEntrance {
            get => southEntrance;
            set => southEntrance = value;
        }

        public StageNode WestEntrance {
            get => westEntrance;
            set => westEntrance = value;
        }
        
        public StageNode() {
        }

        /// <summary>
        /// Hashes id, color, then indices in north, east, south, west order, then tags; reordering
        /// changes the result.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash) {
            hash.Advance(nodeId);
            hash.Advance((int) color);
            hash.Advance(northExitIndex);
            hash.Advance(eastExitIndex);
            hash.Advance(southEntranceIndex);
            hash.Advance(westEntranceIndex);
            hash.AdvanceList(gameplayTagIds);
            return hash.hash;
        }

        /// <summary>
        /// The target's references, Available, Layer and DedicatedSpecialChunk keep whatever values
        /// they already had.
        /// </summary>
        public StageNode CopyTo(StageNode copyTo) {
            copyTo.nodeId = nodeId;
            copyTo.color = color;
            copyTo.northExitIndex = northExitIndex;
            copyTo.southEntranceIndex = southEntranceIndex;
            copyTo.westEntranceIndex = westEntranceIndex;
            copyTo.eastExitIndex = eastExitIndex;
            gameplayTagIds.ShallowCopyTo(copyTo.gameplayTagIds);
            return copyTo;
        }
    }
}
