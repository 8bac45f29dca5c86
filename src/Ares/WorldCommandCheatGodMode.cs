/*
 * Sets or flips one entity's god mode flag, and converts the command to and from a FlatBuffers
 * table with the handle and two booleans. Resolve reads the current flag from the read-only combat
 * database only when toggling. It logs the chosen value and writes it straight into the combat
 * database, adding nothing to worldStateChanges itself. The nested struct carries all three fields
 * through UnPack and Pack.
 */
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares {
  public class WorldCommandCheatGodMode : WorldCommand {

    private EntityHandle entityHandle = EntityHandle.InvalidEntity;
    /// <summary>
    /// When true, godModeEnabled is ignored and the current state is inverted.
    /// </summary>
    private bool doToggle = true;
    /// <summary>
    /// The target value, used only when doToggle is false.
    /// </summary>
    private bool godModeEnabled = true;

    public WorldCommandCheatGodMode() { 
    
    }

    public WorldCommandCheatGodMode(EntityHandle setEntHandle, bool setDoToggle, bool setGodModeEnabled) { 

      Log.Assert(
        LogGroups.Gameplay,
        setEntHandle.IsValid,
        "Expected setEntHandle to be valid");

      entityHandle = setEntHandle;
      doToggle = setDoToggle;
      godModeEnabled = setGodModeEnabled;

    }
      
    public override FbWorldCommandType GetFbType() {
      return FbWorldCommandType.FbWorldCommandCheatGodMode;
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

      // With doToggle true and god mode currently off, setTo becomes true. With doToggle false and
      // godModeEnabled false, setTo is false whatever the current state.
      bool setTo = doToggle ? !worldState.GetUnitCombatDBRo().GetGodModeEnabled(entityHandle) : godModeEnabled;

      Log.Info(LogGroups.Gameplay, $"God Mode set to {setTo} for {entityHandle}");

      // The write goes directly into the combat database instead of being recorded in
      // worldStateChanges.
      worldState.GetUnitCombatDB().SetGodModeEnabled(entityHandle, setTo);
    }

    //----//----CBT: FlatBuffers//----//----

    public struct FbWorldCommandCheatGodMode : FlatBuffers.IFlatbufferObject
    {
      private FlatBuffers.Table __p;

      public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
      public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
      public static FbWorldCommandCheatGodMode GetRootAsFbWorldCommandCheatGodMode(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatGodMode(_bb, new FbWorldCommandCheatGodMode()); }
      public static FbWorldCommandCheatGodMode GetRootAsFbWorldCommandCheatGodMode(FlatBuffers.ByteBuffer _bb, FbWorldCommandCheatGodMode obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
      public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
      public FbWorldCommandCheatGodMode __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

      public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
      /// <summary>
      /// Both booleans read as false when absent, unlike the true defaults of the class fields.
      /// </summary>
      public bool DoToggle { get { int o = __p.__offset(6); return o != 0 && 0!=__p.bb.Get(o + __p.bb_pos); } }
      public bool GodModeEnabled { get { int o = __p.__offset(8); return o != 0 && 0!=__p.bb.Get(o + __p.bb_pos); } }

      public static FlatBuffers.Offset<FbWorldCommandCheatGodMode> CreateFbWorldCommandCheatGodMode(FlatBuffers.FlatBufferBuilder builder,
          IFlatBufferContext context,
          LansaLix.Ares.EntityHandle entityHandle = default,
          bool doToggle = false,
          bool godModeEnabled = false) {
        // Opens a three-field table. The struct is added first, then the booleans in reverse slot
        // order, which works because each field is addressed by its slot index.
        builder.StartTable(3);
        AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
        AddGodModeEnabled(builder, godModeEnabled);
        AddDoToggle(builder, doToggle);
        return EndFbWorldCommandCheatGodMode(builder);
      }

      public static void StartFbWorldCommandCheatGodMode(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(3); }
      public static void AddEntityHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
      /// <summary>
      /// With false as the default, a false value is not written and reads back as false.
      /// </summary>
      public static void AddDoToggle(FlatBuffers.FlatBufferBuilder builder, bool doToggle) { builder.AddBool(1, doToggle, false); }
      public static void AddGodModeEnabled(FlatBuffers.FlatBufferBuilder builder, bool godModeEnabled) { builder.AddBool(2, godModeEnabled, false); }
      public static FlatBuffers.Offset<FbWorldCommandCheatGodMode> EndFbWorldCommandCheatGodMode(FlatBuffers.FlatBufferBuilder builder) {
        int o = builder.EndTable();
        return new FlatBuffers.Offset<FbWorldCommandCheatGodMode>(o);
      }
      public WorldCommandCheatGodMode UnPack() {
        var _o = new WorldCommandCheatGodMode();
        return this.UnPackTo(_o);
      }
      public WorldCommandCheatGodMode UnPackTo(WorldCommandCheatGodMode _o) {
        _o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : new EntityHandle();
        // A command built with the parameterless constructor keeps doToggle true. One unpacked
        // from a buffer without the field gets false instead.
        _o.doToggle = this.DoToggle;
        _o.godModeEnabled = this.GodModeEnabled;
        return _o;
      }
      public static FlatBuffers.Offset<FbWorldCommandCheatGodMode> Pack(FlatBuffers.FlatBufferBuilder builder, WorldCommandCheatGodMode _o, IFlatBufferContext context) {
        if (_o == null) return default(FlatBuffers.Offset<FbWorldCommandCheatGodMode>);
        return CreateFbWorldCommandCheatGodMode(
          builder,
          context,
          _o.entityHandle,
          _o.doToggle,
          _o.godModeEnabled);

      }

    }

  }

}
