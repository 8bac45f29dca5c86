/*
 * Data asset for one world-generation chunk. It holds the scene path and type, the sockets and
 * combat sockets to fill, placed entities and spawn points, exit portal positions, edge stitches,
 * and an axis-aligned bounding box. It also carries gameplay and visual tags, unlock conditions
 * and record updates, an encounter unit set, and optional audio and socket-content overrides.
 */
using LansaLix.SharedDataLoader;
using System;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.WorldGen
{
	[LocalizeGenerateDataKeys]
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
		
		/// <summary>
		/// The chunk's bounds, given as the two opposite corners of an axis-aligned box in the same
		/// fixed-point vector type used for positions.
		/// </summary>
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
		
		[Localize(false)]
		public string interactableNameLeadingToChunkOverride;

		public ChunkDevelopmentState chunkDevelopmentState;
		
		public override string ToString()
		{
			// Joins the asset name and Guid, for example "Chunk:Forest01-" followed by the Guid,
			// to give a readable log label.
			return "Chunk:" + name + "-" + Guid;
		}
	}
	
	[Serializable]
	public class ChunkEncounterData
	{
		[SerializeField]
		 private UnitSet chunkUnitSet;

		 public UnitSet ChunkUnitSet => chunkUnitSet;
		 
		 public ChunkEncounterData(){}
		 
		 /// <summary>
		 /// Copies the chunkUnitSet field from copyFrom. A null copyFrom throws when the field is
		 /// read.
		 /// </summary>
		 public ChunkEncounterData(ChunkEncounterData copyFrom)
		 {
			 chunkUnitSet = copyFrom.chunkUnitSet;
		 }
	}
}
