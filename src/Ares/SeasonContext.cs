/*
 * Holds one owner entity's season state and converts it to and from a FlatBuffers table. The state
 * covers the current season and slice identifiers, owned premium pass identifiers, completed
 * authored challenges, pending and claimed rewards, per-season progress levels, one item unlock
 * level, a per-season level history and an hour offset. Gameplay code changes it through the Add,
 * Set and Increment methods, most of which deduplicate by a string identifier with a linear scan,
 * and readers can be handed the IReadonly view. CopyTo, GetVerifyHash, FbSeasonContext.Pack and
 * UnPackTo each walk the same twelve fields, so a new field must be added to all four to keep
 * copies, hashes and stored data in step. Pack builds every string and vector first and only then
 * the table, while UnPackTo reads the table back with absent strings becoming null, absent numbers
 * zero and absent vectors empty lists. The define makes the logging symbol visible to this file
 * only.
 */
#define LANSALIX_LOGGING_ENABLED

using System;
using System.Collections.Generic;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class SeasonContext : IVerifyHash, ICopyTo<SeasonContext>, SeasonContext.IReadonly
    {
        /// <summary>
        /// Copied, hashed and packed as the inline struct in table slot 0. It starts as
        /// default(EntityHandle), and UnPackTo also falls back to that value when the stored table
        /// has no handle.
        /// </summary>
        private EntityHandle ownerEntHandle;

        /// <summary>
        /// Kept only as a stored number here: it is set, read, copied, hashed and packed, but
        /// nothing in this class applies it to a time value.
        /// </summary>
        private int cheatSeasonTimeShiftHours;

        /// <summary>
        /// A single counter for the whole context, not keyed by season. Per-season levels live in
        /// allRewardSeasonsProgress instead.
        /// </summary>
        private int itemUnlockProgressLevel;

        public EntityHandle GetOwnerEntityHandle()
        {
            return this.ownerEntHandle;
        }

        /// <summary>
        /// Assigns without any check. The handle is a value type, so later changes to the caller's
        /// copy do not reach this field.
        /// </summary>
        public void SetOwnerEntityHandle(EntityHandle setOwnerHandle)
        {
            this.ownerEntHandle = setOwnerHandle;
        }

        public string GetCurrentSeasonGuid()
        {
            return this.currentSeasonGuid;
        }

        public string GetCurrentSeasonSliceGuid()
        {
            return this.currentSeasonSliceGuid;
        }

        /// <summary>
        /// Returns the value it assigned, so the call can be used inside an expression. Null is
        /// accepted; Pack then omits the field, and a later unpack gives null rather than the
        /// empty-string default.
        /// </summary>
        public string SetCurrentSeasonGuid(string setCurrentSeasonGuid)
        {
            return this.currentSeasonGuid = setCurrentSeasonGuid;
        }

        public string SetCurrentSeasonSliceGuid(string setCurrentSeasonSliceGuid)
        {
            return this.currentSeasonSliceGuid = setCurrentSeasonSliceGuid;
        }

        /// <summary>
        /// Appends to results without clearing it first, so entries already in the caller's list
        /// stay in front. GetClaimedSeasonRewards(list) clears first, so the two fill methods
        /// behave differently on a reused list.
        /// </summary>
        public void GetPendingSeasonRewards(List<PendingSeasonReward.IReadonly> results)
        {
            results.AddRange(this.pendingSeasonRewards);
        }

        /// <summary>
        /// Returns the live list typed as read-only rather than a copy, so later adds and removes
        /// show through it. UnPackTo replaces the list object, so a reference taken before an
        /// unpack keeps pointing at the old list.
        /// </summary>
        public IReadOnlyList<PendingSeasonReward.IReadonly> GetPendingSeasonRewards()
        {
            return this.pendingSeasonRewards;
        }

        public string GetSelectedRewardsSeasonGuid()
        {
            return this.selectedRewardsSeasonGuid;
        }

        public void SetSelectedRewardsSeasonGuid(string setSelectedSeasonGuid)
        {
            this.selectedRewardsSeasonGuid = setSelectedSeasonGuid;
        }

        /// <summary>
        /// Live list, like the other list getters. It holds at most one entry per season identifier
        /// as long as entries come only through SetSeasonProgressLevel and
        /// IncrementSeasonProgressLevel.
        /// </summary>
        public IReadOnlyList<SeasonProgress.IReadonly> GetAllRewardSeasonsProgress()
        {
            return this.allRewardSeasonsProgress;
        }

        public IReadOnlyList<string> GetPremiumPassesOwnedGuids()
        {
            return this.premiumPassesOwnedGuids;
        }

        public IReadOnlyList<string> GetCompletedAuthoredChallengeGuids()
        {
            return this.completedAuthoredChallengeGuids;
        }

        /// <summary>
        /// Null or empty identifiers and ones already present are ignored, so the list holds each
        /// pass once, in order of first addition. That order is the order hashed and packed.
        /// </summary>
        public void AddPremiumPassOwnedGuid(string premiumPassOwnedGuid)
        {
            if (!string.IsNullOrEmpty(premiumPassOwnedGuid) && !this.premiumPassesOwnedGuids.Contains(premiumPassOwnedGuid))
            {
                this.premiumPassesOwnedGuids.Add(premiumPassOwnedGuid);
            }
        }

        /// <summary>
        /// The reward is built first because its transaction identifier only exists on the new
        /// object, and that identifier is the duplicate key. A duplicate is not added and is only
        /// logged; the caller gets no return value or exception to tell it apart from success.
        /// </summary>
        public void AddPendingSeasonReward(string seasonDataGuid, string seasonRewardDataGuid)
        {
            PendingSeasonReward pendingReward = new PendingSeasonReward(seasonDataGuid, seasonRewardDataGuid);
            if (!this.PendingRewardExistsWithTransactionGuid(pendingReward.GetTransactionGuid()))
            {
                this.pendingSeasonRewards.Add(pendingReward);
                return;
            }
            // Both identifiers go into the message so a duplicate can be traced to a specific
            // season and reward pair.
            Log.Error(LogGroups.Gameplay, "Trying to add a season reward multiple times. SeasonData-" + seasonDataGuid + "-SeasonRewardData:" + seasonRewardDataGuid, LogOptions.None);
        }

        /// <summary>
        /// Linear scan that returns the first reward whose transaction identifier matches by string
        /// equality. On a miss, result is set to null and false is returned, so callers must check
        /// the return value before using result.
        /// </summary>
        public bool TryFindPendingSeasonReward(string transactionGuid, out PendingSeasonReward.IReadonly result)
        {
            foreach (PendingSeasonReward pendingReward in this.pendingSeasonRewards)
            {
                if (pendingReward.GetTransactionGuid() == transactionGuid)
                {
                    result = pendingReward;
                    return true;
                }
            }
            result = null;
            return false;
        }

        /// <summary>
        /// Matches on the reward data identifier, not the transaction identifier. It returns true
        /// if any pending entry refers to that reward, even when several do.
        /// </summary>
        public bool IsSeasonRewardPending(string seasonRewardDataGuid)
        {
            foreach (PendingSeasonReward pendingReward in this.pendingSeasonRewards)
            {
                if (pendingReward.GetSeasonRewardDataGuid() == seasonRewardDataGuid)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same scan over claimedSeasonRewards as HasSeasonRewardBeenClaimed, so both
        /// methods answer the same question with the same result.
        /// </summary>
        public bool IsSeasonRewardClaimed(string seasonRewardDataGuid)
        {
            foreach (ClaimedSeasonReward claimedReward in this.claimedSeasonRewards)
            {
                if (claimedReward.GetSeasonRewardDataGuid() == seasonRewardDataGuid)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Thin wrapper over TryFindPendingSeasonReward that discards the found reward. It exists
        /// in this form so IReadonly can expose the check without handing out the reward.
        /// </summary>
        public bool PendingRewardExistsWithTransactionGuid(string transactionGuid)
        {
            PendingSeasonReward.IReadonly pendingReward;
            return this.TryFindPendingSeasonReward(transactionGuid, out pendingReward);
        }

        /// <summary>
        /// AddClaimedSeasonReward relies on this check to keep at most one claimed entry per reward
        /// data identifier.
        /// </summary>
        public bool HasSeasonRewardBeenClaimed(string seasonRewardDataGuid)
        {
            foreach (ClaimedSeasonReward claimedReward in this.claimedSeasonRewards)
            {
                if (claimedReward.GetSeasonRewardDataGuid() == seasonRewardDataGuid)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies every field in the same order GetVerifyHash feeds them. Numbers, strings and the
        /// handle are assigned directly, while lists are filled into copyTo's existing lists
        /// through the CoreUtilShared helpers. Those target lists must therefore be non-null, which
        /// holds for any instance built by the constructor or UnPackTo. Returns copyTo so the call
        /// can be chained.
        /// </summary>
        public SeasonContext CopyTo(SeasonContext copyTo)
        {
            copyTo.ownerEntHandle = this.ownerEntHandle;
            copyTo.currentSeasonGuid = this.currentSeasonGuid;
            copyTo.currentSeasonSliceGuid = this.currentSeasonSliceGuid;
            // The two string lists go through ShallowCopyTo; the reward, progress and history
            // lists go through CopyTo with their element type.
            CoreUtilShared.ShallowCopyTo<string>(this.premiumPassesOwnedGuids, copyTo.premiumPassesOwnedGuids);
            CoreUtilShared.ShallowCopyTo<string>(this.completedAuthoredChallengeGuids, copyTo.completedAuthoredChallengeGuids);
            CoreUtilShared.CopyTo<PendingSeasonReward>(this.pendingSeasonRewards, copyTo.pendingSeasonRewards);
            CoreUtilShared.CopyTo<ClaimedSeasonReward>(this.claimedSeasonRewards, copyTo.claimedSeasonRewards);
            copyTo.cheatSeasonTimeShiftHours = this.cheatSeasonTimeShiftHours;
            copyTo.selectedRewardsSeasonGuid = this.selectedRewardsSeasonGuid;
            CoreUtilShared.CopyTo<SeasonProgress>(this.allRewardSeasonsProgress, copyTo.allRewardSeasonsProgress);
            copyTo.itemUnlockProgressLevel = this.itemUnlockProgressLevel;
            CoreUtilShared.CopyTo<SeasonLevelHistoryEntry>(this.seasonLevelHistory, copyTo.seasonLevelHistory);
            return copyTo;
        }

        /// <summary>
        /// Feeds each field into hash in a fixed order that mirrors CopyTo, then returns the
        /// accumulated hash.hash. Any field added to the class has to be added here too, or two
        /// contexts that differ only in that field would hash the same.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(this.ownerEntHandle);
            hash.Advance(this.currentSeasonGuid);
            hash.Advance(this.currentSeasonSliceGuid);
            // The cast selects the IReadOnlyList<string> overload for the string lists, while the
            // object lists use the generic AdvanceList<T> overload.
            hash.AdvanceList((IReadOnlyList<string>)this.premiumPassesOwnedGuids);
            hash.AdvanceList((IReadOnlyList<string>)this.completedAuthoredChallengeGuids);
            hash.AdvanceList<PendingSeasonReward>(this.pendingSeasonRewards);
            hash.AdvanceList<ClaimedSeasonReward>(this.claimedSeasonRewards);
            hash.Advance(this.cheatSeasonTimeShiftHours);
            hash.Advance(this.selectedRewardsSeasonGuid);
            hash.AdvanceList<SeasonProgress>(this.allRewardSeasonsProgress);
            hash.Advance(this.itemUnlockProgressLevel);
            hash.AdvanceList<SeasonLevelHistoryEntry>(this.seasonLevelHistory);
            return hash.hash;
        }

        /// <summary>
        /// Removes every pending entry for that reward data identifier, whatever its transaction
        /// identifier. If nothing matches, nothing changes. Claimed entries are left alone;
        /// AddClaimedSeasonReward is a separate step.
        /// </summary>
        public void RemovePendingSeasonReward(string seasonRewardDataGuid)
        {
            this.pendingSeasonRewards.RemoveAll((PendingSeasonReward pendingReward) => pendingReward.GetSeasonRewardDataGuid() == seasonRewardDataGuid);
        }

        /// <summary>
        /// Clears results before filling it, so the caller ends up with exactly the current claimed
        /// rewards in stored order.
        /// </summary>
        public void GetClaimedSeasonRewards(List<ClaimedSeasonReward.IReadonly> results)
        {
            results.Clear();
            results.AddRange(this.claimedSeasonRewards);
        }

        public IReadOnlyList<ClaimedSeasonReward.IReadonly> GetClaimedSeasonRewards()
        {
            return this.claimedSeasonRewards;
        }

        /// <summary>
        /// Idempotent: a second call with the same identifier adds nothing. It does not remove the
        /// matching pending entry; RemovePendingSeasonReward has to be called separately for that.
        /// </summary>
        public void AddClaimedSeasonReward(string seasonRewardDataGuid)
        {
            if (!this.HasSeasonRewardBeenClaimed(seasonRewardDataGuid))
            {
                ClaimedSeasonReward claimedReward = new ClaimedSeasonReward(seasonRewardDataGuid);
                this.claimedSeasonRewards.Add(claimedReward);
            }
        }

        /// <summary>
        /// Empties both reward lists, leaving progress levels, passes, challenges and history
        /// untouched.
        /// </summary>
        public void CheatClearClaimedSeasonRewards()
        {
            this.claimedSeasonRewards.Clear();
            this.pendingSeasonRewards.Clear();
        }

        public int GetCheatSeasonTimeShiftHours()
        {
            return this.cheatSeasonTimeShiftHours;
        }

        public void SetCheatSeasonTimeShiftHours(int setSeasonTimeShiftHours)
        {
            this.cheatSeasonTimeShiftHours = setSeasonTimeShiftHours;
        }

        /// <summary>
        /// Upsert by season identifier. The first matching entry gets the new level, and if none
        /// matches a new entry is appended with that level.
        /// </summary>
        public void SetSeasonProgressLevel(string seasonDataGuid, int progressLevel)
        {
            foreach (SeasonProgress seasonProgress in this.allRewardSeasonsProgress)
            {
                if (seasonProgress.GetSeasonDataGuid() == seasonDataGuid)
                {
                    seasonProgress.SetSeasonProgressLevel(progressLevel);
                    return;
                }
            }
            this.allRewardSeasonsProgress.Add(new SeasonProgress(seasonDataGuid, progressLevel));
        }

        /// <summary>
        /// Returns 0 when the season has no entry, so a season never progressed looks the same as
        /// one stored at level 0.
        /// </summary>
        public int GetSeasonProgressLevel(string seasonDataGuid)
        {
            foreach (SeasonProgress seasonProgress in this.allRewardSeasonsProgress)
            {
                if (seasonProgress.GetSeasonDataGuid() == seasonDataGuid)
                {
                    return seasonProgress.GetSeasonProgressLevel();
                }
            }
            return 0;
        }

        /// <summary>
        /// When the season has no entry yet, the new entry starts at amount. That matches adding
        /// amount to the 0 that GetSeasonProgressLevel reports for a missing season; for example,
        /// an increment of 3 on an unseen season yields level 3.
        /// </summary>
        public void IncrementSeasonProgressLevel(string seasonDataGuid, int amount)
        {
            foreach (SeasonProgress seasonProgress in this.allRewardSeasonsProgress)
            {
                if (seasonProgress.GetSeasonDataGuid() == seasonDataGuid)
                {
                    seasonProgress.IncrementSeasonProgressLevel(amount);
                    return;
                }
            }
            this.allRewardSeasonsProgress.Add(new SeasonProgress(seasonDataGuid, amount));
        }

        public int GetSeasonItemUnlockProgressLevel()
        {
            return this.itemUnlockProgressLevel;
        }

        public void SetSeasonItemUnlockProgressLevel(int progressLevel)
        {
            this.itemUnlockProgressLevel = progressLevel;
        }

        /// <summary>
        /// Adds amount to the counter and returns the new total; for example, a level of 5
        /// incremented by 2 returns 7. Negative amounts lower the counter.
        /// </summary>
        public int IncrementSeasonItemUnlockProgressLevel(int amount)
        {
            this.itemUnlockProgressLevel += amount;
            return this.itemUnlockProgressLevel;
        }

        /// <summary>
        /// Returns the live list of the mutable entry type, even when reached through IReadonly.
        /// </summary>
        public IReadOnlyList<SeasonLevelHistoryEntry> GetSeasonLevelHistory()
        {
            return this.seasonLevelHistory;
        }

        /// <summary>
        /// Only the first level recorded for a season is kept. For example, calling with (S, 4) and
        /// then (S, 6) leaves the entry for S at 4.
        /// </summary>
        public void AddSeasonLevelHistoryEntry(string seasonDataGuid, int seasonLevel)
        {
            if (!IEnumerableUtility.Contains<SeasonLevelHistoryEntry>(this.seasonLevelHistory, (SeasonLevelHistoryEntry entry) => entry.GetSeasonDataGuid() == seasonDataGuid))
            {
                this.seasonLevelHistory.Add(new SeasonLevelHistoryEntry(seasonDataGuid, seasonLevel));
            }
        }

        /// <summary>
        /// Deduplicates like AddPremiumPassOwnedGuid but, unlike it, does not reject null or empty
        /// identifiers.
        /// </summary>
        public void AddCompletedAuthoredChallengeGuid(string guid)
        {
            if (!this.completedAuthoredChallengeGuids.Contains(guid))
            {
                this.completedAuthoredChallengeGuids.Add(guid);
            }
        }

        /// <summary>
        /// Starts as empty, but UnPackTo sets it to null when the stored table has no value, so
        /// callers of the getter must handle both.
        /// </summary>
        private string currentSeasonGuid = string.Empty;

        private string currentSeasonSliceGuid = string.Empty;

        /// <summary>
        /// List order is preserved through CopyTo, Pack and UnPackTo, and it is the order the hash
        /// sees.
        /// </summary>
        private List<PendingSeasonReward> pendingSeasonRewards = new List<PendingSeasonReward>();

        private List<ClaimedSeasonReward> claimedSeasonRewards = new List<ClaimedSeasonReward>();

        private List<string> premiumPassesOwnedGuids = new List<string>();

        private List<string> completedAuthoredChallengeGuids = new List<string>();

        private string selectedRewardsSeasonGuid = string.Empty;

        /// <summary>
        /// One entry per season identifier, as long as entries are added only through the Set and
        /// Increment methods above.
        /// </summary>
        private List<SeasonProgress> allRewardSeasonsProgress = new List<SeasonProgress>();

        /// <summary>
        /// Holds at most one entry per season identifier, since AddSeasonLevelHistoryEntry checks
        /// before adding.
        /// </summary>
        private List<SeasonLevelHistoryEntry> seasonLevelHistory = new List<SeasonLevelHistoryEntry>();

        /// <summary>
        /// Leaves every field at its initializer: empty strings, empty lists, zero numbers and a
        /// default handle.
        /// </summary>
        public SeasonContext()
        {
        }

        /// <summary>
        /// Read view over a SeasonContext table inside a ByteBuffer; each accessor reads from the
        /// buffer when called instead of copying data up front. Table slot n is found at vtable
        /// offset 4 + 2n, so slot 0 is 4 and slot 11 is 26, and __offset returns 0 when a field was
        /// never written.
        /// </summary>
        public struct FbSeasonContext : IFlatbufferObject
        {
            public ByteBuffer ByteBuffer
            {
                get
                {
                    return this.__p.bb;
                }
            }

            /// <summary>
            /// Calls the library's version marker method, so a build against a FlatBuffers runtime
            /// without that method fails to compile.
            /// </summary>
            public static void ValidateVersion()
            {
                FlatBufferConstants.FLATBUFFERS_1_12_0();
            }

            /// <summary>
            /// Convenience overload that reads into a fresh view struct.
            /// </summary>
            public static SeasonContext.FbSeasonContext GetRootAsFbSeasonContext(ByteBuffer _bb)
            {
                return GetRootAsFbSeasonContext(_bb, new SeasonContext.FbSeasonContext());
            }

            /// <summary>
            /// The buffer starts with a 4-byte offset to the root table, relative to Position. For
            /// example, Position 0 holding the value 16 places the table at byte 16.
            /// </summary>
            public static SeasonContext.FbSeasonContext GetRootAsFbSeasonContext(ByteBuffer _bb, SeasonContext.FbSeasonContext obj)
            {
                return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
            }

            /// <summary>
            /// Binds this view to the table starting at _i in _bb; every accessor below reads
            /// relative to that position.
            /// </summary>
            public void __init(int _i, ByteBuffer _bb)
            {
                this.__p = new Table(_i, _bb);
            }

            public SeasonContext.FbSeasonContext __assign(int _i, ByteBuffer _bb)
            {
                this.__init(_i, _bb);
                return this;
            }

            /// <summary>
            /// Slot 0 at vtable offset 4. The struct is stored inline in the table, so its position
            /// is offset + bb_pos with no extra indirection. Returns null when the field is absent.
            /// </summary>
            public EntityHandle.FbEntityHandle? OwnerEntHandle
            {
                get
                {
                    int offset = this.__p.__offset(4);
                    if (offset == 0)
                    {
                        return null;
                    }
                    return new EntityHandle.FbEntityHandle?(default(EntityHandle.FbEntityHandle).__assign(offset + this.__p.bb_pos, this.__p.bb));
                }
            }

            /// <summary>
            /// Slot 1 at vtable offset 6. __string follows the stored offset to the string data and
            /// decodes it. An absent field gives null, not an empty string.
            /// </summary>
            public string CurrentSeasonGuid
            {
                get
                {
                    int offset = this.__p.__offset(6);
                    if (offset == 0)
                    {
                        return null;
                    }
                    return this.__p.__string(offset + this.__p.bb_pos);
                }
            }

            /// <summary>
            /// Gives the raw encoded bytes of the same field without building a string, or null
            /// when it is absent.
            /// </summary>
            public ArraySegment<byte>? GetCurrentSeasonGuidBytes()
            {
                return this.__p.__vector_as_arraysegment(6);
            }

            public byte[] GetCurrentSeasonGuidArray()
            {
                return this.__p.__vector_as_array<byte>(6);
            }

            /// <summary>
            /// Slot 2 at vtable offset 8, read the same way as CurrentSeasonGuid.
            /// </summary>
            public string CurrentSeasonSliceGuid
            {
                get
                {
                    int offset = this.__p.__offset(8);
                    if (offset == 0)
                    {
                        return null;
                    }
                    return this.__p.__string(offset + this.__p.bb_pos);
                }
            }

            public ArraySegment<byte>? GetCurrentSeasonSliceGuidBytes()
            {
                return this.__p.__vector_as_arraysegment(8);
            }

            public byte[] GetCurrentSeasonSliceGuidArray()
            {
                return this.__p.__vector_as_array<byte>(8);
            }

            /// <summary>
            /// Slot 3 at vtable offset 10. The vector holds 4-byte offsets, so element j sits at
            /// vector start + j * 4, and __indirect follows that offset to the element table.
            /// Nothing checks j against PendingSeasonRewardsLength, so callers must stay below it.
            /// </summary>
            public PendingSeasonReward.FbPendingSeasonReward? PendingSeasonRewards(int j)
            {
                int offset = this.__p.__offset(10);
                if (offset == 0)
                {
                    return null;
                }
                return new PendingSeasonReward.FbPendingSeasonReward?(default(PendingSeasonReward.FbPendingSeasonReward).__assign(this.__p.__indirect(this.__p.__vector(offset) + j * 4), this.__p.bb));
            }

            /// <summary>
            /// Returns 0 when the vector is absent, so an unpack then produces an empty list.
            /// </summary>
            public int PendingSeasonRewardsLength
            {
                get
                {
                    int offset = this.__p.__offset(10);
                    if (offset == 0)
                    {
                        return 0;
                    }
                    return this.__p.__vector_len(offset);
                }
            }

            /// <summary>
            /// Slot 4 at vtable offset 12, laid out like the pending rewards vector.
            /// </summary>
            public ClaimedSeasonReward.FbClaimedSeasonReward? ClaimedSeasonRewards(int j)
            {
                int offset = this.__p.__offset(12);
                if (offset == 0)
                {
                    return null;
                }
                return new ClaimedSeasonReward.FbClaimedSeasonReward?(default(ClaimedSeasonReward.FbClaimedSeasonReward).__assign(this.__p.__indirect(this.__p.__vector(offset) + j * 4), this.__p.bb));
            }

            public int ClaimedSeasonRewardsLength
            {
                get
                {
                    int offset = this.__p.__offset(12);
                    if (offset == 0)
                    {
                        return 0;
                    }
                    return this.__p.__vector_len(offset);
                }
            }

            /// <summary>
            /// Slot 5 at vtable offset 14. It is a vector of string offsets, and __string follows
            /// each 4-byte element to its string. Null is returned only when the whole vector is
            /// absent.
            /// </summary>
            public string PremiumPassesOwnedGuids(int j)
            {
                int offset = this.__p.__offset(14);
                if (offset == 0)
                {
                    return null;
                }
                return this.__p.__string(this.__p.__vector(offset) + j * 4);
            }

            public int PremiumPassesOwnedGuidsLength
            {
                get
                {
                    int offset = this.__p.__offset(14);
                    if (offset == 0)
                    {
                        return 0;
                    }
                    return this.__p.__vector_len(offset);
                }
            }

            /// <summary>
            /// Slot 6 at vtable offset 16, read like PremiumPassesOwnedGuids.
            /// </summary>
            public string CompletedAuthoredChallengeGuids(int j)
            {
                int offset = this.__p.__offset(16);
                if (offset == 0)
                {
                    return null;
                }
                return this.__p.__string(this.__p.__vector(offset) + j * 4);
            }

            public int CompletedAuthoredChallengeGuidsLength
            {
                get
                {
                    int offset = this.__p.__offset(16);
                    if (offset == 0)
                    {
                        return 0;
                    }
                    return this.__p.__vector_len(offset);
                }
            }

            /// <summary>
            /// Slot 7 at vtable offset 18. An absent field reads as 0, which matches the writer:
            /// AddInt with default 0 skips writing a 0.
            /// </summary>
            public int CheatSeasonTimeShiftHours
            {
                get
                {
                    int offset = this.__p.__offset(18);
                    if (offset == 0)
                    {
                        return 0;
                    }
                    return this.__p.bb.GetInt(offset + this.__p.bb_pos);
                }
            }

            /// <summary>
            /// Slot 8 at vtable offset 20; absent gives null.
            /// </summary>
            public string SelectedRewardsSeasonGuid
            {
                get
                {
                    int offset = this.__p.__offset(20);
                    if (offset == 0)
                    {
                        return null;
                    }
                    return this.__p.__string(offset + this.__p.bb_pos);
                }
            }

            public ArraySegment<byte>? GetSelectedRewardsSeasonGuidBytes()
            {
                return this.__p.__vector_as_arraysegment(20);
            }

            public byte[] GetSelectedRewardsSeasonGuidArray()
            {
                return this.__p.__vector_as_array<byte>(20);
            }

            /// <summary>
            /// Slot 9 at vtable offset 22, a vector of offsets to progress tables.
            /// </summary>
            public SeasonProgress.FbSeasonProgress? AllRewardSeasonsProgress(int j)
            {
                int offset = this.__p.__offset(22);
                if (offset == 0)
                {
                    return null;
                }
                return new SeasonProgress.FbSeasonProgress?(default(SeasonProgress.FbSeasonProgress).__assign(this.__p.__indirect(this.__p.__vector(offset) + j * 4), this.__p.bb));
            }

            public int AllRewardSeasonsProgressLength
            {
                get
                {
                    int offset = this.__p.__offset(22);
                    if (offset == 0)
                    {
                        return 0;
                    }
                    return this.__p.__vector_len(offset);
                }
            }

            /// <summary>
            /// Slot 10 at vtable offset 24, with the same 0 default as CheatSeasonTimeShiftHours.
            /// </summary>
            public int ItemUnlockProgressLevel
            {
                get
                {
                    int offset = this.__p.__offset(24);
                    if (offset == 0)
                    {
                        return 0;
                    }
                    return this.__p.bb.GetInt(offset + this.__p.bb_pos);
                }
            }

            /// <summary>
            /// Slot 11 at vtable offset 26, the last of the twelve slots.
            /// </summary>
            public SeasonLevelHistoryEntry.FbSeasonLevelHistoryEntry? SeasonLevelHistory(int j)
            {
                int offset = this.__p.__offset(26);
                if (offset == 0)
                {
                    return null;
                }
                return new SeasonLevelHistoryEntry.FbSeasonLevelHistoryEntry?(default(SeasonLevelHistoryEntry.FbSeasonLevelHistoryEntry).__assign(this.__p.__indirect(this.__p.__vector(offset) + j * 4), this.__p.bb));
            }

            public int SeasonLevelHistoryLength
            {
                get
                {
                    int offset = this.__p.__offset(26);
                    if (offset == 0)
                    {
                        return 0;
                    }
                    return this.__p.__vector_len(offset);
                }
            }

            /// <summary>
            /// Every string and vector offset passed in must already be built, because this method
            /// opens the table and FlatBuffers forbids building other objects while a table is
            /// open. Fields are added from slot 11 down to slot 0. Any offset left at its default
            /// of 0 equals the default that AddOffset is given, so it is not written and reads back
            /// as absent.
            /// </summary>
            public static Offset<SeasonContext.FbSeasonContext> CreateFbSeasonContext(FlatBufferBuilder builder, IFlatBufferContext context, EntityHandle ownerEntHandle = default(EntityHandle), StringOffset currentSeasonGuidOffset = default(StringOffset), StringOffset currentSeasonSliceGuidOffset = default(StringOffset), VectorOffset pendingSeasonRewardsOffset = default(VectorOffset), VectorOffset claimedSeasonRewardsOffset = default(VectorOffset), VectorOffset premiumPassesOwnedGuidsOffset = default(VectorOffset), VectorOffset completedAuthoredChallengeGuidsOffset = default(VectorOffset), int cheatSeasonTimeShiftHours = 0, StringOffset selectedRewardsSeasonGuidOffset = default(StringOffset), VectorOffset allRewardSeasonsProgressOffset = default(VectorOffset), int itemUnlockProgressLevel = 0, VectorOffset seasonLevelHistoryOffset = default(VectorOffset))
            {
                builder.StartTable(12);
                SeasonContext.FbSeasonContext.AddSeasonLevelHistory(builder, seasonLevelHistoryOffset);
                SeasonContext.FbSeasonContext.AddItemUnlockProgressLevel(builder, itemUnlockProgressLevel);
                SeasonContext.FbSeasonContext.AddAllRewardSeasonsProgress(builder, allRewardSeasonsProgressOffset);
                SeasonContext.FbSeasonContext.AddSelectedRewardsSeasonGuid(builder, selectedRewardsSeasonGuidOffset);
                SeasonContext.FbSeasonContext.AddCheatSeasonTimeShiftHours(builder, cheatSeasonTimeShiftHours);
                SeasonContext.FbSeasonContext.AddCompletedAuthoredChallengeGuids(builder, completedAuthoredChallengeGuidsOffset);
                SeasonContext.FbSeasonContext.AddPremiumPassesOwnedGuids(builder, premiumPassesOwnedGuidsOffset);
                SeasonContext.FbSeasonContext.AddClaimedSeasonRewards(builder, claimedSeasonRewardsOffset);
                SeasonContext.FbSeasonContext.AddPendingSeasonRewards(builder, pendingSeasonRewardsOffset);
                SeasonContext.FbSeasonContext.AddCurrentSeasonSliceGuid(builder, currentSeasonSliceGuidOffset);
                SeasonContext.FbSeasonContext.AddCurrentSeasonGuid(builder, currentSeasonGuidOffset);
                // The handle is packed here, between StartTable and EndTable, because an inline
                // struct must be written inside the open table rather than built beforehand.
                SeasonContext.FbSeasonContext.AddOwnerEntHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, ownerEntHandle, context));
                return SeasonContext.FbSeasonContext.EndFbSeasonContext(builder);
            }

            /// <summary>
            /// For building a table field by field: call this, then the Add methods, then
            /// EndFbSeasonContext. The 12 must match the number of slots the Add methods use.
            /// </summary>
            public static void StartFbSeasonContext(FlatBufferBuilder builder)
            {
                builder.StartTable(12);
            }

            public static void AddOwnerEntHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> ownerEntHandleOffset)
            {
                // Slot 0, stored as an inline struct; the last argument is the default value.
                builder.AddStruct(0, ownerEntHandleOffset.Value, 0);
            }

            public static void AddCurrentSeasonGuid(FlatBufferBuilder builder, StringOffset currentSeasonGuidOffset)
            {
                // A default StringOffset of 0 equals the default passed here, so the field is
                // skipped and later reads as null.
                builder.AddOffset(1, currentSeasonGuidOffset.Value, 0);
            }

            public static void AddCurrentSeasonSliceGuid(FlatBufferBuilder builder, StringOffset currentSeasonSliceGuidOffset)
            {
                builder.AddOffset(2, currentSeasonSliceGuidOffset.Value, 0);
            }

            public static void AddPendingSeasonRewards(FlatBufferBuilder builder, VectorOffset pendingSeasonRewardsOffset)
            {
                builder.AddOffset(3, pendingSeasonRewardsOffset.Value, 0);
            }

            /// <summary>
            /// The builder writes from the end of the buffer toward the start, so elements are
            /// added last to first so that data[0] ends up at index 0. Each element takes 4 bytes
            /// with 4-byte alignment.
            /// </summary>
            public static VectorOffset CreatePendingSeasonRewardsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<PendingSeasonReward.FbPendingSeasonReward>[] data)
            {
                builder.StartVector(4, data.Length, 4);
                for (int i = data.Length - 1; i >= 0; i--)
                {
                    builder.AddOffset(data[i].Value);
                }
                return builder.EndVector();
            }

            /// <summary>
            /// Writes the whole offset array in one Add call instead of the reverse loop used by
            /// CreatePendingSeasonRewardsVector.
            /// </summary>
            public static VectorOffset CreatePendingSeasonRewardsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<PendingSeasonReward.FbPendingSeasonReward>[] data)
            {
                builder.StartVector(4, data.Length, 4);
                builder.Add<Offset<PendingSeasonReward.FbPendingSeasonReward>>(data);
                return builder.EndVector();
            }

            /// <summary>
            /// For building the vector by hand: the caller adds numElems offsets, last element
            /// first, and then calls EndVector.
            /// </summary>
            public static void StartPendingSeasonRewardsVector(FlatBufferBuilder builder, int numElems)
            {
                builder.StartVector(4, numElems, 4);
            }

            public static void AddClaimedSeasonRewards(FlatBufferBuilder builder, VectorOffset claimedSeasonRewardsOffset)
            {
                builder.AddOffset(4, claimedSeasonRewardsOffset.Value, 0);
            }

            /// <summary>
            /// Same reverse-order construction as the pending rewards vector, for slot 4.
            /// </summary>
            public static VectorOffset CreateClaimedSeasonRewardsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<ClaimedSeasonReward.FbClaimedSeasonReward>[] data)
            {
                builder.StartVector(4, data.Length, 4);
                for (int i = data.Length - 1; i >= 0; i--)
                {
                    builder.AddOffset(data[i].Value);
                }
                return builder.EndVector();
            }

            public static VectorOffset CreateClaimedSeasonRewardsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<ClaimedSeasonReward.FbClaimedSeasonReward>[] data)
            {
                builder.StartVector(4, data.Length, 4);
                builder.Add<Offset<ClaimedSeasonReward.FbClaimedSeasonReward>>(data);
                return builder.EndVector();
            }

            public static void StartClaimedSeasonRewardsVector(FlatBufferBuilder builder, int numElems)
            {
                builder.StartVector(4, numElems, 4);
            }

            public static void AddPremiumPassesOwnedGuids(FlatBufferBuilder builder, VectorOffset premiumPassesOwnedGuidsOffset)
            {
                builder.AddOffset(5, premiumPassesOwnedGuidsOffset.Value, 0);
            }

            /// <summary>
            /// String vector: the strings must be created before this call, and their offsets are
            /// added in reverse so index order is kept.
            /// </summary>
            public static VectorOffset CreatePremiumPassesOwnedGuidsVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data)
            {
                builder.StartVector(4, data.Length, 4);
                for (int i = data.Length - 1; i >= 0; i--)
                {
                    builder.AddOffset(data[i].Value);
                }
                return builder.EndVector();
            }

            public static VectorOffset CreatePremiumPassesOwnedGuidsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data)
            {
                builder.StartVector(4, data.Length, 4);
                builder.Add<StringOffset>(data);
                return builder.EndVector();
            }

            public static void StartPremiumPassesOwnedGuidsVector(FlatBufferBuilder builder, int numElems)
            {
                builder.StartVector(4, numElems, 4);
            }

            public static void AddCompletedAuthoredChallengeGuids(FlatBufferBuilder builder, VectorOffset completedAuthoredChallengeGuidsOffset)
            {
                builder.AddOffset(6, completedAuthoredChallengeGuidsOffset.Value, 0);
            }

            /// <summary>
            /// Same construction as the premium pass vector, for slot 6.
            /// </summary>
            public static VectorOffset CreateCompletedAuthoredChallengeGuidsVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data)
            {
                builder.StartVector(4, data.Length, 4);
                for (int i = data.Length - 1; i >= 0; i--)
                {
                    builder.AddOffset(data[i].Value);
                }
                return builder.EndVector();
            }

            public static VectorOffset CreateCompletedAuthoredChallengeGuidsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data)
            {
                builder.StartVector(4, data.Length, 4);
                builder.Add<StringOffset>(data);
                return builder.EndVector();
            }

            public static void StartCompletedAuthoredChallengeGuidsVector(FlatBufferBuilder builder, int numElems)
            {
                builder.StartVector(4, numElems, 4);
            }

            public static void AddCheatSeasonTimeShiftHours(FlatBufferBuilder builder, int cheatSeasonTimeShiftHours)
            {
                // Slot 7; a value of 0 is not written because it equals the default, and readers
                // get 0 back anyway.
                builder.AddInt(7, cheatSeasonTimeShiftHours, 0);
            }

            public static void AddSelectedRewardsSeasonGuid(FlatBufferBuilder builder, StringOffset selectedRewardsSeasonGuidOffset)
            {
                builder.AddOffset(8, selectedRewardsSeasonGuidOffset.Value, 0);
            }

            public static void AddAllRewardSeasonsProgress(FlatBufferBuilder builder, VectorOffset allRewardSeasonsProgressOffset)
            {
                builder.AddOffset(9, allRewardSeasonsProgressOffset.Value, 0);
            }

            /// <summary>
            /// Reverse-order offset vector for slot 9.
            /// </summary>
            public static VectorOffset CreateAllRewardSeasonsProgressVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<SeasonProgress.FbSeasonProgress>[] data)
            {
                builder.StartVector(4, data.Length, 4);
                for (int i = data.Length - 1; i >= 0; i--)
                {
                    builder.AddOffset(data[i].Value);
                }
                return builder.EndVector();
            }

            public static VectorOffset CreateAllRewardSeasonsProgressVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<SeasonProgress.FbSeasonProgress>[] data)
            {
                builder.StartVector(4, data.Length, 4);
                builder.Add<Offset<SeasonProgress.FbSeasonProgress>>(data);
                return builder.EndVector();
            }

            public static void StartAllRewardSeasonsProgressVector(FlatBufferBuilder builder, int numElems)
            {
                builder.StartVector(4, numElems, 4);
            }

            public static void AddItemUnlockProgressLevel(FlatBufferBuilder builder, int itemUnlockProgressLevel)
            {
                // Slot 10, with the same skip-on-zero behaviour as AddCheatSeasonTimeShiftHours.
                builder.AddInt(10, itemUnlockProgressLevel, 0);
            }

            public static void AddSeasonLevelHistory(FlatBufferBuilder builder, VectorOffset seasonLevelHistoryOffset)
            {
                builder.AddOffset(11, seasonLevelHistoryOffset.Value, 0);
            }

            /// <summary>
            /// Reverse-order offset vector for slot 11.
            /// </summary>
            public static VectorOffset CreateSeasonLevelHistoryVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<SeasonLevelHistoryEntry.FbSeasonLevelHistoryEntry>[] data)
            {
                builder.StartVector(4, data.Length, 4);
                for (int i = data.Length - 1; i >= 0; i--)
                {
                    builder.AddOffset(data[i].Value);
                }
                return builder.EndVector();
            }

            public static VectorOffset CreateSeasonLevelHistoryVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<SeasonLevelHistoryEntry.FbSeasonLevelHistoryEntry>[] data)
            {
                builder.StartVector(4, data.Length, 4);
                builder.Add<Offset<SeasonLevelHistoryEntry.FbSeasonLevelHistoryEntry>>(data);
                return builder.EndVector();
            }

            public static void StartSeasonLevelHistoryVector(FlatBufferBuilder builder, int numElems)
            {
                builder.StartVector(4, numElems, 4);
            }

            public static Offset<SeasonContext.FbSeasonContext> EndFbSeasonContext(FlatBufferBuilder builder)
            {
                // Closes the open table, which writes its vtable, and wraps the resulting position
                // as a typed offset.
                return new Offset<SeasonContext.FbSeasonContext>(builder.EndTable());
            }

            /// <summary>
            /// Creates a new SeasonContext and fills it, so no state comes over from any existing
            /// object.
            /// </summary>
            public SeasonContext UnPack()
            {
                SeasonContext seasonContext = new SeasonContext();
                return this.UnPackTo(seasonContext);
            }

            /// <summary>
            /// Overwrites every field of _o from the buffer. Lists are replaced with new list
            /// objects rather than cleared, and absent strings become null instead of the
            /// constructor's empty string.
            /// </summary>
            public SeasonContext UnPackTo(SeasonContext _o)
            {
                SeasonContext seasonContext = _o;
                EntityHandle ownerEntityHandle;
                // The handle accessor is called twice, once for HasValue and once for Value. An
                // absent handle becomes default(EntityHandle), as in a fresh object.
                if (!this.OwnerEntHandle.HasValue)
                {
                    ownerEntityHandle = default(EntityHandle);
                }
                else
                {
                    ownerEntityHandle = this.OwnerEntHandle.Value.UnPack();
                }
                seasonContext.ownerEntHandle = ownerEntityHandle;
                _o.currentSeasonGuid = this.CurrentSeasonGuid;
                _o.currentSeasonSliceGuid = this.CurrentSeasonSliceGuid;
                // A new list is assigned, so references to the old list taken earlier through the
                // getters stop tracking this object.
                _o.pendingSeasonRewards = new List<PendingSeasonReward>();
                for (int i = 0; i < this.PendingSeasonRewardsLength; i++)
                {
                    // PendingSeasonRewards(i) is null only when the vector is absent, and then the
                    // length is 0 and the loop does not run, so each iteration unpacks a stored
                    // element.
                    _o.pendingSeasonRewards.Add((this.PendingSeasonRewards(i) != null) ? this.PendingSeasonRewards(i).Value.UnPack() : null);
                }
                _o.claimedSeasonRewards = new List<ClaimedSeasonReward>();
                for (int j = 0; j < this.ClaimedSeasonRewardsLength; j++)
                {
                    _o.claimedSeasonRewards.Add((this.ClaimedSeasonRewards(j) != null) ? this.ClaimedSeasonRewards(j).Value.UnPack() : null);
                }
                _o.premiumPassesOwnedGuids = new List<string>();
                for (int k = 0; k < this.PremiumPassesOwnedGuidsLength; k++)
                {
                    // Each string is decoded from the buffer as the loop reaches it.
                    _o.premiumPassesOwnedGuids.Add(this.PremiumPassesOwnedGuids(k));
                }
                _o.completedAuthoredChallengeGuids = new List<string>();
                for (int l = 0; l < this.CompletedAuthoredChallengeGuidsLength; l++)
                {
                    _o.completedAuthoredChallengeGuids.Add(this.CompletedAuthoredChallengeGuids(l));
                }
                _o.cheatSeasonTimeShiftHours = this.CheatSeasonTimeShiftHours;
                // Becomes null when the stored table has no value for slot 8.
                _o.selectedRewardsSeasonGuid = this.SelectedRewardsSeasonGuid;
                _o.allRewardSeasonsProgress = new List<SeasonProgress>();
                for (int m = 0; m < this.AllRewardSeasonsProgressLength; m++)
                {
                    _o.allRewardSeasonsProgress.Add((this.AllRewardSeasonsProgress(m) != null) ? this.AllRewardSeasonsProgress(m).Value.UnPack() : null);
                }
                _o.itemUnlockProgressLevel = this.ItemUnlockProgressLevel;
                _o.seasonLevelHistory = new List<SeasonLevelHistoryEntry>();
                for (int n = 0; n < this.SeasonLevelHistoryLength; n++)
                {
                    _o.seasonLevelHistory.Add((this.SeasonLevelHistory(n) != null) ? this.SeasonLevelHistory(n).Value.UnPack() : null);
                }
                return _o;
            }

            /// <summary>
            /// A null context packs to the default offset 0. A parent that adds this offset with
            /// default 0 therefore leaves the field absent.
            /// </summary>
            public static Offset<SeasonContext.FbSeasonContext> Pack(FlatBufferBuilder builder, SeasonContext _o, IFlatBufferContext context)
            {
                if (_o == null)
                {
                    return default(Offset<SeasonContext.FbSeasonContext>);
                }
                // Strings are created before the table is opened. A null string keeps the default
                // offset, so the field is omitted and unpacks as null, while an empty string is
                // written and comes back as empty.
                StringOffset currentSeasonGuidOffset;
                if (_o.currentSeasonGuid != null)
                {
                    currentSeasonGuidOffset = builder.CreateString(_o.currentSeasonGuid);
                }
                else
                {
                    currentSeasonGuidOffset = default(StringOffset);
                }
                StringOffset currentSeasonSliceGuidOffset;
                if (_o.currentSeasonSliceGuid != null)
                {
                    currentSeasonSliceGuidOffset = builder.CreateString(_o.currentSeasonSliceGuid);
                }
                else
                {
                    currentSeasonSliceGuidOffset = default(StringOffset);
                }
                // Each element table is packed into the array before the vector is started,
                // because nested objects cannot be built while a vector is open. A null list
                // leaves the field absent, and a non-null empty list writes a zero-length vector;
                // both unpack as an empty list.
                VectorOffset pendingSeasonRewardsOffset = default(VectorOffset);
                if (_o.pendingSeasonRewards != null)
                {
                    Offset<PendingSeasonReward.FbPendingSeasonReward>[] pendingSeasonRewardOffsets = new Offset<PendingSeasonReward.FbPendingSeasonReward>[_o.pendingSeasonRewards.Count];
                    for (int i = 0; i < pendingSeasonRewardOffsets.Length; i++)
                    {
                        pendingSeasonRewardOffsets[i] = PendingSeasonReward.FbPendingSeasonReward.Pack(builder, _o.pendingSeasonRewards[i], context);
                    }
                    pendingSeasonRewardsOffset = SeasonContext.FbSeasonContext.CreatePendingSeasonRewardsVector(builder, context, pendingSeasonRewardOffsets);
                }
                VectorOffset claimedSeasonRewardsOffset = default(VectorOffset);
                if (_o.claimedSeasonRewards != null)
                {
                    Offset<ClaimedSeasonReward.FbClaimedSeasonReward>[] claimedSeasonRewardOffsets = new Offset<ClaimedSeasonReward.FbClaimedSeasonReward>[_o.claimedSeasonRewards.Count];
                    for (int j = 0; j < claimedSeasonRewardOffsets.Length; j++)
                    {
                        claimedSeasonRewardOffsets[j] = ClaimedSeasonReward.FbClaimedSeasonReward.Pack(builder, _o.claimedSeasonRewards[j], context);
                    }
                    claimedSeasonRewardsOffset = SeasonContext.FbSeasonContext.CreateClaimedSeasonRewardsVector(builder, context, claimedSeasonRewardOffsets);
                }
                VectorOffset premiumPassesOwnedGuidsOffset = default(VectorOffset);
                if (_o.premiumPassesOwnedGuids != null)
                {
                    // The strings are created into an offset array first, and the vector of those
                    // offsets is built afterwards.
                    StringOffset[] premiumPassOwnedGuidOffsets = new StringOffset[_o.premiumPassesOwnedGuids.Count];
                    for (int k = 0; k < premiumPassOwnedGuidOffsets.Length; k++)
                    {
                        premiumPassOwnedGuidOffsets[k] = builder.CreateString(_o.premiumPassesOwnedGuids[k]);
                    }
                    premiumPassesOwnedGuidsOffset = SeasonContext.FbSeasonContext.CreatePremiumPassesOwnedGuidsVector(builder, context, premiumPassOwnedGuidOffsets);
                }
                VectorOffset completedAuthoredChallengeGuidsOffset = default(VectorOffset);
                if (_o.completedAuthoredChallengeGuids != null)
                {
                    StringOffset[] completedAuthoredChallengeGuidOffsets = new StringOffset[_o.completedAuthoredChallengeGuids.Count];
                    for (int l = 0; l < completedAuthoredChallengeGuidOffsets.Length; l++)
                    {
                        completedAuthoredChallengeGuidOffsets[l] = builder.CreateString(_o.completedAuthoredChallengeGuids[l]);
                    }
                    completedAuthoredChallengeGuidsOffset = SeasonContext.FbSeasonContext.CreateCompletedAuthoredChallengeGuidsVector(builder, context, completedAuthoredChallengeGuidOffsets);
                }
                StringOffset selectedRewardsSeasonGuidOffset;
                if (_o.selectedRewardsSeasonGuid != null)
                {
                    selectedRewardsSeasonGuidOffset = builder.CreateString(_o.selectedRewardsSeasonGuid);
                }
                else
                {
                    selectedRewardsSeasonGuidOffset = default(StringOffset);
                }
                VectorOffset allRewardSeasonsProgressOffset = default(VectorOffset);
                if (_o.allRewardSeasonsProgress != null)
                {
                    Offset<SeasonProgress.FbSeasonProgress>[] rewardSeasonProgressOffsets = new Offset<SeasonProgress.FbSeasonProgress>[_o.allRewardSeasonsProgress.Count];
                    for (int m = 0; m < rewardSeasonProgressOffsets.Length; m++)
                    {
                        rewardSeasonProgressOffsets[m] = SeasonProgress.FbSeasonProgress.Pack(builder, _o.allRewardSeasonsProgress[m], context);
                    }
                    allRewardSeasonsProgressOffset = SeasonContext.FbSeasonContext.CreateAllRewardSeasonsProgressVector(builder, context, rewardSeasonProgressOffsets);
                }
                VectorOffset seasonLevelHistoryOffset = default(VectorOffset);
                if (_o.seasonLevelHistory != null)
                {
                    Offset<SeasonLevelHistoryEntry.FbSeasonLevelHistoryEntry>[] seasonLevelHistoryEntryOffsets = new Offset<SeasonLevelHistoryEntry.FbSeasonLevelHistoryEntry>[_o.seasonLevelHistory.Count];
                    for (int n = 0; n < seasonLevelHistoryEntryOffsets.Length; n++)
                    {
                        seasonLevelHistoryEntryOffsets[n] = SeasonLevelHistoryEntry.FbSeasonLevelHistoryEntry.Pack(builder, _o.seasonLevelHistory[n], context);
                    }
                    seasonLevelHistoryOffset = SeasonContext.FbSeasonContext.CreateSeasonLevelHistoryVector(builder, context, seasonLevelHistoryEntryOffsets);
                }
                // All offsets are ready at this point, so the table can be opened. The handle and
                // the two integers are passed by value and written into the table itself.
                return SeasonContext.FbSeasonContext.CreateFbSeasonContext(builder, context, _o.ownerEntHandle, currentSeasonGuidOffset, currentSeasonSliceGuidOffset, pendingSeasonRewardsOffset, claimedSeasonRewardsOffset, premiumPassesOwnedGuidsOffset, completedAuthoredChallengeGuidsOffset, _o.cheatSeasonTimeShiftHours, selectedRewardsSeasonGuidOffset, allRewardSeasonsProgressOffset, _o.itemUnlockProgressLevel, seasonLevelHistoryOffset);
            }

            /// <summary>
            /// Holds the buffer and the table's start position that every accessor reads relative
            /// to.
            /// </summary>
            private Table __p;
        }

        /// <summary>
        /// Read-only subset of SeasonContext. It leaves out the pending-list getters,
        /// IsSeasonRewardPending, IsSeasonRewardClaimed, the per-season progress list, the
        /// completed challenges and the item unlock level. GetSeasonLevelHistory still returns the
        /// mutable entry type.
        /// </summary>
        public interface IReadonly
        {
            EntityHandle GetOwnerEntityHandle();

            int GetVerifyHash(VerifyHash hash);

            string GetCurrentSeasonGuid();

            string GetCurrentSeasonSliceGuid();

            IReadOnlyList<string> GetPremiumPassesOwnedGuids();

            bool PendingRewardExistsWithTransactionGuid(string transactionGuid);

            void GetClaimedSeasonRewards(List<ClaimedSeasonReward.IReadonly> results);

            bool HasSeasonRewardBeenClaimed(string seasonRewardDataGuid);

            int GetCheatSeasonTimeShiftHours();

            string GetSelectedRewardsSeasonGuid();

            int GetSeasonProgressLevel(string seasonDataGuid);

            IReadOnlyList<SeasonLevelHistoryEntry> GetSeasonLevelHistory();
        }
    }
}
