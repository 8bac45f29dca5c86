/*
 * Defines a world command that asks for a quest cheat, described by a stored asset, to be applied
 * to one player entity. The command carries only two values: the player's entity handle and the
 * GUID of a QuestCheatProgressData asset. When resolved, it looks that asset up in the
 * AssetLibrary and passes it to QuestHelper together with the engine, state and change set. The
 * nested FlatBuffers struct converts the command to and from a buffer. Pack turns an instance into
 * a buffer table, and UnPack rebuilds an instance through the parameterless constructor.
 */
using System;
using FlatBuffers;
using LansaLix;
using LansaLix.SharedDataLoader;
using UnityEngine.Events;

namespace LansaLix.Ares {
    public class WorldCommandCheatApplyQuestCheatProgressData : WorldCommand {
        /// <summary>
        /// Starts as InvalidEntity, so an instance made by the parameterless constructor holds no
        /// player until UnPackTo or the other constructor sets one.
        /// </summary>
        private EntityHandle playerHandle = EntityHandle.InvalidEntity;
        private string questCheatProgressDataGuid = String.Empty;

        /// <summary>
        /// Used by UnPack, which creates an empty instance and then lets UnPackTo write the private
        /// fields directly.
        /// </summary>
        public WorldCommandCheatApplyQuestCheatProgressData() {
        }

        public WorldCommandCheatApplyQuestCheatProgressData(
            EntityHandle setEntHandle,
            string setQuestCheatProgressDataGuid) {
            // The asserts flag a handle whose IsValid is false and a GUID that is null or empty;
            // the two fields are assigned after both checks.
            Log.Assert(LogGroups.Gameplay, setEntHandle.IsValid,
                "Expected setEntHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(setQuestCheatProgressDataGuid),
                "Expected setQuestCheatProgressDataGuid to be valid.");

            playerHandle = setEntHandle;
            questCheatProgressDataGuid = setQuestCheatProgressDataGuid;
        }

