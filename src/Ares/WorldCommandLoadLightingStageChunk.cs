/*
 * Adds a stage chunk entity to the world when resolved. It creates the entity and picks one of the
 * chunk's candidate GUIDs with the world-generation RNG. It then registers the entity in the
 * generation, board and scriptable-object databases and reports a chunk-added change. The command
 * reports no serializable type and clients cannot send it.
 */
using System.Collections.Generic;
using FixedPointy;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
	public sealed class WorldCommandLoadLightingStageChunk : WorldCommand
	{
		public WorldCommandLoadLightingStageChunk()
		{
		}
		/// <summary>
		/// The assert covers the chunk only; the bridge list is stored as given, including null.
		/// </summary>
		public WorldCommandLoadLightingStageChunk(StageChunkData setChunk, List<StageChunkData> setOutgoingBridges)
		{
			Log.Assert(LogGroups.Gameplay, setChunk != null, "Expected chunk to be valid", LogOptions.None, null, null, 0);
			this.chunk = setChunk;
			this.outgoingBridges = setOutgoingBridges;
		}
		public override FbWorldCommandType GetFbType()
		{
			return FbWorldCommandType.NONE;
		}

		public override bool CanBeSentFromClient()
		{
			return false;
		}

		public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			// The handle of the new entity returned by LoadStageChunk is discarded here.
			this.LoadStageChunk(this.chunk, worldEngine, worldState, assetLibrary, worldStateChanges);
		}


		private EntityHandle LoadStageChunk(StageChunkData chunk, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			EntityDB entityDB = worldState.GetEntityDB();
			RNG rng = worldState.GetWorldGenerationDB().GetRNG();
			EntityHandle entityHandle = entityDB.AddEntity(EntityType.StageChunk);
			// Picking from the shared world-generation RNG advances its sequence, so the chosen
			// GUID depends on how many draws came before this command.
			string guid = chunk.GetPotentialChunkGuids().RandomElement(rng, out _);
			WorldGenerationDB worldGenerationDB = worldState.GetWorldGenerationDB();
			WorldBoardDB worldBoardDB = worldState.GetWorldBoardDB();
			ScriptableObjectDB scriptableObjectDB = worldState.GetScriptableObjectDB();
			worldGenerationDB.RegisterEntity(entityHandle);
			worldGenerationDB.SetChunkIsUnlocked(entityHandle, true);
			worldBoardDB.RegisterEntity(entityHandle);
			// Each chunk loaded this way sits at the origin, and the change event below reports
			// the same FixVec2.Zero, so listeners see a matching position.
			worldBoardDB.SetEntityPosition(entityHandle, FixVec2.Zero);
			scriptableObjectDB.RegisterEntity(entityHandle);
			scriptableObjectDB.SetGuid(entityHandle, guid);
			worldStateChanges.Add(new WorldStateChangeStageChunkAdded(entityHandle, FixVec2.Zero), false);
			
			return entityHandle;
		}

		/// <summary>
		/// Null only after the parameterless constructor; Resolve passes it straight to
		/// LoadStageChunk.
		/// </summary>
		[WsNullOkAttribute]
		private StageChunkData chunk;
		private List<StageChunkData> outgoingBridges = new List<StageChunkData>();
	}
}
