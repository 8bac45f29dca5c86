/*
 * Removes the ability held in one slot of a player unit, and converts the command to and from a
 * FlatBuffers table holding the unit handle and slot index. The command only carries these two
 * values. Resolve hands them, together with the engine, world state, asset library and change
 * list, to AbilityDBHelper.TryRemoveAbilityInUse, which does the removal and records any changes.
 * The nested struct reads both fields back through UnPack and writes them through Pack or
 * CreateFbWorldCommandCheatDropAbilityInUse.
 */
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares {

  /// <summary>
  /// Drops an ability in use from the given player unit and ability slot index by destroying the AbilityInUse entity
  /// </summary>
  public class WorldCommandCheatDropAbilityInUse : WorldCommand {

    private EntityHandle targetPlayerUnitHandle = EntityHandle.InvalidEntity;
    /// <summary>
    /// -1 marks an unset slot. The constructor asserts a value of 0 or more, and UnPack replaces
    /// the field with 0 when the buffer omits it.
    /// </summary>
    private int abilitySlotIndex = -1;

    public WorldCommandCheatDropAbilityInUse() { }

    /// <summary>
    /// Both inputs are checked with Log.Assert: the unit handle must be valid and the slot index
    /// must not be negative.
    /// </summary>
    public WorldCommandCheatDropAbilityInUse(EntityHandle setTargetPlayerUnitHandle, int setAbilitySlotIndex) {

      Log.Assert(
        LogGroups.Gameplay,
        setTargetPlayerUnitHandle.IsValid,
        "Expected setTargetPlayerUnitHandle to be valid");

      Log.Assert(
        LogGroups.Gameplay,
        setAbilitySlotIndex >= 0,
        "Expected setAbilitySlotIndex to be valid");

      targetPlayerUnitHandle = setTargetPlayerUnitHandle;
      abilitySlotIndex = setAbilitySlotIndex;

    }

    public override FbWorldCommandType GetFbType() {
      return FbWorldCommandType.FbWorldCommandCheatDropAbilityInUse;
    }

    public override bool CanBeSentFromClient() {
      return true;
    }

    public override bool IsCheatFromClient() {
      return true;
    }

    public override void Resolve(
      WorldEngine worldEngine,
      WorldState worldState,
      AssetLibrary assetLibrary,
      WorldStateChanges worldStateChanges) {

      // The helper's boolean result is not checked here, so whatever the helper adds to
      // worldStateChanges is the command's only output.
      AbilityDBHelper.TryRemoveAbilityInUse(targetPlayerUnitHandle, abilitySlotIndex, worldEngine, worldState, assetLibrary, worldStateChanges);

    }

    //----//----CBT: FlatBuffers//----//----

    /// <summary>
    /// Drops an ability in use from the given player unit and ability slot index by destroying the AbilityInUse entity
    /// </summary>
    public struct FbWorldCommandCheatDropAbilityInUse : FlatBuffers.IFlatbufferObject
    {
      private FlatBuffers.Table __p;

      public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
      public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
      public static FbWorldCommandCheatDropAbilityInUse GetRootAsFbWorldCommandCheatDropAbilityInUse(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatDropAbilityInUse(_bb, new FbWorldCommandCheatDropAbilityInUse()); }
      public static FbWorldCommandCheatDropAbilityInUse GetRootAsFbWorldCommandCheatDropAbilityInUse(FlatBuffers.ByteBuffer _bb, FbWorldCommandCheatDropAbilityInUse obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
      public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
      public FbWorldCommandCheatDropAbilityInUse __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

      public EntityHandle.FbEntityHandle? TargetPlayerUnitHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
      /// <summary>
      /// Field 1 sits at vtable offset 6. An absent value reads as 0, which is also the default
      /// used when writing.
      /// </summary>
      public int AbilitySlotIndex { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }

      public static FlatBuffers.Offset<FbWorldCommandCheatDropAbilityInUse> CreateFbWorldCommandCheatDropAbilityInUse(FlatBuffers.FlatBufferBuilder builder,
          IFlatBufferContext context,
          LansaLix.Ares.EntityHandle targetPlayerUnitHandle = default,
          int abilitySlotIndex = 0) {
        builder.StartTable(2);
        // The scalar is added before the struct. With 0 as the default, a slot index of 0 is left
        // out of the buffer and still reads back as 0.
        AddAbilitySlotIndex(builder, abilitySlotIndex);
        AddTargetPlayerUnitHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, targetPlayerUnitHandle, context));
        return EndFbWorldCommandCheatDropAbilityInUse(builder);
      }

      public static void StartFbWorldCommandCheatDropAbilityInUse(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(2); }
      public static void AddTargetPlayerUnitHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> targetPlayerUnitHandleOffset) { builder.AddStruct(0, targetPlayerUnitHandleOffset.Value, 0); }
      /// <summary>
      /// Passing 0 as the default lets the builder skip the index when it equals 0.
      /// </summary>
      public static void AddAbilitySlotIndex(FlatBuffers.FlatBufferBuilder builder, int abilitySlotIndex) { builder.AddInt(1, abilitySlotIndex, 0); }
      public static FlatBuffers.Offset<FbWorldCommandCheatDropAbilityInUse> EndFbWorldCommandCheatDropAbilityInUse(FlatBuffers.FlatBufferBuilder builder) {
        int o = builder.EndTable();
        return new FlatBuffers.Offset<FbWorldCommandCheatDropAbilityInUse>(o);
      }
      public WorldCommandCheatDropAbilityInUse UnPack() {
        var _o = new WorldCommandCheatDropAbilityInUse();
        return this.UnPackTo(_o);
      }
      public WorldCommandCheatDropAbilityInUse UnPackTo(WorldCommandCheatDropAbilityInUse _o) {
        // A missing handle becomes new EntityHandle() rather than InvalidEntity.
        _o.targetPlayerUnitHandle = this.TargetPlayerUnitHandle.HasValue ? this.TargetPlayerUnitHandle.Value.UnPack() : new EntityHandle();
        // An absent field gives 0, not the -1 field default, so slot 0 and a missing slot look the
        // same after UnPack.
        _o.abilitySlotIndex = this.AbilitySlotIndex;
        return _o;
      }
      public static FlatBuffers.Offset<FbWorldCommandCheatDropAbilityInUse> Pack(FlatBuffers.FlatBufferBuilder builder, WorldCommandCheatDropAbilityInUse _o, IFlatBufferContext context) {
        if (_o == null) return default(FlatBuffers.Offset<FbWorldCommandCheatDropAbilityInUse>);
        return CreateFbWorldCommandCheatDropAbilityInUse(
          builder,
          context,
          _o.targetPlayerUnitHandle,
          _o.abilitySlotIndex);

      }

    }

  }

}
