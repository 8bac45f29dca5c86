/*
 * Keeps one SeasonContext per registered entity and sends every season query or change for an
 * entity to that entity's context. The contexts live in a list that is copied, hashed and
 * serialized. Lookups go through a cache keyed by entity handle, which is left out of world-state
 * copying and is cleared whenever the list is replaced; InitCache rebuilds it from the list. Each
 * accessor finds its context through FindSeasonContext, which asserts when the entity is missing,
 * and then returns an empty or zero result or does nothing. The nested FbSeasonDB stores the list
 * as a FlatBuffers vector of SeasonContext tables.
 */
using System;
using System.Collections.Generic;

namespace LansaLix.Ares
{
    /// <summary>
    /// IReadonly exposes only the queries, so a holder of that view cannot register entities or
    /// change any season state.
    /// </summary>
    public class SeasonDB : IWorldStateSystem, IWorldStateSystemReadonly, IVerifyHash, ICopyTo<SeasonDB>, SeasonDB.IReadonly
    {
        /// <summary>
        /// Marked WsNotCopied, so the cache stays out of world-state copying; its entries point at
        /// context objects of this instance's own list, which is why CopyTo and UnPackTo clear it
        /// instead of copying it.
        /// </summary>
        [WsNotCopied]
        EntityHandleCache<SeasonContext> seasonContextsCache;               // Cache entity handles -> seasonContext

        /// <summary>
        /// The list is the store that counts: CopyTo, GetVerifyHash and Pack read only this list,
        /// and its order is the order used for hashing and for serialization.
        /// </summary>
        List<SeasonContext> seasonContexts = new List<SeasonContext>();

        public SeasonDB()
        {
            // The cache gets InitCache so its entries can be rebuilt from seasonContexts; UnPack
            // also creates its SeasonDB through this constructor, so unpacked instances get the
            // same callback.
            seasonContextsCache = new EntityHandleCache<SeasonContext>(InitCache);
        }

        /// <summary>
        /// Adds every context in the list, keyed by its owner handle; it reads nothing but the
        /// list, so its entries are only complete once the list is fully filled.
        /// </summary>
        void InitCache()
        {
            foreach (var seasonContext in seasonContexts)
            {
                seasonContextsCache.Add(seasonContext.GetOwnerEntityHandle(), seasonContext);
            }
        }

        /// <summary>
        /// Looks the handle up in the cache and returns null on a miss; unless expectToFind is
        /// false, a miss also logs an assertion carrying the handle's text. Most callers keep the
        /// default, so using an unregistered entity is reported and then falls back to an empty,
        /// zero or no-op result.
        /// </summary>
        private SeasonContext FindSeasonContext(EntityHandle entHandle, bool expectToFind = true)
        {
            SeasonContext seasonContext = seasonContextsCache.Get(entHandle);

            Log.Assert(LogGroups.Engine, seasonContext != null || !expectToFind, entHandle.ToString());

            return seasonContext;
        }

        /// <summary>
        /// The target's cache is cleared before the list is copied, so none of its entries keeps
        /// pointing at context objects the copy may replace.
        /// </summary>
        public SeasonDB CopyTo(SeasonDB copyTo)
        {
            copyTo.seasonContextsCache.Clear();
            CoreUtilShared.CopyTo<SeasonContext>(seasonContexts, copyTo.seasonContexts);

            return copyTo;
        }

        /// <summary>
        /// Hashes the contexts in list order and leaves the cache out, so two databases holding the
        /// same contexts in a different order hash differently.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.AdvanceList(seasonContexts);

            return hash.hash;
        }

