/*
 * Resolves world commands through WorldEngine against a fresh WorldState and WorldStateChanges in
 * each test. CreateEngine initializes an empty asset library and binds it to an offline solo
 * engine. LoadChunk resolves a lighting chunk load and returns the single entity it created, and
 * later steps act on that entity. ResolveWorldCommand applies one command directly.
 * ProcessCommandFrame runs a whole frame and drops or skips commands according to its flags.
 */
using System.Collections.Generic;
using FixedPointy;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.SharedDataLoader;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// Resolves world commands through WorldEngine on a fresh WorldState and checks what they
    /// changed: an entity created and placed, then moved, and the state surviving a FlatBuffers
    /// round trip with the same verify hash.
    /// </summary>
    // Not beside other simulation tests: the engine's pools and prediction flag are static.
    [Collection("EngineLoop")]
    public class WorldEngineCommandTests
    {
        /// <summary>
        /// An asset library with no assets: the engine reads GlobalGameData through it and gets
        /// the defaults.
        /// </summary>
        sealed class EmptyAssetLibrary : AssetLibrary
        {
            public EmptyAssetLibrary() : base(true) { }

            protected override AssetLibraryManifest CreateManifest()
            {
                return new AssetLibraryManifest();
            }

            protected override YamlTextResult LoadYamlTextOrBinary(AssetLibraryManifest.Entry entry)
            {
                return new YamlTextResult(null, 0);
            }
        }

        /// <summary>
        /// The library is initialized before it is bound to the engine.
        /// </summary>
        static WorldEngine CreateEngine()
        {
            EmptyAssetLibrary assetLibrary = new EmptyAssetLibrary();
            assetLibrary.Initialize();
            WorldEngine worldEngine = new WorldEngine(OfflineType.OfflineSoloRun, null);
            worldEngine.BindAssetLibrary(assetLibrary);
            return worldEngine;
        }

        static EntityHandle LoadChunk(WorldEngine worldEngine, WorldState worldState, WorldStateChanges changes)
        {
            // One chunk guid, no walk direction, no child chunk lists and zero numeric fields. The
            // first guid becomes the guid stored for the created entity.
            StageChunkData chunk = new StageChunkData(new List<string> { "lighting-chunk-guid" }, StageWalkDirection.None,
                new List<StageChunkData>(), new List<StageChunkData>(), 0, 0);
            worldEngine.ResolveWorldCommand(new WorldCommandLoadLightingStageChunk(chunk, new List<StageChunkData>()), worldState, changes);

            // The state starts empty, so Assert.Single proves the load created exactly one active
            // entity.
            IReadOnlyList<EntityHandle> entities = worldState.GetEntityDBRo().GetActiveEntities();
            Assert.Single(entities);
            return entities[0];
        }

        [Fact]
        public void LoadingAChunkCreatesAndPlacesItsEntity()
        {
            WorldEngine worldEngine = CreateEngine();
            WorldState worldState = new WorldState();
            WorldStateChanges changes = new WorldStateChanges();

            EntityHandle chunkHandle = LoadChunk(worldEngine, worldState, changes);

            Assert.True(chunkHandle.IsValid);
            Assert.True(worldState.GetEntityDBRo().GetHasEntity(chunkHandle));
            Assert.Equal(EntityType.StageChunk, worldState.GetEntityDBRo().GetEntityType(chunkHandle));
            Assert.True(worldState.GetWorldBoardDBRo().GetHasEntity(chunkHandle));
            // A loaded chunk is placed at the origin of the world board.
            Assert.Equal(FixVec2.Zero, worldState.GetWorldBoardDBRo().GetEntityPosition(chunkHandle));
            Assert.True(worldState.GetScriptableObjectDBRo().TryGetGuid(chunkHandle, out string guid));
            Assert.Equal("lighting-chunk-guid", guid);
            // Resolving the command also records a chunk-added change for the caller to report.
            Assert.Contains(changes.WorldStateChangesListRo, change => change is WorldStateChangeStageChunkAdded);
        }

        [Fact]
        public void TeleportMovesTheEntity()
        {
            WorldEngine worldEngine = CreateEngine();
            WorldState worldState = new WorldState();
            WorldStateChanges changes = new WorldStateChanges();
            EntityHandle chunkHandle = LoadChunk(worldEngine, worldState, changes);

            // Any point off the origin shows that the move happened.
            FixVec2 target = new FixVec2(3, -4);
            worldEngine.ResolveWorldCommand(new WorldCommandTeleportInteractable(chunkHandle, target, Fix.Zero), worldState, changes);

            Assert.Equal(target, worldState.GetWorldBoardDBRo().GetEntityPosition(chunkHandle));
            Assert.Contains(changes.WorldStateChangesListRo, change => change is WorldStateChangeTeleportInteractable);

            // An entity that isn't on the board stays off it, and no change is reported for it.
            EntityHandle offBoard = worldState.GetEntityDB().AddEntity(EntityType.Decoration);
            // The count is taken first so that the teleport can be shown to add no change.
            int changeCount = changes.WorldStateChangesListRo.Count;
            worldEngine.ResolveWorldCommand(new WorldCommandTeleportInteractable(offBoard, target, Fix.Zero), worldState, changes);
            Assert.False(worldState.GetWorldBoardDBRo().GetHasEntity(offBoard));
            Assert.Equal(changeCount, changes.WorldStateChangesListRo.Count);
        }

        [Fact]
        public void StateSurvivesSerializationAndCopy()
        {
            WorldEngine worldEngine = CreateEngine();
            WorldState worldState = new WorldState();
            WorldStateChanges changes = new WorldStateChanges();
            EntityHandle chunkHandle = LoadChunk(worldEngine, worldState, changes);
            worldEngine.ResolveWorldCommand(new WorldCommandTeleportInteractable(chunkHandle, new FixVec2(7, 2), Fix.Zero), worldState, changes);

            // Both the binary round trip and CopyTo must give a state with the same verify hash.
            // CopyTo returns the state it filled.
            WorldState roundTrip = WorldState.DeserializeFromBinary(worldState.SerializeToBinary());
            WorldState copy = worldState.CopyTo(new WorldState());

            // A new VerifyHash is used for each state, so no hash state carries over from one
            // computation to the next.
            int hash = worldState.GetVerifyHash(new VerifyHash(null));
            Assert.Equal(hash, roundTrip.GetVerifyHash(new VerifyHash(null)));
            Assert.Equal(hash, copy.GetVerifyHash(new VerifyHash(null)));
            Assert.Equal(EntityType.StageChunk, roundTrip.GetEntityDBRo().GetEntityType(chunkHandle));
            // The teleported position survives the round trip, and not only the placement at load.
            Assert.Equal(new FixVec2(7, 2), roundTrip.GetWorldBoardDBRo().GetEntityPosition(chunkHandle));

            // A new entity after the round trip gets a new handle, never the loaded chunk's.
            Assert.NotEqual(chunkHandle, roundTrip.GetEntityDB().AddEntity(EntityType.Decoration));
        }

        [Fact]
        public void CommandFramesRunOnlyTheCommandsTheirPassAllows()
        {
            WorldEngine worldEngine = CreateEngine();
            WorldState worldState = new WorldState();
            WorldStateChanges changes = new WorldStateChanges();
            EntityHandle chunkHandle = LoadChunk(worldEngine, worldState, changes);
            // A Unit entity stands in as the sending player; it is not on the board.
            EntityHandle player = worldState.GetEntityDB().AddEntity(EntityType.Unit);
            FixVec2 target = new FixVec2(5, 6);

            // A server-only command sent by a client is dropped from its frame, unresolved.
            CommandFrame fromClient = new CommandFrame(1, null);
            fromClient.AddClientWorldCommand(new WorldCommandTeleportInteractable(chunkHandle, target, Fix.Zero), player);
            // The frame is changed in place: the dropped command no longer appears in its command
            // list, and the chunk stays at the origin.
            worldEngine.ProcessCommandFrame(fromClient, worldState, player, changes, false, false, true, null);
            Assert.Empty(fromClient.GetWorldCommands());
            Assert.Equal(FixVec2.Zero, worldState.GetWorldBoardDBRo().GetEntityPosition(chunkHandle));

            // Prediction skips a command that isn't predicted; the authoritative pass resolves it.
            CommandFrame fromServer = new CommandFrame(2, null);
            fromServer.AddServerWorldCommand(new WorldCommandTeleportInteractable(chunkHandle, target, Fix.Zero));
            // The same frame object is processed twice. The predicting pass leaves its command in
            // place, so the authoritative pass can still resolve it.
            worldEngine.ProcessCommandFrame(fromServer, worldState, player, changes, true, false, false, null);
            Assert.Equal(FixVec2.Zero, worldState.GetWorldBoardDBRo().GetEntityPosition(chunkHandle));
            worldEngine.ProcessCommandFrame(fromServer, worldState, player, changes, false, false, false, null);
            Assert.Equal(target, worldState.GetWorldBoardDBRo().GetEntityPosition(chunkHandle));
        }
    }
}
