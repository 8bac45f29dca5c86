/*
 * Holds a draft of ability choices for one interactable, plus the id of the draft data it came
 * from. A draft is built with the two-argument constructor and then filled by SetDraftChoices,
 * which also checks the list. GetChoice and GetChoices read the stored choices, and CopyTo and
 * GetVerifyHashInternal copy and hash the same two fields. The nested FlatBuffers struct converts
 * between this object and its serialized table, and passes each choice to
 * ActiveAbilityUnlockDraftChoice's own Pack and UnPack.
 */
using System;
using System.Collections.Generic;

namespace LansaLix.Ares
{
    /// <summary>
    /// The default constructor leaves the draft with an empty id and no choices, as the target that
    /// CopyToAbstract and UnPack write into.
    /// </summary>
    public class ActiveAbilityUnlockDraft : ActiveAbilityDraft
    {
        private string draftDataId = string.Empty;
        /// <summary>
        /// Stays empty after construction until SetDraftChoices runs, so a new draft has no choices
        /// until then.
        /// </summary>
        private List<ActiveAbilityUnlockDraftChoice> draftChoices = new List<ActiveAbilityUnlockDraftChoice>();

        public ActiveAbilityUnlockDraft()
        {

        }

        /// <summary>
        /// Choices are not passed here, so callers must call SetDraftChoices afterwards.
        /// </summary>
        public ActiveAbilityUnlockDraft(EntityHandle setInteractableHandle, string setDraftDataId)
        {
            interactableHandle = setInteractableHandle;
            isComplete = false;
            draftDataId = setDraftDataId;
        }

        public override FbActiveAbilityDraftType GetFbType() { return FbActiveAbilityDraftType.FbActiveAbilityUnlockDraft; }

        /// <summary>
        /// The check runs after the copy, so its warning and asserts describe the list as stored
        /// and not the argument.
        /// </summary>
        public void SetDraftChoices(IReadOnlyList<ActiveAbilityUnlockDraftChoice> setDraftChoices)
        {
            setDraftChoices.CopyTo(draftChoices);
            AssertChoicesValid();
        }

        public string GetDraftDataId() { return draftDataId; }

        /// <summary>
        /// The first choice whose ability id equals abilityDataId is copied into the caller's
        /// choiceResult, which must be non-null. On a miss it returns false and choiceResult is
        /// left untouched. For example, with choices for ids "a" and "b", asking for "b" copies the
        /// second choice and returns true.
        /// </summary>
        public bool GetChoice(string abilityDataId, ActiveAbilityUnlockDraftChoice choiceResult)
        {
            foreach (ActiveAbilityUnlockDraftChoice draftChoice in draftChoices)
            {
                if (draftChoice.GetAbilityDataId() != abilityDataId)
                {
                    continue;
                }

                draftChoice.CopyTo(choiceResult);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hands out the stored list itself through the read-only interface, without copying it, so
        /// later changes to the draft show through it.
        /// </summary>
        public IEnumerable<ActiveAbilityUnlockDraftChoice.IReadonly> GetChoices()
        {
            return draftChoices;
        }

        private void AssertChoicesValid()
        {
            // An empty list only logs a warning and is still kept.
            if (draftChoices.Count < 1)
            {
                Log.Warning(LogGroups.Engine, "Expected ActiveAbilityUnlockDraft to have at least 1 draft choice");
            }

            // Compares every pair once, with j starting after i. For example, with ids a, b, a the
            // pair (0, 2) fails the assert.
            for (int i = 0; i < draftChoices.Count; ++i)
            {
                for (int j = i + 1; j < draftChoices.Count; ++j)
                {
                    Log.Assert(LogGroups.Engine, draftChoices[i].GetAbilityDataId() != draftChoices[j].GetAbilityDataId());
                }
            }
        }

        /// <summary>
        /// If dest is null or not an ActiveAbilityUnlockDraft, a fresh instance is filled instead,
        /// so callers must use the returned value rather than dest.
        /// </summary>
        public override ActiveAbilityDraft CopyToAbstract(ActiveAbilityDraft dest) { return CopyTo(dest as ActiveAbilityUnlockDraft ?? new ActiveAbilityUnlockDraft()); }

        public ActiveAbilityUnlockDraft CopyTo(ActiveAbilityUnlockDraft dest)
        {
            BaseCopyTo(dest);
            draftChoices.CopyTo(dest.draftChoices);
            dest.draftDataId = draftDataId;
            return dest;
        }

        /// <summary>
        /// Only the choice list and then the draft id are fed into the caller's hash here, and the
        /// hash value after both is returned.
        /// </summary>
        public override int GetVerifyHashInternal(VerifyHash hash)
        {
            hash.AdvanceList(draftChoices);
            hash.Advance(draftDataId);
            return hash.hash;
        }

        #region Flatbuffer Mapping

        public struct FbActiveAbilityUnlockDraft : FlatBuffers.IFlatbufferObject
        {
            private FlatBuffers.Table __p;

            public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }

            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }

            public static FbActiveAbilityUnlockDraft GetRootAsFbActiveAbilityUnlockDraft(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbActiveAbilityUnlockDraft(_bb, new FbActiveAbilityUnlockDraft()); }
            /// <summary>
            /// The first int at Position is the root offset, relative to Position, so adding
            /// Position gives the table's absolute start.
            /// </summary>
            public static FbActiveAbilityUnlockDraft GetRootAsFbActiveAbilityUnlockDraft(FlatBuffers.ByteBuffer _bb, FbActiveAbilityUnlockDraft obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }

            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }

