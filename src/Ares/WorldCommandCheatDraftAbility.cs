/*
 * Records a draft-start world state change that offers one ability, looked up by id, to an entity.
 * It also converts the command to and from a FlatBuffers table holding the entity handle and the
 * ability id string. Resolve looks the id up in the asset library. Only on a hit does it add one
 * change whose list holds that single ability; an unknown id records nothing. UnPack and Pack on
 * the nested struct carry both fields between buffer and command.
 */
using System;
using System.Collections.Generic;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares {

  /// <summary>
  /// Draft a given ability
  /// </summary>
  public class WorldCommandCheatDraftAbility : WorldCommand {

    private EntityHandle entityHandle = EntityHandle.InvalidEntity;
    /// <summary>
    /// Empty until the constructor or UnPack sets it. UnPack sets null when the buffer lacks the
    /// string.
    /// </summary>
    private string abilityId = string.Empty;

    public WorldCommandCheatDraftAbility() { }

    /// <summary>
    /// Only the handle is asserted. setAbilityId is stored as given, even if null or empty.
    /// </summary>
    public WorldCommandCheatDraftAbility(EntityHandle setEntHandle, string setAbilityId) {

      Log.Assert(
        LogGroups.Gameplay,
        setEntHandle.IsValid,
        "Expected setEntHandle to be valid");

      entityHandle = setEntHandle;
      abilityId = setAbilityId;

    }

    public override FbWorldCommandType GetFbType() {
      return FbWorldCommandType.FbWorldCommandCheatDraftAbility;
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

      // The lookup result decides the whole outcome: on a miss no change is added and the command
      // has no effect.
      if (assetLibrary.TryGetData(abilityId, out SharedSOs.AbilityData abilityToDraft, true)) {
        // The list holds exactly the one looked-up ability.
        worldStateChanges.Add(new WorldStateChangeCheatAbilityUnlockForRunDraftStarted(entityHandle, new List<SharedSOs.AbilityData>() { abilityToDraft }), skipLogging: false);
      }

    }

    //----//----CBT: FlatBuffers//----//----

    /// <summary>
    /// Draft a given ability
    /// </summary>
    public struct FbWorldCommandCheatDraftAbility : FlatBuffers.IFlatbufferObject
    {
      private FlatBuffers.Table __p;

      public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
      public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
      public static FbWorldCommandCheatDraftAbility GetRootAsFbWorldCommandCheatDraftAbility(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatDraftAbility(_bb, new FbWorldCommandCheatDraftAbility()); }
      public static FbWorldCommandCheatDraftAbility GetRootAsFbWorldCommandCheatDraftAbility(FlatBuffers.ByteBuffer _bb, FbWorldCommandCheatDraftAbility obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
      public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
      public FbWorldCommandCheatDraftAbility __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

      public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
      /// <summary>
      /// Field 1 sits at vtable offset 6. An absent string reads as null.
      /// </summary>
      public string AbilityId { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
      /// <summary>
      /// Returns the id's raw UTF-8 bytes without building a managed string.
      /// </summary>
      public ArraySegment<byte>? GetAbilityIdBytes() { return __p.__vector_as_arraysegment(6); }
      public byte[] GetAbilityIdArray() { return __p.__vector_as_array<byte>(6); }

      public static FlatBuffers.Offset<FbWorldCommandCheatDraftAbility> CreateFbWorldCommandCheatDraftAbility(FlatBuffers.FlatBufferBuilder builder,
          IFlatBufferContext context,
          LansaLix.Ares.EntityHandle entityHandle = default,
          FlatBuffers.StringOffset abilityIdOffset = default) {
        // Opens a two-field table. The id string must already exist in the builder, because
        // FlatBuffers cannot create a string while a table is open.
        builder.StartTable(2);
        // A default (zero) offset is not written by AddOffset, which leaves the field absent from
        // the buffer.
        AddAbilityId(builder, abilityIdOffset);
        // The handle struct is packed inline here, inside the open table.
        AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
        return EndFbWorldCommandCheatDraftAbility(builder);
      }

      public static void StartFbWorldCommandCheatDraftAbility(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(2); }
      public static void AddEntityHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
      public static void AddAbilityId(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.StringOffset abilityIdOffset) { builder.AddOffset(1, abilityIdOffset.Value, 0); }
      public static FlatBuffers.Offset<FbWorldCommandCheatDraftAbility> EndFbWorldCommandCheatDraftAbility(FlatBuffers.FlatBufferBuilder builder) {
        int o = builder.EndTable();
        return new FlatBuffers.Offset<FbWorldCommandCheatDraftAbility>(o);
      }
      public WorldCommandCheatDraftAbility UnPack() {
        var _o = new WorldCommandCheatDraftAbility();
        return this.UnPackTo(_o);
      }
      public WorldCommandCheatDraftAbility UnPackTo(WorldCommandCheatDraftAbility _o) {
        _o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : new EntityHandle();
        // A missing string field gives null here, replacing the empty-string default.
        _o.abilityId = this.AbilityId;
        return _o;
      }
      public static FlatBuffers.Offset<FbWorldCommandCheatDraftAbility> Pack(FlatBuffers.FlatBufferBuilder builder, WorldCommandCheatDraftAbility _o, IFlatBufferContext context) {
        if (_o == null) return default(FlatBuffers.Offset<FbWorldCommandCheatDraftAbility>);
        // Creates the string before CreateFbWorldCommandCheatDraftAbility opens the table. A null
        // id yields a default offset, so the field is left out of the buffer.
        var _abilityId = _o.abilityId == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.abilityId);
        return CreateFbWorldCommandCheatDraftAbility(
          builder,
          context,
          _o.entityHandle,
          _abilityId);

      }

    }

  }

}
