/*
 * Holds the state of one ascension draft opened on an interactable: the draft data id it came
 * from, the offered choices, the number of rolls made and whether it is complete. The owning
 * context finds it by InteractableHandle and changes it through SetChoices, SetNumRolls and
 * SetIsComplete. SetChoices validates the list after storing it. CopyTo, GetVerifyHash and the
 * nested FlatBuffers struct each cover all five fields, so a new field must be added to each of
 * them.
 */
using FlatBuffers;
using System;
using System.Collections.Generic;

namespace LansaLix.Ares
{
    public class ActiveAbilityAscensionDraft : IVerifyHash, ICopyTo<ActiveAbilityAscensionDraft>, ActiveAbilityAscensionDraft.IReadonly
    {
        /// <summary>
        /// The read-only view handed out by the context; choices are exposed as their own IReadonly
        /// views.
        /// </summary>
        public interface IReadonly
        {
            EntityHandle InteractableHandle { get; }
            string DraftDataId { get; }
            IReadOnlyList<ActiveAbilityAscensionDraftChoice.IReadonly> DraftChoices { get; }
            int NumRolls { get; }
            bool IsComplete { get; }
        }

        private EntityHandle interactableHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Empty by default, but UnPackTo sets it to null when the buffer has no id field.
        /// </summary>
        private string draftDataId = string.Empty;
        /// <summary>
        /// Order matters: AssertChoicesValid compares every choice against index 0, and
        /// DraftChoices returns this same list object.
        /// </summary>
        private List<ActiveAbilityAscensionDraftChoice> draftChoices = new();
        /// <summary>
        /// Only SetNumRolls, CopyTo and UnPackTo write this; the context raises it by one per
        /// TryIncrementNumRolls call.
        /// </summary>
        private int numRolls = 0;
        private bool isComplete = false;

        /// <summary>
        /// Used by UnPack, which then fills every field from the buffer.
        /// </summary>
        public ActiveAbilityAscensionDraft() { }

        /// <summary>
        /// Starts a draft with no choices, zero rolls and not complete. Choices arrive later
        /// through SetChoices, so no validation runs here.
        /// </summary>
        public ActiveAbilityAscensionDraft(
            EntityHandle setInteractableHandle,
            string setDraftDataId)
        {
            interactableHandle = setInteractableHandle;
            isComplete = false;
            draftDataId = setDraftDataId;
        }

        public EntityHandle InteractableHandle => interactableHandle;
        public string DraftDataId => draftDataId;
        public IReadOnlyList<ActiveAbilityAscensionDraftChoice.IReadonly> DraftChoices => draftChoices;
        public int NumRolls => numRolls;
        public bool IsComplete => isComplete;

        /// <summary>
        /// Hands the new list and this draft's own list object to CoreUtilShared.CopyTo, then
        /// validates. Validation runs after the write, so an invalid list is already in place when
        /// it is reported.
        /// </summary>
        public void SetChoices(
            IReadOnlyList<ActiveAbilityAscensionDraftChoice> setValue)
        {
            CoreUtilShared.CopyTo(setValue, draftChoices);
            
            AssertChoicesValid();
        }

        /// <summary>
        /// Linear search with string ==, which compares by value. It returns the first match. On a
        /// miss, including an empty list, value stays null and the result is false.
        /// </summary>
        public bool TryGetDraftChoice(
            string ascensionAbilityDataId,
            out ActiveAbilityAscensionDraftChoice.IReadonly value)
        {
            value = null;
            bool out_did_exist = false;

            foreach (var choice in draftChoices)
            {
                if (choice.AscensionAbilityDataId == ascensionAbilityDataId)
                {
                    value = choice;
                    out_did_exist = true;
                    break;
                }
            }

            return out_did_exist;
        }

        /// <summary>
        /// Stores the value as given, with no range check; the context passes the current count
        /// plus one.
        /// </summary>
        public void SetNumRolls(int setValue)
        {
            numRolls = setValue;
        }

        public void SetIsComplete(bool setValue)
        {
            isComplete = setValue;
        }

        /// <summary>
        /// Warns on an empty list, then checks the choices in pairs. Every choice after the first
        /// must have the same AbilityToAscend as choice 0. Each choice's AscensionAbilityDataId
        /// must also differ from every earlier one. With ids A, B, A, the pass for index 2 compares
        /// it against indices 0 and 1 and flags the match with index 0. A single choice skips both
        /// loops.
        /// </summary>
        private void AssertChoicesValid()
        {
            if (draftChoices.Count < 1)
            {
                Log.Warning(LogGroups.Engine, "Expected ActiveAbilityAscensionDraft to have at least 1 draft choice");
            }

            for (var choiceIdx = 1; choiceIdx < draftChoices.Count; choiceIdx++)
            {
                // make sure everything on the same draft is ascending off of the same ability
                Log.Assert(LogGroups.Engine, draftChoices[choiceIdx].AbilityToAscend == draftChoices[0].AbilityToAscend);

                // Only earlier indices are compared, so each unordered pair is checked exactly
                // once.
                for (var otherChoiceIdx = 0; otherChoiceIdx < choiceIdx; otherChoiceIdx++)
                {
                    // make sure we don't have duplicates in the draft
                    Log.Assert(LogGroups.Engine,
                                draftChoices[choiceIdx].AscensionAbilityDataId != draftChoices[otherChoiceIdx].AscensionAbilityDataId);
                }
            }
        }