        /// <summary>
        /// Passes expectToFind false so that probing for an unknown entity raises no assertion.
        /// </summary>
        public bool GetHasEntity(EntityHandle entHandle)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle, false);
            return seasonContext != null;
        }

        /// <summary>
        /// Does not check for an existing context, so registering the same handle twice appends a
        /// second context to the list; the new context holds only its owner handle until setters
        /// fill in the rest.
        /// </summary>
        public void RegisterEntity(EntityHandle entHandle)
        {
            SeasonContext exploreContext = new SeasonContext();
            exploreContext.SetOwnerEntityHandle(entHandle);

            seasonContexts.Add(exploreContext);

            // The cache entry is added at the same time as the list entry, so lookups work at once
            // without a rebuild.
            seasonContextsCache.Add(entHandle, exploreContext);
        }
        /// <summary>
        /// An unknown handle is a silent no-op; otherwise the context is removed from both the list
        /// and the cache, keeping the two in step.
        /// </summary>
        public void UnregisterEntity(EntityHandle entHandle)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle, false);
            if (seasonContext != null)
            {
                seasonContexts.Remove(seasonContext);
                seasonContextsCache.Remove(entHandle);
            }
        }

        /// <summary>
        /// Returns string.Empty for an entity with no context, after FindSeasonContext has
        /// asserted.
        /// </summary>
        public string GetCurrentSeasonGuid(EntityHandle entHandle)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return string.Empty;
            }

            return seasonContext.GetCurrentSeasonGuid();
        }

        /// <summary>
        /// Same fallback as GetCurrentSeasonGuid: string.Empty when the entity has no context.
        /// </summary>
        public string GetCurrentSeasonSliceGuid(EntityHandle entHandle)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return string.Empty;
            }

            return seasonContext.GetCurrentSeasonSliceGuid();
        }

        /// <summary>
        /// Like the other setters, this returns without any change when the entity has no context;
        /// the value is not checked here and goes straight to the context.
        /// </summary>
        public void SetCurrentSeasonGuid(EntityHandle entHandle, string setCurrentSeasonGuid)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return;
            }

            seasonContext.SetCurrentSeasonGuid(setCurrentSeasonGuid);
        }

        public void SetCurrentSeasonSliceGuid(EntityHandle entHandle, string setCurrentSeasonSliceGuid)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return;
            }

            seasonContext.SetCurrentSeasonSliceGuid(setCurrentSeasonSliceGuid);
        }
        /// <summary>
        /// Records the reward under its season data guid; how duplicates are handled is up to
        /// SeasonContext.
        /// </summary>
        public void AddPendingSeasonReward(EntityHandle entHandle, string seasonDataGuid, string seasonRewardDataGuid)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return;
            }

            seasonContext.AddPendingSeasonReward(seasonDataGuid, seasonRewardDataGuid);
        }
        /// <summary>
        /// Fills the caller's list instead of allocating one; for a missing context the list is
        /// left exactly as passed in.
        /// </summary>
        public void GetPendingSeasonRewards(EntityHandle entHandle, List<PendingSeasonReward.IReadonly> results)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return;
            }

            seasonContext.GetPendingSeasonRewards(results);
        }
        /// <summary>
        /// False for a missing context, so an unregistered entity never shows a reward as pending.
        /// </summary>
        public bool IsSeasonRewardPending(EntityHandle entHandle, string seasonRewardDataGuid)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return false;
            }

            return seasonContext.IsSeasonRewardPending(seasonRewardDataGuid);
        }
        public bool IsSeasonRewardClaimed(EntityHandle entHandle, string seasonRewardDataGuid)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return false;
            }

            return seasonContext.IsSeasonRewardClaimed(seasonRewardDataGuid);
        }
        /// <summary>
        /// For a missing context this returns the shared empty array, so callers can iterate
        /// without a null check; otherwise the list comes straight from the context.
        /// </summary>
        public IReadOnlyList<PendingSeasonReward.IReadonly> GetPendingSeasonRewards(EntityHandle entHandle)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return Array.Empty<PendingSeasonReward.IReadonly>();
            }

            return seasonContext.GetPendingSeasonRewards();
        }
        public void RemovePendingSeasonReward(EntityHandle entHandle, string seasonRewardDataGuid)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return;
            }

            seasonContext.RemovePendingSeasonReward(seasonRewardDataGuid);
        }
        /// <summary>
        /// No-op without a context; otherwise the guid goes to the context as given.
        /// </summary>
        public void AddPremiumPassOwnedGuid(EntityHandle entHandle, string premiumPassOwnedGuid)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return;
            }

            seasonContext.AddPremiumPassOwnedGuid(premiumPassOwnedGuid);
        }
        public IReadOnlyList<string> GetPremiumPassesOwnedGuids(EntityHandle entHandle)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return Array.Empty<string>();
            }

            return seasonContext.GetPremiumPassesOwnedGuids();
        }
        /// <summary>
        /// Scans the owned guids one by one using ordinal string equality, so a guid that differs
        /// only in case does not match; it also returns false when the entity has no context.
        /// </summary>
        public bool GetOwnsPremiumPass(EntityHandle entHandle, string premiumPassGuid)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext != null)
            {
                foreach (var ownedPremiumPassGuid in seasonContext.GetPremiumPassesOwnedGuids())
                {
                    if (ownedPremiumPassGuid == premiumPassGuid)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// False for a missing context; otherwise the answer comes from the context's
        /// HasSeasonRewardBeenClaimed.
        /// </summary>
        public bool HasSeasonRewardBeenClaimed(EntityHandle entHandle, string seasonRewardDataGuid)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return false;
            }

            return seasonContext.HasSeasonRewardBeenClaimed(seasonRewardDataGuid);
        }
        public void AddClaimedSeasonReward(EntityHandle entHandle, string seasonRewardDataGuid)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return;
            }

            seasonContext.AddClaimedSeasonReward(seasonRewardDataGuid);
        }
        /// <summary>
        /// Like the pending-rewards overload, this leaves the caller's list untouched when the
        /// entity has no context.
        /// </summary>
        public void GetClaimedSeasonRewards(EntityHandle entHandle, List<ClaimedSeasonReward.IReadonly> results)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return;
            }

            seasonContext.GetClaimedSeasonRewards(results);
        }
        public IReadOnlyList<ClaimedSeasonReward.IReadonly> GetClaimedSeasonRewards(EntityHandle entHandle)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return Array.Empty<ClaimedSeasonReward.IReadonly>();
            }

            return seasonContext.GetClaimedSeasonRewards();
        }
        /// <summary>
        /// Cheat path that clears the context's claimed rewards; does nothing when the entity has
        /// no context.
        /// </summary>
        public void CheatClearClaimedSeasonRewards(EntityHandle entHandle)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return;
            }

            seasonContext.CheatClearClaimedSeasonRewards();
        }
        /// <summary>
        /// Forwards to the context's SetCheatSeasonTimeShiftHours; no range check is made here, so
        /// negative hours pass through unchanged.
        /// </summary>
        public void CheatSetSeasonTimeShiftHours(EntityHandle entHandle, int hours)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return;
            }

            seasonContext.SetCheatSeasonTimeShiftHours(hours);
        }

        /// <summary>
        /// Returns 0 hours for a missing context, the same value as having no shift.
        /// </summary>
        public int GetCheatSeasonTimeShiftHours(EntityHandle entHandle)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return 0;
            }

            return seasonContext.GetCheatSeasonTimeShiftHours();
        }

        /// <summary>
        /// string.Empty for a missing context; the selected-season progress methods below read the
        /// selected guid through this method, so this is the one place it is fetched for them.
        /// </summary>
        public string GetSelectedRewardsSeasonGuid(EntityHandle entHandle)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return string.Empty;
            }

            return seasonContext.GetSelectedRewardsSeasonGuid();
        }
        public void SetSelectedRewardsSeasonGuid(EntityHandle entHandle, string setSelectedSeasonDataGuid)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return;
            }

            seasonContext.SetSelectedRewardsSeasonGuid(setSelectedSeasonDataGuid);
        }
        public IReadOnlyList<SeasonProgress.IReadonly> GetAllRewardSeasonsProgress(EntityHandle entHandle)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return Array.Empty<SeasonProgress.IReadonly>();
            }

            return seasonContext.GetAllRewardSeasonsProgress();
        }
        public int GetSeasonRewardsProgressLevel(EntityHandle entHandle, string seasonDataGuid)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return 0;
            }

            return seasonContext.GetSeasonProgressLevel(seasonDataGuid);
        }
        /// <summary>
        /// Returns 0 at once for a missing context, so only one assertion is logged. Otherwise it
        /// reads the selected guid through GetSelectedRewardsSeasonGuid, which repeats the lookup,
        /// and asks the same context for that season's level.
        /// </summary>
        public int GetSelectedSeasonRewardsProgressLevel(EntityHandle entHandle)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return 0;
            }

            var selectedSeasonGuid = GetSelectedRewardsSeasonGuid(entHandle);
            return seasonContext.GetSeasonProgressLevel(selectedSeasonGuid);
        }
        /// <summary>
        /// Sets the level of the season named by seasonDataGuid, not the selected one; no-op
        /// without a context.
        /// </summary>
        public void SetSeasonRewardsProgressLevel(EntityHandle entHandle, string seasonDataGuid, int progressLevel)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return;
            }

            seasonContext.SetSeasonProgressLevel(seasonDataGuid, progressLevel);
        }
        public void IncrementSeasonRewardsProgressLevel(EntityHandle entHandle, string seasonDataGuid, int amount)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return;
            }

            seasonContext.IncrementSeasonProgressLevel(seasonDataGuid, amount);
        }
        /// <summary>
        /// Uses the same two-step path as GetSelectedSeasonRewardsProgressLevel, so the amount goes
        /// to whichever season is selected when the call is made; changing the selection first
        /// redirects any later increments.
        /// </summary>
        public void IncrementSelectedSeasonRewardsProgressLevel(EntityHandle entHandle, int amount)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return;
            }

            var selectedSeasonGuid = GetSelectedRewardsSeasonGuid(entHandle);
            seasonContext.IncrementSeasonProgressLevel(selectedSeasonGuid, amount);
        }

        public int GetSeasonItemUnlockProgressLevel(EntityHandle entHandle)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return 0;
            }

            return seasonContext.GetSeasonItemUnlockProgressLevel();
        }
        public void SetSeasonItemUnlockProgressLevel(EntityHandle entHandle, int progressLevel)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return;
            }

            seasonContext.SetSeasonItemUnlockProgressLevel(progressLevel);
        }
        /// <summary>
        /// Returns the context's result, or 0 when the entity has no context.
        /// </summary>
        public int IncrementSeasonItemUnlockProgressLevel(EntityHandle entHandle, int amount)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return 0;
            }

            return seasonContext.IncrementSeasonItemUnlockProgressLevel(amount);
        }

        public IReadOnlyList<SeasonLevelHistoryEntry.IReadonly> GetSeasonLevelHistory(EntityHandle entHandle)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                // The fallback is an empty array of the concrete entry type; array covariance lets
                // it be returned as a list of the read-only interface.
                return Array.Empty<SeasonLevelHistoryEntry>();
            }

            return seasonContext.GetSeasonLevelHistory();
        }
        public void AddSeasonLevelHistoryEntry(EntityHandle entHandle, string seasonDataGuid, int seasonLevel)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return;
            }

            seasonContext.AddSeasonLevelHistoryEntry(seasonDataGuid, seasonLevel);
        }

        /// <summary>
        /// Empty array for a missing context; otherwise the context's list is returned as is.
        /// </summary>
        public IReadOnlyList<string> GetCompletedAuthoredChallengeGuids(EntityHandle entHandle)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return Array.Empty<string>();
            }

            return seasonContext.GetCompletedAuthoredChallengeGuids();
        }
        public void AddCompletedAuthoredChallengeGuid(EntityHandle entHandle, string completedSeasonChallengeGuid)
        {
            SeasonContext seasonContext = FindSeasonContext(entHandle);
            if (seasonContext == null)
            {
                return;
            }

            seasonContext.AddCompletedAuthoredChallengeGuid(completedSeasonChallengeGuid);
        }

        #region FlatBuffers (Generated)
        /// <summary>
        /// Table view over a serialized SeasonDB; its single field, in slot 4, is a vector of
        /// SeasonContext tables.
        /// </summary>
        public struct FbSeasonDB : FlatBuffers.IFlatbufferObject
        {
          private FlatBuffers.Table __p;
          public FlatBuffers.ByteBuffer ByteBuffer
          {
            get
            {
              return __p.bb;
            }
          }
          public static void ValidateVersion()
          {
            FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0();
          }
          public static SeasonDB.FbSeasonDB GetRootAsFbSeasonDB(FlatBuffers.ByteBuffer _bb)
          {
            return GetRootAsFbSeasonDB(_bb, new SeasonDB.FbSeasonDB());
          }
          public static SeasonDB.FbSeasonDB GetRootAsFbSeasonDB(FlatBuffers.ByteBuffer _bb, SeasonDB.FbSeasonDB obj)
          {
            // Reads the int root offset at the buffer's position and adds that position to locate
            // the table.
            return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
          }

          public void __init(int _i, FlatBuffers.ByteBuffer _bb)
          {
            __p = new FlatBuffers.Table(_i, _bb);
          }
          public SeasonDB.FbSeasonDB __assign(int _i, FlatBuffers.ByteBuffer _bb)
          {
            __init(_i, _bb);
            return this;
          }
          /// <summary>
          /// Vector elements are 4-byte offsets, so element j sits at the vector start plus j * 4,
          /// and __indirect follows it to the child table; j is not range-checked here, so callers
          /// keep it below SeasonContextsLength.
          /// </summary>
          public SeasonContext.FbSeasonContext? SeasonContexts(int j)
          {
            int o = __p.__offset(4);
            return o != 0 ? (SeasonContext.FbSeasonContext?)new SeasonContext.FbSeasonContext().__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null;
          }
          /// <summary>
          /// Gives 0 when the vector was never written, so a SeasonDB packed with a null list
          /// unpacks with an empty one.
          /// </summary>
          public int SeasonContextsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

          public static FlatBuffers.Offset<SeasonDB.FbSeasonDB> CreateFbSeasonDB(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context,
              FlatBuffers.VectorOffset seasonContextsOffset = default)
          {
            builder.StartTable(1);
            SeasonDB.FbSeasonDB.AddSeasonContexts(builder, seasonContextsOffset);
            return SeasonDB.FbSeasonDB.EndFbSeasonDB(builder);
          }

          public static void StartFbSeasonDB(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(1); }
          public static void AddSeasonContexts(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset seasonContextsOffset) { builder.AddOffset(0, seasonContextsOffset.Value, 0); }
          /// <summary>
          /// FlatBuffers builds back to front, so the offsets are added from the last element down,
          /// which leaves element 0 first in the finished vector; StartVector gets an element size
          /// of 4, the count, and an alignment of 4.
          /// </summary>
          public static FlatBuffers.VectorOffset CreateSeasonContextsVector(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<SeasonContext.FbSeasonContext>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
          /// <summary>
          /// Copies the whole offset array in a single Add call instead of looping element by
          /// element.
          /// </summary>
          public static FlatBuffers.VectorOffset CreateSeasonContextsVectorBlock(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<SeasonContext.FbSeasonContext>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
          public static void StartSeasonContextsVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
          public static FlatBuffers.Offset<SeasonDB.FbSeasonDB> EndFbSeasonDB(FlatBuffers.FlatBufferBuilder builder)
          {
            int o = builder.EndTable();
            return new FlatBuffers.Offset<SeasonDB.FbSeasonDB>(o);
          }
          public SeasonDB UnPack()
          {
            var _o = new SeasonDB();
            return this.UnPackTo(_o);
          }

          public SeasonDB UnPackTo(SeasonDB _o)
          {
            // Replaces the list and clears the cache.
            _o.seasonContextsCache.Clear();
            _o.seasonContexts = new List<SeasonContext>();
            // Unpacks every element into a new SeasonContext in vector order, so list positions
            // match buffer indexes.
            for (var _j = 0; _j < this.SeasonContextsLength; ++_j)
            {
              _o.seasonContexts.Add(this.SeasonContexts(_j).HasValue ? this.SeasonContexts(_j).Value.UnPack() : null);
            }
            return _o;
          }
          /// <summary>
          /// Each context table and then the vector are built before CreateFbSeasonDB starts the
          /// outer table, because FlatBuffers cannot build one table or vector while another is
          /// open. With a null list the vector offset stays at its default, and readers then see a
          /// length of 0.
          /// </summary>
          public static FlatBuffers.Offset<SeasonDB.FbSeasonDB> Pack(FlatBuffers.FlatBufferBuilder builder, SeasonDB _o, IFlatBufferContext context)
          {
            if (_o == null) return default(FlatBuffers.Offset<SeasonDB.FbSeasonDB>);
            var _seasonContexts = default(FlatBuffers.VectorOffset);
            if (_o.seasonContexts != null)
            {
              var __seasonContexts = new FlatBuffers.Offset<SeasonContext.FbSeasonContext>[_o.seasonContexts.Count];
              for (var _j = 0; _j < __seasonContexts.Length; ++_j)
              {
                // Contexts are packed in list order, matching the order that GetVerifyHash and
                // UnPackTo use.
                __seasonContexts[_j] = SeasonContext.FbSeasonContext.Pack(builder, _o.seasonContexts[_j], context);
              }
              _seasonContexts = SeasonDB.FbSeasonDB.CreateSeasonContextsVector(builder, context, __seasonContexts);
            }
            return CreateFbSeasonDB(
              builder,
              context,
              _seasonContexts);
          }
        }

        /// <summary>
        /// Query-only view: every member reads, and none of them registers, unregisters or sets a
        /// value.
        /// </summary>
        public interface IReadonly
        {
            bool GetHasEntity(EntityHandle entHandle);
            string GetCurrentSeasonGuid(EntityHandle entHandle);
            string GetCurrentSeasonSliceGuid(EntityHandle entHandle);
            string GetSelectedRewardsSeasonGuid(EntityHandle entHandle);
            int GetSelectedSeasonRewardsProgressLevel(EntityHandle entHandle);
            int GetSeasonRewardsProgressLevel(EntityHandle entHandle, string seasonDataGuid);
            IReadOnlyList<SeasonProgress.IReadonly> GetAllRewardSeasonsProgress(EntityHandle entHandle);
            void GetPendingSeasonRewards(EntityHandle entHandle, List<PendingSeasonReward.IReadonly> results);
            IReadOnlyList<PendingSeasonReward.IReadonly> GetPendingSeasonRewards(EntityHandle entHandle);
            bool GetOwnsPremiumPass(EntityHandle entHandle, string premiumPassGuid);
            bool HasSeasonRewardBeenClaimed(EntityHandle entHandle, string seasonRewardDataGuid);
            void GetClaimedSeasonRewards(EntityHandle entHandle, List<ClaimedSeasonReward.IReadonly> results);
            IReadOnlyList<ClaimedSeasonReward.IReadonly> GetClaimedSeasonRewards(EntityHandle entHandle);
            int GetCheatSeasonTimeShiftHours(EntityHandle entHandle);
            bool IsSeasonRewardPending(EntityHandle entHandle, string seasonRewardDataGuid);
            bool IsSeasonRewardClaimed(EntityHandle entHandle, string seasonRewardDataGuid);
            IReadOnlyList<string> GetPremiumPassesOwnedGuids(EntityHandle entHandle);
            int GetSeasonItemUnlockProgressLevel(EntityHandle entHandle);
            IReadOnlyList<SeasonLevelHistoryEntry.IReadonly> GetSeasonLevelHistory(EntityHandle entHandle);
            IReadOnlyList<string> GetCompletedAuthoredChallengeGuids(EntityHandle entHandle);
        }

        #endregion // FlatBuffers (Generated)
    }
}
