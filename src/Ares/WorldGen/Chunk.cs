/*
 * Data asset for one chunk of a generated world: its scene path, sockets, combat sockets,
 * entities, spawn points, exit portal positions and stitches, a bounding box given by two corners,
 * tags, player-record conditions and unlock updates, audio and encounter data. It holds only
 * public fields plus a ToString.
 */
using FlatBuffers;
using System;

namespace LansaLix.Ares.WorldGen
{
    public sealed class Chunk : BaseData
    {
        public string scenePath;
        public ChunkType chunkType;
        public Socket[] sockets;
        public CombatSocket[] combatSockets;
        public WorldEntity[] entities;
        public SpawnPoint[] spawnPoints;

        public FixVec2Wrapper[] exitPortalPositions;
        public ChunkStitch[] stitches;

        public FixVec2Wrapper aabbMin;
        public FixVec2Wrapper aabbMax;

        public string[] gameplayTags;
        public string visualTag;
        public string[] onChunkUnlockProcTags;
        public ChunkEncounterData chunkEncounterData;

        public PlayerRecordCondition[] requiredPlayerRecordConditions;
        public PlayerRecordVariableData[] playerRecordUpdatesOnUnlock;

        public ChunkAudioData chunkAudioData;

        public SocketContent socketContentLeadingToChunkOverride;

        [Localize(isLocalized: false)]
        public string interactableNameLeadingToChunkOverride;
        public ChunkDevelopmentState chunkDevelopmentState;

        /// <summary>
        /// For an asset named Cave01 this yields "Chunk:Cave01-" followed by the Guid.
        /// </summary>
        public override string ToString()
        {
            return "Chunk:" + this.name + "-" + Guid;
        }
    }

}
