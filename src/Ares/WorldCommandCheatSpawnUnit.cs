/*
 * Defines a cheat world command that spawns one unit at a fixed-point position and rotation for a
 * given team, from a unit asset named by GUID. The command stores its spawn options in thirteen
 * private fields. Resolve passes most of them to SpawnUnitHelper.SpawnUnit along with the engine,
 * state, asset library and change set. CopyTo and GetVerifyHash each visit all thirteen fields,
 * and so do Pack and UnPackTo in the nested FlatBuffers struct. A field added to the class must
 * therefore be added to all four places, or copies, hashes and buffers will drift apart.
 */
using System;
using FixedPointy;
using FlatBuffers;
using LansaLix;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;
using LansaLix.Ares.SharedSOs.WorldGen;

namespace LansaLix.Ares {
    public class WorldCommandCheatSpawnUnit : WorldCommand, IVerifyHash, ICopyTo<WorldCommandCheatSpawnUnit> {
        private FixVec2 worldPositionOrigin = FixVec2.Zero;
        private FixVec2 worldPosition = FixVec2.Zero;
        private Fix rotation = Fix.Zero;
        private Team team = Team.Friendly;

        private bool objective = false;
        private string scriptableObjectGuid = "";
        private bool isSpawningInBattle = false;

        /// <summary>
        /// Has no field initializer; the full constructor substitutes GeneralEnemy when given null,
        /// while the parameterless constructor leaves the enum's default value.
        /// </summary>
        private CombatEncounterEnemyScalingModel scalingModel;
        /// <summary>
        /// The full constructor maps a null argument to -1; the parameterless constructor leaves 0.
        /// </summary>
        private int chunkLayerOfUnit;

        private int groupSuffixIndex = -1;
        private bool prespawn = false;
        private bool isInitialWave = false;
        private bool findValidSpawnPosition = false;

        public WorldCommandCheatSpawnUnit() {
        }

        /// <summary>
        /// The isInitialWave parameter defaults to true, while the field and the FlatBuffers
        /// default are false, so the value depends on which path built the command.
        /// </summary>
        public WorldCommandCheatSpawnUnit(
            FixVec2 worldPositionOrigin,
            FixVec2 worldPosition,
            Fix rotation,
            Team team,
            bool objective,
            string scriptableObjectGuid,
            bool isSpawningInBattle,
            CombatEncounterEnemyScalingModel? scalingModel = null,
            int? chunkLayerOfUnit = null,
            int groupSuffixIndex = -1,
            bool isInitialWave = true,
            bool prespawn = false,
            bool findValidSpawnPosition = false
        ) {
            // The asserts flag Team.None and a GUID that is null, empty or only whitespace; the
            // fields are assigned after both checks.
            Log.Assert(LogGroups.Gameplay, team != Team.None, "Expected team to be valid");
            Log.Assert(LogGroups.Gameplay, !String.IsNullOrWhiteSpace(scriptableObjectGuid),
                "Expected scriptableObjectGuid to be valid");

            this.worldPositionOrigin = worldPositionOrigin;
            this.worldPosition = worldPosition;
            this.rotation = rotation;
            this.team = team;
            this.objective = objective;
            this.scriptableObjectGuid = scriptableObjectGuid;
            this.isSpawningInBattle = isSpawningInBattle;
            // Example: calling with scalingModel and chunkLayerOfUnit left null stores
            // GeneralEnemy and -1.
            this.scalingModel = scalingModel ?? CombatEncounterEnemyScalingModel.GeneralEnemy;
            this.chunkLayerOfUnit = chunkLayerOfUnit ?? -1;
            this.groupSuffixIndex = groupSuffixIndex;
            this.prespawn = prespawn;
            this.isInitialWave = isInitialWave;
            this.findValidSpawnPosition = findValidSpawnPosition;
        }

