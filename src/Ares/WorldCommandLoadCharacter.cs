/*
 * Carries a player's data and character sheet into the world as a world command and hands them to
 * LoadCharacterHelper.LoadCharacter when resolved. Create turns each wrapper into JSON, then UTF-8
 * bytes, then compressed bytes, and keeps the live wrappers alongside them. The FlatBuffers
 * Pack/UnPack pair transfers only the entity handle, the two compressed byte lists and the
 * save-component mask. Resolve calls Deserialize, which reuses a wrapper when the command still
 * holds one and otherwise rebuilds it from its compressed bytes. A command that came through
 * UnPack therefore rebuilds both wrappers, while one made by Create rebuilds neither.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FlatBuffers;
using LansaLix;

namespace LansaLix.Ares
{
    public class WorldCommandLoadCharacter : WorldCommand
    {
        /// <summary>
        /// These live wrappers are set only by the constructor. Pack does not write them and UnPack
        /// leaves them null, which is what makes Deserialize fall back to the byte lists.
        /// </summary>
        [WsNotCopied]
        private Networking.PlayerDataWrapper playerData;
        [WsNotCopied]
        private Networking.CharacterSheetWrapper characterSheet;

        private EntityHandle playerEntHandle = EntityHandle.InvalidEntity;

        // Compressed JSON of the player data
        private List<byte> playerDataJson = new List<byte>(0);
        // Compressed JSON of the character sheet
        private List<byte> characterSheetJson = new List<byte>(0);

        /// <summary>
        /// This mask is passed to LoadCharacter unchanged. It crosses the buffer as a short, so
        /// only values that fit in 16 bits survive the round trip.
        /// </summary>
        private SaveComponent saveComponentsModified = SaveComponentHelper.saveComponentsNone;

        public WorldCommandLoadCharacter() { }

        public WorldCommandLoadCharacter(EntityHandle setPlayerEntHandle, List<byte> setPlayerDataJson,
            List<byte> setCharacterSheetJson, SaveComponent setSaveComponentsModified,
            Networking.PlayerDataWrapper setPlayerData, Networking.CharacterSheetWrapper setCharacterSheet)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerEntHandle.IsValid, "Expected setPlayerEntHandle to be valid", LogOptions.None);
            // Only emptiness is checked, not whether the bytes decompress. UnPack builds through
            // the parameterless constructor, so these checks do not run for unpacked commands.
            Log.Assert(LogGroups.Gameplay, setPlayerDataJson.Count > 0, "Expected setPlayerDataJson to be valid", LogOptions.None);
            Log.Assert(LogGroups.Gameplay, setCharacterSheetJson.Count > 0, "Expected setCharacterSheetJson to be valid", LogOptions.None);

            // primary
            playerEntHandle = setPlayerEntHandle;
            playerDataJson = setPlayerDataJson;
            characterSheetJson = setCharacterSheetJson;
            saveComponentsModified = setSaveComponentsModified;

            // Keeping the wrappers lets a command resolved on the side that built it skip
            // decompressing and parsing in Deserialize.
            playerData = setPlayerData;
            characterSheet = setCharacterSheet;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandLoadCharacter;
        }

        public override bool CanBeSentFromClient()
        {
            return false;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            // Deserialize has to run first, because after UnPack the wrapper fields are null and
            // only the compressed lists hold the data.
            Deserialize(out Networking.PlayerDataWrapper deserializedPlayerData, out Networking.CharacterSheetWrapper deserializedCharacterSheet);
            LoadCharacterHelper.LoadCharacter(playerEntHandle, deserializedPlayerData, deserializedCharacterSheet, saveComponentsModified,
                worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        public static WorldCommandLoadCharacter Create(EntityHandle playerEntHandle,
            Networking.PlayerDataWrapper playerData, Networking.CharacterSheetWrapper characterSheet,
            SaveComponent saveComponentsModified)
        {
            // Profile how long we take to serialize the character information
            using (new ProfilingUtils.Sample("WorldCommandLoadCharacter.Create"))
            {
                // Serialize data we need to network
                playerData.SerializeDetails();
                string playerDataJson = JsonSerializerShared.Serialize(playerData, false);
                byte[] rawPlayerDataJsonBytes = Encoding.UTF8.GetBytes(playerDataJson);
                // Each wrapper goes from object to JSON string to UTF-8 bytes to compressed bytes.
                // Deserialize undoes these steps in reverse order, so both sides must use the same
                // encoding and compressor.
                byte[] playerDataJsonBytes = CoreUtilShared.CompressBytes(rawPlayerDataJsonBytes);

                characterSheet.SerializeDetails();
                string characterSheetJson = JsonSerializerShared.Serialize(characterSheet, false);
                byte[] rawCharacterSheetJsonBytes = Encoding.UTF8.GetBytes(characterSheetJson);
                byte[] characterSheetJsonBytes = CoreUtilShared.CompressBytes(rawCharacterSheetJsonBytes);

                // Compression report
                int rawBytes = rawPlayerDataJsonBytes.Length + rawCharacterSheetJsonBytes.Length;
                int compressedBytes = playerDataJsonBytes.Length + characterSheetJsonBytes.Length;
                // The ratio is compressed over raw, so lower is better: 4000 raw bytes shrinking
                // to 1000 logs 0.25. With zero raw bytes, the float division gives NaN rather than
                // throwing.
                Log.Info(LogGroups.Gameplay, $"WorldCommandLoadCharacter: Bytes {rawBytes}, Compressed bytes {compressedBytes}, " +
                    $"Compression ratio {((float)compressedBytes / (float)rawBytes)}");

                // Send command
                return new WorldCommandLoadCharacter(playerEntHandle, new List<byte>(playerDataJsonBytes), new List<byte>(characterSheetJsonBytes),
                    saveComponentsModified, playerData, characterSheet);
            }
        }

        /// <summary>
        /// Each output is handled on its own. A non-null field is returned as is, with no
        /// DeserializeDetails call. A null one is decompressed, decoded as UTF-8, parsed, and then
        /// given DeserializeDetails.
        /// </summary>
        private void Deserialize(out Networking.PlayerDataWrapper playerDataOut, out Networking.CharacterSheetWrapper characterSheetOut)
        {
            // Profile how long we take to process player information
            using (new ProfilingUtils.Sample("WorldCommandLoadCharacter.Deserialize"))
            {
                // Player data
                if (playerData == null)
                {
                    // Decompress and deserialize data
                    byte[] uncompressedBytes = CoreUtilShared.DecompressBytes(playerDataJson.ToArray());
                    string resultingJson = Encoding.UTF8.GetString(uncompressedBytes);

                    playerDataOut = JsonSerializerShared.Deserialize<Networking.PlayerDataWrapper>(resultingJson);
                    playerDataOut.DeserializeDetails();
                }
                else
                {
                    // Reuse the wrapper we already have
                    playerDataOut = playerData;
                }

                // Character sheet
                if (characterSheet == null)
                {
                    // Decompress and deserialize data
                    byte[] uncompressedBytes = CoreUtilShared.DecompressBytes(characterSheetJson.ToArray());
                    string resultingJson = Encoding.UTF8.GetString(uncompressedBytes);

                    characterSheetOut = JsonSerializerShared.Deserialize<Networking.CharacterSheetWrapper>(resultingJson);
                    characterSheetOut.DeserializeDetails();
                }
                else
                {
                    // Reuse the wrapper we already have
                    characterSheetOut = characterSheet;
                }
            }
        }

        public struct FbWorldCommandLoadCharacter : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandLoadCharacter GetRootAsFbWorldCommandLoadCharacter(ByteBuffer _bb) { return GetRootAsFbWorldCommandLoadCharacter(_bb, new FbWorldCommandLoadCharacter()); }
            /// <summary>
            /// The four bytes at the buffer's Position hold the root table's offset relative to
            /// that Position.
            /// </summary>
            public static FbWorldCommandLoadCharacter GetRootAsFbWorldCommandLoadCharacter(ByteBuffer _bb, FbWorldCommandLoadCharacter obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandLoadCharacter __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public EntityHandle.FbEntityHandle? PlayerEntHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// Reads byte j of the vector in slot 1, at vtable offset 6. With the field absent, it
            /// returns 0 and PlayerDataJsonLength reports 0, so UnPackTo builds an empty list.
            /// </summary>
            public byte PlayerDataJson(int j) { int o = __p.__offset(6); return o != 0 ? __p.bb.Get(__p.__vector(o) + j * 1) : (byte)0; }
            public int PlayerDataJsonLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
            public ArraySegment<byte>? GetPlayerDataJsonBytes() { return __p.__vector_as_arraysegment(6); }
            public byte[] GetPlayerDataJsonArray() { return __p.__vector_as_array<byte>(6); }
            public byte CharacterSheetJson(int j) { int o = __p.__offset(8); return o != 0 ? __p.bb.Get(__p.__vector(o) + j * 1) : (byte)0; }
            public int CharacterSheetJsonLength { get { int o = __p.__offset(8); return o != 0 ? __p.__vector_len(o) : 0; } }
            public ArraySegment<byte>? GetCharacterSheetJsonBytes() { return __p.__vector_as_arraysegment(8); }
            public byte[] GetCharacterSheetJsonArray() { return __p.__vector_as_array<byte>(8); }
            /// <summary>
            /// Slot 3 sits at vtable offset 10. AddShort skips a mask equal to the default 0 unless
            /// the builder forces defaults, and this getter returns 0 when the field is absent.
            /// </summary>
            public short SaveComponentsModified { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetShort(o + __p.bb_pos) : (short)0; } }

            public static Offset<FbWorldCommandLoadCharacter> CreateFbWorldCommandLoadCharacter(FlatBufferBuilder builder, IFlatBufferContext context,
               EntityHandle playerEntHandle = default,
               VectorOffset playerDataJsonOffset = default,
               VectorOffset characterSheetJsonOffset = default,
               short saveComponentsModified = 0)
            {
                // Both vector offsets must exist before StartTable, which is why Pack builds them
                // first. The handle struct is packed inside AddPlayerEntHandle because
                // FlatBufferBuilder requires a struct to be written immediately before AddStruct.
                builder.StartTable(4);
                FbWorldCommandLoadCharacter.AddCharacterSheetJson(builder, characterSheetJsonOffset);
                FbWorldCommandLoadCharacter.AddPlayerDataJson(builder, playerDataJsonOffset);
                FbWorldCommandLoadCharacter.AddPlayerEntHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, playerEntHandle, context));
                FbWorldCommandLoadCharacter.AddSaveComponentsModified(builder, saveComponentsModified);
                return FbWorldCommandLoadCharacter.EndFbWorldCommandLoadCharacter(builder);
            }

            public static void StartFbWorldCommandLoadCharacter(FlatBufferBuilder builder) { builder.StartTable(4); }
            public static void AddPlayerEntHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerEntHandleOffset) { builder.AddStruct(0, playerEntHandleOffset.Value, 0); }
            public static void AddPlayerDataJson(FlatBufferBuilder builder, VectorOffset playerDataJsonOffset) { builder.AddOffset(1, playerDataJsonOffset.Value, 0); }
            /// <summary>
            /// FlatBufferBuilder fills its buffer from the end toward the start, so bytes are added
            /// last to first to read back in order; data {1,2,3} is added as 3, 2, 1. The Block
            /// variant copies the whole array in one call instead.
            /// </summary>
            public static VectorOffset CreatePlayerDataJsonVector(FlatBufferBuilder builder, IFlatBufferContext context, byte[] data) { builder.StartVector(1, data.Length, 1); for (int i = data.Length - 1; i >= 0; i--) builder.AddByte(data[i]); return builder.EndVector(); }
            public static VectorOffset CreatePlayerDataJsonVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, byte[] data) { builder.StartVector(1, data.Length, 1); builder.Add(data); return builder.EndVector(); }
            public static void StartPlayerDataJsonVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(1, numElems, 1); }
            public static void AddCharacterSheetJson(FlatBufferBuilder builder, VectorOffset characterSheetJsonOffset) { builder.AddOffset(2, characterSheetJsonOffset.Value, 0); }
            public static VectorOffset CreateCharacterSheetJsonVector(FlatBufferBuilder builder, IFlatBufferContext context, byte[] data) { builder.StartVector(1, data.Length, 1); for (int i = data.Length - 1; i >= 0; i--) builder.AddByte(data[i]); return builder.EndVector(); }
            public static VectorOffset CreateCharacterSheetJsonVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, byte[] data) { builder.StartVector(1, data.Length, 1); builder.Add(data); return builder.EndVector(); }
            public static void StartCharacterSheetJsonVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(1, numElems, 1); }
            public static void AddSaveComponentsModified(FlatBufferBuilder builder, short saveComponentsModified) { builder.AddShort(3, saveComponentsModified, 0); }
            public static Offset<FbWorldCommandLoadCharacter> EndFbWorldCommandLoadCharacter(FlatBufferBuilder builder)
            {
                return new Offset<FbWorldCommandLoadCharacter>(builder.EndTable());
            }

            public WorldCommandLoadCharacter UnPack()
            {
                var _o = new WorldCommandLoadCharacter();
                return this.UnPackTo(_o);
            }
            public WorldCommandLoadCharacter UnPackTo(WorldCommandLoadCharacter _o)
            {
                // A missing handle field yields default(EntityHandle), not the InvalidEntity the
                // field is initialized to.
                _o.playerEntHandle = PlayerEntHandle == null ? default : PlayerEntHandle.Value.UnPack();
                _o.playerDataJson = new List<byte>();
                // Bytes are copied one by one into a fresh list. A missing vector reports length 0
                // and so produces an empty list.
                for (var _j = 0; _j < this.PlayerDataJsonLength; ++_j) { _o.playerDataJson.Add(this.PlayerDataJson(_j)); }
                _o.characterSheetJson = new List<byte>();
                for (var _j = 0; _j < this.CharacterSheetJsonLength; ++_j) { _o.characterSheetJson.Add(this.CharacterSheetJson(_j)); }
                // The short is cast straight back to SaveComponent, the reverse of the narrowing
                // cast in Pack.
                _o.saveComponentsModified = (SaveComponent)this.SaveComponentsModified;
                return _o;
            }
            public static Offset<WorldCommandLoadCharacter.FbWorldCommandLoadCharacter> Pack(FlatBufferBuilder builder, WorldCommandLoadCharacter _o, IFlatBufferContext context)
            {
                // A null command packs to the default offset instead of building a table.
                if (_o == null) return default(Offset<WorldCommandLoadCharacter.FbWorldCommandLoadCharacter>);
                // A null list leaves the default VectorOffset, so no field is written and the
                // reader later reports length 0.
                var _playerDataJson = default(VectorOffset);
                if (_o.playerDataJson != null)
                {
                    var __playerDataJson = _o.playerDataJson.ToArray();
                    // Vectors are created here, before CreateFbWorldCommandLoadCharacter opens the
                    // table, because FlatBufferBuilder cannot start a vector while a table is
                    // being built.
                    _playerDataJson = CreatePlayerDataJsonVector(builder, context, __playerDataJson);
                }
                var _characterSheetJson = default(VectorOffset);
                if (_o.characterSheetJson != null)
                {
                    var __characterSheetJson = _o.characterSheetJson.ToArray();
                    _characterSheetJson = CreateCharacterSheetJsonVector(builder, context, __characterSheetJson);
                }
                return CreateFbWorldCommandLoadCharacter(builder, context,
                  _o.playerEntHandle,
                  _playerDataJson,
                  _characterSheetJson,
                  (short)_o.saveComponentsModified);
            }
        }
    }
}