        /// <summary>
        /// Writes every field into an existing draft and returns it; the choice list goes through
        /// CoreUtilShared.CopyTo into dest's own list.
        /// </summary>
        public ActiveAbilityAscensionDraft CopyTo(ActiveAbilityAscensionDraft dest)
        {
            dest.interactableHandle = interactableHandle;
            dest.draftDataId = draftDataId;
            CoreUtilShared.CopyTo(draftChoices, dest.draftChoices);
            dest.numRolls = numRolls;
            dest.isComplete = isComplete;
            return dest;
        }

        /// <summary>
        /// Hashes the five fields in declaration order, with the bool mapped to 1 or 0; changing
        /// either the order or the mapping changes every hash.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(interactableHandle);
            hash.Advance(draftDataId);
            hash.AdvanceList(draftChoices);
            hash.Advance(numRolls);
            hash.Advance(isComplete ? 1 : 0);
            return hash.hash;
        }

        // flatbuffers
        public struct FbActiveAbilityAscensionDraft : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }

            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbActiveAbilityAscensionDraft GetRootAsFbActiveAbilityAscensionDraft(ByteBuffer _bb) { return GetRootAsFbActiveAbilityAscensionDraft(_bb, new FbActiveAbilityAscensionDraft()); }
            public static FbActiveAbilityAscensionDraft GetRootAsFbActiveAbilityAscensionDraft(ByteBuffer _bb, FbActiveAbilityAscensionDraft obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbActiveAbilityAscensionDraft __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Slots 0 to 4 map to vtable offsets 4, 6, 8, 10 and 12; absent fields fall back to
            /// null, 0 or false.
            /// </summary>
            public EntityHandle.FbEntityHandle? InteractableHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// Decodes the string on every read; an absent field returns null.
            /// </summary>
            public string DraftDataId { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            /// <summary>
            /// Gives the id's raw UTF-8 bytes without decoding them into a string.
            /// </summary>
            public Nullable<ArraySegment<byte>> GetDraftDataIdBytes() { return __p.__vector_as_arraysegment(6); }
            public byte[] GetDraftDataIdArray() { return __p.__vector_as_array<byte>(6); }
            /// <summary>
            /// Element j is the 4-byte offset at the vector start plus j*4, followed to the choice
            /// table; j must be below DraftChoicesLength.
            /// </summary>
            public ActiveAbilityAscensionDraftChoice.FbActiveAbilityAscensionDraftChoice? DraftChoices(int j) { int o = __p.__offset(8); return o != 0 ? (ActiveAbilityAscensionDraftChoice.FbActiveAbilityAscensionDraftChoice?)(new ActiveAbilityAscensionDraftChoice.FbActiveAbilityAscensionDraftChoice()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int DraftChoicesLength { get { int o = __p.__offset(8); return o != 0 ? __p.__vector_len(o) : 0; } }
            public int NumRolls { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            /// <summary>
            /// The flag is stored as a single byte, and any nonzero value reads as true.
            /// </summary>
            public bool IsComplete { get { int o = __p.__offset(12); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }

            public static Offset<FbActiveAbilityAscensionDraft> CreateFbActiveAbilityAscensionDraft(FlatBufferBuilder builder,
                IFlatBufferContext context,
                EntityHandle interactableHandle = default(EntityHandle),
                StringOffset draftDataIdOffset = default(StringOffset),
                VectorOffset draftChoicesOffset = default(VectorOffset),
                int numRolls = 0,
                bool isComplete = false)
            {
                // The string and the vector must already be built, since nothing else can be
                // created while the table is open. The handle struct is packed inline right before
                // AddStruct, as FlatBuffers requires, and the one-byte bool goes in last.
                builder.StartTable(5);
                FbActiveAbilityAscensionDraft.AddNumRolls(builder, numRolls);
                FbActiveAbilityAscensionDraft.AddDraftChoices(builder, draftChoicesOffset);
                FbActiveAbilityAscensionDraft.AddDraftDataId(builder, draftDataIdOffset);
                FbActiveAbilityAscensionDraft.AddInteractableHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, interactableHandle, context));
                FbActiveAbilityAscensionDraft.AddIsComplete(builder, isComplete);
                return FbActiveAbilityAscensionDraft.EndFbActiveAbilityAscensionDraft(builder);
            }

            public static void StartFbActiveAbilityAscensionDraft(FlatBufferBuilder builder) { builder.StartTable(5); }
            public static void AddInteractableHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> interactableHandleOffset) { builder.AddStruct(0, interactableHandleOffset.Value, 0); }
            public static void AddDraftDataId(FlatBufferBuilder builder, StringOffset draftDataIdOffset) { builder.AddOffset(1, draftDataIdOffset.Value, 0); }
            public static void AddDraftChoices(FlatBufferBuilder builder, VectorOffset draftChoicesOffset) { builder.AddOffset(2, draftChoicesOffset.Value, 0); }

            /// <summary>
            /// The builder writes backwards, so elements are added last to first to keep index
            /// order.
            /// </summary>
            public static VectorOffset CreateDraftChoicesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<ActiveAbilityAscensionDraftChoice.FbActiveAbilityAscensionDraftChoice>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateDraftChoicesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<ActiveAbilityAscensionDraftChoice.FbActiveAbilityAscensionDraftChoice>[] data) { builder.StartVector(4, data.Length, 4); builder.Add<Offset<ActiveAbilityAscensionDraftChoice.FbActiveAbilityAscensionDraftChoice>>(data); return builder.EndVector(); }
            public static void StartDraftChoicesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            /// <summary>
            /// A value equal to the default 0 is not written, so reading the missing field gives
            /// back the same 0.
            /// </summary>
            public static void AddNumRolls(FlatBufferBuilder builder, int numRolls) { builder.AddInt(3, numRolls, 0); }
            /// <summary>
            /// False is likewise omitted and reads back as false.
            /// </summary>
            public static void AddIsComplete(FlatBufferBuilder builder, bool isComplete) { builder.AddBool(4, isComplete, false); }
            public static Offset<FbActiveAbilityAscensionDraft> EndFbActiveAbilityAscensionDraft(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbActiveAbilityAscensionDraft>(o);
            }
            public ActiveAbilityAscensionDraft UnPack()
            {
                var _o = new ActiveAbilityAscensionDraft();
                return this.UnPackTo(_o);
            }
            public ActiveAbilityAscensionDraft UnPackTo(ActiveAbilityAscensionDraft _o)
            {
                // An absent handle becomes default(EntityHandle), not InvalidEntity.
                _o.interactableHandle = this.InteractableHandle.HasValue ? this.InteractableHandle.Value.UnPack() : default(EntityHandle);
                _o.draftDataId = this.DraftDataId;
                // Replaces the choice list with a fresh one, so lists taken earlier through
                // DraftChoices no longer track this draft. Absent elements become null entries,
                // and AssertChoicesValid does not run on unpacked choices.
                _o.draftChoices = new List<ActiveAbilityAscensionDraftChoice>();
                for (var _j = 0; _j < this.DraftChoicesLength; ++_j) {_o.draftChoices.Add(this.DraftChoices(_j).HasValue ? DraftChoices(_j).Value.UnPack() : null);}
                _o.numRolls = this.NumRolls;
                _o.isComplete = this.IsComplete;
                return _o;
            }

            public static Offset<FbActiveAbilityAscensionDraft> Pack(FlatBufferBuilder builder, ActiveAbilityAscensionDraft _o, IFlatBufferContext context)
            {
                // A null draft packs to the default offset.
                if (_o == null) return default(Offset<FbActiveAbilityAscensionDraft>);
                // The string is created before the table starts; a null id leaves the field out,
                // so it unpacks as null.
                var _draftDataId = _o.draftDataId == null ? default(StringOffset) : builder.CreateString(_o.draftDataId);
                var _draftChoices = default(VectorOffset);
                // A null list leaves the vector out, so it unpacks as an empty list.
                if (_o.draftChoices != null)
                {
                    var __draftChoices = new Offset<ActiveAbilityAscensionDraftChoice.FbActiveAbilityAscensionDraftChoice>[_o.draftChoices.Count];
                    // Each choice table is finished before the vector and the draft table are
                    // started.
                    for (var _j = 0; _j < __draftChoices.Length; ++_j) { __draftChoices[_j] = ActiveAbilityAscensionDraftChoice.FbActiveAbilityAscensionDraftChoice.Pack(builder, _o.draftChoices[_j], context); }
                    _draftChoices = FbActiveAbilityAscensionDraft.CreateDraftChoicesVector(builder, context, __draftChoices);
                }
                return FbActiveAbilityAscensionDraft.CreateFbActiveAbilityAscensionDraft(builder, context,
                    _o.interactableHandle,
                    _draftDataId,
                    _draftChoices,
                    _o.numRolls,
                    _o.isComplete);
            }
        }
    }
}