        /// <summary>
        /// Copies each of the thirteen fields into the given instance and returns it, so the caller
        /// can reuse an existing object instead of allocating a new one.
        /// </summary>
        public WorldCommandCheatSpawnUnit CopyTo(WorldCommandCheatSpawnUnit copyTo) {
            copyTo.worldPositionOrigin = worldPositionOrigin;
            copyTo.worldPosition = worldPosition;
            copyTo.rotation = rotation;
            copyTo.team = team;
            copyTo.objective = objective;
            copyTo.scriptableObjectGuid = scriptableObjectGuid;
            copyTo.isSpawningInBattle = isSpawningInBattle;
            copyTo.scalingModel = scalingModel;
            copyTo.chunkLayerOfUnit = chunkLayerOfUnit;
            copyTo.groupSuffixIndex = groupSuffixIndex;
            copyTo.prespawn = prespawn;
            copyTo.isInitialWave = isInitialWave;
            copyTo.findValidSpawnPosition = findValidSpawnPosition;

            return copyTo;
        }

        /// <summary>
        /// Feeds every field into the hash in a fixed order, with bools as 1 or 0 and enums as
        /// their int values. Reordering these calls changes the resulting hash even for identical
        /// commands.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash) {
            hash.Advance(worldPositionOrigin);
            hash.Advance(worldPosition);
            hash.Advance(rotation);
            hash.Advance((int) team);
            hash.Advance(objective ? 1 : 0);
            hash.Advance(scriptableObjectGuid);
            hash.Advance(isSpawningInBattle ? 1 : 0);
            hash.Advance((int) scalingModel);
            hash.Advance(chunkLayerOfUnit);
            hash.Advance(groupSuffixIndex);
            hash.Advance(prespawn ? 1 : 0);
            hash.Advance(isInitialWave ? 1 : 0);
            hash.Advance(findValidSpawnPosition ? 1 : 0);
            
            return hash.hash;
        }

        public override FbWorldCommandType GetFbType() {
            return FbWorldCommandType.FbWorldCommandCheatSpawnUnit;
        }

        /// <summary>
        /// Both overrides return true, so a client may send this command and it is treated as a
        /// cheat coming from a client.
        /// </summary>
        public override bool CanBeSentFromClient() {
            return true;
        }

        public override bool IsCheatFromClient() {
            return true;
        }

