/*
 * Keeps ability ascension draft state for units in the world state: a list of per-unit draft
 * contexts and a list of base ability data ids already seen. Each draft method first finds the
 * unit's context by owner handle, then, for most calls, checks that a draft exists for the
 * interactable before handing off to the context. A false result can mean either an unregistered
 * unit or a missing draft. Units must be registered before any draft call, or the lookup logs an
 * assert. CopyTo and GetVerifyHash walk both lists in order, and the nested
 * FbAbilityAscensionDraftDB struct writes them to a FlatBuffers table and reads them back.
 */
using System.Collections.Generic;
using FlatBuffers;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public class AbilityAscensionDraftDB : IWorldStateSystem, IWorldStateSystemReadonly, IVerifyHash, ICopyTo<AbilityAscensionDraftDB>, AbilityAscensionDraftDB.IReadonly
    {
        /// <summary>
        /// Read-only view of the database, so callers can query draft state without reaching the
        /// register, start, end, choice-setting or roll-increment methods.
        /// </summary>
        public interface IReadonly
        {
            bool GetHasEntity(EntityHandle unitHandle);
            bool TryGetHasActiveDraft(EntityHandle unitHandle, EntityHandle interactableHandle, out bool value);
            bool TryGetHasCompleteDraft(EntityHandle unitHandle, EntityHandle interactableHandle, out bool value);
            bool TryGetActiveDraftDataId(EntityHandle unitHandle, EntityHandle interactableHandle, out string value);
            bool TryGetActiveDraftChoices(EntityHandle unitHandle, EntityHandle interactableHandle, out IReadOnlyList<ActiveAbilityAscensionDraftChoice.IReadonly> value);
            bool TryGetActiveDraftChoice(EntityHandle unitHandle, EntityHandle interactableHandle, string ascensionAbilityDataId, out ActiveAbilityAscensionDraftChoice.IReadonly value);
            bool TryGetActiveDraftNumRolls(EntityHandle unitHandle, EntityHandle interactableHandle, out int value);
            IReadOnlyList<string> PreviouslySeenBaseAbilityDataIds { get; }
        }

        /// <summary>
        /// Holds a context per registered unit, each carrying its owner handle. Lookups scan this
        /// list in order and take the first match, and this order is also the order used for
        /// hashing and packing.
        /// </summary>
        private List<AbilityAscensionDraftContext> draftContexts = new List<AbilityAscensionDraftContext>();

        /// <summary>
        /// Base ability data guids in the order they were added. AddPreviouslySeenBaseAbilityDataId
        /// skips repeats, so each guid appears at most once.
        /// </summary>
        private List<string> previouslySeenBaseAbilityDataIds = new List<string>();

        public IReadOnlyList<string> PreviouslySeenBaseAbilityDataIds => previouslySeenBaseAbilityDataIds;

        public AbilityAscensionDraftDB CopyTo(AbilityAscensionDraftDB dest)
        {
            // The contexts and the ids go through different helpers. Both write into dest's own
            // lists, so dest keeps its list fields rather than taking this instance's lists.
            CoreUtilShared.CopyTo(draftContexts, dest.draftContexts);
            CoreUtilShared.ShallowCopyTo(previouslySeenBaseAbilityDataIds, dest.previouslySeenBaseAbilityDataIds);

            return dest;
        }

        public int GetVerifyHash(VerifyHash hash)
        {
            // Contexts are hashed before ids. Swapping these two lines changes every hash, so both
            // sides of a comparison must use the same order.
            hash.AdvanceList(draftContexts, "GetVerifyHash");
            hash.AdvanceList(previouslySeenBaseAbilityDataIds, "GetVerifyHash");

            return hash.hash;
        }

        public bool GetHasEntity(EntityHandle unitHandle)
        {
            // Passes expectToFind false, so asking about an unknown unit just returns false
            // without an assert.
            return TryFindAbilityAscensionDraftContext(unitHandle, out AbilityAscensionDraftContext _, false);
        }

        public void RegisterEntity(EntityHandle unitHandle)
        {
            // Uses the non-asserting lookup, so the only assert raised here is the one about a
            // duplicate registration.
            if (GetHasEntity(unitHandle))
            {
                Log.Assert(LogGroups.Gameplay,
                    false,
                    $"Tried to register unit with {nameof(AbilityAscensionDraftDB)} that was already registered: {unitHandle}");
            }

            AbilityAscensionDraftContext context = new AbilityAscensionDraftContext();
            // The owner handle set here is the key that TryFindAbilityAscensionDraftContext
            // compares against.
            context.SetOwnerUnitHandle(unitHandle);

            draftContexts.Add(context);
        }

        public void UnregisterEntity(EntityHandle unitHandle)
        {
            // Unregistering a unit that was never registered does nothing and logs nothing,
            // because expectToFind is false.
            if (TryFindAbilityAscensionDraftContext(unitHandle, out AbilityAscensionDraftContext ascensionAbilityDraftContext, false))
            {
                draftContexts.Remove(ascensionAbilityDraftContext);
            }
        }

        /// <summary>
        /// Returns true whenever the unit is registered. value is true only when a draft exists for
        /// the interactable and is not yet marked complete. For example, after TryStartDraft value
        /// is true; after TryEndActiveDraft it is false, though the call still returns true.
        /// </summary>
        public bool TryGetHasActiveDraft(EntityHandle unitHandle, EntityHandle interactableHandle, out bool value)
        {
            bool success = false;
            value = false;

            if (TryFindAbilityAscensionDraftContext(unitHandle, out AbilityAscensionDraftContext context))
            {
                value = context.HasActiveDraft(interactableHandle);
                if (value)
                {
                    // If the completion flag cannot be read, value becomes false rather than
                    // treating the draft as active.
                    value = context.TryGetIsActiveDraftComplete(interactableHandle, out bool isActiveDraftComplete) &&
                            !isActiveDraftComplete;
                }

                success = true;
            }

            return success;
        }

        /// <summary>
        /// Fails when the unit is unregistered, which also asserts, or when the context refuses to
        /// add the draft. The new draft holds the interactable handle and the draft data id.
        /// </summary>
        public bool TryStartDraft(EntityHandle unitHandle, EntityHandle interactableHandle, string draftDataId)
        {
            return TryFindAbilityAscensionDraftContext(unitHandle, out AbilityAscensionDraftContext context) &&
                context.TryAddActiveDraft(new ActiveAbilityAscensionDraft(interactableHandle, draftDataId));
        }

        /// <summary>
        /// The counterpart of TryGetHasActiveDraft: value is true only when a draft exists and is
        /// flagged complete. If no draft exists, the method still returns true, with value false.
        /// </summary>
        public bool TryGetHasCompleteDraft(EntityHandle unitHandle, EntityHandle interactableHandle, out bool value)
        {
            bool success = false;
            value = false;

            if (TryFindAbilityAscensionDraftContext(unitHandle, out AbilityAscensionDraftContext context))
            {
                value = context.HasActiveDraft(interactableHandle);
                // Starts as false, so if no draft exists the combined check below stays false
                // whatever HasActiveDraft returned.
                bool isActiveDraftComplete = false;

                if (value)
                {
                    value = context.TryGetIsActiveDraftComplete(interactableHandle, out isActiveDraftComplete);
                }

                value = value && isActiveDraftComplete;
                success = true;
            }

            return success;
        }

        public bool TryEndActiveDraft(EntityHandle unitHandle, EntityHandle interactableHandle)
        {
            // Ending a draft only flags it complete; it does not remove it. Its data id, choices
            // and roll count stay readable, and TryGetHasCompleteDraft now reports true.
            return TryFindAbilityAscensionDraftContext(unitHandle, out AbilityAscensionDraftContext context) &&
                context.TrySetActiveDraftIsComplete(interactableHandle, true);
        }

        public bool TryGetActiveDraftDataId(EntityHandle unitHandle, EntityHandle interactableHandle, out string value)
        {
            // On failure the caller gets an empty string, not null. The && chain stops at the
            // first step that fails.
            value = string.Empty;

            return TryFindAbilityAscensionDraftContext(unitHandle, out AbilityAscensionDraftContext context) &&
                context.HasActiveDraft(interactableHandle) &&
                context.TryGetDraftDataId(interactableHandle, out value);
        }

        public bool TryGetActiveDraftChoices(EntityHandle unitHandle,
            EntityHandle interactableHandle,
            out IReadOnlyList<ActiveAbilityAscensionDraftChoice.IReadonly> value)
        {
            // Set to an empty array, not null, so callers can iterate value even when the call
            // fails.
            value = System.Array.Empty<ActiveAbilityAscensionDraftChoice.IReadonly>();

            return TryFindAbilityAscensionDraftContext(unitHandle, out AbilityAscensionDraftContext context) &&
                context.HasActiveDraft(interactableHandle) &&
                context.TryGetActiveDraftChoices(interactableHandle, out value);
        }

        public bool TryGetActiveDraftChoice(EntityHandle unitHandle, EntityHandle interactableHandle, string ascensionAbilityDataId, out ActiveAbilityAscensionDraftChoice.IReadonly value)
        {
            // Left null when the unit, the draft or a choice with that ascension ability data id
            // is missing.
            value = null;

            return TryFindAbilityAscensionDraftContext(unitHandle, out AbilityAscensionDraftContext context) &&
                context.HasActiveDraft(interactableHandle) &&
                context.TryGetActiveDraftChoice(interactableHandle, ascensionAbilityDataId, out value);
        }

        public bool TrySetActiveDraftChoices(EntityHandle unitHandle,
            EntityHandle interactableHandle,
            IReadOnlyList<ActiveAbilityAscensionDraftChoice> value)
        {
            // Rejected without change when the unit is unregistered or no draft exists for the
            // interactable; otherwise the context decides whether to accept the choices.
            return TryFindAbilityAscensionDraftContext(unitHandle, out AbilityAscensionDraftContext context) &&
                context.HasActiveDraft(interactableHandle) &&
                context.TrySetActiveDraftChoices(interactableHandle, value);
        }

        public bool TryGetActiveDraftNumRolls(EntityHandle unitHandle, EntityHandle interactableHandle, out int value)
        {
            // On failure value stays -1.
            value = -1;

            return TryFindAbilityAscensionDraftContext(unitHandle, out AbilityAscensionDraftContext context) &&
                context.HasActiveDraft(interactableHandle) &&
                context.TryGetNumRolls(interactableHandle, out value);
        }

        public bool TryIncrementActiveDraftNumRolls(EntityHandle unitHandle, EntityHandle interactableHandle)
        {
            // Fails if the unit or the draft is missing; otherwise the context decides whether the
            // increment succeeds.
            return TryFindAbilityAscensionDraftContext(unitHandle, out AbilityAscensionDraftContext context) &&
                context.HasActiveDraft(interactableHandle) &&
                context.TryIncrementNumRolls(interactableHandle);
        }

        public void ClearPreviouslySeenBaseAbilityDataIds()
        {
            // Clears only the seen-ids list; draft contexts are left as they are.
            previouslySeenBaseAbilityDataIds.Clear();
        }

        public void AddPreviouslySeenBaseAbilityDataId(AbilityData abilityData)
        {
            // Compares by abilityData.Guid with a linear Contains. Adding the same ability twice
            // leaves one entry and logs a warning.
            if (!previouslySeenBaseAbilityDataIds.Contains(abilityData.Guid))
            {
                previouslySeenBaseAbilityDataIds.Add(abilityData.Guid);
            }
            else
            {
                Log.Warning(LogGroups.Gameplay, $"Tried to add duplicate PreviouslySeenBaseAbilityDataId: {abilityData.DebugName}");
            }
        }

        /// <summary>
        /// Linear search that returns the first context whose owner equals unitHandle. expectToFind
        /// defaults to true, so a miss logs an assert; the probe-style callers GetHasEntity and
        /// UnregisterEntity pass false.
        /// </summary>
        private bool TryFindAbilityAscensionDraftContext(EntityHandle unitHandle, out AbilityAscensionDraftContext value, bool expectToFind = true)
        {
            bool foundDraftContext = false;
            value = null;

            // Walks with an explicit enumerator so the loop can break as soon as a match is found.
            using(List<AbilityAscensionDraftContext>.Enumerator enumerator = draftContexts.GetEnumerator())
            {
                while(enumerator.MoveNext())
                {
                    AbilityAscensionDraftContext currentContext = enumerator.Current;

                    if(currentContext.OwnerUnitHandle == unitHandle)
                    {
                        value = currentContext;
                        foundDraftContext = true;
                        break;
                    }
                }
            }

            if (!foundDraftContext && expectToFind)
            {
                Log.Assert(LogGroups.Gameplay,
                    false,
                    $"Tried to find unit in {nameof(AbilityAscensionDraftDB)} that was not registered: {unitHandle}");
            }

            return foundDraftContext;
        }

        /// <summary>
        /// Reads a FlatBuffers table through Table __p. Field 0, at vtable offset 4, holds the
        /// vector of draft contexts; field 1, at offset 6, holds the vector of seen-id strings.
        /// </summary>
        public struct FbAbilityAscensionDraftDB : IFlatbufferObject
        {
            private Table __p;

            public ByteBuffer ByteBuffer => __p.bb;

            public static void ValidateVersion()
            {
                FlatBufferConstants.FLATBUFFERS_1_12_0();
            }

            public static FbAbilityAscensionDraftDB GetRootAsFbAbilityAscensionDraftDB(ByteBuffer _bb)
            {
                return GetRootAsFbAbilityAscensionDraftDB(_bb, new FbAbilityAscensionDraftDB());
            }

            public static FbAbilityAscensionDraftDB GetRootAsFbAbilityAscensionDraftDB(ByteBuffer _bb, FbAbilityAscensionDraftDB obj)
            {
                // The first int at the buffer position is the offset to the root table, measured
                // from that position.
                return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
            }

            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }

            public FbAbilityAscensionDraftDB __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            public AbilityAscensionDraftContext.FbAbilityAscensionDraftContext? DraftContexts(int j)
            {
                // __offset returns 0 when the field was never written, so a missing vector reads
                // as null here and as length 0 below.
                int offset = __p.__offset(4);
                if (offset == 0)
                {
                    return null;
                }

                // Elements are 4-byte offsets: j * 4 steps into the vector, and __indirect follows
                // the offset to the child table. j must be below DraftContextsLength.
                return new AbilityAscensionDraftContext.FbAbilityAscensionDraftContext().__assign(__p.__indirect(__p.__vector(offset) + j * 4), __p.bb);
            }

            public int DraftContextsLength
            {
                get
                {
                    int offset = __p.__offset(4);
                    return offset != 0 ? __p.__vector_len(offset) : 0;
                }
            }

            public string PreviouslySeenBaseAbilityDataIds(int j)
            {
                int offset = __p.__offset(6);
                // Each entry is a 4-byte offset to a string. A missing vector gives null for any
                // j.
                return offset != 0 ? __p.__string(__p.__vector(offset) + j * 4) : null;
            }

            public int PreviouslySeenBaseAbilityDataIdsLength
            {
                get
                {
                    int offset = __p.__offset(6);
                    return offset != 0 ? __p.__vector_len(offset) : 0;
                }
            }

            public static Offset<FbAbilityAscensionDraftDB> CreateFbAbilityAscensionDraftDB(FlatBufferBuilder builder,
                IFlatBufferContext context,
                VectorOffset draftContextsOffset = default,
                VectorOffset previouslySeenBaseAbilityDataIdsOffset = default)
            {
                // The table is declared with two fields. The ids are added before the contexts,
                // which is fine because each Add names its own field index.
                builder.StartTable(2);
                AddPreviouslySeenBaseAbilityDataIds(builder, previouslySeenBaseAbilityDataIdsOffset);
                AddDraftContexts(builder, draftContextsOffset);
                return EndFbAbilityAscensionDraftDB(builder);
            }

            public static void StartFbAbilityAscensionDraftDB(FlatBufferBuilder builder)
            {
                builder.StartTable(2);
            }

            public static void AddDraftContexts(FlatBufferBuilder builder, VectorOffset draftContextsOffset)
            {
                builder.AddOffset(0, draftContextsOffset.Value, 0);
            }

            public static VectorOffset CreateDraftContextsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<AbilityAscensionDraftContext.FbAbilityAscensionDraftContext>[] data)
            {
                // Four-byte elements with four-byte alignment. The builder writes from back to
                // front, so the loop runs in reverse to leave data[0] as element 0.
                builder.StartVector(4, data.Length, 4);
                for (int i = data.Length - 1; i >= 0; i--)
                {
                    builder.AddOffset(data[i].Value);
                }
                return builder.EndVector();
            }

            public static VectorOffset CreateDraftContextsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<AbilityAscensionDraftContext.FbAbilityAscensionDraftContext>[] data)
            {
                builder.StartVector(4, data.Length, 4);
                // Copies the whole offset array in one call instead of looping.
                builder.Add(data);
                return builder.EndVector();
            }

            public static void StartDraftContextsVector(FlatBufferBuilder builder, int numElems)
            {
                builder.StartVector(4, numElems, 4);
            }

            public static void AddPreviouslySeenBaseAbilityDataIds(FlatBufferBuilder builder, VectorOffset previouslySeenBaseAbilityDataIdsOffset)
            {
                builder.AddOffset(1, previouslySeenBaseAbilityDataIdsOffset.Value, 0);
            }

            public static VectorOffset CreatePreviouslySeenBaseAbilityDataIdsVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data)
            {
                builder.StartVector(4, data.Length, 4);
                // Written in reverse for the same back-to-front reason as the contexts vector.
                for (int i = data.Length - 1; i >= 0; i--)
                {
                    builder.AddOffset(data[i].Value);
                }
                return builder.EndVector();
            }

            public static VectorOffset CreatePreviouslySeenBaseAbilityDataIdsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data)
            {
                builder.StartVector(4, data.Length, 4);
                builder.Add(data);
                return builder.EndVector();
            }

            public static void StartPreviouslySeenBaseAbilityDataIdsVector(FlatBufferBuilder builder, int numElems)
            {
                builder.StartVector(4, numElems, 4);
            }

            public static Offset<FbAbilityAscensionDraftDB> EndFbAbilityAscensionDraftDB(FlatBufferBuilder builder)
            {
                return new Offset<FbAbilityAscensionDraftDB>(builder.EndTable());
            }

            public AbilityAscensionDraftDB UnPack()
            {
                return UnPackTo(new AbilityAscensionDraftDB());
            }

            public AbilityAscensionDraftDB UnPackTo(AbilityAscensionDraftDB _o)
            {
                // Gives _o fresh lists, dropping whatever it held. A missing vector therefore
                // unpacks to an empty list.
                _o.draftContexts = new List<AbilityAscensionDraftContext>();
                for (int i = 0; i < DraftContextsLength; i++)
                {
                    // An entry that cannot be read becomes a null context in the list, keeping the
                    // indexes the same.
                    _o.draftContexts.Add(DraftContexts(i).HasValue ? DraftContexts(i).Value.UnPack() : null);
                }

                _o.previouslySeenBaseAbilityDataIds = new List<string>();
                for (int i = 0; i < PreviouslySeenBaseAbilityDataIdsLength; i++)
                {
                    _o.previouslySeenBaseAbilityDataIds.Add(PreviouslySeenBaseAbilityDataIds(i));
                }

                return _o;
            }

            public static Offset<FbAbilityAscensionDraftDB> Pack(FlatBufferBuilder builder, AbilityAscensionDraftDB _o, IFlatBufferContext context)
            {
                if (_o == null)
                {
                    // A null instance packs to the default offset, which leaves no table.
                    return default;
                }

                VectorOffset draftContextsOffset = default;
                if (_o.draftContexts != null)
                {
                    // Child tables and strings must be finished before the parent table starts,
                    // because FlatBufferBuilder cannot build nested tables at the same time. So
                    // every context is packed here first.
                    Offset<AbilityAscensionDraftContext.FbAbilityAscensionDraftContext>[] draftContextOffsets =
                        new Offset<AbilityAscensionDraftContext.FbAbilityAscensionDraftContext>[_o.draftContexts.Count];
                    for (int i = 0; i < draftContextOffsets.Length; i++)
                    {
                        draftContextOffsets[i] = AbilityAscensionDraftContext.FbAbilityAscensionDraftContext.Pack(builder, _o.draftContexts[i], context);
                    }
                    draftContextsOffset = CreateDraftContextsVector(builder, context, draftContextOffsets);
                }

                VectorOffset previouslySeenBaseAbilityDataIdsOffset = default;
                if (_o.previouslySeenBaseAbilityDataIds != null)
                {
                    StringOffset[] idOffsets = new StringOffset[_o.previouslySeenBaseAbilityDataIds.Count];
                    for (int i = 0; i < idOffsets.Length; i++)
                    {
                        // Each id is written as its own string before the vector that points to
                        // them.
                        idOffsets[i] = builder.CreateString(_o.previouslySeenBaseAbilityDataIds[i]);
                    }
                    previouslySeenBaseAbilityDataIdsOffset = CreatePreviouslySeenBaseAbilityDataIdsVector(builder, context, idOffsets);
                }

                // The parent table is built last, from the two vector offsets; a list that was
                // null leaves its field unset.
                return CreateFbAbilityAscensionDraftDB(builder, context, draftContextsOffset, previouslySeenBaseAbilityDataIdsOffset);
            }
        }
    }
}
