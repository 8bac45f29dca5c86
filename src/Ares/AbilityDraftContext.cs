/*
 * Tracks the ability drafts open for one owning entity, each keyed by the interactable handle it
 * came from, and converts them to and from a FlatBuffers table. The nested struct reads fields
 * from a ByteBuffer on demand and builds tables with a FlatBufferBuilder. It unpacks into, or
 * packs from, the class, which stores the owner handle and a list of drafts. Every query and
 * mutator on the class goes through TryGetActiveDraft, a linear scan that returns the stored draft
 * instance, so roll counts and completion are changed in place. The class can also copy itself
 * into another instance and fold its state into a verification hash.
 */
using System.Collections.Generic;

namespace LansaLix.Ares {
    public class AbilityDraftContext : IVerifyHash, ICopyTo<AbilityDraftContext>, AbilityDraftContext.IReadonly {

        /// <summary>
        /// View over a serialized table that copies nothing: __p holds the table position and
        /// buffer, and each accessor looks its field up through the vtable on every call.
        /// </summary>
        public struct FbAbilityDraftContext : FlatBuffers.IFlatbufferObject {
            private FlatBuffers.Table __p;
            public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbAbilityDraftContext GetRootAsFbAbilityDraftContext(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbAbilityDraftContext(_bb, new FbAbilityDraftContext()); }
            /// <summary>
            /// The four bytes at the buffer's Position are an offset to the root table, measured
            /// from Position, so adding Position gives the table's absolute start.
            /// </summary>
            public static FbAbilityDraftContext GetRootAsFbAbilityDraftContext(FlatBuffers.ByteBuffer _bb, FbAbilityDraftContext obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public FbAbilityDraftContext __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Vtable offset 4 is field 0, and __offset returns 0 when the field was not written,
            /// giving null. The handle is a struct stored inline, so its position is the table
            /// position plus the field offset, with no indirection.
            /// </summary>
            public EntityHandle.FbEntityHandle? OwnerEntHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// Each vector element is a 4-byte relative offset, so element j sits at the vector
            /// start plus j*4, and __indirect follows it to the draft table. No bounds check is
            /// made against ActiveAbilityDraftsLength.
            /// </summary>
            public LansaLix.Ares.FbActiveAbilityDraft? ActiveAbilityDrafts(int j) { int o = __p.__offset(6); return o != 0 ? (LansaLix.Ares.FbActiveAbilityDraft?)(new LansaLix.Ares.FbActiveAbilityDraft()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            /// <summary>
            /// An absent vector reads as length 0, so loops over it run zero times.
            /// </summary>
            public int ActiveAbilityDraftsLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }

            /// <summary>
            /// Any vector offset must be built before this call, because FlatBuffers cannot build a
            /// nested object while a table is open. A default offset of 0 leaves the field out.
            /// </summary>
            public static FlatBuffers.Offset<LansaLix.Ares.AbilityDraftContext.FbAbilityDraftContext> CreateFbAbilityDraftContext(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, EntityHandle ownerEntHandle = default, FlatBuffers.VectorOffset activeAbilityDraftsOffset = default) {
                builder.StartTable(2);
                AbilityDraftContext.FbAbilityDraftContext.AddActiveAbilityDrafts(builder, activeAbilityDraftsOffset);
                // The handle struct is packed while the table is open, because FlatBuffers writes
                // structs inline just before the field that refers to them.
                AbilityDraftContext.FbAbilityDraftContext.AddOwnerEntHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, ownerEntHandle, context));
                return AbilityDraftContext.FbAbilityDraftContext.EndFbAbilityDraftContext(builder);
            }

