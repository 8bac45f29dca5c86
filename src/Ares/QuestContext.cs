/*
 * Holds quest progress for one owner entity and converts it to and from a FlatBuffers table. That
 * progress covers started quest states, tracked, dirty and per-run quest GUIDs, rolled run-only
 * quests and pending rewards. The nested FbQuestContext struct reads fields straight out of a
 * ByteBuffer. UnPackTo copies those fields into a QuestContext, while Pack walks a QuestContext,
 * builds every child vector first and then writes the table through CreateFbQuestContext. The
 * outer class mutates its lists directly and keeps a GUID-keyed cache of quest states that
 * StartQuest, RemoveQuest, UnPackTo and CopyTo update or clear whenever they change questStates.
 */
using FlatBuffers;
using System.Collections.Generic;
namespace LansaLix.Ares
{
	public class QuestContext : IVerifyHash, ICopyTo<QuestContext>, QuestContext.IReadonly
	{
		/// <summary>
		/// A view over a serialized quest context that reads from the buffer on every property
		/// access. When a field was never written, each accessor returns 0, false, null or a length
		/// of 0 instead of failing.
		/// </summary>
		public struct FbQuestContext : global::FlatBuffers.IFlatbufferObject
		{
			private global::FlatBuffers.Table __p;
			/// <summary>
			/// Referencing the library's version marker method ties this code to a FlatBuffers
			/// runtime that provides that marker.
			/// </summary>
			public static void ValidateVersion() { global::FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static LansaLix.Ares.QuestContext.FbQuestContext GetRootAsFbQuestContext(global::FlatBuffers.ByteBuffer _bb) { return GetRootAsFbQuestContext(_bb, new LansaLix.Ares.QuestContext.FbQuestContext()); }
			/// <summary>
			/// The first int at the buffer's position is the root table's offset relative to that
			/// position. Adding the position gives the absolute table start that is handed to
			/// __assign.
			/// </summary>
			public static LansaLix.Ares.QuestContext.FbQuestContext GetRootAsFbQuestContext(global::FlatBuffers.ByteBuffer _bb, LansaLix.Ares.QuestContext.FbQuestContext obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, global::FlatBuffers.ByteBuffer _bb) { __p = new global::FlatBuffers.Table(_i, _bb); }
			public LansaLix.Ares.QuestContext.FbQuestContext __assign(int _i, global::FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }
			public global::FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
			/// <summary>
			/// Vtable offsets run 4, 6, 8 … 26 for field slots 0 to 11, since offset = 4 + 2 ×
			/// slot, and they match the slot numbers used by the Add methods below. A zero offset
			/// means the field is absent. The handle is a struct stored inline, so it is read at
			/// the table position plus its offset, with no indirection.
			/// </summary>
			public LansaLix.Ares.EntityHandle.FbEntityHandle? OwnerEntHandle { get { int o = __p.__offset(4); return o != 0 ? (LansaLix.Ares.EntityHandle.FbEntityHandle?)(new LansaLix.Ares.EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
			public int DailyQuestDayLastRefreshed { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
			/// <summary>
			/// Each element is a 4-byte offset to a child table. __vector gives the first element,
			/// j * 4 steps to element j, and __indirect follows the offset. j is not range-checked,
			/// so callers keep it below QuestStatesLength.
			/// </summary>
			public LansaLix.Ares.QuestState.FbQuestState? QuestStates(int j) { int o = __p.__offset(8); return o != 0 ? (LansaLix.Ares.QuestState.FbQuestState?)(new LansaLix.Ares.QuestState.FbQuestState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
			public int QuestStatesLength { get { int o = __p.__offset(8); return o != 0 ? __p.__vector_len(o) : 0; } }
			/// <summary>
			/// String vectors use the same 4-byte stride. If the vector is missing, this returns
			/// null for any j.
			/// </summary>
			public string TrackedQuests(int j) { int o = __p.__offset(10); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
			public int TrackedQuestsLength { get { int o = __p.__offset(10); return o != 0 ? __p.__vector_len(o) : 0; } }
			public string TrackedRunQuests(int j) { int o = __p.__offset(12); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
			public int TrackedRunQuestsLength { get { int o = __p.__offset(12); return o != 0 ? __p.__vector_len(o) : 0; } }
			public string DirtyQuests(int j) { int o = __p.__offset(14); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
			public int DirtyQuestsLength { get { int o = __p.__offset(14); return o != 0 ? __p.__vector_len(o) : 0; } }
			public string QuestsStartedInCurrentRun(int j) { int o = __p.__offset(16); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
			public int QuestsStartedInCurrentRunLength { get { int o = __p.__offset(16); return o != 0 ? __p.__vector_len(o) : 0; } }
			public string RunQuestsCompletedInCurrentRun(int j) { int o = __p.__offset(18); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
			public int RunQuestsCompletedInCurrentRunLength { get { int o = __p.__offset(18); return o != 0 ? __p.__vector_len(o) : 0; } }
			public LansaLix.Ares.RolledRunOnlyQuest.FbRolledRunOnlyQuest? RolledRunOnlyQuests(int j) { int o = __p.__offset(20); return o != 0 ? (LansaLix.Ares.RolledRunOnlyQuest.FbRolledRunOnlyQuest?)(new LansaLix.Ares.RolledRunOnlyQuest.FbRolledRunOnlyQuest()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
			public int RolledRunOnlyQuestsLength { get { int o = __p.__offset(20); return o != 0 ? __p.__vector_len(o) : 0; } }
			/// <summary>
			/// The bool is stored as one byte, and any nonzero byte reads as true.
			/// </summary>
			public bool ShouldEvalChanges { get { int o = __p.__offset(22); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
			public LansaLix.Ares.PendingQuestReward.FbPendingQuestReward? PendingQuestRewards(int j) { int o = __p.__offset(24); return o != 0 ? (LansaLix.Ares.PendingQuestReward.FbPendingQuestReward?)(new LansaLix.Ares.PendingQuestReward.FbPendingQuestReward()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
			public int PendingQuestRewardsLength { get { int o = __p.__offset(24); return o != 0 ? __p.__vector_len(o) : 0; } }
			public int QuestActiveStateChangeCounter { get { int o = __p.__offset(26); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
		
			/// <summary>
			/// Every vector offset must already exist, because the builder cannot start another
			/// object while this table is open; Pack builds them all first. The owner handle is the
			/// exception: as a struct it must be written inline inside the open table, so
			/// FbEntityHandle.Pack runs between StartTable and EndTable. Ints and offsets go in
			/// first and the one-byte bool last, which keeps alignment padding low. Unless the
			/// builder forces defaults, an argument equal to its default is left out and reads back
			/// as that default.
			/// </summary>
			public static global::FlatBuffers.Offset<LansaLix.Ares.QuestContext.FbQuestContext> CreateFbQuestContext(
				global::FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context,
				LansaLix.Ares.EntityHandle ownerEntHandle = default,
				int dailyQuestDayLastRefreshed = 0,
				VectorOffset questStatesOffset = default,
				VectorOffset trackedQuestsOffset = default,
				VectorOffset trackedRunQuestsOffset = default,
				VectorOffset dirtyQuestsOffset = default,
				VectorOffset questsStartedInCurrentRunOffset = default,
				VectorOffset runQuestsCompletedInCurrentRunOffset = default,
				VectorOffset rolledRunOnlyQuestsOffset = default,
				bool shouldEvalChanges = false,
				VectorOffset pendingQuestRewardsOffset = default,
				int questActiveStateChangeCounter = 0) {
			  // 12 is the field count and must stay equal to the highest slot plus one; slot 11 is
			  // questActiveStateChangeCounter.
			  builder.StartTable(12);
			  LansaLix.Ares.QuestContext.FbQuestContext.AddQuestActiveStateChangeCounter(builder, questActiveStateChangeCounter);
			  LansaLix.Ares.QuestContext.FbQuestContext.AddPendingQuestRewards(builder, pendingQuestRewardsOffset);
			  LansaLix.Ares.QuestContext.FbQuestContext.AddRolledRunOnlyQuests(builder, rolledRunOnlyQuestsOffset);
			  LansaLix.Ares.QuestContext.FbQuestContext.AddRunQuestsCompletedInCurrentRun(builder, runQuestsCompletedInCurrentRunOffset);
			  LansaLix.Ares.QuestContext.FbQuestContext.AddQuestsStartedInCurrentRun(builder, questsStartedInCurrentRunOffset);
			  LansaLix.Ares.QuestContext.FbQuestContext.AddDirtyQuests(builder, dirtyQuestsOffset);
			  LansaLix.Ares.QuestContext.FbQuestContext.AddTrackedRunQuests(builder, trackedRunQuestsOffset);
			  LansaLix.Ares.QuestContext.FbQuestContext.AddTrackedQuests(builder, trackedQuestsOffset);
			  LansaLix.Ares.QuestContext.FbQuestContext.AddQuestStates(builder, questStatesOffset);
			  LansaLix.Ares.QuestContext.FbQuestContext.AddDailyQuestDayLastRefreshed(builder, dailyQuestDayLastRefreshed);
			  LansaLix.Ares.QuestContext.FbQuestContext.AddOwnerEntHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, ownerEntHandle, context));
			  LansaLix.Ares.QuestContext.FbQuestContext.AddShouldEvalChanges(builder, shouldEvalChanges);
			  return LansaLix.Ares.QuestContext.FbQuestContext.EndFbQuestContext(builder);
			}
		
			public static void StartFbQuestContext(global::FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(12); }
			/// <summary>
			/// Slot numbers 0 to 11 are the schema's field ids. Changing one makes existing buffers
			/// read back into the wrong field.
			/// </summary>
			public static void AddOwnerEntHandle(global::FlatBuffers.FlatBufferBuilder builder, Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> ownerEntHandleOffset) { builder.AddStruct(0, ownerEntHandleOffset.Value, 0); }
			public static void AddDailyQuestDayLastRefreshed(global::FlatBuffers.FlatBufferBuilder builder, int dailyQuestDayLastRefreshed) { builder.AddInt(1, dailyQuestDayLastRefreshed, 0); }
			public static void AddQuestStates(global::FlatBuffers.FlatBufferBuilder builder, VectorOffset questStatesOffset) { builder.AddOffset(2, questStatesOffset.Value, 0); }
			/// <summary>
			/// The builder writes back to front, so offsets are pushed from the last element to the
			/// first, which leaves element 0 first in the finished vector. The Block variant below
			/// copies the whole array in one call instead.
			/// </summary>
			public static VectorOffset CreateQuestStatesVector(global::FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, Offset<LansaLix.Ares.QuestState.FbQuestState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			public static VectorOffset CreateQuestStatesVectorBlock(global::FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, Offset<LansaLix.Ares.QuestState.FbQuestState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			/// <summary>
			/// This is for building a vector by hand: the caller adds numElems offsets in reverse
			/// order and then calls builder.EndVector.
			/// </summary>
			public static void StartQuestStatesVector(global::FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static void AddTrackedQuests(global::FlatBuffers.FlatBufferBuilder builder, VectorOffset trackedQuestsOffset) { builder.AddOffset(3, trackedQuestsOffset.Value, 0); }
			public static VectorOffset CreateTrackedQuestsVector(global::FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			public static VectorOffset CreateTrackedQuestsVectorBlock(global::FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartTrackedQuestsVector(global::FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static void AddTrackedRunQuests(global::FlatBuffers.FlatBufferBuilder builder, VectorOffset trackedRunQuestsOffset) { builder.AddOffset(4, trackedRunQuestsOffset.Value, 0); }
			public static VectorOffset CreateTrackedRunQuestsVector(global::FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			public static VectorOffset CreateTrackedRunQuestsVectorBlock(global::FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartTrackedRunQuestsVector(global::FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static void AddDirtyQuests(global::FlatBuffers.FlatBufferBuilder builder, VectorOffset dirtyQuestsOffset) { builder.AddOffset(5, dirtyQuestsOffset.Value, 0); }
			public static VectorOffset CreateDirtyQuestsVector(global::FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			public static VectorOffset CreateDirtyQuestsVectorBlock(global::FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartDirtyQuestsVector(global::FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static void AddQuestsStartedInCurrentRun(global::FlatBuffers.FlatBufferBuilder builder, VectorOffset questsStartedInCurrentRunOffset) { builder.AddOffset(6, questsStartedInCurrentRunOffset.Value, 0); }
			public static VectorOffset CreateQuestsStartedInCurrentRunVector(global::FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			public static VectorOffset CreateQuestsStartedInCurrentRunVectorBlock(global::FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartQuestsStartedInCurrentRunVector(global::FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static void AddRunQuestsCompletedInCurrentRun(global::FlatBuffers.FlatBufferBuilder builder, VectorOffset runQuestsCompletedInCurrentRunOffset) { builder.AddOffset(7, runQuestsCompletedInCurrentRunOffset.Value, 0); }
			public static VectorOffset CreateRunQuestsCompletedInCurrentRunVector(global::FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			public static VectorOffset CreateRunQuestsCompletedInCurrentRunVectorBlock(global::FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartRunQuestsCompletedInCurrentRunVector(global::FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static void AddRolledRunOnlyQuests(global::FlatBuffers.FlatBufferBuilder builder, VectorOffset rolledRunOnlyQuestsOffset) { builder.AddOffset(8, rolledRunOnlyQuestsOffset.Value, 0); }
			public static VectorOffset CreateRolledRunOnlyQuestsVector(global::FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, Offset<LansaLix.Ares.RolledRunOnlyQuest.FbRolledRunOnlyQuest>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			public static VectorOffset CreateRolledRunOnlyQuestsVectorBlock(global::FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, Offset<LansaLix.Ares.RolledRunOnlyQuest.FbRolledRunOnlyQuest>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartRolledRunOnlyQuestsVector(global::FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static void AddShouldEvalChanges(global::FlatBuffers.FlatBufferBuilder builder, bool shouldEvalChanges) { builder.AddBool(9, shouldEvalChanges, false); }
			public static void AddPendingQuestRewards(global::FlatBuffers.FlatBufferBuilder builder, VectorOffset pendingQuestRewardsOffset) { builder.AddOffset(10, pendingQuestRewardsOffset.Value, 0); }
			public static VectorOffset CreatePendingQuestRewardsVector(global::FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, Offset<LansaLix.Ares.PendingQuestReward.FbPendingQuestReward>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			public static VectorOffset CreatePendingQuestRewardsVectorBlock(global::FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, Offset<LansaLix.Ares.PendingQuestReward.FbPendingQuestReward>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartPendingQuestRewardsVector(global::FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static void AddQuestActiveStateChangeCounter(global::FlatBuffers.FlatBufferBuilder builder, int questActiveStateChangeCounter) { builder.AddInt(11, questActiveStateChangeCounter, 0); }
			public static global::FlatBuffers.Offset<LansaLix.Ares.QuestContext.FbQuestContext> EndFbQuestContext(global::FlatBuffers.FlatBufferBuilder builder) {
			  int o = builder.EndTable();
			  return new global::FlatBuffers.Offset<LansaLix.Ares.QuestContext.FbQuestContext>(o);
			}
			
			/// <summary>
			/// The fresh QuestContext already has its cache and empty lists from the constructor
			/// before UnPackTo fills it.
			/// </summary>
			public QuestContext UnPack() {
			  var _o = new QuestContext();
			  return UnPackTo(_o);
			}
			/// <summary>
			/// Every list is replaced with a new one instead of being merged into. An absent vector
			/// in the buffer becomes an empty list, never null, and a missing owner handle becomes
			/// its default value. The cache of an existing target is cleared here.
			/// </summary>
			public QuestContext UnPackTo(QuestContext _o) {
			  var t = _o;
			  EntityHandle _ownerEntHandle;
			  // A missing inline struct gives the default handle.
			  if (OwnerEntHandle == null) { _ownerEntHandle = default; } else { _ownerEntHandle = OwnerEntHandle.Value.UnPack(); };
			  t.ownerEntHandle = _ownerEntHandle;
			  _o.dailyQuestDayLastRefreshed = DailyQuestDayLastRefreshed;
			  // The cache is cleared before questStates is replaced, so it keeps no entries for
			  // states from the old list.
			  _o.questStateCache.Clear();
			  _o.questStates = new List<QuestState>();
			  for (int j = 0; j < QuestStatesLength; ++j) {
			    // Elements are unpacked into new QuestState objects in buffer order, so the list
			    // order matches the serialized vector.
			    _o.questStates.Add(QuestStates(j).HasValue ? QuestStates(j).Value.UnPack() : null);
			  }
			  _o.trackedQuests = new List<string>();
			  for (int j = 0; j < TrackedQuestsLength; ++j) {
			    // Each string is decoded from the buffer into a new managed string, keeping vector
			    // order.
			    _o.trackedQuests.Add(TrackedQuests(j));
			  }
			  _o.trackedRunQuests = new List<string>();
			  for (int j = 0; j < TrackedRunQuestsLength; ++j) {
			    _o.trackedRunQuests.Add(TrackedRunQuests(j));
			  }
			  _o.dirtyQuests = new List<string>();
			  for (int j = 0; j < DirtyQuestsLength; ++j) {
			    _o.dirtyQuests.Add(DirtyQuests(j));
			  }
			  _o.questsStartedInCurrentRun = new List<string>();
			  for (int j = 0; j < QuestsStartedInCurrentRunLength; ++j) {
			    _o.questsStartedInCurrentRun.Add(QuestsStartedInCurrentRun(j));
			  }
			  _o.runQuestsCompletedInCurrentRun = new List<string>();
			  for (int j = 0; j < RunQuestsCompletedInCurrentRunLength; ++j) {
			    _o.runQuestsCompletedInCurrentRun.Add(RunQuestsCompletedInCurrentRun(j));
			  }
			  _o.rolledRunOnlyQuests = new List<RolledRunOnlyQuest>();
			  for (int j = 0; j < RolledRunOnlyQuestsLength; ++j) {
			    _o.rolledRunOnlyQuests.Add(RolledRunOnlyQuests(j).HasValue ? RolledRunOnlyQuests(j).Value.UnPack() : null);
			  }
			  _o.shouldEvalChanges = ShouldEvalChanges;
			  _o.pendingQuestRewards = new List<PendingQuestReward>();
			  for (int j = 0; j < PendingQuestRewardsLength; ++j) {
			    _o.pendingQuestRewards.Add(PendingQuestRewards(j).HasValue ? PendingQuestRewards(j).Value.UnPack() : null);
			  }
			  _o.questActiveStateChangeCounter = QuestActiveStateChangeCounter;
			  return _o;
			}
			public static Offset<QuestContext.FbQuestContext> Pack(FlatBufferBuilder builder, QuestContext _o, IFlatBufferContext context) {
			  // A null context packs to offset 0, meaning no table at all.
			  if (_o == null) return default(Offset<QuestContext.FbQuestContext>);
			  // A null list leaves its VectorOffset at default, so the field is omitted and reads
			  // back as an empty list through UnPackTo. An empty list, by contrast, writes a
			  // zero-length vector.
			  VectorOffset _questStates = default;
			  if (_o.questStates != null) {
			    var __questStates = new Offset<QuestState.FbQuestState>[_o.questStates.Count];
			    for (int j = 0; j < __questStates.Length; j++) {
			      // Child tables are written before the vector that points at them, and every
			      // vector is written before the parent table, since the builder accepts no nested
			      // construction.
			      __questStates[j] = QuestState.FbQuestState.Pack(builder, _o.questStates[j], context);
			    }
			    _questStates = QuestContext.FbQuestContext.CreateQuestStatesVector(builder, context, __questStates);
			  }
			  VectorOffset _trackedQuests = default;
			  if (_o.trackedQuests != null) {
			    var __trackedQuests = new StringOffset[_o.trackedQuests.Count];
			    for (int j = 0; j < __trackedQuests.Length; j++) {
			      // CreateString writes each occurrence separately, so a GUID repeated in the list
			      // is stored once per occurrence.
			      __trackedQuests[j] = builder.CreateString(_o.trackedQuests[j]);
			    }
			    _trackedQuests = QuestContext.FbQuestContext.CreateTrackedQuestsVector(builder, context, __trackedQuests);
			  }
			  VectorOffset _trackedRunQuests = default;
			  if (_o.trackedRunQuests != null) {
			    var __trackedRunQuests = new StringOffset[_o.trackedRunQuests.Count];
			    for (int j = 0; j < __trackedRunQuests.Length; j++) {
			      __trackedRunQuests[j] = builder.CreateString(_o.trackedRunQuests[j]);
			    }
			    _trackedRunQuests = QuestContext.FbQuestContext.CreateTrackedRunQuestsVector(builder, context, __trackedRunQuests);
			  }
			  VectorOffset _dirtyQuests = default;
			  if (_o.dirtyQuests != null) {
			    var __dirtyQuests = new StringOffset[_o.dirtyQuests.Count];
			    for (int j = 0; j < __dirtyQuests.Length; j++) {
			      __dirtyQuests[j] = builder.CreateString(_o.dirtyQuests[j]);
			    }
			    _dirtyQuests = QuestContext.FbQuestContext.CreateDirtyQuestsVector(builder, context, __dirtyQuests);
			  }
			  VectorOffset _questsStartedInCurrentRun = default;
			  if (_o.questsStartedInCurrentRun != null) {
			    var __questsStartedInCurrentRun = new StringOffset[_o.questsStartedInCurrentRun.Count];
			    for (int j = 0; j < __questsStartedInCurrentRun.Length; j++) {
			      __questsStartedInCurrentRun[j] = builder.CreateString(_o.questsStartedInCurrentRun[j]);
			    }
			    _questsStartedInCurrentRun = QuestContext.FbQuestContext.CreateQuestsStartedInCurrentRunVector(builder, context, __questsStartedInCurrentRun);
			  }
			  VectorOffset _runQuestsCompletedInCurrentRun = default;
			  if (_o.runQuestsCompletedInCurrentRun != null) {
			    var __runQuestsCompletedInCurrentRun = new StringOffset[_o.runQuestsCompletedInCurrentRun.Count];
			    for (int j = 0; j < __runQuestsCompletedInCurrentRun.Length; j++) {
			      __runQuestsCompletedInCurrentRun[j] = builder.CreateString(_o.runQuestsCompletedInCurrentRun[j]);
			    }
			    _runQuestsCompletedInCurrentRun = QuestContext.FbQuestContext.CreateRunQuestsCompletedInCurrentRunVector(builder, context, __runQuestsCompletedInCurrentRun);
			  }
			  VectorOffset _rolledRunOnlyQuests = default;
			  if (_o.rolledRunOnlyQuests != null) {
			    var __rolledRunOnlyQuests = new Offset<RolledRunOnlyQuest.FbRolledRunOnlyQuest>[_o.rolledRunOnlyQuests.Count];
			    for (int j = 0; j < __rolledRunOnlyQuests.Length; j++) {
			      __rolledRunOnlyQuests[j] = RolledRunOnlyQuest.FbRolledRunOnlyQuest.Pack(builder, _o.rolledRunOnlyQuests[j], context);
			    }
			    _rolledRunOnlyQuests = QuestContext.FbQuestContext.CreateRolledRunOnlyQuestsVector(builder, context, __rolledRunOnlyQuests);
			  }
			  VectorOffset _pendingQuestRewards = default;
			  if (_o.pendingQuestRewards != null) {
			    var __pendingQuestRewards = new Offset<PendingQuestReward.FbPendingQuestReward>[_o.pendingQuestRewards.Count];
			    for (int j = 0; j < __pendingQuestRewards.Length; j++) {
			      __pendingQuestRewards[j] = PendingQuestReward.FbPendingQuestReward.Pack(builder, _o.pendingQuestRewards[j], context);
			    }
			    _pendingQuestRewards = QuestContext.FbQuestContext.CreatePendingQuestRewardsVector(builder, context, __pendingQuestRewards);
			  }
			  // The owner handle is passed as a value rather than an offset, because
			  // CreateFbQuestContext must serialize the struct inline while the table is open.
			  return CreateFbQuestContext(
			      builder,
			      context,
			      _o.ownerEntHandle,
			      _o.dailyQuestDayLastRefreshed,
			      _questStates,
			      _trackedQuests,
			      _trackedRunQuests,
			      _dirtyQuests,
			      _questsStartedInCurrentRun,
			      _runQuestsCompletedInCurrentRun,
			      _rolledRunOnlyQuests,
			      _o.shouldEvalChanges,
			      _pendingQuestRewards,
			      _o.questActiveStateChangeCounter);
			}
		}

		/// <summary>
		/// This is the read-only surface of QuestContext, which implements it. Code holding this
		/// interface can query quest state without the mutating methods.
		/// </summary>
		public interface IReadonly
		{
			EntityHandle GetOwnerEntityHandle();

			QuestState FindQuestState(string questDataGuid);

			int GetDailyQuestDayLastRefreshed();

			int GetNumTrackedQuests(QuestType questType);

			bool IsQuestTracked(string questDataGuid);

			// RolledRunOnlyQuest
			bool TryGetRolledRunOnlyQuestForInteractable(EntityHandle interactableHandle, out string questGuid);

			bool ShouldEvalChanges();

			// PendingQuestReward
			IReadOnlyList<PendingQuestReward.IReadonly> GetPendingQuestRewards();

			// Run only quests
			IReadOnlyList<string> GetRunQuestsCompletedInCurrentRun();

			// Pending quest rewards
			bool TryFindPendingQuestReward(string transactionId, out PendingQuestReward result);

			// Others
			int GetQuestActiveStateChangeCounter();
		}

		/// <summary>
		/// These scalars have plain getters and setters below. They are serialized, hashed and
		/// copied alongside the lists.
		/// </summary>
		private EntityHandle ownerEntHandle;
		private int dailyQuestDayLastRefreshed;
		private bool shouldEvalChanges;
		private int questActiveStateChangeCounter;
		/// <summary>
		/// Maps a quest data GUID to its QuestState in questStates. It is left out of
		/// GetVerifyHash, and CopyTo and UnPackTo clear it rather than copy it.
		/// </summary>
		[WsNotCopied]
		private WorldSystemCache<string, QuestState> questStateCache;

		public EntityHandle GetOwnerEntityHandle()
		{
			return ownerEntHandle;
		}

		public void SetOwnerEntityHandle(EntityHandle handle)
		{
			ownerEntHandle = handle;
		}

	    /// <summary>
	    /// Holds one QuestState per started quest. FindQuestState reads the cache rather than
	    /// scanning this list, so any change here has to be mirrored in questStateCache.
	    /// </summary>
	    private List<QuestState> questStates = new List<QuestState>();
	    /// <summary>
	    /// trackedQuests holds GUIDs for every non-run type (Main, Side, Task, Season_Achievement,
	    /// Daily), and trackedRunQuests holds the RunOnly ones; see GetTrackedList. When filled
	    /// through AddTrackedQuest, each list holds a GUID at most once.
	    /// </summary>
	    private List<string> trackedQuests = new List<string>();
	    private List<string> trackedRunQuests = new List<string>();

	    /// <summary>
	    /// Holds GUIDs flagged through SetQuestIsDirty, each present at most once when added that
	    /// way.
	    /// </summary>
	    private List<string> dirtyQuests = new List<string>();

	    /// <summary>
	    /// The quests that were started in the current run.
	    /// </summary>
	    private List<string> questsStartedInCurrentRun = new List<string>();

	    /// <summary>
	    /// The run quests that have been completed in the current run.
	    /// This is needed for quests that require completion of a Run Only Quest.
	    /// </summary>
	    private List<string> runQuestsCompletedInCurrentRun = new List<string>();

	    /// <summary>
	    /// The quests in the current that are rolled when the player interacts with an interactable
	    /// </summary>
	    private List<RolledRunOnlyQuest> rolledRunOnlyQuests = new List<RolledRunOnlyQuest>();

	    /// <summary>
	    /// The list of quest rewards that are pending in an active run. This is here to allow for the
	    /// rewards to be resent if the player drops or is interrupted in the run before the rewards were
	    /// confirmed to be granted.
	    /// </summary>
	    private List<PendingQuestReward> pendingQuestRewards = new List<PendingQuestReward>();

	    /// <summary>
	    /// The cache receives InitCache as its callback for filling itself from questStates. Field
	    /// initializers have already run, so questStates is an empty list at this point.
	    /// </summary>
	    public QuestContext()
	    {
			questStateCache = new WorldSystemCache<string, QuestState>(InitCache);
	    }

	    /// <summary>
	    /// Adds one entry per quest state, keyed by its quest data GUID. It only adds and never
	    /// removes existing entries first.
	    /// </summary>
	    public void InitCache()
		{
			foreach (var t in questStates)
			{
				questStateCache.Add(t.GetQuestDataGuid(), t);
			}
		}

		/// <summary>
		/// A GUID with no started quest gives null, which StartQuest and RemoveQuest use as their
		/// not-started test.
		/// </summary>
		public QuestState FindQuestState(string questDataGuid)
		{
			return questStateCache.Get(questDataGuid);
		}

		/// <summary>
		/// Appends the GUID of every entry in questStates, in list order and without filtering. The
		/// caller's list is not cleared first.
		/// </summary>
		public void GetActiveQuests(List<string> activeQuests)
		{
			foreach (var q in questStates)
			{
				activeQuests.Add(q.GetQuestDataGuid());
			}
		}

	    /// <summary>
	    /// A GUID that already has a state is logged and ignored, so each quest is started at most
	    /// once. Otherwise the new state goes into both the list and the cache, keeping them in
	    /// step.
	    /// </summary>
	    public void StartQuest(string questDataGuid)
	    {
		    if (FindQuestState(questDataGuid) != null)
		    {
				Log.Error(LogGroups.Gameplay, "Attempting to begin quest that was already started. " + questDataGuid);
			    return;
		    }

		    var questState = new QuestState(questDataGuid);
		    questStates.Add(questState);

			questStateCache.Add(questState.GetQuestDataGuid(), questState);
	    }

		/// <summary>
		/// Unknown GUIDs are logged and ignored. The list removal uses the exact instance found
		/// through the cache, and the cache entry is removed as well, so later lookups return null.
		/// </summary>
		public void RemoveQuest(string questDataGuid)
		{
			QuestState state = FindQuestState(questDataGuid);
			if (state == null)
			{
				Log.Error(LogGroups.Gameplay, "Trying to remove a quest that doesn't exist in the DB. Quest-" + questDataGuid);
				return;
			}

			questStates.Remove(state);
			questStateCache.Remove(questDataGuid);
		}

		public int GetDailyQuestDayLastRefreshed()
		{
			return dailyQuestDayLastRefreshed;
		}

		/// <summary>
		/// The value is stored as given, with no range check.
		/// </summary>
		public void SetDailyQuestDayLastRefreshed(int setDayLastRefreshed)
		{
			dailyQuestDayLastRefreshed = setDayLastRefreshed;
		}

		public bool ShouldEvalChanges()
		{
			return shouldEvalChanges;
		}

		public void SetShouldEvalChanges(bool setShouldEvalChanges)
		{
			shouldEvalChanges = setShouldEvalChanges;
		}

		/// <summary>
		/// Several types share one list, so the count is per list, not per type. For example, with
		/// two Main quests and one Daily quest tracked, both GetNumTrackedQuests(Side) and
		/// GetNumTrackedQuests(Main) return 3. An unknown type logs an error and returns 0.
		/// </summary>
		public int GetNumTrackedQuests(QuestType questType)
		{
			var trackedList = GetTrackedList(questType);
			if (trackedList != null)
			{
				return trackedList.Count;
			}

			return 0;
		}

		/// <summary>
		/// Appends the non-run tracked GUIDs first and the run-only ones after them, without
		/// clearing the caller's list.
		/// </summary>
		public void GetAllTrackedQuests(List<string> results)
		{
			results.AddRange(trackedQuests);
			results.AddRange(trackedRunQuests);
		}

		public void GetAllDirtyQuests(List<string> results)
		{
			results.AddRange(dirtyQuests);
		}

		/// <summary>
		/// A type that GetTrackedList rejects leaves both lists unchanged. The Contains check keeps
		/// each GUID once per list, but a GUID added under both a run and a non-run type ends up in
		/// both lists.
		/// </summary>
		public void AddTrackedQuest(string questGuid, QuestType questType)
		{
			var trackedQuestGuids = GetTrackedList(questType);
			if (trackedQuestGuids == null)
			{
				return;
			}

			if (trackedQuestGuids.Contains(questGuid) == false)
			{
				trackedQuestGuids.Add(questGuid);
			}
		}

		/// <summary>
		/// No type is given, so the GUID is removed from both lists. Because neither list holds
		/// duplicates when filled through AddTrackedQuest, one Remove per list clears it.
		/// </summary>
		public void RemoveTrackedQuest(string questGuid)
		{
			trackedQuests.Remove(questGuid);
			trackedRunQuests.Remove(questGuid);
		}

		public bool IsQuestTracked(string questGuid)
		{
			return trackedQuests.Contains(questGuid) || trackedRunQuests.Contains(questGuid);
		}

		public bool IsQuestDirty(string questGuid)
		{
			return dirtyQuests.Contains(questGuid);
		}

		/// <summary>
		/// Passing true adds the GUID only if absent. Passing false removes it, which does nothing
		/// for an absent GUID.
		/// </summary>
		public void SetQuestIsDirty(string questGuid, bool setIsDirty)
		{
		    if (setIsDirty && dirtyQuests.Contains(questGuid) == false)
		    {
			    dirtyQuests.Add(questGuid);
		    }
		    else if (setIsDirty == false)
		    {
				// Remove the quest might not exist in the list
				dirtyQuests.Remove(questGuid);
			}
		}

		public bool WasQuestStartedInCurrentRun(string questGuid)
		{
			return questsStartedInCurrentRun.Contains(questGuid);
		}

		public void ClearQuestsStartedInCurrentRun()
		{
			questsStartedInCurrentRun.Clear();
		}

		/// <summary>
		/// Appends without checking for an existing entry, so a repeated GUID is stored again.
		/// WasQuestStartedInCurrentRun only tests for presence.
		/// </summary>
		public void AddQuestStartedInCurrentRun(string questGuid)
		{
			questsStartedInCurrentRun.Add(questGuid);
		}

		/// <summary>
		/// Scans in insertion order, so if an interactable was paired more than once the earliest
		/// entry wins. On a miss the out value is string.Empty, not null.
		/// </summary>
		public bool TryGetRolledRunOnlyQuestForInteractable(EntityHandle interactableHandle, out string questGuid)
		{
			foreach (var rolledRunOnlyQuest in rolledRunOnlyQuests)
			{
				if (rolledRunOnlyQuest.GetInteractableHandle() == interactableHandle)
				{
					questGuid = rolledRunOnlyQuest.GetQuestDataGuid();
					return true;
				}
			}

			questGuid = string.Empty;
			return false;
		}

		/// <summary>
		/// Appends a new pairing without checking whether the interactable already has one.
		/// </summary>
		public void AddRolledRunOnlyQuestForInteractable(EntityHandle interactableHandle, string questGuid)
		{
			var rolledRunOnlyQuest = new RolledRunOnlyQuest(interactableHandle, questGuid);
			rolledRunOnlyQuests.Add(rolledRunOnlyQuest);
		}

		public void ClearRolledRunOnlyQuestsForInteractable(EntityHandle interactableHandle)
		{
			rolledRunOnlyQuests.Clear();
		}

		/// <summary>
		/// Returns the live list typed as read-only, so later adds and removals show through to
		/// whoever holds it.
		/// </summary>
		public IReadOnlyList<PendingQuestReward.IReadonly> GetPendingQuestRewards()
		{
			return pendingQuestRewards;
		}

		/// <summary>
		/// The reward is built first only to obtain its transaction GUID. If a reward with that
		/// GUID is already pending, the new one is discarded and the existing one keeps its own
		/// numGrantFailures.
		/// </summary>
		public void AddPendingQuestReward(string questDataGuid, string cosmeticDataGuid, int numGrantFailures)
		{
			var reward = new PendingQuestReward(questDataGuid, cosmeticDataGuid, numGrantFailures);
			if (TryFindPendingQuestReward(reward.GetTransactionGuid(), out var _) == false)
			{
				pendingQuestRewards.Add(reward);
			}
		}

		/// <summary>
		/// Performs a linear scan with string equality and returns the stored instance itself, so
		/// changes made through result alter the pending list's entry. result is null on a miss.
		/// </summary>
		public bool TryFindPendingQuestReward(string transactionId, out PendingQuestReward result)
		{
			foreach (var pendingQuestReward in pendingQuestRewards)
			{
				if (pendingQuestReward.GetTransactionGuid() == transactionId)
				{
					result = pendingQuestReward;
					return true;
				}
			}
			result = null;
			return false;
		}

		/// <summary>
		/// Removes every entry with that GUID; an unknown GUID removes nothing.
		/// </summary>
		public void RemovePendingQuestReward(string transactionGuid)
		{
			pendingQuestRewards.RemoveAll(i => i.GetTransactionGuid() == transactionGuid);
		}

		/// <summary>
		/// Mutates the stored reward in place. An unknown GUID does nothing, so no reward gets
		/// created here.
		/// </summary>
		public void IncrementNumGrantFailuresForPendingQuestReward(string transactionGuid)
		{
			if (TryFindPendingQuestReward(transactionGuid, out var pendingQuestReward))
			{
				pendingQuestReward.SetNumGrantFailures(pendingQuestReward.GetNumGrantFailures() + 1);
			}
		}

		/// <summary>
		/// Folds each serialized field into the hash in the same order as the schema slots 0 to 11,
		/// then returns the accumulated value. questStateCache is excluded because it is derived
		/// from questStates. A new field must be added both here and in CopyTo to be covered by
		/// either.
		/// </summary>
		public int GetVerifyHash(VerifyHash hash)
		{
			hash.Advance(ownerEntHandle);
			
			hash.Advance(dailyQuestDayLastRefreshed);
			
			hash.AdvanceList(questStates);
			hash.AdvanceList(trackedQuests);
			hash.AdvanceList(trackedRunQuests);
			hash.AdvanceList(dirtyQuests);
			hash.AdvanceList(questsStartedInCurrentRun);
			hash.AdvanceList(runQuestsCompletedInCurrentRun);
			hash.AdvanceList(rolledRunOnlyQuests);
		    hash.Advance(shouldEvalChanges);
		    hash.AdvanceList(pendingQuestRewards);
			
			hash.Advance(questActiveStateChangeCounter);
			return hash.hash;
		}

		/// <summary>
		/// Overwrites copyTo's state with this context's state and returns copyTo. The target's
		/// cache is cleared rather than copied, because its questStates is replaced; questStates is
		/// itself cleared before its list copy. String lists go through ShallowCopyTo, and lists of
		/// objects go through CopyTo.
		/// </summary>
		public QuestContext CopyTo(QuestContext copyTo)
		{
			copyTo.questStateCache.Clear();
			copyTo.ownerEntHandle = this.ownerEntHandle;
			copyTo.dailyQuestDayLastRefreshed = this.dailyQuestDayLastRefreshed;
			copyTo.questStates.Clear();
			this.questStates.CopyTo(copyTo.questStates);
			this.trackedQuests.ShallowCopyTo(copyTo.trackedQuests);
			this.trackedRunQuests.ShallowCopyTo(copyTo.trackedRunQuests);
			this.dirtyQuests.ShallowCopyTo(copyTo.dirtyQuests);
			this.questsStartedInCurrentRun.ShallowCopyTo(copyTo.questsStartedInCurrentRun);
			this.runQuestsCompletedInCurrentRun.ShallowCopyTo(copyTo.runQuestsCompletedInCurrentRun);
			this.rolledRunOnlyQuests.CopyTo(copyTo.rolledRunOnlyQuests);
			copyTo.shouldEvalChanges = this.shouldEvalChanges;
			this.pendingQuestRewards.CopyTo(copyTo.pendingQuestRewards);
			copyTo.questActiveStateChangeCounter = this.questActiveStateChangeCounter;
			return copyTo;
		}

		/// <summary>
		/// Maps a quest type to the list it is tracked in: every listed type except RunOnly shares
		/// trackedQuests. Any other enum value logs an error and returns null, which each caller
		/// here checks.
		/// </summary>
		private List<string> GetTrackedList(QuestType type)
		{
			switch (type)
			{
				case QuestType.Main:
				case QuestType.Side:
					return trackedQuests;
				case QuestType.Task:
				case QuestType.Season_Achievement:
				case QuestType.Daily:
					return trackedQuests;
				case QuestType.RunOnly:
					return trackedRunQuests;
				default:
					Log.Error(LogGroups.Gameplay, $"Trying to retrieve a list of tracked quests for invalid type. QuestType-{type}");
					return null;
			}
		}

		/// <summary>
		/// Adds each GUID at most once. No method in this class removes single entries from this
		/// list.
		/// </summary>
		public void AddRunQuestCompletedInCurrentRun(string questGuid)
		{
			if (runQuestsCompletedInCurrentRun.Contains(questGuid) == false)
			{
				runQuestsCompletedInCurrentRun.Add(questGuid);
			}
		}

		/// <summary>
		/// Returns a live read-only view, so entries added later are visible to the holder.
		/// </summary>
		public IReadOnlyList<string> GetRunQuestsCompletedInCurrentRun()
		{
			return runQuestsCompletedInCurrentRun;
		}

		/// <summary>
		/// This counter is serialized, hashed and copied along with the rest of the state. This
		/// class only stores it and never increments it itself.
		/// </summary>
		public int GetQuestActiveStateChangeCounter()
		{
			return questActiveStateChangeCounter;
		}

		public void SetQuestActiveStateChangeCounter(int counter)
		{
			questActiveStateChangeCounter = counter;
		}
	}
}
