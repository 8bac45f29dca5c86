/*
 * Tracks ability-draft state per player entity. Each registered player owns one
 * AbilityDraftContext, and that context holds the open drafts keyed by the interactable that
 * started them. Callers register a player first; then they start a draft of one of three kinds
 * (ability upgrade, ability unlock or passive upgrade), set its choices, read or roll them, and
 * finally mark it complete. Lookups go through a handle-keyed cache that mirrors the context list.
 * Two flat string-id lists sit beside the contexts, one for allowed action tags and one for
 * blocked ids. The whole state can be copied, hashed and round-tripped through a FlatBuffers
 * table.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;

namespace LansaLix.Ares
{
    /// <summary>
    /// World-state system for drafts. Every public method takes the player handle first, and most
    /// also take the handle of the interactable that opened the draft, because one player can hold
    /// several drafts at once, one per interactable.
    /// </summary>
    public class AbilityDraftDB : IWorldStateSystem, IWorldStateSystemReadonly, IVerifyHash, ICopyTo<AbilityDraftDB>, AbilityDraftDB.IReadonly
    {
        /// <summary>
        /// Lookup index from owner entity handle to that owner's context. It is marked as not
        /// copied, so CopyTo and UnPackTo only clear it. The list below is the source that
        /// InitCache refills it from.
        /// </summary>
        [WsNotCopied]
        EntityHandleCache<AbilityDraftContext> abilityDraftContextsCache;
        /// <summary>
        /// Authoritative per-player contexts. This list is what gets copied, hashed and serialized.
        /// RegisterEntity and UnregisterEntity keep the list and the cache in step.
        /// </summary>
        List<AbilityDraftContext> abilityDraftContexts = new List<AbilityDraftContext>();
        /// <summary>
        /// Action-tag ids, kept in insertion order. Duplicates are allowed because
        /// AddAllowedActionTagDataId never checks for them.
        /// </summary>
        List<string> allowedActionTagDataIds = new List<string>();
        List<string> blockedDataIds = new List<string>();

        public AbilityDraftDB() {
            // The cache is built with InitCache as its fill routine, so it can be filled from
            // abilityDraftContexts instead of being kept in sync by hand after a bulk replace.
            abilityDraftContextsCache = new EntityHandleCache<AbilityDraftContext>(InitCache);
        }

        /// <summary>
        /// Adds one cache entry per context, keyed by the handle stored in that context. This
        /// relies on each context having a distinct owner, which RegisterEntity asserts.
        /// </summary>
        public void InitCache()
        {
            foreach (var abilityDraftContext in abilityDraftContexts)
            {
                abilityDraftContextsCache.Add(abilityDraftContext.GetOwnerEntityHandle(), abilityDraftContext);
            }
        }

        public AbilityDraftDB CopyTo(AbilityDraftDB dest)
        {
            // The destination cache is cleared first so it holds no entries pointing at the
            // contexts that the copy below replaces.
            dest.abilityDraftContextsCache.Clear();
            // Contexts go through CopyTo, while the two string lists go through ShallowCopyTo.
            CoreUtilShared.CopyTo(abilityDraftContexts, dest.abilityDraftContexts);
            CoreUtilShared.ShallowCopyTo(allowedActionTagDataIds, dest.allowedActionTagDataIds);
            CoreUtilShared.ShallowCopyTo(blockedDataIds, dest.blockedDataIds);
            return dest;
        }

        public int GetVerifyHash(VerifyHash hash)
        {
            // Fields are fed to the hash in a fixed order: contexts, then allowed tags, then
            // blocked ids. Two DBs with equal contents give the same value only while this order
            // stays the same on both sides.
            hash.AdvanceList(abilityDraftContexts);
            hash.AdvanceList(allowedActionTagDataIds);
            hash.AdvanceList(blockedDataIds);
            return hash.hash;
        }

        public bool GetHasEntity(EntityHandle entHandle)
        {
            // The false flag suppresses the assert in TryFindAbilityDraftContext, because a
            // missing entity is a normal answer here rather than an error.
            return TryFindAbilityDraftContext(entHandle, out _, false);
        }

        public void RegisterEntity(EntityHandle entHandle)
        {
            // Registering the same handle twice trips this assert. A duplicate would leave two
            // contexts with one owner in the list, and the cache could only point at one of them.
            Log.Assert(LogGroups.Gameplay, GetHasEntity(entHandle) == false);
            var ctx = new AbilityDraftContext();
            ctx.SetOwnerEntityHandle(entHandle);
            abilityDraftContexts.Add(ctx);
            // The new context goes into both the list and the cache so lookups work immediately
            // without a cache rebuild.
            abilityDraftContextsCache.Add(entHandle, ctx);
        }

        public void UnregisterEntity(EntityHandle entHandle)
        {
            // Unregistering an unknown handle does nothing and does not assert, because
            // expectToFind is false.
            if (TryFindAbilityDraftContext(entHandle, out var ctx, false))
            {
                abilityDraftContexts.Remove(ctx);
                abilityDraftContextsCache.Remove(entHandle);
            }
        }

        /// <summary>
        /// Value will only be set if there is an actively open draft.
        /// </summary>
        public bool TryGetHasActiveDraft(EntityHandle playerHandle, EntityHandle interactableHandle, out bool value)
        {
            var success = false;
            value = false;
            // The return value only reports whether the player has a context. A missing player
            // trips the assert. The draft answer travels in value.
            if (TryFindAbilityDraftContext(playerHandle, out var ctx))
            {
                // Example: a draft exists and is marked complete, so the method returns true with
                // value false. If no draft exists for the interactable, the first check
                // short-circuits and value stays false.
                value = ctx.HasActiveDraft(interactableHandle) 
                    && ctx.TryGetIsActiveDraftComplete(interactableHandle, out var isComplete) 
                    && !isComplete;
                success = true;
            }
            return success;
        }
        
        /// <summary>
        /// Value will only be set if there is an actively open draft that is marked complete.
        /// </summary>
        public bool TryGetHasCompleteDraft(EntityHandle playerHandle, EntityHandle interactableHandle, out bool value)
        {
            var success = false;
            value = false;
            if (TryFindAbilityDraftContext(playerHandle, out var ctx))
            {
                // Mirrors TryGetHasActiveDraft with the final check inverted. After TryEndDraft on
                // an existing draft, this yields value true.
                value = ctx.HasActiveDraft(interactableHandle) 
                        && ctx.TryGetIsActiveDraftComplete(interactableHandle, out var isComplete) 
                        && isComplete;
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Value will only be set if there is an actively open draft.
        /// </summary>
        public bool TryGetNumRolls(EntityHandle playerHandle, EntityHandle interactableHandle, out int value)
        {
            // The value is -1 when the player or the draft is missing. Once both are found,
            // ctx.TryGetNumRolls writes value itself.
            value = -1;
            return TryFindAbilityDraftContext(playerHandle, out var ctx) 
                && ctx.HasActiveDraft(interactableHandle) 
                && ctx.TryGetNumRolls(interactableHandle, out value);
        }
        
        public bool TryIncrementNumRolls(EntityHandle playerHandle, EntityHandle interactableHandle)
        {
            // The calls short-circuit left to right, so the roll counter is only touched when both
            // the player context and a draft for this interactable exist.
            return TryFindAbilityDraftContext(playerHandle, out var ctx) 
                && ctx.HasActiveDraft(interactableHandle) 
                && ctx.TryIncrementNumRolls(interactableHandle);
        }
        
        /// <summary>
        /// Shared path for all three public TryStartDraft forms. It fails when the player has no
        /// context or when the context's TryAddActiveDraft rejects the draft.
        /// </summary>
        bool TryStartDraft(EntityHandle playerHandle, ActiveAbilityDraft setActiveAbilityDraft)
        {
            return TryFindAbilityDraftContext(playerHandle, out var ctx)
                && ctx.TryAddActiveDraft(setActiveAbilityDraft);
        }
        
        public bool TryEndDraft(EntityHandle playerHandle, EntityHandle interactableHandle)
        {
            // Ending marks the draft complete rather than removing it. HasActiveDraft therefore
            // stays true afterwards, and the completion flag is what separates a finished draft
            // from an open one.
            return TryFindAbilityDraftContext(playerHandle, out var ctx) 
                && ctx.TrySetActiveDraftIsComplete(interactableHandle, true);
        }

        public bool TryStartAbilityUpgradeDraft(EntityHandle playerHandle, EntityHandle interactableHandle,
            SharedSOs.AbilityUpgradeDraftData abilityUpgradeDraftData, RarityType baseRarity, RarityType maxRarity)
        {
            // Only the Guid of the draft data asset is stored in the draft, not the asset itself.
            return TryStartDraft(playerHandle, new ActiveAbilityUpgradeDraft(interactableHandle, abilityUpgradeDraftData.Guid,
                baseRarity, maxRarity));
        }

        public bool TryGetAbilityUpgradeDraftDataId(EntityHandle playerHandle, EntityHandle interactableHandle, out string value)
        {
            // Typed lookup: if the interactable's draft is an unlock or passive draft, this fails
            // just as if no draft existed, and value falls back to string.Empty.
            var success = TryFindActiveDraftContext<ActiveAbilityUpgradeDraft>(playerHandle, interactableHandle, out var ctx);
            value = success ? ctx.GetDraftDataId() : string.Empty;
            return success;
        }

        public bool TryGetAbilityUpgradeDraftBaseRarity(EntityHandle playerHandle, EntityHandle interactableHandle, out RarityType value)
        {
            var success = TryFindActiveDraftContext<ActiveAbilityUpgradeDraft>(playerHandle, interactableHandle, out var ctx);
            // RarityType.None is the fallback when no upgrade draft of this kind is found.
            value = success ? ctx.GetBaseRarity() : RarityType.None;
            return success;
        }
        
        public bool TryGetAbilityUpgradeDraftMaxRarity(EntityHandle playerHandle, EntityHandle interactableHandle, out RarityType value)
        {
            var success = TryFindActiveDraftContext<ActiveAbilityUpgradeDraft>(playerHandle, interactableHandle, out var ctx);
            value = success ? ctx.GetMaxRarity() : RarityType.None;
            return success;
        }

        /// <summary>
        /// Upgrade-draft overload. It takes upgrade assets plus a map from each asset to an ability
        /// data id, and converts them into stored choice records before handing them to the
        /// context.
        /// </summary>
        public bool TrySetDraftChoices(EntityHandle playerHandle, EntityHandle interactableHandle,
            List<SharedSOs.AbilityUpgradeData> setAbilityUpgradeDatas, 
            Dictionary<SharedSOs.AbilityUpgradeData, string> setUpgradeMap)
        {
            var success = false;
            if (TryFindActiveDraftContext<ActiveAbilityUpgradeDraft>(playerHandle, interactableHandle, out var ctx))
            {
                // Choices are rebuilt as new records on every call, so the caller's list and map
                // are not kept by the draft.
                var abilityUpgradeDraftChoices = CopyDraftChoices(setAbilityUpgradeDatas, setUpgradeMap);
                ctx.SetDraftChoices(abilityUpgradeDraftChoices);
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Builds one choice per upgrade that has a non-empty mapped ability id, keeping the input
        /// order and leaving the third field empty. Example: for inputs A, B and C, where A maps to
        /// an id, B is absent from the map and C maps to an empty string, the result is a single
        /// choice for A. An upgrade repeated in the input is emitted once per repeat.
        /// </summary>
        static List<ActiveAbilityUpgradeDraftChoice> CopyDraftChoices(
            IEnumerable<SharedSOs.AbilityUpgradeData> setAbilityUpgradeDatas,
            Dictionary<SharedSOs.AbilityUpgradeData, string> setUpgradeMap)
        {
            List<ActiveAbilityUpgradeDraftChoice> result = new();
            foreach (var aud in setAbilityUpgradeDatas)
            {
                if (setUpgradeMap.TryGetValue(aud, out var abilityDataId)
                    && !string.IsNullOrEmpty(abilityDataId))
                {
                    ActiveAbilityUpgradeDraftChoice setChoice = new(aud.Guid, abilityDataId, string.Empty);
                    result.Add(setChoice);
                }
            }

            return result;
        }

        public bool TryGetChoice(EntityHandle playerHandle, EntityHandle interactableHandle,
            string abilityUpgradeGuid, ActiveAbilityUpgradeDraftChoice choiceResult)
        {
            // The caller supplies choiceResult and the context fills it, so a lookup does not
            // allocate. The upgrade guid is the key.
            return TryFindActiveDraftContext<ActiveAbilityUpgradeDraft>(playerHandle, interactableHandle, out var ctx) 
                   && ctx.GetChoice(abilityUpgradeGuid, choiceResult);
        }

        public bool TryGetChoices(EntityHandle playerHandle, EntityHandle interactableHandle,
            out IEnumerable<ActiveAbilityUpgradeDraftChoice.IReadonly> value)
        {
            var success = false;
            // On failure the value is null, not an empty sequence, so callers must check the
            // return value before iterating.
            value = null;
            if (TryFindActiveDraftContext<ActiveAbilityUpgradeDraft>(playerHandle, interactableHandle, out var ctx))
            {
                value = ctx.GetChoices();
                success = true;
            }
            return success;
        }
        
        /*
         * Begin Ability Unlock Draft 
         */

        public bool TryStartDraft(EntityHandle playerHandle, EntityHandle interactableHandle,
            SharedSOs.AbilityDraftData abilityDraftData)
        {
            // Unlock-draft overload. It carries only the interactable and the data asset's Guid,
            // with no rarity or count.
            return TryStartDraft(playerHandle, new ActiveAbilityUnlockDraft(interactableHandle, abilityDraftData.Guid));
        }
        
        public bool TryGetAbilityDraftDataId(EntityHandle playerHandle, EntityHandle interactableHandle, out string value)
        {
            var success = false;
            value = string.Empty;
            // Fails and leaves string.Empty when the draft at this interactable is not an unlock
            // draft.
            if (TryFindActiveDraftContext<ActiveAbilityUnlockDraft>(playerHandle, interactableHandle,
                out var ctx))
            {
                value = ctx.GetDraftDataId();
                success = true;
            }

            return success;
        }
        
        public bool TrySetDraftChoices(EntityHandle playerHandle, EntityHandle interactableHandle,
            IReadOnlyList<ActiveAbilityUnlockDraftChoice> setDraftChoices)
        {
            var success = false;
            if (TryFindActiveDraftContext<ActiveAbilityUnlockDraft>(playerHandle, interactableHandle,
                out var ctx))
            {
                // Unlock choices are handed to the context as given, with no filtering step like
                // the one the upgrade overload uses.
                ctx.SetDraftChoices(setDraftChoices);
                success = true;
            }

            return success;
        }

        public bool TryGetChoice(EntityHandle playerHandle, EntityHandle interactableHandle, string abilityDataId, ActiveAbilityUnlockDraftChoice choiceResult)
        {
            // For unlock drafts the choice key is the ability data id.
            return TryFindActiveDraftContext<ActiveAbilityUnlockDraft>(playerHandle, interactableHandle,
                out var ctx) && ctx.GetChoice(abilityDataId, choiceResult);
        }

        public bool TryGetChoices(EntityHandle playerHandle, EntityHandle interactableHandle,
            out IEnumerable<ActiveAbilityUnlockDraftChoice.IReadonly> value)
        {
            var success = false;
            value = null;
            if (TryFindActiveDraftContext<ActiveAbilityUnlockDraft>(playerHandle, interactableHandle, out var ctx))
            {
                value = ctx.GetChoices();
                success = true;
            }
            return success;
        }

        /*
         * Passives
         */
        public bool TryStartDraft(EntityHandle playerHandle, EntityHandle interactableHandle,
            SharedSOs.PassiveUpgradeDraftData passiveUpgradeDraftData, int numToDraft, RarityType baseRarity, RarityType maxRarity)
        {
            // Passive-draft overload. Besides the Guid it records how many picks to draft and the
            // rarity range.
            return TryStartDraft(playerHandle, new ActivePassiveUpgradeDraft(interactableHandle, passiveUpgradeDraftData.Guid, 
                numToDraft, baseRarity, maxRarity));
        }
        
        public bool TryGetPassiveDraftDataId(EntityHandle playerHandle, EntityHandle interactableHandle, out string value)
        {
            var success = false;
            value = string.Empty;
            if (TryFindActiveDraftContext<ActivePassiveUpgradeDraft>(playerHandle, interactableHandle, out var ctx))
            {
                value = ctx.GetDraftDataId();
                success = true;
            }
            return success;
        }

        public bool TryGetPassiveDraftNumToDraft(EntityHandle playerHandle, EntityHandle interactableHandle, out int value)
        {
            var success = TryFindActiveDraftContext<ActivePassiveUpgradeDraft>(playerHandle, interactableHandle, out var ctx);
            // The pick count falls back to 0 when no passive draft is found.
            value = success ? ctx.GetNumToDraft() : 0;
            return success;
        }

        public bool TryGetPassiveDraftBaseRarity(EntityHandle playerHandle, EntityHandle interactableHandle, out RarityType value)
        {
            var success = TryFindActiveDraftContext<ActivePassiveUpgradeDraft>(playerHandle, interactableHandle, out var ctx);
            value = success ? ctx.GetBaseRarity() : RarityType.None;
            return success;
        }
        
        public bool TryGetPassiveDraftMaxRarity(EntityHandle playerHandle, EntityHandle interactableHandle, out RarityType value)
        {
            var success = TryFindActiveDraftContext<ActivePassiveUpgradeDraft>(playerHandle, interactableHandle, out var ctx);
            value = success ? ctx.GetMaxRarity() : RarityType.None;
            return success;
        }
        
        public bool TrySetDraftChoices(EntityHandle playerHandle, EntityHandle interactableHandle,
            IReadOnlyList<ActivePassiveUpgradeDraftChoice> setDraftChoices, bool areDuplicatesAllowed)
        {
            var success = false;
            if (TryFindActiveDraftContext<ActivePassiveUpgradeDraft>(playerHandle, interactableHandle,
                out var ctx))
            {
                // areDuplicatesAllowed is passed straight to the context, which decides how
                // repeated choices are handled.
                ctx.SetDraftChoices(setDraftChoices, areDuplicatesAllowed);
                success = true;
            }
            return success;
        }
        
        public bool TryGetChoice(EntityHandle playerHandle, EntityHandle interactableHandle, string statusEffectDataId,
            ActivePassiveUpgradeDraftChoice choiceResult)
        {
            // For passive drafts the choice key is the status effect data id.
            return TryFindActiveDraftContext<ActivePassiveUpgradeDraft>(playerHandle, interactableHandle,
                out var ctx) && ctx.GetChoice(statusEffectDataId, choiceResult);
        }

        public bool TryGetChoices(EntityHandle playerHandle, EntityHandle interactableHandle,
            out IEnumerable<ActivePassiveUpgradeDraftChoice.IReadonly> value)
        {
            var success = false;
            value = null;
            if (TryFindActiveDraftContext<ActivePassiveUpgradeDraft>(playerHandle, interactableHandle, out var ctx))
            {
                value = ctx.GetChoices();
                success = true;
            }

            return success;
        }
        
        /*
         * Utility
         */
        static List<int> cachedEmptyAbilityLocationIndices = new List<int>();
        /// <summary>
        /// Returns the location indices that the matching unlock choice permits. If the draft or
        /// the choice is missing, it returns an empty array instead of null, so callers can always
        /// iterate the result.
        /// </summary>
        public IReadOnlyList<int> GetAllowedLocationIndicesForAbilityUnlockDraft(EntityHandle playerHandle, EntityHandle interactableHandle,
            string abilityDataId)
        {
            if (TryFindActiveDraftContext<ActiveAbilityUnlockDraft>(playerHandle, interactableHandle, out var ctx))
            {
                // A fresh choice object receives the copy from GetChoice, and the returned list is
                // read from that object.
                var setChoice = new ActiveAbilityUnlockDraftChoice();
                if (ctx.GetChoice(abilityDataId, setChoice))
                {
                    return setChoice.GetAllowedAbilityLocationIndices();
                }
            }
            return Array.Empty<int>();
        }

        public void AddAllowedActionTagDataId(string allowedActionTagDataId)
        {
            // There is no duplicate check: adding the same id twice stores it twice, and
            // ClearAllowedActionTagDataIds is the only way to remove ids.
            allowedActionTagDataIds.Add(allowedActionTagDataId);
        }

        public void ClearAllowedActionTagDataIds()
        {
            allowedActionTagDataIds.Clear();
        }

        public bool HasAnyAllowedActionTagDataId()
        {
            return allowedActionTagDataIds.Count > 0;
        }

        public bool HasAllowedActionTagDataId(string value)
        {
            // This is a linear scan with ordinal string equality, and the cost grows with the list
            // length.
            return allowedActionTagDataIds.Contains(value);
        }

        public IReadOnlyList<string> GetAllowedActionTagDataIds()
        {
            // Returns the live list behind a read-only interface, so the caller sees later Add and
            // Clear calls made through this DB.
            return allowedActionTagDataIds;
        }

        public void AddBlockedDataId(string blockedDataId)
        {
            // Blocked ids follow the same rules as the allowed tags: insertion order, duplicates
            // kept and a live list returned.
            blockedDataIds.Add(blockedDataId);
        }

        public void ClearBlockedDataId()
        {
            blockedDataIds.Clear();
        }

        public bool HasAnyBlockedDataId()
        {
            return blockedDataIds.Count > 0;
        }

        public bool HasBlockedDataId(string value)
        {
            return blockedDataIds.Contains(value);
        }

        public IReadOnlyList<string> GetBlockedDataIds()
        {
            // Returns the live list, so holders of this reference observe later changes.
            return blockedDataIds;
        }

        /*
         * Utility
         */
        bool TryFindActiveDraftContext<T>(EntityHandle playerHandle, EntityHandle interactableHandle, out T value,
            bool expectToFind = true) where T : ActiveAbilityDraft
        {
            var success = false;
            value = null;
            // Three gates must all pass: the player has a context, that context has a draft for
            // the interactable, and the draft is of the requested kind T. Failing any gate leaves
            // value null and returns false.
            if (TryFindAbilityDraftContext(playerHandle, out var ctx, expectToFind) 
                && ctx.TryGetActiveDraft(interactableHandle, out var activeDraft)
                && activeDraft is T typedDraft)
            {
                value = typedDraft;
                success = true;
            }
            return success;
        }

        bool TryFindAbilityDraftContext(EntityHandle playerHandle, out AbilityDraftContext value, bool expectToFind = true)
        {
            // The cache returns null for an unknown handle, and that null is how a miss is
            // detected.
            value = abilityDraftContextsCache.Get(playerHandle);
            var found = value != null;
            // A miss asserts unless the caller passed expectToFind as false. The handle text is
            // attached to the assert to identify which player was missing.
            Log.Assert(LogGroups.Engine, found || expectToFind == false, playerHandle.ToString());
            return found;
        }
        
		/// <summary>
		/// Query-only view of the DB. It exposes lookups and id-list checks but none of the
		/// register, start, set, increment or clear methods.
		/// </summary>
		public interface IReadonly
        {
            bool GetHasEntity(EntityHandle entHandle);
            bool TryGetHasActiveDraft(EntityHandle playerHandle, EntityHandle interactableHandle, out bool value);
            
            bool TryGetHasCompleteDraft(EntityHandle playerHandle, EntityHandle interactableHandle, out bool value);
            
            // Rolls
            bool TryGetNumRolls(EntityHandle playerHandle, EntityHandle interactableHandle, out int value);
            
            // Ability Upgrade Draft
            bool TryGetAbilityUpgradeDraftDataId(EntityHandle playerHandle, EntityHandle interactableHandle, out string value);

            bool TryGetAbilityUpgradeDraftBaseRarity(EntityHandle playerHandle, EntityHandle interactableHandle,
                out RarityType value);
            
            bool TryGetAbilityUpgradeDraftMaxRarity(EntityHandle playerHandle, EntityHandle interactableHandle,
                out RarityType value);

            /// <summary>
            /// Each of the three TryGetChoice overloads fills a caller-supplied choice object whose
            /// type selects the draft kind.
            /// </summary>
            bool TryGetChoice(EntityHandle playerHandle, EntityHandle interactableHandle, string abilityUpgradeGuid,
                ActiveAbilityUpgradeDraftChoice choiceResult);

            bool TryGetChoices(EntityHandle playerHandle, EntityHandle interactableHandle,
                out IEnumerable<ActiveAbilityUpgradeDraftChoice.IReadonly> value);
            
            // Ability Unlock Draft
            bool TryGetAbilityDraftDataId(EntityHandle playerHandle, EntityHandle interactableHandle, out string value);

            bool TryGetChoice(EntityHandle playerHandle, EntityHandle interactableHandle, string abilityDataId,
                ActiveAbilityUnlockDraftChoice choiceResult);
        
            bool TryGetChoices(EntityHandle playerHandle, EntityHandle interactableHandle,
                out IEnumerable<ActiveAbilityUnlockDraftChoice.IReadonly> value);
            
            // Passive Upgrade Draft
            bool TryGetPassiveDraftDataId(EntityHandle playerHandle, EntityHandle interactableHandle, out string value);

            bool TryGetPassiveDraftNumToDraft(EntityHandle playerHandle, EntityHandle interactableHandle, out int value);

            bool TryGetPassiveDraftBaseRarity(EntityHandle playerHandle, EntityHandle interactableHandle,
                out RarityType value);
            
            bool TryGetPassiveDraftMaxRarity(EntityHandle playerHandle, EntityHandle interactableHandle,
                out RarityType value);

            bool TryGetChoice(EntityHandle playerHandle, EntityHandle interactableHandle, string statusEffectDataId,
                ActivePassiveUpgradeDraftChoice choiceResult);

            bool TryGetChoices(EntityHandle playerHandle, EntityHandle interactableHandle,
                out IEnumerable<ActivePassiveUpgradeDraftChoice.IReadonly> value);
            
            // Utility

            IReadOnlyList<int> GetAllowedLocationIndicesForAbilityUnlockDraft(EntityHandle playerHandle, EntityHandle interactableHandle,
                string abilityDataId);
            
            bool HasAnyAllowedActionTagDataId();
            
            bool HasAllowedActionTagDataId(string value);

            /// <summary>
            /// The returned list is live, not a snapshot.
            /// </summary>
            IReadOnlyList<string> GetAllowedActionTagDataIds();
            
            bool HasAnyBlockedDataId();
            
            bool HasBlockedDataId(string value);
            
            IReadOnlyList<string> GetBlockedDataIds();
        }
        
        /// <summary>
        /// FlatBuffers table view over a byte buffer. It has three vector fields: contexts, allowed
        /// tag ids and blocked ids, in slots 0, 1 and 2.
        /// </summary>
        public struct FbAbilityDraftDB : IFlatbufferObject
        {
            private Table __p;
            /// <summary>
            /// Exposes the underlying buffer that the table reads from.
            /// </summary>
            public ByteBuffer ByteBuffer { get { return __p.bb; } }

            /// <summary>
            /// Calling this fails to compile if the linked FlatBuffers runtime lacks the 1.12.0
            /// marker, which guards against a mismatched library.
            /// </summary>
            public static void ValidateVersion() => FlatBufferConstants.FLATBUFFERS_1_12_0();
            
            public static AbilityDraftDB.FbAbilityDraftDB GetRootAsFbAbilityDraftDB(ByteBuffer _bb) { return GetRootAsFbAbilityDraftDB(_bb, new AbilityDraftDB.FbAbilityDraftDB()); }
            /// <summary>
            /// The root offset is read as an int at the buffer's current position and added to that
            /// position to locate the table.
            /// </summary>
            public static AbilityDraftDB.FbAbilityDraftDB GetRootAsFbAbilityDraftDB(ByteBuffer _bb, AbilityDraftDB.FbAbilityDraftDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }

            public void __init(int _i, ByteBuffer _bb)  { __p = new Table(_i, _bb); }
            public AbilityDraftDB.FbAbilityDraftDB __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Vtable offset 4 is slot 0. A result of 0 means the field was never written, so the
            /// element accessor returns null and the length reads 0.
            /// </summary>
            public AbilityDraftContext.FbAbilityDraftContext? AbilityDraftContexts(int j) { int o = __p.__offset(4); return o != 0 ? (AbilityDraftContext.FbAbilityDraftContext?)(new AbilityDraftContext.FbAbilityDraftContext()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int AbilityDraftContextsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
            
            /// <summary>
            /// Vtable offset 6 is slot 1. Each vector entry is a 4-byte offset to a string, hence
            /// the j * 4.
            /// </summary>
            public string AllowedActionTagDataIds(int j) { int o = __p.__offset(6); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
            public int AllowedActionTagDataIdsLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
            
            /// <summary>
            /// Vtable offset 8 is slot 2, laid out like the allowed-tags vector.
            /// </summary>
            public string BlockedDataIds(int j) { int o = __p.__offset(8); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
            public int BlockedDataIdsLength { get { int o = __p.__offset(8); return o != 0 ? __p.__vector_len(o) : 0; } }
            

            /// <summary>
            /// All child vectors must already be built before this call, because FlatBuffers
            /// forbids creating other objects while a table is open.
            /// </summary>
            public static Offset<AbilityDraftDB.FbAbilityDraftDB> CreateFbAbilityDraftDB(FlatBufferBuilder builder, IFlatBufferContext context,
                VectorOffset abilityDraftContextsOffset = default,
                VectorOffset allowedActionTagDataIdsOffset = default,
                VectorOffset blockedDataIdsOffset = default) {
                builder.StartTable(3);
                // Each field goes into its own slot, so the order of these Add calls does not
                // change what readers see.
                AddBlockedDataIds(builder, blockedDataIdsOffset);
                AddAllowedActionTagDataIds(builder, allowedActionTagDataIdsOffset);
                AddAbilityDraftContexts(builder, abilityDraftContextsOffset);
                return AbilityDraftDB.FbAbilityDraftDB.EndFbAbilityDraftDB(builder);
            }

            public static void StartFbAbilityDraftDB(FlatBufferBuilder builder) { builder.StartTable(3); }
            /// <summary>
            /// A default offset equals the field default of 0, so the builder omits the field and
            /// readers get length 0.
            /// </summary>
            public static void AddAbilityDraftContexts(FlatBufferBuilder builder, VectorOffset abilityDraftContextsOffset) { builder.AddOffset(0, abilityDraftContextsOffset.Value, 0); }
            /// <summary>
            /// Elements are added from last to first because the builder writes back-to-front,
            /// which leaves data[0] first in the finished vector.
            /// </summary>
            public static VectorOffset CreateAbilityDraftContextsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<AbilityDraftContext.FbAbilityDraftContext>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            /// <summary>
            /// Block form: the whole offset array is written in one call instead of element by
            /// element.
            /// </summary>
            public static VectorOffset CreateAbilityDraftContextsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<AbilityDraftContext.FbAbilityDraftContext>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartAbilityDraftContextsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddAllowedActionTagDataIds(FlatBufferBuilder builder, VectorOffset allowedActionTagDataIdsOffset) { builder.AddOffset(1, allowedActionTagDataIdsOffset.Value, 0); }
            public static VectorOffset CreateAllowedActionTagDataIdsVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateAllowedActionTagDataIdsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartAllowedActionTagDataIdsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddBlockedDataIds(FlatBufferBuilder builder, VectorOffset blockedDataIdsOffset) { builder.AddOffset(2, blockedDataIdsOffset.Value, 0); }
            public static VectorOffset CreateBlockedDataIdsVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateBlockedDataIdsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartBlockedDataIdsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static Offset<AbilityDraftDB.FbAbilityDraftDB> EndFbAbilityDraftDB(FlatBufferBuilder builder) {
                return new Offset<AbilityDraftDB.FbAbilityDraftDB>(builder.EndTable());
            }
            
            /// <summary>
            /// The new AbilityDraftDB's constructor creates its cache, and UnPackTo fills the
            /// lists.
            /// </summary>
            public AbilityDraftDB UnPack() {
                var _o = new AbilityDraftDB();
                return this.UnPackTo(_o);
            }
            public AbilityDraftDB UnPackTo(AbilityDraftDB _o) {
                // The cache is cleared because the lists below are replaced by new instances, and
                // old entries would point at discarded contexts.
                _o.abilityDraftContextsCache.Clear();
                _o.abilityDraftContexts = new List<AbilityDraftContext>();
                // A context slot with no value unpacks as a null entry in the list.
                for (var _j = 0; _j < this.AbilityDraftContextsLength; ++_j) {_o.abilityDraftContexts.Add(this.AbilityDraftContexts(_j).HasValue ? this.AbilityDraftContexts(_j).Value.UnPack() : null);}
                _o.allowedActionTagDataIds = new List<string>();
                // Strings are copied out of the buffer in vector order, so the list order matches
                // the order that was packed.
                for (var _j = 0; _j < this.AllowedActionTagDataIdsLength; ++_j) {_o.allowedActionTagDataIds.Add(this.AllowedActionTagDataIds(_j));}
                _o.blockedDataIds = new List<string>();
                for (var _j = 0; _j < this.BlockedDataIdsLength; ++_j) {_o.blockedDataIds.Add(this.BlockedDataIds(_j));}
                return _o;
            }
            public static Offset<AbilityDraftDB.FbAbilityDraftDB> Pack(FlatBufferBuilder builder, AbilityDraftDB _o, IFlatBufferContext context) {
                // A null DB packs to the default offset, which the parent table treats as an
                // absent field.
                if (_o == null) return default(Offset<AbilityDraftDB.FbAbilityDraftDB>);
                var _abilityDraftContexts = default(VectorOffset);
                if (_o.abilityDraftContexts != null) {
                    var __abilityDraftContexts = new Offset<AbilityDraftContext.FbAbilityDraftContext>[_o.abilityDraftContexts.Count];
                    // Each context is packed first so its offset exists before the vector that
                    // refers to it is started.
                    for (var _j = 0; _j < __abilityDraftContexts.Length; ++_j) { __abilityDraftContexts[_j] = AbilityDraftContext.FbAbilityDraftContext.Pack(builder, _o.abilityDraftContexts[_j], context); }
                    _abilityDraftContexts = CreateAbilityDraftContextsVector(builder, context, __abilityDraftContexts);
                }
                var _allowedActionTagDataIds = default(VectorOffset);
                if (_o.allowedActionTagDataIds != null) {
                    var __allowedActionTagDataIds = new StringOffset[_o.allowedActionTagDataIds.Count];
                    // Every id gets its own string in the buffer, and repeated ids are written
                    // repeatedly because CreateString is called once per entry.
                    for (var _j = 0; _j < __allowedActionTagDataIds.Length; ++_j) { __allowedActionTagDataIds[_j] = builder.CreateString(_o.allowedActionTagDataIds[_j]); }
                    _allowedActionTagDataIds = CreateAllowedActionTagDataIdsVector(builder, context, __allowedActionTagDataIds);
                }
                var _blockedDataIds = default(VectorOffset);
                if (_o.blockedDataIds != null) {
                    var __blockedDataIds = new StringOffset[_o.blockedDataIds.Count];
                    for (var _j = 0; _j < __blockedDataIds.Length; ++_j) { __blockedDataIds[_j] = builder.CreateString(_o.blockedDataIds[_j]); }
                    _blockedDataIds = CreateBlockedDataIdsVector(builder, context, __blockedDataIds);
                }
                // The table is created last, after all three vectors are finished, which is the
                // required order for the builder.
                return CreateFbAbilityDraftDB(
                    builder,
                    context,
                    _abilityDraftContexts,
                    _allowedActionTagDataIds,
                    _blockedDataIds);
            }
        }
    }
}