            public static void StartFbAbilityDraftContext(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddOwnerEntHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> ownerEntHandleOffset) { builder.AddStruct(0, ownerEntHandleOffset.Value, 0); }
            public static void AddActiveAbilityDrafts(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset activeAbilityDraftsOffset) { builder.AddOffset(1, activeAbilityDraftsOffset.Value, 0); }
            /// <summary>
            /// FlatBuffers builds back to front, so elements are added from last to first to make
            /// index 0 come first when read. Each element is 4 bytes with 4-byte alignment.
            /// </summary>
            public static FlatBuffers.VectorOffset CreateActiveAbilityDraftsVector(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<LansaLix.Ares.FbActiveAbilityDraft>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static FlatBuffers.VectorOffset CreateActiveAbilityDraftsVectorBlock(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<LansaLix.Ares.FbActiveAbilityDraft>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartActiveAbilityDraftsVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static FlatBuffers.Offset<LansaLix.Ares.AbilityDraftContext.FbAbilityDraftContext> EndFbAbilityDraftContext(FlatBuffers.FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<LansaLix.Ares.AbilityDraftContext.FbAbilityDraftContext>(o);
            }

            public AbilityDraftContext UnPack() {
                var _o = new AbilityDraftContext();
                this.UnPackTo(_o);
                return _o;
            }

            public AbilityDraftContext UnPackTo(AbilityDraftContext _o) {
                // A missing owner handle unpacks to default(EntityHandle).
                _o.ownerEntHandle = this.OwnerEntHandle.HasValue ? this.OwnerEntHandle.Value.UnPack() : default(EntityHandle);
                // Replaces any existing list on _o rather than appending to it. An element whose
                // table is absent becomes a null entry, so the list length equals the vector
                // length.
                _o.activeAbilityDrafts = new List<ActiveAbilityDraft>();
                for (var _j = 0; _j < this.ActiveAbilityDraftsLength; ++_j) {_o.activeAbilityDrafts.Add(this.ActiveAbilityDrafts(_j).HasValue ? ActiveAbilityDraft.FromFbActiveAbilityDraft(this.ActiveAbilityDrafts(_j).Value.UnPack()) : null);}
                return _o;
            }

            public static FlatBuffers.Offset<LansaLix.Ares.AbilityDraftContext.FbAbilityDraftContext> Pack(FlatBuffers.FlatBufferBuilder builder, AbilityDraftContext _o, IFlatBufferContext context) {
                // A null source yields the default offset 0, which a parent table treats as an
                // absent field.
                if (_o == null) return default(FlatBuffers.Offset<LansaLix.Ares.AbilityDraftContext.FbAbilityDraftContext>);
                var _activeAbilityDrafts = default(FlatBuffers.VectorOffset);
                // A null list leaves the vector offset at its default, so the field is omitted and
                // reads back as an empty list. An empty list writes a zero-length vector.
                if (_o.activeAbilityDrafts != null) {
                    var __activeAbilityDrafts = new FlatBuffers.Offset<LansaLix.Ares.FbActiveAbilityDraft>[_o.activeAbilityDrafts.Count];
                    // Each draft is converted and packed into its own table before the vector and
                    // the parent table are started.
                    for (var _j = 0; _j < __activeAbilityDrafts.Length; ++_j) { __activeAbilityDrafts[_j] = LansaLix.Ares.FbActiveAbilityDraft.Pack(builder, ActiveAbilityDraft.ToFbActiveAbilityDraft(_o.activeAbilityDrafts[_j]), context); }
                    _activeAbilityDrafts = CreateActiveAbilityDraftsVector(builder, context, __activeAbilityDrafts);
                }
                return CreateFbAbilityDraftContext(builder, context,
                  _o.ownerEntHandle,
                  _activeAbilityDrafts);
            }
        }

        /// <summary>
        /// Query-only view of the context: the members that add drafts or change them are not part
        /// of it.
        /// </summary>
        public interface IReadonly {
            EntityHandle GetOwnerEntityHandle();
            bool HasActiveDraft(EntityHandle interactableHandle);
            bool TryGetIsActiveDraftComplete(EntityHandle interactableHandle, out bool value);
            bool TryGetActiveDraft(EntityHandle interactableHandle, out ActiveAbilityDraft value);
        }

        private EntityHandle ownerEntHandle;
        /// <summary>
        /// Drafts are found by scanning this list for a matching interactable handle;
        /// TryAddActiveDraft refuses a second entry for the same handle.
        /// </summary>
        private List<ActiveAbilityDraft> activeAbilityDrafts = new List<ActiveAbilityDraft>();

        public EntityHandle GetOwnerEntityHandle() { return ownerEntHandle; }
        public void SetOwnerEntityHandle(EntityHandle handle) { this.ownerEntHandle = handle; }

        public bool HasActiveDraft(EntityHandle interactableHandle) {
            return TryGetActiveDraft(interactableHandle, out _);
        }

        /// <summary>
        /// The draft must not be null, because its handle is read first. A second draft for the
        /// same handle is rejected with an error log and false, and the first one stays in place.
        /// </summary>
        public bool TryAddActiveDraft(ActiveAbilityDraft draft) {
            bool didSucceed = false;
            var interactableHandle = draft.GetInteractableHandle();
            if (TryGetActiveDraft(interactableHandle, out ActiveAbilityDraft retrievedDraft)) {
                Log.Error(LogGroups.Gameplay, $"Attempted to add active ability draft for interactable that had already been added - InteractableHandle:{interactableHandle}");
            } else {
                activeAbilityDrafts.Add(draft);
                didSucceed = true;
            }
            return didSucceed;
        }

        /// <summary>
        /// On a miss, value is 0 and the result is false, so a zero count is only meaningful when
        /// the method returns true.
        /// </summary>
        public bool TryGetNumRolls(EntityHandle interactableHandle, out int value) {
            bool didSucceed = false;
            value = 0;
            if (TryGetActiveDraft(interactableHandle, out ActiveAbilityDraft draft)) {
                value = draft.GetNumRolls();
                didSucceed = true;
            }
            return didSucceed;
        }

        /// <summary>
        /// Changes the stored draft instance, so a count of 2 becomes 3 in the list itself. Returns
        /// false with no change when no draft matches.
        /// </summary>
        public bool TryIncrementNumRolls(EntityHandle interactableHandle) {
            bool didSucceed = false;
            if (TryGetActiveDraft(interactableHandle, out ActiveAbilityDraft draft)) {
                draft.SetNumRolls(draft.GetNumRolls() + 1);
                didSucceed = true;
            }
            return didSucceed;
        }

        /// <summary>
        /// The out value is false both when the draft is incomplete and when none exists; only the
        /// return value tells these apart.
        /// </summary>
        public bool TryGetIsActiveDraftComplete(EntityHandle interactableHandle, out bool value) {
            bool didSucceed = false;
            value = false;
            if (TryGetActiveDraft(interactableHandle, out ActiveAbilityDraft draft)) {
                value = draft.GetIsComplete();
                didSucceed = true;
            }
            return didSucceed;
        }

        public bool TrySetActiveDraftIsComplete(EntityHandle interactableHandle, bool isComplete) {
            bool didSucceed = false;
            if (TryGetActiveDraft(interactableHandle, out ActiveAbilityDraft draft)) {
                draft.SetIsComplete(isComplete);
                didSucceed = true;
            }
            return didSucceed;
        }

        /// <summary>
        /// Linear scan that returns the first draft whose handle compares equal with ==. The
        /// returned reference is the stored object, so changes made through it persist. On a miss,
        /// value is null and the result is false.
        /// </summary>
        public bool TryGetActiveDraft(EntityHandle interactableHandle, out ActiveAbilityDraft value) {
            bool didSucceed = false;
            value = null;
            foreach (var draft in activeAbilityDrafts) {
                if (draft.GetInteractableHandle() == interactableHandle) {
                    value = draft;
                    didSucceed = true;
                    break;
                }
            }
            return didSucceed;
        }

        /// <summary>
        /// The owner handle is assigned directly, the draft list is copied into dest's existing
        /// list through CopyToAbstract, and dest is returned.
        /// </summary>
        public AbilityDraftContext CopyTo(AbilityDraftContext dest) {
            dest.ownerEntHandle = ownerEntHandle;
            CoreUtilShared.CopyToAbstract(activeAbilityDrafts, dest.activeAbilityDrafts);
            return dest;
        }

        /// <summary>
        /// Folds the owner handle and then the draft list into hash, and returns its running value.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash) {
            hash.Advance(ownerEntHandle);
            hash.AdvanceList(activeAbilityDrafts);
            return hash.hash;
        }
    }
}