        /// <summary>
        /// Fields go to SpawnUnitHelper.SpawnUnit in its parameter order, and isSpawningInBattle is
        /// passed for two separate parameters; objective is not among the arguments.
        /// </summary>
        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
            SpawnUnitHelper.SpawnUnit(worldPositionOrigin, worldPosition, rotation, team, scriptableObjectGuid, isSpawningInBattle, scalingModel, chunkLayerOfUnit, groupSuffixIndex, isInitialWave, prespawn, findValidSpawnPosition, isSpawningInBattle, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// A read-only view over a table inside a ByteBuffer; __p holds the buffer and the table's
        /// start position, and each property reads one field slot from there.
        /// </summary>
        public struct FbWorldCommandCheatSpawnUnit : IFlatbufferObject {
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
  public static WorldCommandCheatSpawnUnit.FbWorldCommandCheatSpawnUnit GetRootAsFbWorldCommandCheatSpawnUnit(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatSpawnUnit(_bb, new WorldCommandCheatSpawnUnit.FbWorldCommandCheatSpawnUnit()); }
  public static WorldCommandCheatSpawnUnit.FbWorldCommandCheatSpawnUnit GetRootAsFbWorldCommandCheatSpawnUnit(ByteBuffer _bb, WorldCommandCheatSpawnUnit.FbWorldCommandCheatSpawnUnit obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
  public WorldCommandCheatSpawnUnit.FbWorldCommandCheatSpawnUnit __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Field slot n sits at vtable offset 4 + 2n; for example, Team is slot 3, so it is read at
  /// offset 10. Struct fields that were never written read as null.
  /// </summary>
  public FixedPointy.FixVec2.FbFixVec2? WorldPositionOrigin { get { int o = __p.__offset(4); return o != 0 ? (FixedPointy.FixVec2.FbFixVec2?)(new FixedPointy.FixVec2.FbFixVec2()).__assign(o + __p.bb_pos, __p.bb) : null; } }
  public FixedPointy.FixVec2.FbFixVec2? WorldPosition { get { int o = __p.__offset(6); return o != 0 ? (FixedPointy.FixVec2.FbFixVec2?)(new FixedPointy.FixVec2.FbFixVec2()).__assign(o + __p.bb_pos, __p.bb) : null; } }
  public FixedPointy.Fix.FbFix? Rotation { get { int o = __p.__offset(8); return o != 0 ? (FixedPointy.Fix.FbFix?)(new FixedPointy.Fix.FbFix()).__assign(o + __p.bb_pos, __p.bb) : null; } }
  /// <summary>
  /// Team and ScalingModel are stored as single bytes; a missing field reads as 0.
  /// </summary>
  public byte Team { get { int o = __p.__offset(10); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
  public bool Objective { get { int o = __p.__offset(12); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
  public string ScriptableObjectGuid { get { int o = __p.__offset(14); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  public ArraySegment<byte>? GetScriptableObjectGuidBytes() { return __p.__vector_as_arraysegment(14); }
  public byte[] GetScriptableObjectGuidArray() { return __p.__vector_as_array<byte>(14); }
  public bool IsSpawningInBattle { get { int o = __p.__offset(16); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
  public byte ScalingModel { get { int o = __p.__offset(18); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
  /// <summary>
  /// A missing int reads as 0, so a command whose chunkLayerOfUnit was 0 comes back as 0, and -1
  /// survives only because it differs from the default and is therefore written.
  /// </summary>
  public int ChunkLayerOfUnit { get { int o = __p.__offset(20); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
  public int GroupSuffixIndex { get { int o = __p.__offset(22); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
  public bool Prespawn { get { int o = __p.__offset(24); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
  public bool IsInitialWave { get { int o = __p.__offset(26); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
  public bool FindValidSpawnPosition { get { int o = __p.__offset(28); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }

  /// <summary>
  /// Fields are added in size order, with ints, the string offset and structs before bytes and
  /// bools, which keeps alignment padding small. The order in which fields are added does not
  /// change how they are read, since each is found through its vtable slot.
  /// </summary>
  public static Offset<LansaLix.Ares.WorldCommandCheatSpawnUnit.FbWorldCommandCheatSpawnUnit> CreateFbWorldCommandCheatSpawnUnit(FlatBufferBuilder builder,
      IFlatBufferContext context,
      FixedPointy.FixVec2 worldPositionOrigin = default(FixedPointy.FixVec2),
      FixedPointy.FixVec2 worldPosition = default(FixedPointy.FixVec2),
      FixedPointy.Fix rotation = default(FixedPointy.Fix),
      byte team = 0,
      bool objective = false,
      StringOffset scriptableObjectGuidOffset = default(StringOffset),
      bool isSpawningInBattle = false,
      byte scalingModel = 0,
      int chunkLayerOfUnit = 0,
      int groupSuffixIndex = 0,
      bool prespawn = false,
      bool isInitialWave = false,
      bool findValidSpawnPosition = false) {
    // The 13 must match the highest slot index plus one; the Add methods below write slots 0 to
    // 12.
    builder.StartTable(13);
    LansaLix.Ares.WorldCommandCheatSpawnUnit.FbWorldCommandCheatSpawnUnit.AddGroupSuffixIndex(builder, groupSuffixIndex);
    LansaLix.Ares.WorldCommandCheatSpawnUnit.FbWorldCommandCheatSpawnUnit.AddChunkLayerOfUnit(builder, chunkLayerOfUnit);
    LansaLix.Ares.WorldCommandCheatSpawnUnit.FbWorldCommandCheatSpawnUnit.AddScriptableObjectGuid(builder, scriptableObjectGuidOffset);
    LansaLix.Ares.WorldCommandCheatSpawnUnit.FbWorldCommandCheatSpawnUnit.AddRotation(builder, FixedPointy.Fix.FbFix.Pack(builder, rotation, context));
    LansaLix.Ares.WorldCommandCheatSpawnUnit.FbWorldCommandCheatSpawnUnit.AddWorldPosition(builder, FixedPointy.FixVec2.FbFixVec2.Pack(builder, worldPosition, context));
    LansaLix.Ares.WorldCommandCheatSpawnUnit.FbWorldCommandCheatSpawnUnit.AddWorldPositionOrigin(builder, FixedPointy.FixVec2.FbFixVec2.Pack(builder, worldPositionOrigin, context));
    LansaLix.Ares.WorldCommandCheatSpawnUnit.FbWorldCommandCheatSpawnUnit.AddFindValidSpawnPosition(builder, findValidSpawnPosition);
    LansaLix.Ares.WorldCommandCheatSpawnUnit.FbWorldCommandCheatSpawnUnit.AddIsInitialWave(builder, isInitialWave);
    LansaLix.Ares.WorldCommandCheatSpawnUnit.FbWorldCommandCheatSpawnUnit.AddPrespawn(builder, prespawn);
    LansaLix.Ares.WorldCommandCheatSpawnUnit.FbWorldCommandCheatSpawnUnit.AddScalingModel(builder, scalingModel);
    LansaLix.Ares.WorldCommandCheatSpawnUnit.FbWorldCommandCheatSpawnUnit.AddIsSpawningInBattle(builder, isSpawningInBattle);
    LansaLix.Ares.WorldCommandCheatSpawnUnit.FbWorldCommandCheatSpawnUnit.AddObjective(builder, objective);
    LansaLix.Ares.WorldCommandCheatSpawnUnit.FbWorldCommandCheatSpawnUnit.AddTeam(builder, team);
    return LansaLix.Ares.WorldCommandCheatSpawnUnit.FbWorldCommandCheatSpawnUnit.EndFbWorldCommandCheatSpawnUnit(builder);
  }

  public static void StartFbWorldCommandCheatSpawnUnit(FlatBufferBuilder builder) { builder.StartTable(13); }
  /// <summary>
  /// The struct is written inline in the table; AddStruct records its position in slot 0 of the
  /// vtable.
  /// </summary>
  public static void AddWorldPositionOrigin(FlatBufferBuilder builder, Offset<FixedPointy.FixVec2.FbFixVec2> worldPositionOriginOffset) { builder.AddStruct(0, worldPositionOriginOffset.Value, 0); }
  public static void AddWorldPosition(FlatBufferBuilder builder, Offset<FixedPointy.FixVec2.FbFixVec2> worldPositionOffset) { builder.AddStruct(1, worldPositionOffset.Value, 0); }
  public static void AddRotation(FlatBufferBuilder builder, Offset<FixedPointy.Fix.FbFix> rotationOffset) { builder.AddStruct(2, rotationOffset.Value, 0); }
  public static void AddTeam(FlatBufferBuilder builder, byte team) { builder.AddByte(3, team, 0); }
  public static void AddObjective(FlatBufferBuilder builder, bool objective) { builder.AddBool(4, objective, false); }
  public static void AddScriptableObjectGuid(FlatBufferBuilder builder, StringOffset scriptableObjectGuidOffset) { builder.AddOffset(5, scriptableObjectGuidOffset.Value, 0); }
  public static void AddIsSpawningInBattle(FlatBufferBuilder builder, bool isSpawningInBattle) { builder.AddBool(6, isSpawningInBattle, false); }
  public static void AddScalingModel(FlatBufferBuilder builder, byte scalingModel) { builder.AddByte(7, scalingModel, 0); }
  /// <summary>
  /// The builder skips a value equal to the given default of 0, so the slot is left empty and the
  /// reader returns 0 from its fallback.
  /// </summary>
  public static void AddChunkLayerOfUnit(FlatBufferBuilder builder, int chunkLayerOfUnit) { builder.AddInt(8, chunkLayerOfUnit, 0); }
  public static void AddGroupSuffixIndex(FlatBufferBuilder builder, int groupSuffixIndex) { builder.AddInt(9, groupSuffixIndex, 0); }
  public static void AddPrespawn(FlatBufferBuilder builder, bool prespawn) { builder.AddBool(10, prespawn, false); }
  public static void AddIsInitialWave(FlatBufferBuilder builder, bool isInitialWave) { builder.AddBool(11, isInitialWave, false); }
  public static void AddFindValidSpawnPosition(FlatBufferBuilder builder, bool findValidSpawnPosition) { builder.AddBool(12, findValidSpawnPosition, false); }
  public static Offset<WorldCommandCheatSpawnUnit.FbWorldCommandCheatSpawnUnit> EndFbWorldCommandCheatSpawnUnit(FlatBufferBuilder builder) {
    int o = builder.EndTable();
    return new Offset<WorldCommandCheatSpawnUnit.FbWorldCommandCheatSpawnUnit>(o);
  }
  public WorldCommandCheatSpawnUnit UnPack() {
    var _o = new WorldCommandCheatSpawnUnit();
    return this.UnPackTo(_o);
  }
  public WorldCommandCheatSpawnUnit UnPackTo(WorldCommandCheatSpawnUnit _o) {
    // Struct fields that are absent become default-constructed FixVec2 or Fix values rather than
    // FixVec2.Zero or Fix.Zero.
    _o.worldPositionOrigin = this.WorldPositionOrigin.HasValue ? this.WorldPositionOrigin.Value.UnPack() : new FixedPointy.FixVec2();
    _o.worldPosition = this.WorldPosition.HasValue ? this.WorldPosition.Value.UnPack() : new FixedPointy.FixVec2();
    _o.rotation = this.Rotation.HasValue ? this.Rotation.Value.UnPack() : new FixedPointy.Fix();
    // The byte is cast straight back to the enum, so team 0 and scaling model 0 come back as
    // whichever enum members have the value 0.
    _o.team = (LansaLix.Ares.Team)this.Team;
    _o.objective = this.Objective;
    _o.scriptableObjectGuid = this.ScriptableObjectGuid;
    _o.isSpawningInBattle = this.IsSpawningInBattle;
    _o.scalingModel = (LansaLix.Ares.SharedSOs.WorldGen.CombatEncounterEnemyScalingModel)this.ScalingModel;
    _o.chunkLayerOfUnit = this.ChunkLayerOfUnit;
    _o.groupSuffixIndex = this.GroupSuffixIndex;
    _o.prespawn = this.Prespawn;
    _o.isInitialWave = this.IsInitialWave;
    _o.findValidSpawnPosition = this.FindValidSpawnPosition;
    return _o;
  }

  /// <summary>
  /// A null command yields the default offset of 0, which a parent table will treat as an absent
  /// field.
  /// </summary>
  public static Offset<LansaLix.Ares.WorldCommandCheatSpawnUnit.FbWorldCommandCheatSpawnUnit> Pack(FlatBufferBuilder builder, WorldCommandCheatSpawnUnit _o, IFlatBufferContext context) {
    if (_o == null) return default(Offset<LansaLix.Ares.WorldCommandCheatSpawnUnit.FbWorldCommandCheatSpawnUnit>);
    // The string is created before CreateFbWorldCommandCheatSpawnUnit opens the table, because the
    // builder cannot create a string inside an open table; a null GUID gives offset 0 and leaves
    // slot 5 empty.
    var _scriptableObjectGuid = _o.scriptableObjectGuid == null ? default(StringOffset) : builder.CreateString(_o.scriptableObjectGuid);
    return CreateFbWorldCommandCheatSpawnUnit(builder, context, _o.worldPositionOrigin,
      _o.worldPosition,
      _o.rotation,
      (byte)_o.team,
      _o.objective,
      _scriptableObjectGuid,
      _o.isSpawningInBattle,
      (byte)_o.scalingModel,
      _o.chunkLayerOfUnit,
      _o.groupSuffixIndex,
      _o.prespawn,
      _o.isInitialWave,
      _o.findValidSpawnPosition);
  }
};
    }
}
