/*
 * Keeps the ability ascension drafts that one owning unit has open on interactables, and lets
 * callers read or change one draft at a time by its interactable handle. Every public accessor
 * goes through the private linear search TryGetActiveDraft. Each one reports through its bool
 * whether a matching draft was found, and writes a fallback into its out value when none was.
 * CopyTo, GetVerifyHash and the nested FlatBuffers struct all cover the same two fields, so a new
 * field has to be added to each of them.
 */
using FlatBuffers;
using System;
using System.Collections.Generic;

namespace LansaLix.Ares
{
    public class AbilityAscensionDraftContext : IVerifyHash, ICopyTo<AbilityAscensionDraftContext>, AbilityAscensionDraftContext.IReadonly
    {
        /// <summary>
        /// A read-only subset of the context: it has lookups only, with no adders, setters or
        /// choice queries.
        /// </summary>
        public interface IReadonly
        {
            EntityHandle OwnerUnitHandle { get; }

            bool HasActiveDraft(EntityHandle interactableHandle);
            bool TryGetDraftDataId(
                EntityHandle interactableHandle,
                out string value);
            bool TryGetNumRolls(
                EntityHandle interactableHandle,
                out int value);
            bool TryGetIsActiveDraftComplete(
                EntityHandle interactableHandle,
                out bool value);
        }

        /// <summary>
        /// Holds EntityHandle.InvalidEntity until SetOwnerUnitHandle or UnPackTo assigns it.
        /// </summary>
        private EntityHandle ownerUnitHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Drafts in insertion order; TryAddActiveDraft keeps them unique by InteractableHandle,
        /// and lookups scan from the front.
        /// </summary>
        private List<ActiveAbilityAscensionDraft> activeDrafts = new();

        public EntityHandle OwnerUnitHandle => ownerUnitHandle;

        public void SetOwnerUnitHandle(EntityHandle setOwnerUnitHandle)
        {
            ownerUnitHandle = setOwnerUnitHandle;
        }

        public bool HasActiveDraft(EntityHandle interactableHandle)
        {
            // Discards the found draft and keeps only whether one matched.
            return TryGetActiveDraft(interactableHandle, out ActiveAbilityAscensionDraft _);
        }

        /// <summary>
        /// Adds the draft only if no stored draft has the same InteractableHandle. A duplicate is
        /// logged as an error and rejected with false, and the existing entry is left unchanged.
        /// The list stores the caller's object itself, so later changes made through that reference
        /// show up here.
        /// </summary>
        public bool TryAddActiveDraft(ActiveAbilityAscensionDraft draft)
        {
            bool out_draft_added = false;

            EntityHandle interactableHandle = draft.InteractableHandle;
            if (TryGetActiveDraft(interactableHandle, out ActiveAbilityAscensionDraft _))
            {
                Log.Error(LogGroups.Gameplay, $"Attempted to add active ability ascension draft for interactable that had already been added - InteractableHandle:{interactableHandle}");
            }
            else
            {
                activeDrafts.Add(draft);
                out_draft_added = true;
            }

            return out_draft_added;
        }

        /// <summary>
        /// On a miss this returns false with value set to string.Empty, so callers must test the
        /// result rather than the string.
        /// </summary>
        public bool TryGetDraftDataId(EntityHandle interactableHandle, out string value)
        {
            bool out_did_exist = false;
            value = string.Empty;

            if (TryGetActiveDraft(interactableHandle, out ActiveAbilityAscensionDraft draft))
            {
                value = draft.DraftDataId;
                out_did_exist = true;
            }

            return out_did_exist;
        }

        /// <summary>
        /// On success value is the draft's own choice list, seen through the read-only interface
        /// rather than as a snapshot. On a miss it is an empty array, never null.
        /// </summary>
        public bool TryGetActiveDraftChoices(EntityHandle interactableHandle, out IReadOnlyList<ActiveAbilityAscensionDraftChoice.IReadonly> value)
        {
            bool out_did_exist = false;
            value = Array.Empty<ActiveAbilityAscensionDraftChoice.IReadonly>();

            if (TryGetActiveDraft(interactableHandle, out ActiveAbilityAscensionDraft draft))
            {
                value = draft.DraftChoices;
                out_did_exist = true;
            }

            return out_did_exist;
        }

        /// <summary>
        /// Forwards to the draft's SetChoices, which also validates the list; returns false and
        /// changes nothing if no draft has the handle.
        /// </summary>
        public bool TrySetActiveDraftChoices(EntityHandle interactableHandle, IReadOnlyList<ActiveAbilityAscensionDraftChoice> value)
        {
            bool out_did_exist = false;

            if (TryGetActiveDraft(interactableHandle, out ActiveAbilityAscensionDraft draft))
            {
                draft.SetChoices(value);
                out_did_exist = true;
            }

            return out_did_exist;
        }

