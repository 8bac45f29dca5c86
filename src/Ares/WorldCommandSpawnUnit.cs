/*
 * Defines a world command that spawns one unit (or substitutes for it) at a fixed-point position
 * for a team. It also defines the FlatBuffers table that carries the command in binary form. Pack
 * writes the fourteen fields into a builder, and UnPack or UnPackTo reads them back into an
 * instance. CopyTo and GetVerifyHash cover the same fourteen fields, so adding a field means
 * updating the constructor, CopyTo, the hash, the table slots, Pack and UnPackTo together. Resolve
 * picks one of two SpawnUnitHelper entry points, depending only on allowSubstitutions.
 */
using System;
using FixedPointy;
using FlatBuffers;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{

/// <summary>
/// A spawn command that the engine resolves against the world state, copies into an existing
/// instance, and hashes for verification.
/// </summary>
public class WorldCommandSpawnUnit : WorldCommand, IVerifyHash, ICopyTo<WorldCommandSpawnUnit>
{
    private bool objective;
    private bool isSpawningInBattle;
    private bool allowSubstitutions;
    private CombatEncounterEnemyScalingModel scalingModel;
    /// <summary>
    /// Set to -1 by the main constructor when no layer is given; UnPackTo reads 0 when the slot is
    /// absent from the buffer.
    /// </summary>
    private int chunkLayerOfUnit;
    private bool prespawn;
    private bool isInitialWave;
    private bool findValidSpawnPosition;
    private FixVec2 worldPositionOrigin = FixVec2.Zero;
    private FixVec2 worldPosition = FixVec2.Zero;
    private Fix rotation = Fix.Zero;
    private Team team = Team.Friendly;
    /// <summary>
    /// Starts as an empty string, but UnPackTo can set it to null when the buffer has no string
    /// slot.
    /// </summary>
    private string scriptableObjectGuid = "";
    /// <summary>
    /// -1 unless a suffix index is passed; the value is stored and forwarded to the spawn helper
    /// unchanged.
    /// </summary>
    private int groupSuffixIndex = -1;

    /// <summary>
    /// Leaves every field at its initializer so UnPack can fill a blank instance.
    /// </summary>
    public WorldCommandSpawnUnit()
    {
    }

    public WorldCommandSpawnUnit(FixVec2 worldPositionOrigin, FixVec2 worldPosition, Fix rotation, Team team, bool objective, string scriptableObjectGuid, 
        bool isSpawningInBattle, bool allowSubstitutions,
        CombatEncounterEnemyScalingModel? scalingModel = null, int? chunkLayerOfUnit= null, int groupSuffixIndex = -1, bool isInitialWave = true, bool prespawn = false, bool findValidSpawnPosition = false)
    {
        // The asserts only log. Construction still proceeds with a None team or a blank guid.
        Log.Assert(LogGroups.Gameplay, team != Team.None, "Expected team to be valid");
        Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(scriptableObjectGuid), "Expected scriptableObjectGuid to be valid");
        this.worldPositionOrigin = worldPositionOrigin;
        this.worldPosition = worldPosition;
        this.rotation = rotation;
        this.team = team;
        this.objective = objective;
        this.scriptableObjectGuid = scriptableObjectGuid;
        this.isSpawningInBattle = isSpawningInBattle;
        this.allowSubstitutions = allowSubstitutions;
        // A null scaling model becomes GeneralEnemy and a null chunk layer becomes -1, so callers
        // can omit both.
        this.scalingModel = scalingModel ?? CombatEncounterEnemyScalingModel.GeneralEnemy;
        this.chunkLayerOfUnit = chunkLayerOfUnit ?? -1;
        this.groupSuffixIndex = groupSuffixIndex;
        this.prespawn = prespawn;
        this.isInitialWave = isInitialWave;
        this.findValidSpawnPosition = findValidSpawnPosition;
    }

    /// <summary>
    /// Overwrites all fourteen fields of an existing instance and returns that same instance, so an
    /// object can be reused rather than allocated. The guid string reference is shared, not
    /// duplicated.
    /// </summary>
    public WorldCommandSpawnUnit CopyTo(WorldCommandSpawnUnit copyTo)
    {
        copyTo.worldPositionOrigin = worldPositionOrigin;
        copyTo.worldPosition = worldPosition;
        copyTo.rotation = rotation;
        copyTo.team = team;
        copyTo.objective = objective;
        copyTo.scriptableObjectGuid = scriptableObjectGuid;
        copyTo.isSpawningInBattle = isSpawningInBattle;
        copyTo.allowSubstitutions = allowSubstitutions;
        copyTo.scalingModel = scalingModel;
        copyTo.chunkLayerOfUnit = chunkLayerOfUnit;
        copyTo.groupSuffixIndex = groupSuffixIndex;
        copyTo.prespawn = prespawn;
        copyTo.isInitialWave = isInitialWave;
        copyTo.findValidSpawnPosition = findValidSpawnPosition;
        return copyTo;
    }

    /// <summary>
    /// Feeds every field into the running hash in a fixed order and returns the accumulated value.
    /// Reordering these calls changes the result for identical commands, so both sides of a
    /// comparison must use the same order. Booleans are folded in as 1 or 0 and enums as their int
    /// values.
    /// </summary>
    public int GetVerifyHash(VerifyHash hash)
    {
        hash.Advance(worldPositionOrigin);
        hash.Advance(worldPosition);
        hash.Advance(rotation);
        hash.Advance((int) team);
        hash.Advance(objective ? 1 : 0);
        hash.Advance(scriptableObjectGuid);
        hash.Advance(isSpawningInBattle ? 1 : 0);
        hash.Advance(allowSubstitutions);
        hash.Advance((int) scalingModel);
        hash.Advance(chunkLayerOfUnit);
        hash.Advance(groupSuffixIndex);
        hash.Advance(prespawn ? 1 : 0);
        hash.Advance(isInitialWave ? 1 : 0);
        hash.Advance(findValidSpawnPosition ? 1 : 0);
        return hash.hash;
    }

    public override FbWorldCommandType GetFbType()
    {
        return FbWorldCommandType.FbWorldCommandSpawnUnit;
    }

    /// <summary>
    /// Returning false means this command type is not accepted when it comes from a client.
    /// </summary>
    public override bool CanBeSentFromClient()
    {
        return false;
    }

    /// <summary>
    /// Both branches pass the same arguments; allowSubstitutions only chooses between the helper
    /// that may spawn swapped units and the one that spawns the named unit directly.
    /// </summary>
    public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
    {
        if (allowSubstitutions)
        {
            SpawnUnitHelper.SpawnUnitOrSwappedUnits(worldPositionOrigin, worldPosition, rotation, team, scriptableObjectGuid, isSpawningInBattle,
                scalingModel, chunkLayerOfUnit, groupSuffixIndex, isInitialWave, prespawn, findValidSpawnPosition, isSpawningInBattle,
                worldEngine, worldState, assetLibrary, worldStateChanges, false);
        }
        else
        {
            SpawnUnitHelper.SpawnUnit(worldPositionOrigin, worldPosition, rotation, team, scriptableObjectGuid, isSpawningInBattle,
                scalingModel, chunkLayerOfUnit, groupSuffixIndex, isInitialWave, prespawn, findValidSpawnPosition, isSpawningInBattle,
                worldEngine, worldState, assetLibrary, worldStateChanges, false);
        }
    }

    /// <summary>
    /// Reader and writer for the binary form of the command; it wraps a table position inside a
    /// ByteBuffer and holds no copy of the data.
    /// </summary>
    public struct FbWorldCommandSpawnUnit : IFlatbufferObject
    {
        private Table __p;
        public ByteBuffer ByteBuffer { get { return __p.bb; } }
        /// <summary>
        /// Calling the versioned constant method ties this code to a FlatBuffers runtime that
        /// defines it.
        /// </summary>
        public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
        public static FbWorldCommandSpawnUnit GetRootAsFbWorldCommandSpawnUnit(ByteBuffer _bb) { return GetRootAsFbWorldCommandSpawnUnit(_bb, new FbWorldCommandSpawnUnit()); }
        /// <summary>
        /// The root table's position is the int stored at the buffer's current position plus that
        /// position itself, because FlatBuffers stores the root as a relative offset.
        /// </summary>
        public static FbWorldCommandSpawnUnit GetRootAsFbWorldCommandSpawnUnit(ByteBuffer _bb, FbWorldCommandSpawnUnit obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
        public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
        public FbWorldCommandSpawnUnit __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

        public FixedPointy.FixVec2.FbFixVec2? WorldPositionOrigin { 
            get 
            { 
                // Vtable slot offsets are 4 + 2 × field index, so field 0 is read at 4 and field
                // 13 at 30. A zero offset means the field was not written, and the getter returns
                // null.
                int o = __p.__offset(4); 
                return o != 0 ? (FixedPointy.FixVec2.FbFixVec2?)(new FixedPointy.FixVec2.FbFixVec2()).__assign(o + __p.bb_pos, __p.bb) : null;
            } 
        }
        public FixedPointy.FixVec2.FbFixVec2? WorldPosition { 
            get 
            { 
                int o = __p.__offset(6); 
                return o != 0 ? (FixedPointy.FixVec2.FbFixVec2?)(new FixedPointy.FixVec2.FbFixVec2()).__assign(o + __p.bb_pos, __p.bb) : null;
            } 
        }
        public FixedPointy.Fix.FbFix? Rotation { 
            get 
            { 
                int o = __p.__offset(8); 
                return o != 0 ? (FixedPointy.Fix.FbFix?)(new FixedPointy.Fix.FbFix()).__assign(o + __p.bb_pos, __p.bb) : null;
            } 
        }
        /// <summary>
        /// Team is field 3, so its slot is 4 + 2 × 3 = 10; an absent byte reads as 0.
        /// </summary>
        public byte Team { get { int o = __p.__offset(10); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
        public bool Objective { get { int o = __p.__offset(12); return o != 0 && 0!=__p.bb.Get(o + __p.bb_pos); } }
        /// <summary>
        /// Returns null when the string slot was never written, for example when Pack received a
        /// null guid.
        /// </summary>
        public string ScriptableObjectGuid { get { int o = __p.__offset(14); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
        /// <summary>
        /// Byte views of the same string slot (14), avoiding a managed string when only the raw
        /// bytes are needed.
        /// </summary>
        public ArraySegment<byte>? GetScriptableObjectGuidBytes() { return __p.__vector_as_arraysegment(14); }
        public byte[] GetScriptableObjectGuidArray() { return __p.__vector_as_array<byte>(14); }
        public bool IsSpawningInBattle { get { int o = __p.__offset(16); return o != 0 && 0!=__p.bb.Get(o + __p.bb_pos); } }
        public bool AllowSubstitutions { get { int o = __p.__offset(18); return o != 0 && 0!=__p.bb.Get(o + __p.bb_pos); } }
        public byte ScalingModel { get { int o = __p.__offset(20); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
        /// <summary>
        /// Ints left at their default of 0 are not written by the builder, so an absent slot and a
        /// stored 0 read back the same way.
        /// </summary>
        public int ChunkLayerOfUnit { get { int o = __p.__offset(22); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
        public int GroupSuffixIndex { get { int o = __p.__offset(24); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
        public bool Prespawn { get { int o = __p.__offset(26); return o != 0 && 0!=__p.bb.Get(o + __p.bb_pos); } }
        public bool IsInitialWave { get { int o = __p.__offset(28); return o != 0 && 0!=__p.bb.Get(o + __p.bb_pos); } }
        public bool FindValidSpawnPosition { get { int o = __p.__offset(30); return o != 0 && 0!=__p.bb.Get(o + __p.bb_pos); } }

        /// <summary>
        /// Builds the whole table in one call. The guid string must already be created, because a
        /// string cannot be written while a table is open.
        /// </summary>
        public static Offset<FbWorldCommandSpawnUnit> CreateFbWorldCommandSpawnUnit(FlatBufferBuilder builder, IFlatBufferContext context,
           FixedPointy.FixVec2 worldPositionOrigin = default(FixedPointy.FixVec2),
           FixedPointy.FixVec2 worldPosition = default(FixedPointy.FixVec2),
           FixedPointy.Fix rotation = default(FixedPointy.Fix),
           byte team = 0,
           bool objective = false,
           StringOffset scriptableObjectGuidOffset = default(StringOffset),
           bool isSpawningInBattle = false,
           bool allowSubstitutions = false,
           byte scalingModel = 0,
           int chunkLayerOfUnit = 0,
           int groupSuffixIndex = 0,
           bool prespawn = false,
           bool isInitialWave = false,
           bool findValidSpawnPosition = false) {
         // Fourteen slots match field indexes 0 through 13 used by the Add methods.
         builder.StartTable(14);
         // Fields are added largest first (ints, offset, structs, then bytes and bools), which
         // keeps alignment padding small; the slot index, not the call order, decides where a
         // reader finds each field.
         FbWorldCommandSpawnUnit.AddGroupSuffixIndex(builder, groupSuffixIndex);
         FbWorldCommandSpawnUnit.AddChunkLayerOfUnit(builder, chunkLayerOfUnit);
         FbWorldCommandSpawnUnit.AddScriptableObjectGuid(builder, scriptableObjectGuidOffset);
         // Each struct is packed as the argument of its Add call, so it is written inline right
         // before its slot is recorded, as FlatBuffers requires for structs in a table.
         FbWorldCommandSpawnUnit.AddRotation(builder, FixedPointy.Fix.FbFix.Pack(builder, rotation, context));
         FbWorldCommandSpawnUnit.AddWorldPosition(builder, FixedPointy.FixVec2.FbFixVec2.Pack(builder, worldPosition, context));
         FbWorldCommandSpawnUnit.AddWorldPositionOrigin(builder, FixedPointy.FixVec2.FbFixVec2.Pack(builder, worldPositionOrigin, context));
         FbWorldCommandSpawnUnit.AddFindValidSpawnPosition(builder, findValidSpawnPosition);
         FbWorldCommandSpawnUnit.AddIsInitialWave(builder, isInitialWave);
         FbWorldCommandSpawnUnit.AddPrespawn(builder, prespawn);
         FbWorldCommandSpawnUnit.AddScalingModel(builder, scalingModel);
         FbWorldCommandSpawnUnit.AddAllowSubstitutions(builder, allowSubstitutions);
         FbWorldCommandSpawnUnit.AddIsSpawningInBattle(builder, isSpawningInBattle);
         FbWorldCommandSpawnUnit.AddObjective(builder, objective);
         FbWorldCommandSpawnUnit.AddTeam(builder, team);
         return FbWorldCommandSpawnUnit.EndFbWorldCommandSpawnUnit(builder);
        }

        public static void StartFbWorldCommandSpawnUnit(FlatBufferBuilder builder) { builder.StartTable(14); }
        public static void AddWorldPositionOrigin(FlatBufferBuilder builder, Offset<FixedPointy.FixVec2.FbFixVec2> worldPositionOriginOffset) { builder.AddStruct(0, worldPositionOriginOffset.Value, 0); }
        public static void AddWorldPosition(FlatBufferBuilder builder, Offset<FixedPointy.FixVec2.FbFixVec2> worldPositionOffset) { builder.AddStruct(1, worldPositionOffset.Value, 0); }
        public static void AddRotation(FlatBufferBuilder builder, Offset<FixedPointy.Fix.FbFix> rotationOffset) { builder.AddStruct(2, rotationOffset.Value, 0); }
        /// <summary>
        /// The last argument of each Add is the default; a value equal to it is skipped, so false,
        /// 0 and an empty offset take no space.
        /// </summary>
        public static void AddTeam(FlatBufferBuilder builder, byte team) { builder.AddByte(3, team, 0); }
        public static void AddObjective(FlatBufferBuilder builder, bool objective) { builder.AddBool(4, objective, false); }
        public static void AddScriptableObjectGuid(FlatBufferBuilder builder, StringOffset scriptableObjectGuidOffset) { builder.AddOffset(5, scriptableObjectGuidOffset.Value, 0); }
        public static void AddIsSpawningInBattle(FlatBufferBuilder builder, bool isSpawningInBattle) { builder.AddBool(6, isSpawningInBattle, false); }
        public static void AddAllowSubstitutions(FlatBufferBuilder builder, bool allowSubstitutions) { builder.AddBool(7, allowSubstitutions, false); }
        public static void AddScalingModel(FlatBufferBuilder builder, byte scalingModel) { builder.AddByte(8, scalingModel, 0); }
        public static void AddChunkLayerOfUnit(FlatBufferBuilder builder, int chunkLayerOfUnit) { builder.AddInt(9, chunkLayerOfUnit, 0); }
        public static void AddGroupSuffixIndex(FlatBufferBuilder builder, int groupSuffixIndex) { builder.AddInt(10, groupSuffixIndex, 0); }
        public static void AddPrespawn(FlatBufferBuilder builder, bool prespawn) { builder.AddBool(11, prespawn, false); }
        public static void AddIsInitialWave(FlatBufferBuilder builder, bool isInitialWave) { builder.AddBool(12, isInitialWave, false); }
        public static void AddFindValidSpawnPosition(FlatBufferBuilder builder, bool findValidSpawnPosition) { builder.AddBool(13, findValidSpawnPosition, false); }
        /// <summary>
        /// Closes the table opened by StartTable and wraps its position as a typed offset for the
        /// caller to finish or nest.
        /// </summary>
        public static Offset<FbWorldCommandSpawnUnit> EndFbWorldCommandSpawnUnit(FlatBufferBuilder builder) {
          int o = builder.EndTable();
          return new Offset<FbWorldCommandSpawnUnit>(o);
        }
        /// <summary>
        /// Allocates a fresh command through the parameterless constructor and fills it from this
        /// table.
        /// </summary>
        public WorldCommandSpawnUnit UnPack() {
          var _o = new WorldCommandSpawnUnit();
          return this.UnPackTo(_o);
        }
        public WorldCommandSpawnUnit UnPackTo(WorldCommandSpawnUnit _o) {
          // Absent structs become zero-valued FixVec2 and Fix values rather than null.
          _o.worldPositionOrigin = WorldPositionOrigin == null ? new FixedPointy.FixVec2() : WorldPositionOrigin.Value.UnPack();
          _o.worldPosition = this.WorldPosition == null ? new FixedPointy.FixVec2() : this.WorldPosition.Value.UnPack();
          _o.rotation = this.Rotation == null ? new FixedPointy.Fix() : this.Rotation.Value.UnPack();
          // Bytes are cast straight back to the enums, so any stored byte is accepted without
          // range checking.
          _o.team = (Team)this.Team;
          _o.objective = this.Objective;
          _o.scriptableObjectGuid = this.ScriptableObjectGuid;
          _o.isSpawningInBattle = this.IsSpawningInBattle;
          _o.allowSubstitutions = this.AllowSubstitutions;
          _o.scalingModel = (CombatEncounterEnemyScalingModel)this.ScalingModel;
          _o.chunkLayerOfUnit = this.ChunkLayerOfUnit;
          _o.groupSuffixIndex = this.GroupSuffixIndex;
          _o.prespawn = this.Prespawn;
          _o.isInitialWave = this.IsInitialWave;
          _o.findValidSpawnPosition = this.FindValidSpawnPosition;
          return _o;
        }
        /// <summary>
        /// A null command yields the default offset, and no table is written.
        /// </summary>
        public static Offset<FbWorldCommandSpawnUnit> Pack(FlatBufferBuilder builder, WorldCommandSpawnUnit _o, IFlatBufferContext context) {
          if (_o == null) return default(Offset<FbWorldCommandSpawnUnit>);
          // The string is created before CreateFbWorldCommandSpawnUnit opens the table; a null
          // guid gives an empty offset, so the slot is omitted and later reads back as null.
          var _scriptableObjectGuid = _o.scriptableObjectGuid == null ? default(StringOffset) : builder.CreateString(_o.scriptableObjectGuid);
          return CreateFbWorldCommandSpawnUnit(
            builder,
            context,
            _o.worldPositionOrigin,
            _o.worldPosition,
            _o.rotation,
            (byte)_o.team,
            _o.objective,
            _scriptableObjectGuid,
            _o.isSpawningInBattle,
            _o.allowSubstitutions,
            (byte)_o.scalingModel,
            _o.chunkLayerOfUnit,
            _o.groupSuffixIndex,
            _o.prespawn,
            _o.isInitialWave,
            _o.findValidSpawnPosition);
        }
      }
}

}
