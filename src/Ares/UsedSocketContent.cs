using System.Collections.Generic;
using System;
using FlatBuffers;
using Debug = UnityEngine.Debug;

namespace LansaLix.Ares {
public class UsedSocketContent : IVerifyHash, ICopyTo<UsedSocketContent> {
public string GetSocketContentGuid() {
return socketContentGuid;
}
public string GetConnectionDescriptor() {
return connectionDescriptor;
}

private string socketContentGuid = string.Empty;
private string connectionDescriptor = string.Empty;

public UsedSocketContent() {
}

public UsedSocketContent(string setSocketContentGuid, string setConnectionDescriptor) {
#if NET_STANDARD ||UNITY_EDITOR
if (string.IsNullOrEmpty(setSocketContentGuid)) {
Debug.LogErrorFormat("Attempted to create UsedSocketContent with null/empty socketGuid");
}
#endif

socketContentGuid = setSocketContentGuid;
connectionDescriptor = setConnectionDescriptor;
}

public UsedSocketContent CopyTo(UsedSocketContent dest) {
dest.socketContentGuid = this.socketContentGuid;
dest.connectionDescriptor = this.connectionDescriptor;

return dest;
}public int GetVerifyHash(VerifyHash hash) {
hash.Advance(socketContentGuid);
hash.Advance(connectionDescriptor);

return hash.hash;
}public struct FbUsedSocketContent : FlatBuffers.IFlatbufferObject {
private FlatBuffers.Table __p;
public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
public static UsedSocketContent.FbUsedSocketContent GetRootAsFbUsedSocketContent(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbUsedSocketContent(_bb, new UsedSocketContent.FbUsedSocketContent()); }
public static UsedSocketContent.FbUsedSocketContent GetRootAsFbUsedSocketContent(FlatBuffers.ByteBuffer _bb, UsedSocketContent.FbUsedSocketContent obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
public UsedSocketContent.FbUsedSocketContent __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

public string SocketContentGuid { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
public ArraySegment<byte>? GetSocketContentGuidBytes() { return __p.__vector_as_arraysegment(4); }
public byte[] GetSocketContentGuidArray() { return __p.__vector_as_array<byte>(4); }
public string ConnectionDescriptor { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
public ArraySegment<byte>? GetConnectionDescriptorBytes() { return __p.__vector_as_arraysegment(6); }
public byte[] GetConnectionDescriptorArray() { return __p.__vector_as_array<byte>(6); }

public static Offset<UsedSocketContent.FbUsedSocketContent> CreateFbUsedSocketContent(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context,
StringOffset socketContentGuidOffset = default(StringOffset), StringOffset connectionDescriptorOffset = default(StringOffset)) {
builder.StartTable(2);
UsedSocketContent.FbUsedSocketContent.AddConnectionDescriptor(builder, connectionDescriptorOffset);
UsedSocketContent.FbUsedSocketContent.AddSocketContentGuid(builder, socketContentGuidOffset);
return UsedSocketContent.FbUsedSocketContent.EndFbUsedSocketContent(builder);
}

public static void StartFbUsedSocketContent(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(2); }
public static void AddSocketContentGuid(FlatBuffers.FlatBufferBuilder builder, StringOffset socketContentGuidOffset) { builder.AddOffset(0, socketContentGuidOffset.Value, 0); }
public static void AddConnectionDescriptor(FlatBuffers.FlatBufferBuilder builder, StringOffset connectionDescriptorOffset) { builder.AddOffset(1, connectionDescriptorOffset.Value, 0); }
public static Offset<UsedSocketContent.FbUsedSocketContent> EndFbUsedSocketContent(FlatBuffers.FlatBufferBuilder builder) {
int o = builder.EndTable();
return new Offset<UsedSocketContent.FbUsedSocketContent>(o);
}
public UsedSocketContent UnPack() {
var _o = new UsedSocketContent();
this.UnPackTo(_o);
return _o;
}
public UsedSocketContent UnPackTo(UsedSocketContent _o) {
_o.socketContentGuid = this.SocketContentGuid;
_o.connectionDescriptor = this.ConnectionDescriptor;
return _o;
}

public static Offset<UsedSocketContent.FbUsedSocketContent> Pack(FlatBuffers.FlatBufferBuilder builder, UsedSocketContent _o, IFlatBufferContext context) {
if (_o == null) return default(Offset<UsedSocketContent.FbUsedSocketContent>);
var _socketContentGuid = _o.socketContentGuid == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.socketContentGuid);
var _connectionDescriptor = _o.connectionDescriptor == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.connectionDescriptor);
return CreateFbUsedSocketContent(
builder,
context,
_socketContentGuid, _connectionDescriptor);
}}}

public class UsedGameplayTag : IVerifyHash, ICopyTo<UsedGameplayTag> {
private int count;
public string GetGameplayTag() {
return gameplayTag;
}
public int GetCount() {
return count;
}

private string gameplayTag = string.Empty;

public UsedGameplayTag() {
}

public UsedGameplayTag(string setGameplayTag) {
gameplayTag = setGameplayTag;
count = 0;
}

public void IncrementCount() {
count += 1;
}

public UsedGameplayTag CopyTo(UsedGameplayTag copyTo) {
copyTo.gameplayTag = gameplayTag;
copyTo.count = count;

return copyTo;
}public int GetVerifyHash(VerifyHash hash) {
hash.Advance(gameplayTag);
hash.Advance(count);

return hash.hash;
}public struct FbUsedGameplayTag : FlatBuffers.IFlatbufferObject {
private FlatBuffers.Table __p;
public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
public static UsedGameplayTag.FbUsedGameplayTag GetRootAsFbUsedGameplayTag(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbUsedGameplayTag(_bb, new UsedGameplayTag.FbUsedGameplayTag()); }
public static UsedGameplayTag.FbUsedGameplayTag GetRootAsFbUsedGameplayTag(FlatBuffers.ByteBuffer _bb, UsedGameplayTag.FbUsedGameplayTag obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
public UsedGameplayTag.FbUsedGameplayTag __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

public string GameplayTag { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
public ArraySegment<byte>? GetGameplayTagBytes() { return __p.__vector_as_arraysegment(4); }
public byte[] GetGameplayTagArray() { return __p.__vector_as_array<byte>(4); }
public int Count { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }

public static Offset<UsedGameplayTag.FbUsedGameplayTag> CreateFbUsedGameplayTag(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context,
StringOffset gameplayTagOffset = default(StringOffset), int count = 0) {
builder.StartTable(2);
UsedGameplayTag.FbUsedGameplayTag.AddCount(builder, count);
UsedGameplayTag.FbUsedGameplayTag.AddGameplayTag(builder, gameplayTagOffset);
return UsedGameplayTag.FbUsedGameplayTag.EndFbUsedGameplayTag(builder);
}

public static void StartFbUsedGameplayTag(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(2); }
public static void AddGameplayTag(FlatBuffers.FlatBufferBuilder builder, StringOffset gameplayTagOffset) { builder.AddOffset(0, gameplayTagOffset.Value, 0); }
public static void AddCount(FlatBuffers.FlatBufferBuilder builder, int count) { builder.AddInt(1, count, 0); }
public static Offset<UsedGameplayTag.FbUsedGameplayTag> EndFbUsedGameplayTag(FlatBuffers.FlatBufferBuilder builder) {
int o = builder.EndTable();
return new Offset<UsedGameplayTag.FbUsedGameplayTag>(o);
}
public UsedGameplayTag UnPack() {
var _o = new UsedGameplayTag();
this.UnPackTo(_o);
return _o;
}
public UsedGameplayTag UnPackTo(UsedGameplayTag _o) {
_o.gameplayTag = this.GameplayTag;
_o.count = this.Count;
return _o;
}

public static Offset<UsedGameplayTag.FbUsedGameplayTag> Pack(FlatBuffers.FlatBufferBuilder builder, UsedGameplayTag _o, IFlatBufferContext context) {
if (_o == null) return default(Offset<UsedGameplayTag.FbUsedGameplayTag>);
var _gameplayTag = _o.gameplayTag == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.gameplayTag);
return CreateFbUsedGameplayTag(
builder,
context,
_gameplayTag, _o.count);
}}}

public class PendingChunkChoice : IVerifyHash, ICopyTo<PendingChunkChoice>, PendingChunkChoice.IReadonly {
public EntityHandle GetInteractableHandle() {
return interactableHandle;
}
public string GetChunkGuid() {
return chunkGuid;
}
public string GetGameplayTag() {
return gameplayTag;
}
public IReadOnlyList<string> GetCombatRewardInteractables() {
return combatRewardInteractables;
}

private EntityHandle interactableHandle = EntityHandle.InvalidEntity;
private string chunkGuid = string.Empty;
private string gameplayTag = string.Empty;private List<string> combatRewardInteractables = new List<string>();

public PendingChunkChoice() {
}

public PendingChunkChoice(EntityHandle setInteractableHandle, string setChunkGuid, string setGameplayTag, List<string> setCombatRewardInteractables) {
interactableHandle = setInteractableHandle;
chunkGuid = setChunkGuid;
gameplayTag = setGameplayTag;
CoreUtilShared.ShallowCopyTo(setCombatRewardInteractables, combatRewardInteractables);
}

public void SetInteractableHandle(EntityHandle setInteractableHandle) {
interactableHandle = setInteractableHandle;
}
public int GetVerifyHash(VerifyHash hash) {
hash.Advance(interactableHandle);
hash.Advance(chunkGuid);
hash.Advance(gameplayTag);
hash.AdvanceList(combatRewardInteractables);

return hash.hash;
}

public PendingChunkChoice CopyTo(PendingChunkChoice copyTo) {
copyTo.interactableHandle = interactableHandle;
copyTo.chunkGuid = chunkGuid;
copyTo.gameplayTag = gameplayTag;CoreUtilShared.ShallowCopyTo(combatRewardInteractables, copyTo.combatRewardInteractables);


return copyTo;
}public struct FbPendingChunkChoice : FlatBuffers.IFlatbufferObject {
private FlatBuffers.Table __p;
public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
public static PendingChunkChoice.FbPendingChunkChoice GetRootAsFbPendingChunkChoice(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbPendingChunkChoice(_bb, new PendingChunkChoice.FbPendingChunkChoice()); }
public static PendingChunkChoice.FbPendingChunkChoice GetRootAsFbPendingChunkChoice(FlatBuffers.ByteBuffer _bb, PendingChunkChoice.FbPendingChunkChoice obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
public PendingChunkChoice.FbPendingChunkChoice __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

public EntityHandle.FbEntityHandle? InteractableHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
public string ChunkGuid { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
public ArraySegment<byte>? GetChunkGuidBytes() { return __p.__vector_as_arraysegment(6); }
public byte[] GetChunkGuidArray() { return __p.__vector_as_array<byte>(6); }
public string GameplayTag { get { int o = __p.__offset(8); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
public ArraySegment<byte>? GetGameplayTagBytes() { return __p.__vector_as_arraysegment(8); }
public byte[] GetGameplayTagArray() { return __p.__vector_as_array<byte>(8); }
public string CombatRewardInteractables(int j) { int o = __p.__offset(10); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
public int CombatRewardInteractablesLength { get { int o = __p.__offset(10); return o != 0 ? __p.__vector_len(o) : 0; } }

public static Offset<PendingChunkChoice.FbPendingChunkChoice> CreateFbPendingChunkChoice(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context,
EntityHandle interactableHandle = default(EntityHandle), StringOffset chunkGuidOffset = default(StringOffset), StringOffset gameplayTagOffset = default(StringOffset),
VectorOffset combatRewardInteractablesOffset = default(VectorOffset)) {
builder.StartTable(4);
PendingChunkChoice.FbPendingChunkChoice.AddCombatRewardInteractables(builder, combatRewardInteractablesOffset);
PendingChunkChoice.FbPendingChunkChoice.AddGameplayTag(builder, gameplayTagOffset);
PendingChunkChoice.FbPendingChunkChoice.AddChunkGuid(builder, chunkGuidOffset);
PendingChunkChoice.FbPendingChunkChoice.AddInteractableHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, interactableHandle, context));
return PendingChunkChoice.FbPendingChunkChoice.EndFbPendingChunkChoice(builder);
}

public static void StartFbPendingChunkChoice(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(4); }
public static void AddInteractableHandle(FlatBuffers.FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> interactableHandleOffset) { builder.AddStruct(0, interactableHandleOffset.Value, 0); }
public static void AddChunkGuid(FlatBuffers.FlatBufferBuilder builder, StringOffset chunkGuidOffset) { builder.AddOffset(1, chunkGuidOffset.Value, 0); }
public static void AddGameplayTag(FlatBuffers.FlatBufferBuilder builder, StringOffset gameplayTagOffset) { builder.AddOffset(2, gameplayTagOffset.Value, 0); }
public static void AddCombatRewardInteractables(FlatBuffers.FlatBufferBuilder builder, VectorOffset combatRewardInteractablesOffset) { builder.AddOffset(3, combatRewardInteractablesOffset.Value, 0); }
public static VectorOffset CreateCombatRewardInteractablesVector(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
public static VectorOffset CreateCombatRewardInteractablesVectorBlock(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
public static void StartCombatRewardInteractablesVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
public static Offset<PendingChunkChoice.FbPendingChunkChoice> EndFbPendingChunkChoice(FlatBuffers.FlatBufferBuilder builder) {
int o = builder.EndTable();
return new Offset<PendingChunkChoice.FbPendingChunkChoice>(o);
}
public PendingChunkChoice UnPack() {
var _o = new PendingChunkChoice();
this.UnPackTo(_o);
return _o;
}
public PendingChunkChoice UnPackTo(PendingChunkChoice _o) {
_o.interactableHandle = this.InteractableHandle.HasValue ? this.InteractableHandle.Value.UnPack() : default(EntityHandle);
_o.chunkGuid = this.ChunkGuid;
_o.gameplayTag = this.GameplayTag;
_o.combatRewardInteractables = new List<string>();
for(var i = 0; i < this.CombatRewardInteractablesLength; ++i) {
_o.combatRewardInteractables.Add(this.CombatRewardInteractables(i));
}
return _o;
}

public static Offset<PendingChunkChoice.FbPendingChunkChoice> Pack(FlatBuffers.FlatBufferBuilder builder, PendingChunkChoice _o, IFlatBufferContext context) {
if (_o == null) return default(Offset<PendingChunkChoice.FbPendingChunkChoice>);
var _chunkGuid = _o.chunkGuid == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.chunkGuid);
var _gameplayTag = _o.gameplayTag == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.gameplayTag);
var __combatRewardInteractables = default(VectorOffset);
if (_o.combatRewardInteractables != null) {
var __e = new StringOffset[_o.combatRewardInteractables.Count];
        for (var _j = 0; _j < __e.Length; ++_j) { __e[_j] = builder.CreateString(_o.combatRewardInteractables[_j]); }
        __combatRewardInteractables = CreateCombatRewardInteractablesVector(builder, context, __e);
}
return CreateFbPendingChunkChoice(
builder,
context,
_o.interactableHandle, _chunkGuid, _gameplayTag, __combatRewardInteractables);
}}

public interface IReadonly {
EntityHandle GetInteractableHandle();
string GetChunkGuid();
string GetGameplayTag();
IReadOnlyList<string> GetCombatRewardInteractables();
}}

public class PendingVillain : IVerifyHash, ICopyTo<PendingVillain>, PendingVillain.IReadonly {
public string GetVillainGuid() {
return villainGuid;
}

private string villainGuid = string.Empty;

public PendingVillain() {
}

public PendingVillain(string setVillainGuid) {
villainGuid = setVillainGuid;
}public int GetVerifyHash(VerifyHash hash) {
hash.Advance(villainGuid);

return hash.hash;
}

public PendingVillain CopyTo(PendingVillain copyTo) {
copyTo.villainGuid = villainGuid;


return copyTo;
}public struct FbPendingVillain : FlatBuffers.IFlatbufferObject {
private FlatBuffers.Table __p;
public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
public static PendingVillain.FbPendingVillain GetRootAsFbPendingVillain(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbPendingVillain(_bb, new PendingVillain.FbPendingVillain()); }
public static PendingVillain.FbPendingVillain GetRootAsFbPendingVillain(FlatBuffers.ByteBuffer _bb, PendingVillain.FbPendingVillain obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
public PendingVillain.FbPendingVillain __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

public string VillainGuid { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
public ArraySegment<byte>? GetVillainGuidBytes() { return __p.__vector_as_arraysegment(4); }
public byte[] GetVillainGuidArray() { return __p.__vector_as_array<byte>(4); }

public static Offset<PendingVillain.FbPendingVillain> CreateFbPendingVillain(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context,
StringOffset villainGuidOffset = default(StringOffset)) {
builder.StartTable(1);
PendingVillain.FbPendingVillain.AddVillainGuid(builder, villainGuidOffset);
return PendingVillain.FbPendingVillain.EndFbPendingVillain(builder);
}

public static void StartFbPendingVillain(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(1); }
public static void AddVillainGuid(FlatBuffers.FlatBufferBuilder builder, StringOffset villainGuidOffset) { builder.AddOffset(0, villainGuidOffset.Value, 0); }
public static Offset<PendingVillain.FbPendingVillain> EndFbPendingVillain(FlatBuffers.FlatBufferBuilder builder) {
int o = builder.EndTable();
return new Offset<PendingVillain.FbPendingVillain>(o);
}
public PendingVillain UnPack() {
var _o = new PendingVillain();
this.UnPackTo(_o);
return _o;
}
public PendingVillain UnPackTo(PendingVillain _o) {
_o.villainGuid = this.VillainGuid;
return _o;
}

public static Offset<PendingVillain.FbPendingVillain> Pack(FlatBuffers.FlatBufferBuilder builder, PendingVillain _o, IFlatBufferContext context) {
if (_o == null) return default(Offset<PendingVillain.FbPendingVillain>);
var _villainGuid = _o.villainGuid == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.villainGuid);
return CreateFbPendingVillain(
builder,
context,
_villainGuid);
}}

public interface IReadonly {
string GetVillainGuid();
}}

}