        /// <summary>
        /// Two-level lookup: find the draft by interactable, then the choice by its
        /// AscensionAbilityDataId. The &amp;&amp; short-circuits, so on a missing draft value stays
        /// null and the choice search never runs.
        /// </summary>
        public bool TryGetActiveDraftChoice(
            EntityHandle interactableHandle,
            string ascensionAbilityDataId,
            out ActiveAbilityAscensionDraftChoice.IReadonly value)
        {
            value = null;

            return TryGetActiveDraft(interactableHandle, out ActiveAbilityAscensionDraft draft)
                    && draft.TryGetDraftChoice(ascensionAbilityDataId, out value);
        }

        /// <summary>
        /// A miss yields false with value 0, which is also the count a fresh draft starts with, so
        /// only the bool tells the two apart.
        /// </summary>
        public bool TryGetNumRolls(EntityHandle interactableHandle, out int value)
        {
            bool out_did_exist = false;
            value = 0;

            if (TryGetActiveDraft(interactableHandle, out ActiveAbilityAscensionDraft draft))
            {
                value = draft.NumRolls;
                out_did_exist = true;
            }

            return out_did_exist;
        }

        /// <summary>
        /// Reads the current count and writes it back one higher, e.g. NumRolls 2 becomes 3; a
        /// missing draft returns false and nothing changes.
        /// </summary>
        public bool TryIncrementNumRolls(EntityHandle interactableHandle)
        {
            bool out_did_exist = false;

            if (TryGetActiveDraft(interactableHandle, out ActiveAbilityAscensionDraft draft))
            {
                draft.SetNumRolls(draft.NumRolls + 1);
                out_did_exist = true;
            }

            return out_did_exist;
        }

        /// <summary>
        /// As in TryGetNumRolls, the false fallback equals a fresh draft's state, so check the
        /// return value first.
        /// </summary>
        public bool TryGetIsActiveDraftComplete(EntityHandle interactableHandle, out bool value)
        {
            bool out_did_exist = false;
            value = false;

            if (TryGetActiveDraft(interactableHandle, out ActiveAbilityAscensionDraft draft))
            {
                value = draft.IsComplete;
                out_did_exist = true;
            }

            return out_did_exist;
        }

        public bool TrySetActiveDraftIsComplete(EntityHandle interactableHandle, bool isComplete)
        {
            bool out_did_exist = false;

            if (TryGetActiveDraft(interactableHandle, out ActiveAbilityAscensionDraft draft))
            {
                draft.SetIsComplete(isComplete);
                out_did_exist = true;
            }

            return out_did_exist;
        }

        /// <summary>
        /// Returns the first draft whose InteractableHandle equals the argument under ==. Every
        /// public lookup and setter depends on it.
        /// </summary>
        private bool TryGetActiveDraft(EntityHandle interactableHandle, out ActiveAbilityAscensionDraft value)
        {
            bool out_did_exist = false;
            value = null;

            foreach (ActiveAbilityAscensionDraft draft in activeDrafts)
            {
                if (draft.InteractableHandle == interactableHandle)
                {
                    value = draft;
                    out_did_exist = true;
                    break;
                }
            }

            return out_did_exist;
        }

        /// <summary>
        /// Fills an existing destination instead of allocating: it writes the owner handle, passes
        /// both draft lists to CoreUtilShared.CopyTo, and returns dest.
        /// </summary>
        public AbilityAscensionDraftContext CopyTo(AbilityAscensionDraftContext dest)
        {
            dest.ownerUnitHandle = ownerUnitHandle;
            CoreUtilShared.CopyTo(activeDrafts, dest.activeDrafts);
            return dest;
        }

        /// <summary>
        /// Feeds the owner handle and then the draft list into hash and returns its running value.
        /// The order is part of the result, so swapping these lines changes every hash.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(ownerUnitHandle);
            hash.AdvanceList(activeDrafts);
            return hash.hash;
        }