        public override FbWorldCommandType GetFbType() {
            return FbWorldCommandType.FbWorldCommandCheatApplyQuestCheatProgressData;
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
        /// If the GUID does not resolve to a QuestCheatProgressData asset, TryGetData fails and the
        /// command changes nothing; no error is reported here.
        /// </summary>
        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
            // Gather the QuestCheatProgressData scriptable.
            if (assetLibrary.TryGetData<SharedSOs.QuestCheatProgressData>(questCheatProgressDataGuid, out var cheatProgressData)) {
                // Apply the data cheat.
                QuestHelper.ApplyQuestCheatProgressData(playerHandle, cheatProgressData, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// A read-only view over a table inside a ByteBuffer; __p holds the buffer and the table's
        /// start position, and every accessor reads from there.
        /// </summary>
        public struct FbWorldCommandCheatApplyQuestCheatProgressData : IFlatbufferObject {
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
  public static WorldCommandCheatApplyQuestCheatProgressData.FbWorldCommandCheatApplyQuestCheatProgressData GetRootAsFbWorldCommandCheatApplyQuestCheatProgressData(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatApplyQuestCheatProgressData(_bb, new WorldCommandCheatApplyQuestCheatProgressData.FbWorldCommandCheatApplyQuestCheatProgressData()); }
  /// <summary>
  /// The first int at the buffer's current position is the offset of the root table, relative to
  /// that position, so the table starts at that int plus Position.
  /// </summary>
  public static WorldCommandCheatApplyQuestCheatProgressData.FbWorldCommandCheatApplyQuestCheatProgressData GetRootAsFbWorldCommandCheatApplyQuestCheatProgressData(ByteBuffer _bb, WorldCommandCheatApplyQuestCheatProgressData.FbWorldCommandCheatApplyQuestCheatProgressData obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
  public WorldCommandCheatApplyQuestCheatProgressData.FbWorldCommandCheatApplyQuestCheatProgressData __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Field slot 0 sits at vtable offset 4; __offset returns 0 when the field was never written, and
  /// the property then yields null instead of a handle.
  /// </summary>
  public LansaLix.Ares.EntityHandle.FbEntityHandle? PlayerHandle { get { int o = __p.__offset(4); return o != 0 ? (Ares.EntityHandle.FbEntityHandle?)(new LansaLix.Ares.EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
  /// <summary>
  /// Field slot 1 sits at vtable offset 6; an absent string reads as null, not as an empty string.
  /// </summary>
  public string QuestCheatProgressDataGuid { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  public ArraySegment<byte>? GetQuestCheatProgressDataGuidBytes() { return __p.__vector_as_arraysegment(6); }
  public byte[] GetQuestCheatProgressDataGuidArray() { return __p.__vector_as_array<byte>(6); }

  /// <summary>
  /// The GUID string must already be in the builder, because a string cannot be created while a
  /// table is open; the player handle is a struct, so it is written inline between StartTable and
  /// EndTable.
  /// </summary>
  public static Offset<LansaLix.Ares.WorldCommandCheatApplyQuestCheatProgressData.FbWorldCommandCheatApplyQuestCheatProgressData> CreateFbWorldCommandCheatApplyQuestCheatProgressData(FlatBufferBuilder builder,
      IFlatBufferContext context,
      LansaLix.Ares.EntityHandle playerHandle = default(LansaLix.Ares.EntityHandle),
      StringOffset questCheatProgressDataGuidOffset = default(StringOffset)) {
    builder.StartTable(2);
    LansaLix.Ares.WorldCommandCheatApplyQuestCheatProgressData.FbWorldCommandCheatApplyQuestCheatProgressData.AddQuestCheatProgressDataGuid(builder, questCheatProgressDataGuidOffset);
    LansaLix.Ares.WorldCommandCheatApplyQuestCheatProgressData.FbWorldCommandCheatApplyQuestCheatProgressData.AddPlayerHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, playerHandle, context));
    return EndFbWorldCommandCheatApplyQuestCheatProgressData(builder);
  }

  public static void StartFbWorldCommandCheatApplyQuestCheatProgressData(FlatBufferBuilder builder) { builder.StartTable(2); }
  public static void AddPlayerHandle(FlatBufferBuilder builder, Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> playerHandleOffset) { builder.AddStruct(0, playerHandleOffset.Value, 0); }
  public static void AddQuestCheatProgressDataGuid(FlatBufferBuilder builder, StringOffset questCheatProgressDataGuidOffset) { builder.AddOffset(1, questCheatProgressDataGuidOffset.Value, 0); }
  public static Offset<LansaLix.Ares.WorldCommandCheatApplyQuestCheatProgressData.FbWorldCommandCheatApplyQuestCheatProgressData> EndFbWorldCommandCheatApplyQuestCheatProgressData(FlatBufferBuilder builder) {
    int o = builder.EndTable();
    return new Offset<LansaLix.Ares.WorldCommandCheatApplyQuestCheatProgressData.FbWorldCommandCheatApplyQuestCheatProgressData>(o);
  }
  public WorldCommandCheatApplyQuestCheatProgressData UnPack() {
    var _o = new WorldCommandCheatApplyQuestCheatProgressData();
    return this.UnPackTo(_o);
  }
  public WorldCommandCheatApplyQuestCheatProgressData UnPackTo(WorldCommandCheatApplyQuestCheatProgressData _o) {
    // An absent handle becomes a default-constructed EntityHandle, not a copy of the InvalidEntity
    // the field starts with.
    _o.playerHandle = this.PlayerHandle.HasValue ? this.PlayerHandle.Value.UnPack() : new LansaLix.Ares.EntityHandle();
    // An absent GUID is stored as null, which replaces the String.Empty the field starts with.
    _o.questCheatProgressDataGuid = this.QuestCheatProgressDataGuid;
    return _o;
  }

  public static Offset<LansaLix.Ares.WorldCommandCheatApplyQuestCheatProgressData.FbWorldCommandCheatApplyQuestCheatProgressData> Pack(FlatBufferBuilder builder, WorldCommandCheatApplyQuestCheatProgressData _o, IFlatBufferContext context) {
    // A null command yields the default offset of 0, which a parent table will treat as an absent
    // field.
    if (_o == null) return default(Offset<LansaLix.Ares.WorldCommandCheatApplyQuestCheatProgressData.FbWorldCommandCheatApplyQuestCheatProgressData>);
    // A null GUID gives a default StringOffset of 0, so AddOffset leaves slot 1 out and
    // QuestCheatProgressDataGuid reads back as null.
    var _questCheatProgressDataGuid = _o.questCheatProgressDataGuid == null ? default(StringOffset) : builder.CreateString(_o.questCheatProgressDataGuid);
    return CreateFbWorldCommandCheatApplyQuestCheatProgressData(builder, context, _o.playerHandle,
      _questCheatProgressDataGuid);
  }
};
    }
}
