/*
 * Holds one upgrade draft: a data id, a base and a max rarity, and a list of upgrade choices, and
 * maps it to and from a FlatBuffers table. Choices arrive through SetDraftChoices, which logs a
 * warning if the list is empty and asserts that no two choices share an upgrade guid. GetChoice
 * then finds one by that guid and copies it out. CopyTo, CopyToAbstract and GetVerifyHashInternal
 * all cover the same four fields. The nested struct reads fields lazily from a ByteBuffer, and its
 * Pack and UnPackTo convert between the class and the buffer, with rarities stored as single
 * bytes.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;

namespace LansaLix.Ares
{
    /// <summary>
    /// The handle and completion flag set in the second constructor are fields of
    /// ActiveAbilityDraft, and BaseCopyTo copies them.
    /// </summary>
    public class ActiveAbilityUpgradeDraft : ActiveAbilityDraft
    {
        RarityType baseRarity;
        RarityType maxRarity;
        string draftDataId = string.Empty;
        /// <summary>
        /// SetDraftChoices and UnPackTo replace this list outright; it starts empty so GetChoice
        /// and GetChoices work before any choices are set.
        /// </summary>
        List<ActiveAbilityUpgradeDraftChoice> draftChoices = new List<ActiveAbilityUpgradeDraftChoice>();
        
        /// <summary>
        /// CopyToAbstract and UnPack both use this constructor, then fill every field.
        /// </summary>
        public ActiveAbilityUpgradeDraft()
        {

        }

        /// <summary>
        /// The draft starts incomplete and with an empty choice list until SetDraftChoices is
        /// called.
        /// </summary>
        public ActiveAbilityUpgradeDraft(EntityHandle setInteractableHandle,
                                 string setDraftDataId,
                                 RarityType setBaseRarity,
                                 RarityType setMaxRarity)
        {
            this.interactableHandle = setInteractableHandle;
            this.isComplete = false;
            this.draftDataId = setDraftDataId;
            this.baseRarity = setBaseRarity;
            this.maxRarity = setMaxRarity;
        }

        public override FbActiveAbilityDraftType GetFbType()
        {
            return FbActiveAbilityDraftType.FbActiveAbilityUpgradeDraft;
        }

        public void SetDraftChoices(List<ActiveAbilityUpgradeDraftChoice> setDraftChoices)
        {
            // The caller's list object is kept, not copied, so later changes the caller makes to
            // it also show here and are not checked again.
            this.draftChoices = setDraftChoices;
            AssertChoicesValid();
        }

        public string GetDraftDataId()
        {
            return draftDataId;
        }

        public RarityType GetBaseRarity()
        {
            return baseRarity;
        }

        public RarityType GetMaxRarity()
        {
            return maxRarity;
        }

        /// <summary>
        /// The scan compares ordinally with == and stops at the first match, which it copies into
        /// choiceResult, so choiceResult must be non-null. On no match it returns false and leaves
        /// choiceResult unchanged.
        /// </summary>
        public bool GetChoice(string statusEffectGuid, ActiveAbilityUpgradeDraftChoice choiceResult)
        {
            foreach(var choice in draftChoices)
            {
                if(choice.GetAbilityUpgradeGuid() == statusEffectGuid)
                {
                    choice.CopyTo(choiceResult);
                    return true;
                }
            }
        
            return false;
        }

        /// <summary>
        /// The stored list is returned itself, seen through the read-only interface, so enumerating
        /// it reflects any later SetDraftChoices on the same list.
        /// </summary>
        public IEnumerable<ActiveAbilityUpgradeDraftChoice.IReadonly> GetChoices()
        {
            return draftChoices;
        }

        /// <summary>
        /// An empty list only logs a warning; it is not rejected. The pairwise loop compares every
        /// pair once, for example 3 choices give 3 comparisons and 4 choices give 6.
        /// </summary>
        void AssertChoicesValid()
        {
            if(draftChoices.Count < 1)
            {
                Log.Warning(LogGroups.Engine, "Expected ActiveAbilityUpgradeDraft to have at least 1 draft choice");
            }

            for(int outter = 0; outter < draftChoices.Count; ++outter)
            {
                for(int inner = outter + 1; inner < draftChoices.Count; ++inner)
                {
                    Log.Assert(LogGroups.Engine, draftChoices[outter].GetAbilityUpgradeGuid() != draftChoices[inner].GetAbilityUpgradeGuid());
                }
            }
        }

		public override ActiveAbilityDraft CopyToAbstract(ActiveAbilityDraft dest)
		{
			// If dest is null or of another draft type, a new instance is filled instead, so
			// callers must use the returned object.
			return CopyTo(dest as ActiveAbilityUpgradeDraft ?? new ActiveAbilityUpgradeDraft());
		}

        public ActiveAbilityUpgradeDraft CopyTo(ActiveAbilityUpgradeDraft dest)
        {
            // Base fields are copied first; then the fields this class adds are copied.
            base.BaseCopyTo(dest);

            dest.draftDataId = this.draftDataId;
            dest.baseRarity = this.baseRarity;
            dest.maxRarity = this.maxRarity;

            // The choices go into dest's own list through CoreUtilShared.CopyTo rather than by
            // handing over this list reference.
            CoreUtilShared.CopyTo(this.draftChoices, dest.draftChoices);

            return dest;
        }

        /// <summary>
        /// Fields are folded in a fixed order, so reordering these calls changes the hash even when
        /// the data is equal.
        /// </summary>
        public override int GetVerifyHashInternal(VerifyHash hash)
        {
            hash.Advance(this.draftDataId);
            hash.Advance((int)this.baseRarity);
            hash.Advance((int)this.maxRarity);
            hash.AdvanceList(this.draftChoices);

            return hash.hash;
        }

        /// <summary>
        /// Each field sits at a vtable offset of 4 plus 2 times its slot: the id is at slot 0 (4),
        /// the rarities at slots 1 and 2 (6 and 8), and the choices at slot 3 (10).
        /// </summary>
        public struct FbActiveAbilityUpgradeDraft: IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static ActiveAbilityUpgradeDraft.FbActiveAbilityUpgradeDraft GetRootAsFbActiveAbilityUpgradeDraft(ByteBuffer _bb) { return GetRootAsFbActiveAbilityUpgradeDraft(_bb, new ActiveAbilityUpgradeDraft.FbActiveAbilityUpgradeDraft()); }
            /// <summary>
            /// The first int at the buffer position is the relative offset of the root table, so
            /// adding the position gives its absolute start.
            /// </summary>
            public static ActiveAbilityUpgradeDraft.FbActiveAbilityUpgradeDraft GetRootAsFbActiveAbilityUpgradeDraft(ByteBuffer _bb, ActiveAbilityUpgradeDraft.FbActiveAbilityUpgradeDraft obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public ActiveAbilityUpgradeDraft.FbActiveAbilityUpgradeDraft __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// An absent field reads as null, which UnPackTo stores even though the class defaults
            /// to an empty string.
            /// </summary>
            public string DraftDataId { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetDraftDataIdBytes() { return __p.__vector_as_arraysegment(4); }
            public byte[] GetDraftDataIdArray() { return __p.__vector_as_array<byte>(4); }
            /// <summary>
            /// AddBaseRarity omits a value equal to its default of 0, so an absent field and an
            /// explicit 0 read back the same.
            /// </summary>
            public byte BaseRarity { get { int o = __p.__offset(6); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
            public byte MaxRarity { get { int o = __p.__offset(8); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
            /// <summary>
            /// Vector entries are 4-byte offsets, so entry j sits at j*4, and __indirect follows it
            /// to the child table. The index j is not range-checked here.
            /// </summary>
            public ActiveAbilityUpgradeDraftChoice.FbActiveAbilityUpgradeDraftChoice? DraftChoices(int j) { int o = __p.__offset(10); return o != 0 ? (ActiveAbilityUpgradeDraftChoice.FbActiveAbilityUpgradeDraftChoice?)(new ActiveAbilityUpgradeDraftChoice.FbActiveAbilityUpgradeDraftChoice()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int DraftChoicesLength { get { int o = __p.__offset(10); return o != 0 ? __p.__vector_len(o) : 0; } }
            public static Offset<ActiveAbilityUpgradeDraft.FbActiveAbilityUpgradeDraft> CreateFbActiveAbilityUpgradeDraft(FlatBufferBuilder builder, IFlatBufferContext context,
                StringOffset draftDataIdOffset = default(StringOffset),
                byte baseRarity = 0,
                byte maxRarity = 0,
                VectorOffset draftChoicesOffset = default(VectorOffset))
            {
                builder.StartTable(4);
                // Offset fields are added before the byte fields, so the 4-byte values are written
                // first and the bytes after.
                ActiveAbilityUpgradeDraft.FbActiveAbilityUpgradeDraft.AddDraftChoices(builder, draftChoicesOffset);
                ActiveAbilityUpgradeDraft.FbActiveAbilityUpgradeDraft.AddDraftDataId(builder, draftDataIdOffset);
                ActiveAbilityUpgradeDraft.FbActiveAbilityUpgradeDraft.AddMaxRarity(builder, maxRarity);
                ActiveAbilityUpgradeDraft.FbActiveAbilityUpgradeDraft.AddBaseRarity(builder, baseRarity);
                return ActiveAbilityUpgradeDraft.FbActiveAbilityUpgradeDraft.EndFbActiveAbilityUpgradeDraft(builder);
            }

            public static void StartFbActiveAbilityUpgradeDraft(FlatBufferBuilder builder) { builder.StartTable(4); }
            public static void AddDraftDataId(FlatBufferBuilder builder, StringOffset draftDataIdOffset) { builder.AddOffset(0, draftDataIdOffset.Value, 0); }
            public static void AddBaseRarity(FlatBufferBuilder builder, byte baseRarity) { builder.AddByte(1, baseRarity, 0); }
            public static void AddMaxRarity(FlatBufferBuilder builder, byte maxRarity) { builder.AddByte(2, maxRarity, 0); }
            public static void AddDraftChoices(FlatBufferBuilder builder, VectorOffset draftChoicesOffset) { builder.AddOffset(3, draftChoicesOffset.Value, 0); }
            /// <summary>
            /// The builder writes back to front, so pushing from the last element keeps data[0]
            /// first when read.
            /// </summary>
            public static VectorOffset CreateDraftChoicesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<ActiveAbilityUpgradeDraftChoice.FbActiveAbilityUpgradeDraftChoice>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            /// <summary>
            /// This block form copies the array in one call without reversing, so the order of data
            /// follows the builder's Add.
            /// </summary>
            public static VectorOffset CreateDraftChoicesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<ActiveAbilityUpgradeDraftChoice.FbActiveAbilityUpgradeDraftChoice>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartDraftChoicesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static Offset<ActiveAbilityUpgradeDraft.FbActiveAbilityUpgradeDraft> EndFbActiveAbilityUpgradeDraft(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<ActiveAbilityUpgradeDraft.FbActiveAbilityUpgradeDraft>(o);
            }


            public ActiveAbilityUpgradeDraft UnPack()
            {
                var _o = new ActiveAbilityUpgradeDraft();
                return UnPackTo(_o);
            }

            public ActiveAbilityUpgradeDraft UnPackTo(ActiveAbilityUpgradeDraft _o)
            {
                _o.draftDataId = this.DraftDataId;
                _o.baseRarity = (RarityType)this.BaseRarity;
                _o.maxRarity = (RarityType)this.MaxRarity;
                // A new list replaces any existing one, so a reused target object loses its old
                // choices instead of gaining duplicates.
                _o.draftChoices = new List<ActiveAbilityUpgradeDraftChoice>();
                for(int i = 0; i < this.DraftChoicesLength; i++)
                {
                    // An entry that cannot be resolved becomes a null element instead of being
                    // skipped, so indexes still match the buffer.
                    _o.draftChoices.Add(this.DraftChoices(i).HasValue ? this.DraftChoices(i).Value.UnPack() : null);
                }
                return _o;
            }

            public static Offset<ActiveAbilityUpgradeDraft.FbActiveAbilityUpgradeDraft>Pack(FlatBufferBuilder builder, ActiveAbilityUpgradeDraft _o, IFlatBufferContext context)
            {
                if(_o == null)
                    return default(Offset<ActiveAbilityUpgradeDraft.FbActiveAbilityUpgradeDraft>);
                // A null id leaves the offset at default, so the field is omitted and reads back
                // as null.
                var _draftDataId = _o.draftDataId != null ? builder.CreateString(_o.draftDataId) : default(StringOffset);
                VectorOffset v = default(VectorOffset);
                if(_o.draftChoices != null)
                {
                    var _o_draftChoices = new Offset<ActiveAbilityUpgradeDraftChoice.FbActiveAbilityUpgradeDraftChoice>[_o.draftChoices.Count];
                    for(int i = 0; i < _o_draftChoices.Length; ++i)
                    {
                        // Child tables and strings must be finished before
                        // CreateFbActiveAbilityUpgradeDraft calls StartTable, because the builder
                        // cannot build nested objects while a table is open.
                        _o_draftChoices[i] = ActiveAbilityUpgradeDraftChoice.FbActiveAbilityUpgradeDraftChoice.Pack(builder, _o.draftChoices[i], context);
                    }
                    v = CreateDraftChoicesVector(builder, context, _o_draftChoices);
                }
                return CreateFbActiveAbilityUpgradeDraft(builder, context,_draftDataId, (byte)_o.baseRarity, (byte)_o.maxRarity, v);
            }
        }
    }
}