        // flatbuffers
        public struct FbAbilityAscensionDraftContext : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbAbilityAscensionDraftContext GetRootAsFbAbilityAscensionDraftContext(ByteBuffer _bb)
            { return GetRootAsFbAbilityAscensionDraftContext(_bb, new FbAbilityAscensionDraftContext()); }
            /// <summary>
            /// Reads the 32-bit root offset stored at the buffer's current position and adds that
            /// position to find the table start.
            /// </summary>
            public static FbAbilityAscensionDraftContext GetRootAsFbAbilityAscensionDraftContext(ByteBuffer _bb, FbAbilityAscensionDraftContext obj)
            { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbAbilityAscensionDraftContext __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Slot 0 (vtable offset 4) is an inline struct read at the field offset within the
            /// table; an absent field yields null.
            /// </summary>
            public EntityHandle.FbEntityHandle? OwnerUnitHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// Slot 1 (vtable offset 6) is a vector of 4-byte table offsets. Element j sits at the
            /// vector start plus j*4, and __indirect follows it; j must be below
            /// ActiveDraftsLength.
            /// </summary>
            public ActiveAbilityAscensionDraft.FbActiveAbilityAscensionDraft? ActiveDrafts(int j) { int o = __p.__offset(6); return o != 0 ? (ActiveAbilityAscensionDraft.FbActiveAbilityAscensionDraft?)(new ActiveAbilityAscensionDraft.FbActiveAbilityAscensionDraft()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int ActiveDraftsLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }

            public static Offset<FbAbilityAscensionDraftContext> CreateFbAbilityAscensionDraftContext(FlatBufferBuilder builder,
                IFlatBufferContext context,
                EntityHandle ownerUnitHandle = default(EntityHandle),
                VectorOffset activeDraftsOffset = default(VectorOffset))
            {
                // The drafts vector must already exist before StartTable, because nothing else can
                // be built while a table is open. The owner handle struct is packed inline right
                // before AddStruct, as FlatBuffers requires for structs.
                builder.StartTable(2);
                FbAbilityAscensionDraftContext.AddActiveDrafts(builder, activeDraftsOffset);
                FbAbilityAscensionDraftContext.AddOwnerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, ownerUnitHandle, context));
                return FbAbilityAscensionDraftContext.EndFbAbilityAscensionDraftContext(builder);
            }

            public static void StartFbAbilityAscensionDraftContext(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddOwnerUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> ownerUnitHandleOffset) { builder.AddStruct(0, ownerUnitHandleOffset.Value, 0); }
            public static void AddActiveDrafts(FlatBufferBuilder builder, VectorOffset activeDraftsOffset) { builder.AddOffset(1, activeDraftsOffset.Value, 0); }
            /// <summary>
            /// The builder fills the buffer from the end backwards, so elements are added last to
            /// first to come out in index order.
            /// </summary>
            public static VectorOffset CreateActiveDraftsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<ActiveAbilityAscensionDraft.FbActiveAbilityAscensionDraft>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateActiveDraftsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<ActiveAbilityAscensionDraft.FbActiveAbilityAscensionDraft>[] data) { builder.StartVector(4, data.Length, 4); builder.Add<Offset<ActiveAbilityAscensionDraft.FbActiveAbilityAscensionDraft>>(data); return builder.EndVector(); }
            public static void StartActiveDraftsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static Offset<FbAbilityAscensionDraftContext> EndFbAbilityAscensionDraftContext(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbAbilityAscensionDraftContext>(o);
            }
            public AbilityAscensionDraftContext UnPack()
            {
                var _o = new AbilityAscensionDraftContext();
                return this.UnPackTo(_o);
            }
            public AbilityAscensionDraftContext UnPackTo(AbilityAscensionDraftContext _o)
            {
                // An absent owner field becomes default(EntityHandle), not the InvalidEntity of
                // the field initializer.
                _o.ownerUnitHandle = this.OwnerUnitHandle.HasValue ? this.OwnerUnitHandle.Value.UnPack() : default(EntityHandle);
                // Replaces the list with a fresh one; an absent vector element is stored as a null
                // entry.
                _o.activeDrafts = new List<ActiveAbilityAscensionDraft>();
                for (var _j = 0; _j < this.ActiveDraftsLength; ++_j) { _o.activeDrafts.Add(this.ActiveDrafts(_j).HasValue ? this.ActiveDrafts(_j).Value.UnPack() : null); }
                return _o;
            }

            public static Offset<FbAbilityAscensionDraftContext> Pack(FlatBufferBuilder builder, AbilityAscensionDraftContext _o, IFlatBufferContext context)
            {
                // A null context packs to the default offset.
                if (_o == null) return default(Offset<FbAbilityAscensionDraftContext>);
                var _activeDrafts = default(VectorOffset);
                // A null list leaves the vector offset at its default, which the table omits, so
                // it unpacks as an empty list.
                if (_o.activeDrafts != null)
                {
                    var __activeDrafts = new Offset<ActiveAbilityAscensionDraft.FbActiveAbilityAscensionDraft>[_o.activeDrafts.Count];
                    // Each draft table is built before the vector and the outer table, since no
                    // table can be started while another is open.
                    for (var _j = 0; _j < __activeDrafts.Length; ++_j) { __activeDrafts[_j] = ActiveAbilityAscensionDraft.FbActiveAbilityAscensionDraft.Pack(builder, _o.activeDrafts[_j], context); }
                    _activeDrafts = FbAbilityAscensionDraftContext.CreateActiveDraftsVector(builder, context, __activeDrafts);
                }
                return FbAbilityAscensionDraftContext.CreateFbAbilityAscensionDraftContext(builder, context,
                    _o.ownerUnitHandle,
                    _activeDrafts);
            }
        }
    }
}
