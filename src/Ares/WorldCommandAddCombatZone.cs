/*
 * Describes a world command that creates a combat zone, and converts that command to and from a
 * FlatBuffers table. The outer class holds the zone's settings: encounter id, position, trigger
 * and fence radii, win threshold, enemy waves, record updates, victory spawns, loot, blight id and
 * ring type. Its Resolve passes all of them, with the engine, state, asset library and change set,
 * to CombatZoneDBHelper.CreateCombatZone. The nested struct FbWorldCommandAddCombatZone is a
 * read-only view over a table in a ByteBuffer, plus static helpers that write such a table. Pack
 * turns a command into bytes, and UnPack or UnPackTo turn bytes back into a command. When writing,
 * every string and vector must be finished before the table is started, and Pack follows that
 * order.
 */
using System;
using System.Collections.Generic;
using FixedPointy;
using FlatBuffers;
using JetBrains.Annotations;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    /// <summary>
    /// The nested FlatBuffers struct reads and writes this class's private fields directly, which
    /// is how UnPackTo and Pack can reach them.
    /// </summary>
    public class WorldCommandAddCombatZone : WorldCommand
    {
        /// <summary>
        /// Stays string.Empty unless the constructor sets it; after UnPackTo it is null when the
        /// buffer lacks the field.
        /// </summary>
        private string encounterGuid = string.Empty;
        private FixVec2 worldPosition = FixVec2.Zero;
        private Fix fenceRadius = Fix.Zero;
        private Fix triggerRadius = Fix.Zero;
        /// <summary>
        /// Threshold forwarded to CreateCombatZone. The constructor checks that it is above zero,
        /// while UnPackTo yields 0 when the field is absent.
        /// </summary>
        private int enemyValueWinCondition = 0;
        /// <summary>
        /// The list fields start as empty lists, so a default-constructed command packs empty
        /// vectors rather than omitting them; UnPackTo replaces these lists with new ones.
        /// </summary>
        private List<CombatEncounterEnemyWaveGenerated> enemyWaves = new List<CombatEncounterEnemyWaveGenerated>();
        private List<StageRecordUpdate> stageRecordUpdates = new List<StageRecordUpdate>();
        private List<string> playerRecordUpdates = new List<string>();
        private List<string> playerRecordUpdatesOnLoss = new List<string>();
        private List<string> interactablesToSpawnOnVictory = new List<string>();
        private string lootToSpawnOnVictory = string.Empty;
        private string blightDataGuid = string.Empty;
        /// <summary>
        /// Pack writes this as a single byte, and UnPackTo casts that byte back to the enum.
        /// </summary>
        private CombatZoneRingType combatZoneRingType = default;

        /// <summary>
        /// Leaves every field at its initial value; UnPack uses it before UnPackTo fills the fields
        /// from a buffer.
        /// </summary>
        public WorldCommandAddCombatZone()
        {
        }

        /// <summary>
        /// Builds a fully specified command. The parameters put the trigger radius before the fence
        /// radius, and the assignments below follow the names, so swapping those two arguments at a
        /// call site would silently swap the zone's radii.
        /// </summary>
        public WorldCommandAddCombatZone(
            string setEncounterGuid, FixVec2 setWorldPos, Fix setTriggerRadius,
            Fix setFenceRadius, int setEnemyValueWinCondition,
            List<CombatEncounterEnemyWaveGenerated> setEnemyWaves,
            List<StageRecordUpdate> setStageRecordUpdates, List<string> setPlayerRecordUpdates,
            List<string> setPlayerRecordUpdatesOnLoss, List<string> setInteractablesToSpawnOnVictory,
            string setLootToSpawnOnVictory, string setBlightDataGuid, CombatZoneRingType setCombatZoneRingType)
        {
            // These three checks require both radii and the win threshold to be strictly positive;
            // they go through Log.Assert under the GameData group.
            Log.Assert(LogGroups.GameData, setTriggerRadius > Fix.Zero, "Expected setTriggerRadius to be valid");
            Log.Assert(LogGroups.GameData, setFenceRadius > Fix.Zero, "Expected setFenceRadius to be valid");
            Log.Assert(LogGroups.GameData, setEnemyValueWinCondition > 0,
                "Expected enemyValueWinCondition to be greater than 0");
            // The encounter id and the string fields are stored as given, so null arguments stay
            // null.
            encounterGuid = setEncounterGuid;
            worldPosition = setWorldPos;
            fenceRadius = setFenceRadius;
            triggerRadius = setTriggerRadius;
            enemyValueWinCondition = setEnemyValueWinCondition;
            // The caller's list objects are not stored. Their contents go into this command's own
            // lists: waves and stage updates through CopyTo, and the three string lists through
            // ShallowCopyTo.
            CoreUtilShared.CopyTo<CombatEncounterEnemyWaveGenerated>(setEnemyWaves, enemyWaves);
            CoreUtilShared.CopyTo<StageRecordUpdate>(setStageRecordUpdates, stageRecordUpdates);
            CoreUtilShared.ShallowCopyTo<string>(setPlayerRecordUpdates, playerRecordUpdates);
            CoreUtilShared.ShallowCopyTo<string>(setPlayerRecordUpdatesOnLoss, playerRecordUpdatesOnLoss);
            CoreUtilShared.ShallowCopyTo<string>(setInteractablesToSpawnOnVictory, interactablesToSpawnOnVictory);
            lootToSpawnOnVictory = setLootToSpawnOnVictory;
            blightDataGuid = setBlightDataGuid;
            combatZoneRingType = setCombatZoneRingType;
        }

        /// <summary>
        /// Names the serialized table type for this command, which matches the nested struct below.
        /// </summary>
        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandAddCombatZone;
        }

        /// <summary>
        /// Returns false, marking this command as one that may not be sent from a client.
        /// </summary>
        public override bool CanBeSentFromClient()
        {
            return false;
        }

        /// <summary>
        /// Does no work of its own. Every stored setting goes to
        /// CombatZoneDBHelper.CreateCombatZone in that helper's parameter order (position first,
        /// then encounter id), along with the engine, state, asset library and change set it
        /// received.
        /// </summary>
        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            CombatZoneDBHelper.CreateCombatZone(worldPosition, encounterGuid, triggerRadius, fenceRadius,
                enemyValueWinCondition, enemyWaves, stageRecordUpdates, playerRecordUpdates,
                playerRecordUpdatesOnLoss, interactablesToSpawnOnVictory, lootToSpawnOnVictory, blightDataGuid,
                combatZoneRingType, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Value-type view over one serialized table. It holds no copy of the data, so every
        /// property reads the ByteBuffer at call time and returns null or 0 for fields the table
        /// omits.
        /// </summary>
        public struct FbWorldCommandAddCombatZone : IFlatbufferObject
        {
            /// <summary>
            /// Holds the buffer and the table's start position. It is unset until __init runs, so a
            /// default instance must be assigned before any property is read.
            /// </summary>
            private Table __p;

            public ByteBuffer ByteBuffer
            {
                get { return __p.bb; }
            }

            /// <summary>
            /// Only references a constant member of the FlatBuffers runtime, so building against a
            /// runtime without that member fails.
            /// </summary>
            public static void ValidateVersion()
            {
                FlatBufferConstants.FLATBUFFERS_1_12_0();
            }

            /// <summary>
            /// Reads the root table of a buffer whose Position points at the root offset, starting
            /// from a fresh default struct.
            /// </summary>
            public static WorldCommandAddCombatZone.FbWorldCommandAddCombatZone GetRootAsFbWorldCommandAddCombatZone(
                ByteBuffer _bb)
            {
                return GetRootAsFbWorldCommandAddCombatZone(_bb, default(WorldCommandAddCombatZone.FbWorldCommandAddCombatZone));
            }

            [UsedImplicitly]
            public static WorldCommandAddCombatZone.FbWorldCommandAddCombatZone GetRootAsFbWorldCommandAddCombatZone(
                ByteBuffer _bb, WorldCommandAddCombatZone.FbWorldCommandAddCombatZone obj)
            {
                // The 4 bytes at Position hold an offset relative to Position, and adding Position
                // gives the table's absolute location. For example, Position 8 and a stored value
                // of 12 place the table at 20.
                return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
            }

            /// <summary>
            /// Points this view at the table at position _i in _bb without checking that a table is
            /// actually there.
            /// </summary>
            [UsedImplicitly]
            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }

            /// <summary>
            /// Sets up the view and returns a copy of it, since this is a struct; the accessors
            /// below use this to build element views in one expression.
            /// </summary>
            [UsedImplicitly]
            public WorldCommandAddCombatZone.FbWorldCommandAddCombatZone __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            /// <summary>
            /// Vtable offset 4 is field slot 0, the slot AddEncounterGuid writes. Each later slot n
            /// is read at vtable offset 4 + 2n, up to 28 for slot 12.
            /// </summary>
            public string EncounterGuid
            {
                get
                {
                    // __offset returns 0 when the vtable has no entry for the field, which
                    // separates an omitted field from an empty one.
                    var o = __p.__offset(4);
                    // A present string is read through its stored offset from the table start; an
                    // absent one yields null rather than an empty string.
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }

            /// <summary>
            /// Returns the string's raw UTF-8 bytes as a segment of the buffer, or null when the
            /// field is absent, avoiding a string allocation.
            /// </summary>
            [UsedImplicitly]
            public ArraySegment<byte>? GetEncounterGuidBytes()
            {
                return __p.__vector_as_arraysegment(4);
            }

            /// <summary>
            /// Returns the same bytes copied into a new array.
            /// </summary>
            [UsedImplicitly]
            public byte[] GetEncounterGuidArray()
            {
                return __p.__vector_as_array<byte>(4);
            }

            /// <summary>
            /// The position is a struct stored inline in the table, so the view is assigned at the
            /// field's own position instead of following an indirect offset.
            /// </summary>
            public FixedPointy.FixVec2.FbFixVec2? WorldPosition
            {
                get
                {
                    var o = __p.__offset(6);
                    return o != 0
                        ? (FixedPointy.FixVec2.FbFixVec2?)(new FixedPointy.FixVec2.FbFixVec2()).__assign(o + __p.bb_pos, __p.bb)
                        : null;
                }
            }

            /// <summary>
            /// Both radii are inline Fix structs, in slots 2 and 3; null means the field was not
            /// written.
            /// </summary>
            public FixedPointy.Fix.FbFix? TriggerRadius
            {
                get
                {
                    var o = __p.__offset(8);
                    return o != 0
                        ? (FixedPointy.Fix.FbFix?)(new FixedPointy.Fix.FbFix()).__assign(o + __p.bb_pos, __p.bb)
                        : null;
                }
            }

            public FixedPointy.Fix.FbFix? FenceRadius
            {
                get
                {
                    var o = __p.__offset(10);
                    return o != 0
                        ? (FixedPointy.Fix.FbFix?)(new FixedPointy.Fix.FbFix()).__assign(o + __p.bb_pos, __p.bb)
                        : null;
                }
            }

            /// <summary>
            /// A missing field reads as 0, the same default that AddEnemyValueWinCondition leaves
            /// out of the buffer, so a stored 0 and an omitted field look the same.
            /// </summary>
            public int EnemyValueWinCondition
            {
                get
                {
                    var o = __p.__offset(12);
                    return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0;
                }
            }

            /// <summary>
            /// Each vector element is a 4-byte offset, so element j sits at the vector start plus
            /// j*4, and __indirect follows it to the wave table. No bounds check is made: j must be
            /// below EnemyWavesLength. When the vector is absent, every j gives null.
            /// </summary>
            public CombatEncounterEnemyWaveGenerated.FbCombatEncounterEnemyWaveGenerated? EnemyWaves(int j)
            {
                var o = __p.__offset(14);
                return o != 0
                    ? (CombatEncounterEnemyWaveGenerated.FbCombatEncounterEnemyWaveGenerated?)
                    (new CombatEncounterEnemyWaveGenerated.FbCombatEncounterEnemyWaveGenerated())
                    .__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb)
                    : null;
            }

            /// <summary>
            /// Number of elements in slot 5's vector, or 0 when that vector is absent.
            /// </summary>
            public int EnemyWavesLength
            {
                get
                {
                    var o = __p.__offset(14);
                    return o != 0 ? __p.__vector_len(o) : 0;
                }
            }

            /// <summary>
            /// Same layout as EnemyWaves, for the stage record update tables in slot 6; j must be
            /// below StageRecordUpdatesLength.
            /// </summary>
            public StageRecordUpdate.FbStageRecordUpdate? StageRecordUpdates(int j)
            {
                var o = __p.__offset(16);
                return o != 0
                    ? (StageRecordUpdate.FbStageRecordUpdate?)
                    (new StageRecordUpdate.FbStageRecordUpdate()).__assign(__p.__indirect(__p.__vector(o) + j * 4),
                        __p.bb)
                    : null;
            }

            public int StageRecordUpdatesLength
            {
                get
                {
                    var o = __p.__offset(16);
                    return o != 0 ? __p.__vector_len(o) : 0;
                }
            }

            /// <summary>
            /// A string vector stores one 4-byte offset per string, and __string follows the one at
            /// index j; j must be below PlayerRecordUpdatesLength.
            /// </summary>
            public string PlayerRecordUpdates(int j)
            {
                var o = __p.__offset(18);
                return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null;
            }

            public int PlayerRecordUpdatesLength
            {
                get
                {
                    var o = __p.__offset(18);
                    return o != 0 ? __p.__vector_len(o) : 0;
                }
            }

            /// <summary>
            /// Loss-only record ids in slot 8, read the same way as PlayerRecordUpdates.
            /// </summary>
            public string PlayerRecordUpdatesOnLoss(int j)
            {
                var o = __p.__offset(20);
                return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null;
            }

            public int PlayerRecordUpdatesOnLossLength
            {
                get
                {
                    var o = __p.__offset(20);
                    return o != 0 ? __p.__vector_len(o) : 0;
                }
            }

            /// <summary>
            /// Victory spawn ids in slot 9, read the same way as PlayerRecordUpdates.
            /// </summary>
            public string InteractablesToSpawnOnVictory(int j)
            {
                var o = __p.__offset(22);
                return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null;
            }

            public int InteractablesToSpawnOnVictoryLength
            {
                get
                {
                    var o = __p.__offset(22);
                    return o != 0 ? __p.__vector_len(o) : 0;
                }
            }

            /// <summary>
            /// String in slot 10; null when omitted.
            /// </summary>
            public string LootToSpawnOnVictory
            {
                get
                {
                    var o = __p.__offset(24);
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }


            [UsedImplicitly]
            public ArraySegment<byte>? GetLootToSpawnOnVictoryBytes()
            {
                return __p.__vector_as_arraysegment(24);
            }

            [UsedImplicitly]
            public byte[] GetLootToSpawnOnVictoryArray()
            {
                return __p.__vector_as_array<byte>(24);
            }

            /// <summary>
            /// String in slot 11; it and its byte accessors below follow the same rules as
            /// EncounterGuid.
            /// </summary>
            public string BlightDataGuid
            {
                get
                {
                    var o = __p.__offset(26);
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }

            [UsedImplicitly]
            public ArraySegment<byte>? GetBlightDataGuidBytes()
            {
                return __p.__vector_as_arraysegment(26);
            }

            [UsedImplicitly]
            public byte[] GetBlightDataGuidArray()
            {
                return __p.__vector_as_array<byte>(26);
            }

            /// <summary>
            /// Ring type stored as one byte in slot 12. An absent field reads as 0, which UnPackTo
            /// casts to the enum value 0.
            /// </summary>
            public byte CombatZoneRingType
            {
                get
                {
                    var o = __p.__offset(28);
                    return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0;
                }
            }

            /// <summary>
            /// Writes a complete table in one call. Every string and vector offset passed in must
            /// already be finished in the same builder, because nothing else may be created between
            /// StartTable and EndTable. The Fix and FixVec2 values are packed inside as inline
            /// structs. Arguments left at their defaults are 0, which leaves those fields out.
            /// </summary>
            public static Offset<WorldCommandAddCombatZone.FbWorldCommandAddCombatZone>
                CreateFbWorldCommandAddCombatZone(
                    FlatBufferBuilder builder, IFlatBufferContext context,
                    StringOffset encounterGuidOffset = default(StringOffset),
                    FixedPointy.FixVec2 worldPosition = default(FixedPointy.FixVec2),
                    FixedPointy.Fix triggerRadius = default(FixedPointy.Fix),
                    FixedPointy.Fix fenceRadius = default(FixedPointy.Fix), int enemyValueWinCondition = 0,
                    VectorOffset enemyWavesOffset = default(VectorOffset),
                    VectorOffset stageRecordUpdatesOffset = default(VectorOffset),
                    VectorOffset playerRecordUpdatesOffset = default(VectorOffset),
                    VectorOffset playerRecordUpdatesOnLossOffset = default(VectorOffset),
                    VectorOffset interactablesToSpawnOnVictoryOffset = default(VectorOffset),
                    StringOffset lootToSpawnOnVictoryOffset = default(StringOffset),
                    StringOffset blightDataGuidOffset = default(StringOffset), byte combatZoneRingType = 0)
            {
                // 13 slots, matching the slot indices 0 to 12 used by the Add methods.
                builder.StartTable(13);
                AddBlightDataGuid(builder, blightDataGuidOffset);
                AddLootToSpawnOnVictory(builder, lootToSpawnOnVictoryOffset);
                AddInteractablesToSpawnOnVictory(builder, interactablesToSpawnOnVictoryOffset);
                AddPlayerRecordUpdatesOnLoss(builder, playerRecordUpdatesOnLossOffset);
                AddPlayerRecordUpdates(builder, playerRecordUpdatesOffset);
                AddStageRecordUpdates(builder, stageRecordUpdatesOffset);
                AddEnemyWaves(builder, enemyWavesOffset);
                AddEnemyValueWinCondition(builder, enemyValueWinCondition);
                // Each struct is packed inside its own Add call, so it is written immediately
                // before its field is recorded; FlatBuffers requires a struct to be serialized
                // inline at exactly that point.
                AddFenceRadius(builder, FixedPointy.Fix.FbFix.Pack(builder, fenceRadius, context));
                AddTriggerRadius(builder, FixedPointy.Fix.FbFix.Pack(builder, triggerRadius, context));
                AddWorldPosition(builder, FixedPointy.FixVec2.FbFixVec2.Pack(builder, worldPosition, context));
                AddEncounterGuid(builder, encounterGuidOffset);
                AddCombatZoneRingType(builder, combatZoneRingType);
                // Closes the table and returns its offset, which the caller must still place in a
                // parent table or finish as the root.
                return EndFbWorldCommandAddCombatZone(builder);
            }

            /// <summary>
            /// Begins the manual writing path. After this call only the Add methods may be used
            /// until EndFbWorldCommandAddCombatZone, so strings and vectors must be built first.
            /// </summary>
            public static void StartFbWorldCommandAddCombatZone(FlatBufferBuilder builder)
            {
                builder.StartTable(13);
            }

            /// <summary>
            /// Offset 0 equals the default, so a default StringOffset leaves the field out and
            /// EncounterGuid then reads null.
            /// </summary>
            public static void AddEncounterGuid(FlatBufferBuilder builder, StringOffset encounterGuidOffset)
            {
                builder.AddOffset(0, encounterGuidOffset.Value, 0);
            }

            /// <summary>
            /// The offset must be the one FbFixVec2.Pack has just returned, with nothing written in
            /// between.
            /// </summary>
            public static void AddWorldPosition(FlatBufferBuilder builder, Offset<FixedPointy.FixVec2.FbFixVec2> worldPositionOffset)
            {
                builder.AddStruct(1, worldPositionOffset.Value, 0);
            }

            public static void AddTriggerRadius(FlatBufferBuilder builder, Offset<FixedPointy.Fix.FbFix> triggerRadiusOffset)
            {
                builder.AddStruct(2, triggerRadiusOffset.Value, 0);
            }

            public static void AddFenceRadius(FlatBufferBuilder builder, Offset<FixedPointy.Fix.FbFix> fenceRadiusOffset)
            {
                builder.AddStruct(3, fenceRadiusOffset.Value, 0);
            }

            public static void AddEnemyValueWinCondition(FlatBufferBuilder builder, int enemyValueWinCondition)
            {
                // Zero matches the default and is not written unless the builder forces defaults,
                // so the reader reports 0 either way.
                builder.AddInt(4, enemyValueWinCondition, 0);
            }

            public static void AddEnemyWaves(FlatBufferBuilder builder, VectorOffset enemyWavesOffset)
            {
                builder.AddOffset(5, enemyWavesOffset.Value, 0);
            }

            /// <summary>
            /// Builds a vector of table offsets; every wave table must be finished before the
            /// vector is started.
            /// </summary>
            public static VectorOffset
                CreateEnemyWavesVector(FlatBufferBuilder builder, IFlatBufferContext context,
                    Offset<CombatEncounterEnemyWaveGenerated.FbCombatEncounterEnemyWaveGenerated>[] data)
            {
                // Element size 4 and alignment 4 fit 4-byte offsets.
                builder.StartVector(4, data.Length, 4);
                // The builder writes back to front, so adding from the last element first leaves
                // data[0] at index 0 of the finished vector.
                for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value);
                return builder.EndVector();
            }

            /// <summary>
            /// Writes the whole offset array with a single Add call instead of the reversed
            /// per-element loop.
            /// </summary>
            public static VectorOffset CreateEnemyWavesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context,
                Offset<CombatEncounterEnemyWaveGenerated.FbCombatEncounterEnemyWaveGenerated>[] data)
            {
                builder.StartVector(4, data.Length, 4);
                builder.Add(data);
                return builder.EndVector();
            }

            /// <summary>
            /// For callers building the vector by hand: they must add numElems offsets, last
            /// element first, and then call EndVector themselves.
            /// </summary>
            public static void StartEnemyWavesVector(FlatBufferBuilder builder, int numElems)
            {
                builder.StartVector(4, numElems, 4);
            }

            /// <summary>
            /// Slot 6; a default VectorOffset omits the field, which makes StageRecordUpdatesLength
            /// 0.
            /// </summary>
            public static void AddStageRecordUpdates(FlatBufferBuilder builder, VectorOffset stageRecordUpdatesOffset)
            {
                builder.AddOffset(6, stageRecordUpdatesOffset.Value, 0);
            }

            /// <summary>
            /// Same pattern as CreateEnemyWavesVector, for stage record update tables.
            /// </summary>
            public static VectorOffset
                CreateStageRecordUpdatesVector(FlatBufferBuilder builder, IFlatBufferContext context,
                    Offset<StageRecordUpdate.FbStageRecordUpdate>[] data)
            {
                builder.StartVector(4, data.Length, 4);
                for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value);
                return builder.EndVector();
            }

            public static VectorOffset CreateStageRecordUpdatesVectorBlock(FlatBufferBuilder builder,
                IFlatBufferContext context, Offset<StageRecordUpdate.FbStageRecordUpdate>[] data)
            {
                builder.StartVector(4, data.Length, 4);
                builder.Add(data);
                return builder.EndVector();
            }

            public static void StartStageRecordUpdatesVector(FlatBufferBuilder builder, int numElems)
            {
                builder.StartVector(4, numElems, 4);
            }

            /// <summary>
            /// Slot 7 holds a vector of string offsets.
            /// </summary>
            public static void AddPlayerRecordUpdates(FlatBufferBuilder builder, VectorOffset playerRecordUpdatesOffset)
            {
                builder.AddOffset(7, playerRecordUpdatesOffset.Value, 0);
            }

            /// <summary>
            /// Strings must be created with CreateString before this vector starts; they are added
            /// in reverse for the same reason as in the wave vector.
            /// </summary>
            public static VectorOffset
                CreatePlayerRecordUpdatesVector(FlatBufferBuilder builder, IFlatBufferContext context,
                    StringOffset[] data)
            {
                builder.StartVector(4, data.Length, 4);
                for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value);
                return builder.EndVector();
            }

            public static VectorOffset CreatePlayerRecordUpdatesVectorBlock(FlatBufferBuilder builder,
                IFlatBufferContext context, StringOffset[] data)
            {
                builder.StartVector(4, data.Length, 4);
                builder.Add(data);
                return builder.EndVector();
            }

            public static void StartPlayerRecordUpdatesVector(FlatBufferBuilder builder, int numElems)
            {
                builder.StartVector(4, numElems, 4);
            }

            /// <summary>
            /// Slot 8; a default offset omits it.
            /// </summary>
            public static void AddPlayerRecordUpdatesOnLoss(FlatBufferBuilder builder,
                VectorOffset playerRecordUpdatesOnLossOffset)
            {
                builder.AddOffset(8, playerRecordUpdatesOnLossOffset.Value, 0);
            }

            public static VectorOffset
                CreatePlayerRecordUpdatesOnLossVector(FlatBufferBuilder builder, IFlatBufferContext context,
                    StringOffset[] data)
            {
                builder.StartVector(4, data.Length, 4);
                for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value);
                return builder.EndVector();
            }

            public static VectorOffset CreatePlayerRecordUpdatesOnLossVectorBlock(FlatBufferBuilder builder,
                IFlatBufferContext context, StringOffset[] data)
            {
                builder.StartVector(4, data.Length, 4);
                builder.Add(data);
                return builder.EndVector();
            }

            public static void StartPlayerRecordUpdatesOnLossVector(FlatBufferBuilder builder, int numElems)
            {
                builder.StartVector(4, numElems, 4);
            }

            /// <summary>
            /// Slot 9; a default offset omits it.
            /// </summary>
            public static void AddInteractablesToSpawnOnVictory(FlatBufferBuilder builder,
                VectorOffset interactablesToSpawnOnVictoryOffset)
            {
                builder.AddOffset(9, interactablesToSpawnOnVictoryOffset.Value, 0);
            }

            public static VectorOffset
                CreateInteractablesToSpawnOnVictoryVector(FlatBufferBuilder builder, IFlatBufferContext context,
                    StringOffset[] data)
            {
                builder.StartVector(4, data.Length, 4);
                for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value);
                return builder.EndVector();
            }

            public static VectorOffset CreateInteractablesToSpawnOnVictoryVectorBlock(FlatBufferBuilder builder,
                IFlatBufferContext context, StringOffset[] data)
            {
                builder.StartVector(4, data.Length, 4);
                builder.Add(data);
                return builder.EndVector();
            }

            public static void StartInteractablesToSpawnOnVictoryVector(FlatBufferBuilder builder, int numElems)
            {
                builder.StartVector(4, numElems, 4);
            }

            /// <summary>
            /// This slot 10 and slot 11 below take string offsets; a default offset leaves the
            /// field out.
            /// </summary>
            public static void AddLootToSpawnOnVictory(FlatBufferBuilder builder, StringOffset lootToSpawnOnVictoryOffset)
            {
                builder.AddOffset(10, lootToSpawnOnVictoryOffset.Value, 0);
            }

            public static void AddBlightDataGuid(FlatBufferBuilder builder, StringOffset blightDataGuidOffset)
            {
                builder.AddOffset(11, blightDataGuidOffset.Value, 0);
            }

            /// <summary>
            /// Slot 12; 0 is the default and is left out.
            /// </summary>
            public static void AddCombatZoneRingType(FlatBufferBuilder builder, byte combatZoneRingType)
            {
                builder.AddByte(12, combatZoneRingType, 0);
            }

            public static Offset<WorldCommandAddCombatZone.FbWorldCommandAddCombatZone> EndFbWorldCommandAddCombatZone(
                FlatBufferBuilder builder)
            {
                // Finishing the table writes its vtable. This call must pair with
                // StartFbWorldCommandAddCombatZone or with the StartTable inside
                // CreateFbWorldCommandAddCombatZone.
                int o = builder.EndTable();
                return new Offset<WorldCommandAddCombatZone.FbWorldCommandAddCombatZone>(o);
            }

            /// <summary>
            /// Creates a command with the parameterless constructor, which skips the positivity
            /// checks, and fills it from this view.
            /// </summary>
            public WorldCommandAddCombatZone UnPack()
            {
                var _o = new WorldCommandAddCombatZone();
                return UnPackTo(_o);
            }

            /// <summary>
            /// Overwrites every field of _o, replacing its lists as well, so nothing from _o's
            /// earlier contents remains; returns the same instance.
            /// </summary>
            public WorldCommandAddCombatZone UnPackTo(WorldCommandAddCombatZone _o)
            {
                _o.encounterGuid = this.EncounterGuid;
                // Absent structs become zero values, new FixVec2() and new Fix(), rather than
                // staying unset.
                _o.worldPosition = this.WorldPosition == null ? new FixVec2() : this.WorldPosition.Value.UnPack();
                _o.triggerRadius = this.TriggerRadius == null ? new Fix() : this.TriggerRadius.Value.UnPack();
                _o.fenceRadius = this.FenceRadius == null ? new Fix() : this.FenceRadius.Value.UnPack();
                _o.enemyValueWinCondition = this.EnemyValueWinCondition;
                // Each list is built fresh, so a missing vector gives an empty list, not null. A
                // command packed with null lists therefore unpacks with empty ones.
                _o.enemyWaves = new List<CombatEncounterEnemyWaveGenerated>();
                // Each element view is fetched twice, once for the null test and once to unpack
                // it.
                for (var _j = 0; _j < this.EnemyWavesLength; ++_j)
                    _o.enemyWaves.Add(this.EnemyWaves(_j) == null
                        ? null
                        : this.EnemyWaves(_j).Value.UnPack());
                _o.stageRecordUpdates = new List<StageRecordUpdate>();
                for (var _j = 0; _j < this.StageRecordUpdatesLength; ++_j)
                    _o.stageRecordUpdates.Add(this.StageRecordUpdates(_j) == null
                        ? null
                        : this.StageRecordUpdates(_j).Value.UnPack());
                // String elements are added exactly as read, with no filtering.
                _o.playerRecordUpdates = new List<string>();
                for (var _j = 0; _j < this.PlayerRecordUpdatesLength; ++_j)
                    _o.playerRecordUpdates.Add(this.PlayerRecordUpdates(_j));
                _o.playerRecordUpdatesOnLoss = new List<string>();
                for (var _j = 0; _j < this.PlayerRecordUpdatesOnLossLength; ++_j)
                    _o.playerRecordUpdatesOnLoss.Add(this.PlayerRecordUpdatesOnLoss(_j));
                _o.interactablesToSpawnOnVictory = new List<string>();
                for (var _j = 0; _j < this.InteractablesToSpawnOnVictoryLength; ++_j)
                    _o.interactablesToSpawnOnVictory.Add(this.InteractablesToSpawnOnVictory(_j));
                // Omitted strings come back as null, not the string.Empty the fields start with.
                _o.lootToSpawnOnVictory = this.LootToSpawnOnVictory;
                _o.blightDataGuid = this.BlightDataGuid;
                // The byte is cast straight to the enum without a range check.
                _o.combatZoneRingType = (CombatZoneRingType)this.CombatZoneRingType;
                return _o;
            }

            /// <summary>
            /// Converts a command into a finished table in this builder, in two phases: first all
            /// strings and vectors, then the table itself through
            /// CreateFbWorldCommandAddCombatZone.
            /// </summary>
            public static Offset<WorldCommandAddCombatZone.FbWorldCommandAddCombatZone> Pack(FlatBufferBuilder builder,
                WorldCommandAddCombatZone _o, IFlatBufferContext context)
            {
                // A null command yields offset 0, which a parent table treats as an omitted field.
                if (_o == null) return default(Offset<WorldCommandAddCombatZone.FbWorldCommandAddCombatZone>);
                // A null string produces a default offset, so its field is left out. An empty
                // string is still written and reads back as an empty string.
                var _encounterGuid = _o.encounterGuid == null ? default(StringOffset) : builder.CreateString(_o.encounterGuid);
                var _enemyWaves = default(VectorOffset);
                if (_o.enemyWaves != null)
                {
                    // Wave tables are packed first into an offset array, in list order, and only
                    // then gathered into a vector, since a nested table cannot be built while a
                    // vector is open.
                    var __enemyWaves = new Offset<CombatEncounterEnemyWaveGenerated.FbCombatEncounterEnemyWaveGenerated>[_o.enemyWaves.Count];
                    for (var _j = 0; _j < __enemyWaves.Length; ++_j)
                    {
                        __enemyWaves[_j] = CombatEncounterEnemyWaveGenerated.FbCombatEncounterEnemyWaveGenerated.Pack(builder, _o.enemyWaves[_j], context);
                    }
                    _enemyWaves = CreateEnemyWavesVector(builder, context, __enemyWaves);
                }
                var _stageRecordUpdates = default(VectorOffset);
                if (_o.stageRecordUpdates != null)
                {
                    var __stageRecordUpdates = new Offset<StageRecordUpdate.FbStageRecordUpdate>[_o.stageRecordUpdates.Count];
                    for (var _j = 0; _j < __stageRecordUpdates.Length; ++_j)
                    {
                        __stageRecordUpdates[_j] = StageRecordUpdate.FbStageRecordUpdate.Pack(builder, _o.stageRecordUpdates[_j], context);
                    }
                    _stageRecordUpdates = CreateStageRecordUpdatesVector(builder, context, __stageRecordUpdates);
                }
                var _playerRecordUpdates = default(VectorOffset);
                if (_o.playerRecordUpdates != null)
                {
                    var __playerRecordUpdates = new StringOffset[_o.playerRecordUpdates.Count];
                    for (var _j = 0; _j < __playerRecordUpdates.Length; ++_j)
                    {
                        // Each string is created before its vector starts, for the same reason.
                        __playerRecordUpdates[_j] = builder.CreateString(_o.playerRecordUpdates[_j]);
                    }
                    _playerRecordUpdates = CreatePlayerRecordUpdatesVector(builder, context, __playerRecordUpdates);
                }
                var _playerRecordUpdatesOnLoss = default(VectorOffset);
                if (_o.playerRecordUpdatesOnLoss != null)
                {
                    var __playerRecordUpdatesOnLoss = new StringOffset[_o.playerRecordUpdatesOnLoss.Count];
                    for (var _j = 0; _j < __playerRecordUpdatesOnLoss.Length; ++_j)
                    {
                        __playerRecordUpdatesOnLoss[_j] = builder.CreateString(_o.playerRecordUpdatesOnLoss[_j]);
                    }
                    _playerRecordUpdatesOnLoss = CreatePlayerRecordUpdatesOnLossVector(builder, context, __playerRecordUpdatesOnLoss);
                }
                var _interactablesToSpawnOnVictory = default(VectorOffset);
                if (_o.interactablesToSpawnOnVictory != null)
                {
                    var __interactablesToSpawnOnVictory = new StringOffset[_o.interactablesToSpawnOnVictory.Count];
                    for (var _j = 0; _j < __interactablesToSpawnOnVictory.Length; ++_j)
                    {
                        __interactablesToSpawnOnVictory[_j] = builder.CreateString(_o.interactablesToSpawnOnVictory[_j]);
                    }
                    _interactablesToSpawnOnVictory = CreateInteractablesToSpawnOnVictoryVector(builder, context, __interactablesToSpawnOnVictory);
                }
                // These two strings are also created before the table starts, completing the first
                // phase.
                var _lootToSpawnOnVictory = _o.lootToSpawnOnVictory == null ? default(StringOffset) : builder.CreateString(_o.lootToSpawnOnVictory);
                var _blightDataGuid = _o.blightDataGuid == null ? default(StringOffset) : builder.CreateString(_o.blightDataGuid);
                // With every offset ready, the table is written. The position and radii are passed
                // as values and packed inline inside the builder call, and the ring type is
                // narrowed to a byte.
                return CreateFbWorldCommandAddCombatZone(
                    builder,
                    context,
                    _encounterGuid,
                    _o.worldPosition,
                    _o.triggerRadius,
                    _o.fenceRadius,
                    _o.enemyValueWinCondition,
                    _enemyWaves,
                    _stageRecordUpdates,
                    _playerRecordUpdates,
                    _playerRecordUpdatesOnLoss,
                    _interactablesToSpawnOnVictory,
                    _lootToSpawnOnVictory,
                    _blightDataGuid,
                    (byte) _o.combatZoneRingType);
            }
        }
    }
}