            public FbActiveAbilityUnlockDraft __assign(int _i, FlatBuffers.ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            /// <summary>
            /// Vtable slot 4 is field 0 and slot 6 is field 1. An absent string reads as null, not
            /// as an empty string.
            /// </summary>
            public string DraftDataId { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetDraftDataIdBytes() { return __p.__vector_as_arraysegment(4); }
            public byte[] GetDraftDataIdArray() { return __p.__vector_as_array<byte>(4); }
            public ActiveAbilityUnlockDraftChoice.FbActiveAbilityUnlockDraftChoice? DraftChoices(int j)
            {
                int o = __p.__offset(6);
                // Each vector entry is a 4-byte offset, so entry j sits at vector start plus j*4
                // and is followed by __indirect. For example, j = 2 reads at start + 8.
                return o != 0 ? (ActiveAbilityUnlockDraftChoice.FbActiveAbilityUnlockDraftChoice?)(new ActiveAbilityUnlockDraftChoice.FbActiveAbilityUnlockDraftChoice()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null;
            }
            public int DraftChoicesLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
            /// <summary>
            /// The order of the Add calls doesn't change the layout, because each Add names its own
            /// slot index.
            /// </summary>
            public static FlatBuffers.Offset<FbActiveAbilityUnlockDraft> CreateFbActiveAbilityUnlockDraft(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.StringOffset draftDataIdOffset = default(FlatBuffers.StringOffset), FlatBuffers.VectorOffset draftChoicesOffset = default(FlatBuffers.VectorOffset))
            {
                builder.StartTable(2);
                AddDraftChoices(builder, draftChoicesOffset);
                AddDraftDataId(builder, draftDataIdOffset);
                return EndFbActiveAbilityUnlockDraft(builder);
            }

            public static void StartFbActiveAbilityUnlockDraft(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddDraftDataId(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.StringOffset draftDataIdOffset) { builder.AddOffset(0, draftDataIdOffset.Value, 0); }
            public static void AddDraftChoices(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset draftChoicesOffset) { builder.AddOffset(1, draftChoicesOffset.Value, 0); }
            /// <summary>
            /// The builder writes from back to front, so adding in reverse puts data[0] first in
            /// the finished vector.
            /// </summary>
            public static FlatBuffers.VectorOffset CreateDraftChoicesVector(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<ActiveAbilityUnlockDraftChoice.FbActiveAbilityUnlockDraftChoice>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static FlatBuffers.VectorOffset CreateDraftChoicesVectorBlock(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<ActiveAbilityUnlockDraftChoice.FbActiveAbilityUnlockDraftChoice>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartDraftChoicesVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static FlatBuffers.Offset<FbActiveAbilityUnlockDraft> EndFbActiveAbilityUnlockDraft(FlatBuffers.FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<FbActiveAbilityUnlockDraft>(o);
            }
            public ActiveAbilityUnlockDraft UnPack()
            {
                var _o = new ActiveAbilityUnlockDraft();
                return this.UnPackTo(_o);
            }

            /// <summary>
            /// Only the two fields of this table are written, so interactableHandle and isComplete
            /// keep whatever _o already had. A missing id becomes null here, not string.Empty.
            /// </summary>
            public ActiveAbilityUnlockDraft UnPackTo(ActiveAbilityUnlockDraft _o)
            {
                _o.draftDataId = this.DraftDataId;
                // A new list replaces the old one rather than being appended to, so the choices of
                // an earlier _o do not stay.
                _o.draftChoices = new List<ActiveAbilityUnlockDraftChoice>();
                // An entry that reads as absent is stored as a null choice.
                for (var _j = 0; _j < this.DraftChoicesLength; ++_j) {_o.draftChoices.Add(this.DraftChoices(_j).HasValue ? this.DraftChoices(_j).Value.UnPack() : null);}
                return _o;
            }

            public static FlatBuffers.Offset<FbActiveAbilityUnlockDraft> Pack(FlatBuffers.FlatBufferBuilder builder, ActiveAbilityUnlockDraft _o, IFlatBufferContext context)
            {
                if (_o == null) return default(FlatBuffers.Offset<FbActiveAbilityUnlockDraft>);
                // A null id gives the default offset 0, and AddOffset with default 0 then skips
                // the field, so it later reads back as null.
                var _draftDataId = _o.draftDataId == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.draftDataId);
                var _draftChoices = default(FlatBuffers.VectorOffset);
                if (_o.draftChoices != null)
                {
                    // Every choice table must be finished before the vector and the parent table
                    // start, because FlatBuffers does not allow building objects nested inside an
                    // open table.
                    var __draftChoices = new FlatBuffers.Offset<ActiveAbilityUnlockDraftChoice.FbActiveAbilityUnlockDraftChoice>[_o.draftChoices.Count];
                    for (var _j = 0; _j < __draftChoices.Length; ++_j) { __draftChoices[_j] = ActiveAbilityUnlockDraftChoice.FbActiveAbilityUnlockDraftChoice.Pack(builder, _o.draftChoices[_j], context); }
                    _draftChoices = CreateDraftChoicesVector(builder, context, __draftChoices);
                }
                return CreateFbActiveAbilityUnlockDraft(
                    builder,
                    context,
                    _draftDataId,
                    _draftChoices);
            }
        }
        #endregion
    }
}
