/*
 * Keeps one QuestContext per registered entity and answers quest calls by finding that entity's
 * context, then forwarding to it or to the QuestState it holds. Contexts live in a list, which is
 * what gets hashed, copied and serialized. They also live in an EntityHandleCache keyed by owner
 * handle, which every lookup goes through, and RegisterEntity and UnregisterEntity update both
 * together. When a handle has no context, most methods assert and then fall back to a neutral
 * result: 0, false, an empty list or no action. The nested FbQuestDB stores the list as a
 * FlatBuffers vector of QuestContext tables.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;

namespace LansaLix.Ares
{
	public class QuestDB : IWorldStateSystem, IWorldStateSystemReadonly, IVerifyHash, ICopyTo<QuestDB>, QuestDB.IReadonly
	{
		/// <summary>
		/// Primary store of contexts; the cache is built from it, and its order is the order that
		/// hashing and Pack walk through.
		/// </summary>
		List<QuestContext> questContexts = new List<QuestContext>();

		/// <summary>
		/// Index from owner handle to context. CopyTo and UnPackTo do not copy it; they clear it on
		/// the target, and InitCache is the routine handed to it for refilling from questContexts.
		/// </summary>
		[WsNotCopied]
		readonly EntityHandleCache<QuestContext> questContextsCache;

		public QuestDB()
		{
			questContextsCache = new EntityHandleCache<QuestContext>(InitCache);
		}

		/// <summary>
		/// Adds each context in the list under its owner handle; it is passed to the cache at
		/// construction, not called here.
		/// </summary>
		void InitCache()
		{
			foreach (QuestContext questContext in questContexts)
			{
				questContextsCache.Add(questContext.GetOwnerEntityHandle(), questContext);
			}
		}

		/// <summary>
		/// Passes expectToFind false so that checking for an absent entity does not raise the
		/// assertion.
		/// </summary>
		public bool GetHasEntity(EntityHandle entHandle)
		{
			return FindQuestContext(entHandle, false) != null;
		}

		/// <summary>
		/// Searches only the cache, never the list, so a context missing from the cache is not
		/// found even if the list holds it.
		/// </summary>
		QuestContext? FindQuestContext(
			EntityHandle entHandle,
			bool expectToFind = true
		)
		{
			QuestContext? questContext = questContextsCache.Get(entHandle);
			// Inside this branch the context is null and expectToFind is true, so the asserted
			// condition is always false here; the handle's text becomes the message.
			if ((questContext == null) && expectToFind)
			{
				Log.Assert(
					LogGroups.Engine,
					questContext != null || expectToFind == false,
					entHandle.ToString()
				);
			}

			return questContext;
		}

		public void StartQuest(
			EntityHandle entityHandle,
			string questDataGuid
		)
		{
			// For an unknown entity both FindQuestContext and the next line assert, and the
			// null-conditional call then does nothing.
			QuestContext? questContext = FindQuestContext(entityHandle);
			Log.Assert(LogGroups.Engine, questContext != null);
			questContext?.StartQuest(questDataGuid);
		}

		public QuestState? FindQuestState(
			EntityHandle entHandle,
			string questDataGuid
		)
		{
			QuestContext? questContext = FindQuestContext(entHandle);
			Log.Assert(LogGroups.Engine, questContext != null);

			return questContext?.FindQuestState(questDataGuid);
		}

		/// <summary>
		/// Returns 0 both for an unknown entity and for a quest with no state, so a 0 alone does
		/// not tell those cases apart from progress that really is 0.
		/// </summary>
		public int FindQuestSubObjectiveProgress(
			EntityHandle entHandle,
			string questDataGuid,
			string subObjectiveId
		)
		{
			QuestContext? questContext = FindQuestContext(entHandle);
			Log.Assert(LogGroups.Engine, questContext != null);

			QuestState? questState = questContext?.FindQuestState(questDataGuid);
			if (questState == null)
			{
				return 0;
			}

			return questState.FindAbsoluteProgressForSubObjective(subObjectiveId);
		}

		public int FindQuestSubObjectiveCompletionBlockerProgress(
			EntityHandle entHandle,
			string questDataGuid,
			string subObjectiveId,
			string completionBlockerId
		)
		{
			QuestContext? questContext = FindQuestContext(entHandle);
			Log.Assert(LogGroups.Engine, questContext != null);

			QuestState? questState = questContext?.FindQuestState(questDataGuid);
			if (questState == null)
			{
				return 0;
			}

			return questState.FindAbsoluteProgressForCompletionBlocker(subObjectiveId, completionBlockerId);
		}

		public bool DoesQuestSubObjectiveCompletionBlockerHaveProgress(
			EntityHandle entHandle,
			string questDataGuid,
			string subObjectiveId
		)
		{
			// The using block keeps a profiling sample named
			// QuestDB.DoesQuestSubObjectiveCompletionBlockerHaveProgress open around the lookup
			// and disposes it on both return paths.
			using (new ProfilingUtils.Sample(nameof(QuestDB) + "." + nameof(DoesQuestSubObjectiveCompletionBlockerHaveProgress)))
			{
				QuestContext? questContext = FindQuestContext(entHandle);
				Log.Assert(LogGroups.Engine, questContext != null);

				QuestState? questState = questContext?.FindQuestState(questDataGuid);
				if (questState != null)
				{
					return questState.DoesSubObjectiveHaveCompletionBlockerProgress(subObjectiveId);
				}
				return false;
			}
		}

		public void ResetQuestSubObjectiveProgress(EntityHandle entHandle, string questDataGuid, string subObjectiveId)
		{
			// Chains the two lookups and returns quietly when either the context or the quest
			// state is missing; FindQuestContext still asserts for an unknown entity.
			QuestState? questState = FindQuestContext(entHandle)?.FindQuestState(questDataGuid);
			if (questState == null)
				return;

			questState.ResetSubObjectiveProgress(subObjectiveId);
		}

		public void ResetQuestSubObjectiveBlockerProgress(EntityHandle entHandle, string questDataGuid, string subObjectiveId)
		{
			QuestState? questState = FindQuestContext(entHandle)?.FindQuestState(questDataGuid);
			if (questState == null)
				return;

			questState.ResetSubObjectiveBlockersProgress(subObjectiveId);
		}

		public void GetActiveQuests(
			EntityHandle entHandle,
			List<string> activeQuests
		)
		{
			QuestContext? questContext = FindQuestContext(entHandle);
			Log.Assert(LogGroups.Engine, questContext != null);

			questContext?.GetActiveQuests(activeQuests);
		}

		/// <summary>
		/// A quest counts as active exactly when its context holds a QuestState for the guid; for
		/// an unknown entity this asserts and returns false.
		/// </summary>
		public bool IsQuestActive(
			EntityHandle entHandle,
			string questDataGuid
		)
		{
			QuestState? questState = FindQuestState(entHandle, questDataGuid);
			return questState != null;
		}

		public void RemoveQuest(
			EntityHandle entHandle,
			string questDataGuid
		)
		{
			QuestContext? questContext = FindQuestContext(entHandle);
			Log.Assert(LogGroups.Engine, questContext != null);

			questContext?.RemoveQuest(questDataGuid);
		}

		public int GetDailyQuestDayLastRefreshed(EntityHandle entHandle)
		{
			QuestContext? questContext = FindQuestContext(entHandle);
			// An entity with no context reports day 0.
			return questContext?.GetDailyQuestDayLastRefreshed() ?? 0;
		}

		public void SetDailyQuestDayLastRefreshed(
			EntityHandle entHandle,
			int dailyQuestDay
		)
		{
			QuestContext? questContext = FindQuestContext(entHandle);
			questContext?.SetDailyQuestDayLastRefreshed(dailyQuestDay);
		}

		public bool ShouldEvalQuestChanges(EntityHandle entHandle)
		{
			QuestContext? questContext = FindQuestContext(entHandle);
			if (questContext == null)
			{
				return false;
			}

			return questContext.ShouldEvalChanges();
		}

		public void SetShouldEvalQuestChanges(EntityHandle entHandle)
		{
			QuestContext? questContext = FindQuestContext(entHandle);
			questContext?.SetShouldEvalChanges(true);
		}

		/// <summary>
		/// This overload, which takes no handle, sets the flag on every registered context, not
		/// just one.
		/// </summary>
		public void SetShouldEvalQuestChanges()
		{
			foreach (QuestContext questContext in questContexts)
			{
				questContext.SetShouldEvalChanges(true);
			}
		}

		public void ClearShouldEvalQuestChanges(EntityHandle entHandle)
		{
			QuestContext? questContext = FindQuestContext(entHandle);
			questContext?.SetShouldEvalChanges(false);
		}

		public void GetAllTrackedQuests(EntityHandle playerHandle, List<string> results)
		{
			QuestContext? context = FindQuestContext(playerHandle);
			context?.GetAllTrackedQuests(results);
		}

		public bool GetIsQuestTracked(EntityHandle playerHandle, string questDataGuid)
		{
			using (new ProfilingUtils.Sample(nameof(QuestDB) + "." + nameof(GetIsQuestTracked)))
			{
				QuestContext? context = FindQuestContext(playerHandle);
				if (context != null)
				{
					return context.IsQuestTracked(questDataGuid);
				}
				return false;
			}
		}

		public int GetNumTrackedQuests(EntityHandle playerHandle, QuestType questType)
		{
			QuestContext? context = FindQuestContext(playerHandle);
			// Reports 0 tracked quests for an entity with no context.
			return context == null ? 0 : context.GetNumTrackedQuests(questType);
		}

		public void AddTrackedQuest(EntityHandle playerHandle, string questGuid, QuestType questType)
		{
			QuestContext? context = FindQuestContext(playerHandle);
			context?.AddTrackedQuest(questGuid, questType);
		}

		public void RemoveTrackedQuest(EntityHandle playerHandle, string questGuid)
		{
			QuestContext? context = FindQuestContext(playerHandle);
			context?.RemoveTrackedQuest(questGuid);
		}

		public void SetQuestIsDirty(EntityHandle playerHandle, string questGuid, bool setIsDirty)
		{
			QuestContext? context = FindQuestContext(playerHandle);
			if (context != null)
			{
				context.SetQuestIsDirty(questGuid, setIsDirty);
			}
		}
		
		public bool IsQuestDirty(EntityHandle playerHandle, string questGuid)
		{
			QuestContext? context = FindQuestContext(playerHandle);
			if (context == null)
			{
				return false;
			}
			return context.IsQuestDirty(questGuid);
		}

		public void GetAllDirtyQuests(EntityHandle playerHandle, List<string> results)
		{
			QuestContext? context = FindQuestContext(playerHandle);
			context?.GetAllDirtyQuests(results);
		}

		public bool WasQuestStartedInCurrentRun(EntityHandle playerHandle, string questGuid)
		{
			QuestContext? context = FindQuestContext(playerHandle);
			if (context == null)
			{
				return false;
			}
			return context.WasQuestStartedInCurrentRun(questGuid);
		}


		public void ClearQuestsStartedInCurrentRun(EntityHandle playerHandle)
		{
			QuestContext? context = FindQuestContext(playerHandle);
			context?.ClearQuestsStartedInCurrentRun();
		}

		public void AddQuestStartedInCurrentRun(EntityHandle playerHandle, string questGuid)
		{
			QuestContext? context = FindQuestContext(playerHandle);
			context?.AddQuestStartedInCurrentRun(questGuid);
		}

		public bool TryGetRolledRunOnlyQuestForInteractable(EntityHandle playerHandle, EntityHandle interactableHandle, out string questGuid)
		{
			QuestContext? context = FindQuestContext(playerHandle);
			// The out parameter is set to the empty string before the early return because C#
			// requires it to be assigned on every path; otherwise the context's own Try method
			// assigns it.
			questGuid = string.Empty;
			if (context == null)
				return false;
			
			return context.TryGetRolledRunOnlyQuestForInteractable(interactableHandle, out questGuid);
		}

		public void AddRolledRunOnlyQuestForInteractable(EntityHandle playerHandle, EntityHandle interactableHandle, string questGuid)
		{
			QuestContext? context = FindQuestContext(playerHandle);
			context?.AddRolledRunOnlyQuestForInteractable(interactableHandle, questGuid);
		}

		public void ClearRolledRunOnlyQuestsForInteractable(EntityHandle playerHandle, EntityHandle interactableHandle)
		{
			QuestContext? context = FindQuestContext(playerHandle);
			context?.ClearRolledRunOnlyQuestsForInteractable(interactableHandle);
		}
		
		public IReadOnlyList<PendingQuestReward.IReadonly> GetPendingQuestRewards(EntityHandle playerHandle)
		{
			QuestContext? context = FindQuestContext(playerHandle);
			// Falls back to a shared empty array, so callers get a list they can enumerate even
			// for an unknown entity.
			return context?.GetPendingQuestRewards() ?? Array.Empty<PendingQuestReward.IReadonly>();
		}

		public void AddPendingQuestReward(EntityHandle playerHandle, string questDataGuid, string cosmeticDataGuid, int numGrantFailures)
		{
			QuestContext? context = FindQuestContext(playerHandle);
			context?.AddPendingQuestReward(questDataGuid, cosmeticDataGuid, numGrantFailures);
		}
		
		public bool TryFindPendingQuestReward(EntityHandle playerHandle, string transactionId, out PendingQuestReward.IReadonly? result)
		{
			QuestContext? context = FindQuestContext(playerHandle);
			if (context != null)
			{
				// The context gives back a mutable PendingQuestReward, which this method returns
				// only as the IReadonly interface type.
				bool success = context.TryFindPendingQuestReward(transactionId, out PendingQuestReward? mutableResult);
				result = mutableResult;
				return success;
			}
			result = null;
			return false;
		}

		public void RemovePendingQuestReward(EntityHandle playerHandle, string transactionGuid)
		{
			QuestContext? context = FindQuestContext(playerHandle);
			context?.RemovePendingQuestReward(transactionGuid);
		}

		public void IncrementNumGrantFailuresForPendingQuestReward(EntityHandle playerHandle, string transactionGuid)
		{
			QuestContext? context = FindQuestContext(playerHandle);
			context?.IncrementNumGrantFailuresForPendingQuestReward(transactionGuid);
		}

		public void AddRunQuestCompletedInCurrentRun(EntityHandle playerHandle, string questGuid)
		{
			QuestContext? context = FindQuestContext(playerHandle);
			context?.AddRunQuestCompletedInCurrentRun(questGuid);
		}
		
		public IReadOnlyList<string> GetRunQuestsCompletedInCurrentRun(EntityHandle playerHandle)
		{
			QuestContext? context = FindQuestContext(playerHandle);
			return context?.GetRunQuestsCompletedInCurrentRun() ?? Array.Empty<string>();
		}
		
		public int GetQuestActiveStateChangeCounter(EntityHandle playerHandle)
		{
			QuestContext? context = FindQuestContext(playerHandle);
			return context?.GetQuestActiveStateChangeCounter() ?? 0;
		}

		public void SetQuestActiveStateChangeCounter(EntityHandle playerHandle, int counter)
		{
			QuestContext? context = FindQuestContext(playerHandle);
			context?.SetQuestActiveStateChangeCounter(counter);
		}

		public void RegisterEntity(EntityHandle entHandle)
		{
			// A handle may be registered only once; a second registration trips this assertion.
			Log.Assert(LogGroups.Gameplay, GetHasEntity(entHandle) == false);

			QuestContext questContext = new QuestContext();
			questContext.SetOwnerEntityHandle(entHandle);
			questContexts.Add(questContext);
			
			// Lookups search only the cache, so any context added to the list must be added here
			// too, or it cannot be found.
			questContextsCache.Add(questContext.GetOwnerEntityHandle(), questContext);
		}


		public void UnregisterEntity(EntityHandle entHandle)
		{
			// expectToFind is false, so unregistering a handle that was never registered does
			// nothing and raises no assertion; otherwise the context leaves both the list and the
			// cache.
			QuestContext? questContext = FindQuestContext(entHandle, false);
			if (questContext != null)
			{
				questContexts.Remove(questContext);
				questContextsCache.Remove(questContext.GetOwnerEntityHandle());
			}

		}


		public int GetVerifyHash(VerifyHash hash)
		{
			// Only the list feeds the hash; the cache contributes nothing.
			hash.AdvanceList(questContexts);
			return hash.hash;
		}

		public int GetRecordHash()
		{
			// Starts from a new VerifyHash instead of a caller's running one, so the value covers
			// this database alone.
			VerifyHash hash = new VerifyHash(null);
			hash.AdvanceList(questContexts);
			return hash.hash;
		}
		
		public QuestDB CopyTo(QuestDB copyTo)
		{
			// The target's cache is emptied before its list is overwritten, so it keeps no entries
			// from before the copy.
			copyTo.questContextsCache.Clear();
			CoreUtilShared.CopyTo(questContexts, copyTo.questContexts);
			return copyTo;
		}

		/// <summary>
		/// Read-only view: it lists lookups and getters, and none of the methods that start,
		/// remove, flag, register or unregister anything.
		/// </summary>
		public interface IReadonly
		{
			bool GetHasEntity(EntityHandle entHandle);
			QuestState? FindQuestState(EntityHandle entHandle, string questDataGuid);
			int FindQuestSubObjectiveProgress(EntityHandle entHandle, string questDataGuid, string subObjectiveId);
			int FindQuestSubObjectiveCompletionBlockerProgress(EntityHandle entHandle, string questDataGuid, string subObjectiveId, string completionBlockerId);
			bool DoesQuestSubObjectiveCompletionBlockerHaveProgress(EntityHandle entHandle, string questDataGuid, string subObjectiveId);
			void GetActiveQuests(EntityHandle entHandle, List<string> activeQuestIds);
			bool IsQuestActive(EntityHandle entHandle, string questDataGuid);
			int GetRecordHash();
			int GetDailyQuestDayLastRefreshed(EntityHandle entHandle);
			bool ShouldEvalQuestChanges(EntityHandle entHandle);
			bool GetIsQuestTracked(EntityHandle playerHandle, string questDataGuid);
			void GetAllTrackedQuests(EntityHandle playerHandle, List<string> results);
			void GetAllDirtyQuests(EntityHandle playerHandle, List<string> results);
			bool IsQuestDirty(EntityHandle playerHandle, string questGuid);
			bool WasQuestStartedInCurrentRun(EntityHandle playerHandle, string questGuid);
			bool TryGetRolledRunOnlyQuestForInteractable(EntityHandle playerHandle, EntityHandle interactableHandle, out string questGuid);
			IReadOnlyList<PendingQuestReward.IReadonly> GetPendingQuestRewards(EntityHandle playerHandle);
			bool TryFindPendingQuestReward(EntityHandle playerHandle, string transactionId, out PendingQuestReward.IReadonly? result);
			IReadOnlyList<string> GetRunQuestsCompletedInCurrentRun(EntityHandle playerHandle);
			int GetQuestActiveStateChangeCounter(EntityHandle playerHandle);
		}

		/// <summary>
		/// FlatBuffers view with a single field, in slot 4, holding a vector of offsets to
		/// QuestContext tables.
		/// </summary>
		public struct FbQuestDB : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbQuestDB GetRootAsFbQuestDB(ByteBuffer _bb) { return GetRootAsFbQuestDB(_bb, new FbQuestDB()); }
			public static FbQuestDB GetRootAsFbQuestDB(ByteBuffer _bb, FbQuestDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) {
				__p = new Table(_i, _bb);
			}

			public FbQuestDB __assign(int _i, ByteBuffer _bb) {
				__init(_i, _bb);
				return this;
			}

			public QuestContext.FbQuestContext? QuestContexts(int j) {
				int o = __p.__offset(4);
				// Element j's offset is stored at the vector start plus j*4 bytes, so j=2 reads
				// from start+8; __indirect follows that relative offset to the table. The result
				// is null when the field is absent.
				return o != 0 ? (QuestContext.FbQuestContext?)(new QuestContext.FbQuestContext()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null;
			}

			public int QuestContextsLength {
				get {
					int o = __p.__offset(4);
					// An absent vector reads as length 0, so unpacking a buffer without this field
					// gives an empty list.
					return o != 0 ? __p.__vector_len(o) : 0;
				}
			}

			public static Offset<QuestDB.FbQuestDB> CreateFbQuestDB(FlatBufferBuilder builder,
				IFlatBufferContext context,
				VectorOffset questContextsOffset = default(VectorOffset)) {
				builder.StartTable(1);
				FbQuestDB.AddQuestContexts(builder, questContextsOffset);
				return FbQuestDB.EndFbQuestDB(builder);
			}

			public static void StartFbQuestDB(FlatBufferBuilder builder) { builder.StartTable(1); }
			public static void AddQuestContexts(FlatBufferBuilder builder, VectorOffset questContextsOffset) { builder.AddOffset(0, questContextsOffset.Value, 0); }
			/// <summary>
			/// The builder writes back to front, so offsets are added from last to first, which
			/// leaves data[0] first in the finished vector. StartVector gets element size 4, the
			/// element count, and alignment 4.
			/// </summary>
			public static VectorOffset CreateQuestContextsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<QuestContext.FbQuestContext>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			/// <summary>
			/// Passes the whole array in one Add call instead of adding elements in a reverse loop.
			/// </summary>
			public static VectorOffset CreateQuestContextsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<QuestContext.FbQuestContext>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartQuestContextsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static Offset<QuestDB.FbQuestDB> EndFbQuestDB(FlatBufferBuilder builder) {
				int o = builder.EndTable();
				return new Offset<QuestDB.FbQuestDB>(o);
			}

			public LansaLix.Ares.QuestDB UnPack() {
				var _o = new LansaLix.Ares.QuestDB();
				this.UnPackTo(_o);
				return _o;
			}

			public LansaLix.Ares.QuestDB UnPackTo(LansaLix.Ares.QuestDB _o) {
				// Clears the cache before the list is replaced, so it holds no entries for the
				// discarded contexts.
				_o.questContextsCache.Clear();
				_o.questContexts = new System.Collections.Generic.List<QuestContext>();
				// Each element is unpacked into a new QuestContext in vector order, the same order
				// Pack wrote them.
				for(int _j = 0; _j < this.QuestContextsLength; ++_j) { _o.questContexts.Add(this.QuestContexts(_j).HasValue ? this.QuestContexts(_j).Value.UnPack() : null); }
				return _o;
			}

			public static Offset<QuestDB.FbQuestDB> Pack(FlatBufferBuilder builder, LansaLix.Ares.QuestDB _o, IFlatBufferContext context) {
				if (_o == null) return default(Offset<QuestDB.FbQuestDB>);
				var _questContexts = default(VectorOffset);
				// A null list leaves the vector offset at its default, so the field is left out
				// and reads back as an empty list.
				if (_o.questContexts != null) {
					var __questContexts = new Offset<QuestContext.FbQuestContext>[_o.questContexts.Count];
					// Every child table is packed before the vector, and the vector before this
					// table, because FlatBuffers cannot build one object while another is still
					// open.
					for (var _j = 0; _j < __questContexts.Length; ++_j) { __questContexts[_j] = QuestContext.FbQuestContext.Pack(builder, _o.questContexts[_j], context); }
					_questContexts = FbQuestDB.CreateQuestContextsVector(builder, context, __questContexts);
				}
				return CreateFbQuestDB(
					builder, context,
					_questContexts);
			}
		};
	}
}
