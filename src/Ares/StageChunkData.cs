/*
 * Records one chunk slot of a stage walk: candidate chunk GUID strings, a walk direction, the
 * owning stage node id and layer, and lists of further chunk records reached by bridges and by
 * plain links. It is filled either by the full constructor or by CopyTo into an existing object.
 * GetVerifyHash folds the same six fields, in a fixed order, into a running hash. The getters
 * return the live lists, so edits made through them change this record and its hash.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LansaLix.Ares {
    public class StageChunkData : IVerifyHash, StageChunkData.IReadonly {
        /// <summary>
        /// This view leaves out the two outgoing lists, but GetPotentialChunkGuids still returns
        /// the live list.
        /// </summary>
        public interface IReadonly {
            List<string> GetPotentialChunkGuids();
            StageWalkDirection GetDirection();
            int GetStageNodeId();
            int GetLayer();
        }

        private List<string> potentialChunkGuids = new List<string>();
        private StageWalkDirection direction;
        [WsDontRand] private List<StageChunkData> outgoingBridges = new List<StageChunkData>();
        [WsDontRand] private List<StageChunkData> outgoingChunks = new List<StageChunkData>();
        /// <summary>
        /// Stays -1 when the parameterless constructor is used and nothing is copied in.
        /// </summary>
        private int stageNodeId = -1;
        private int layer;

        public StageChunkData() {
        }

        /// <summary>
        /// The bridge and chunk lists are rebuilt with new List, so later edits to the caller's
        /// lists do not reach this record, though the referenced records are shared; a null list
        /// there throws.
        /// </summary>
        public StageChunkData(List<string> setPotentialChunkGuids, StageWalkDirection setDirection,
            List<StageChunkData> setOutgoingBridges, List<StageChunkData> setOutgoingChunks, int setStageNodeId, int setLayer) {
            setPotentialChunkGuids.ShallowCopyTo(potentialChunkGuids);
            direction = setDirection;
            outgoingBridges = new List<StageChunkData>(setOutgoingBridges);
            outgoingChunks = new List<StageChunkData>(setOutgoingChunks);
            stageNodeId = setStageNodeId;
            layer = setLayer;
        }

        /// <summary>
        /// The order of the Advance calls decides the result, so reordering or adding a field
        /// changes every hash.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash) {
            hash.AdvanceList(potentialChunkGuids);
            hash.Advance((int) direction);
            hash.AdvanceList(outgoingBridges);
            hash.AdvanceList(outgoingChunks);
            hash.Advance(stageNodeId);
            hash.Advance(layer);
            return hash.hash;
        }

        /// <summary>
        /// Writes into the given target and returns it, so a fresh or reused object can be filled.
        /// </summary>
        public StageChunkData CopyTo(StageChunkData copyTo) {
            potentialChunkGuids.ShallowCopyTo(copyTo.potentialChunkGuids);
            copyTo.direction = direction;
            outgoingBridges.ShallowCopyTo(copyTo.outgoingBridges);
            outgoingChunks.ShallowCopyTo(copyTo.outgoingChunks);
            copyTo.stageNodeId = stageNodeId;
            copyTo.layer = layer;
            return copyTo;
        }

        public List<string> GetPotentialChunkGuids() {
            return potentialChunkGuids;
        }

        public List<StageChunkData> GetOutgoingBridges() {
            return outgoingBridges;
        }

        public List<StageChunkData> GetOutgoingChunks() {
            return outgoingChunks;
        }

        public StageWalkDirection GetDirection() {
            return direction;
        }

        public int GetStageNodeId() {
            return stageNodeId;
        }

        public int GetLayer() {
            return layer;
        }
    }
}
