using System;
using System.Collections.Generic;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class ActivePassiveUpgradeDraft : ActiveAbilityDraft
    {
        private int numToDraft;
        private RarityType baseRarity;
        private RarityType maxRarity;
        private string draftDataId = string.Empty;
        private List<ActivePassiveUpgradeDraftChoice> draftChoices = new List<ActivePassiveUpgradeDraftChoice>();

        public ActivePassiveUpgradeDraft() {}
        public ActivePassiveUpgradeDraft( EntityHandle setInteractableHandle, string setDraftDataId, int setNumToDraft, RarityType setBaseRarity, RarityType setMaxRarity )
        {
            interactableHandle = setInteractableHandle;
            isComplete = false;
            draftDataId = setDraftDataId;
            numToDraft = setNumToDraft;
            baseRarity = setBaseRarity;
            maxRarity = setMaxRarity;
        }
        
        public override FbActiveAbilityDraftType GetFbType() { return FbActiveAbilityDraftType.FbActivePassiveUpgradeDraft; }
        
        public void SetDraftChoices(IReadOnlyList<ActivePassiveUpgradeDraftChoice> setDraftChoices, bool areDuplicatesAllowed)
        {
            CoreUtilShared.CopyTo( setDraftChoices, draftChoices );
            AssertChoicesValid(areDuplicatesAllowed);
        }

        public bool GetChoice( string statusEffectDataId, ActivePassiveUpgradeDraftChoice choiceResult )
        {
            foreach( var choice in draftChoices )
            {
                if( choice.GetStatusEffectDataId() == statusEffectDataId )
                {
                    choice.CopyTo( choiceResult );
                    return true;
                }
            }

            return false;
        }

        public IEnumerable<ActivePassiveUpgradeDraftChoice.IReadonly> GetChoices() 
        {
            return draftChoices;
        }

        private void AssertChoicesValid( bool areDuplicatesAllowed )
        {
            if( draftChoices.Count < 1 )
            {
                Log.Warning( LogGroups.Engine, "Expected ActivePassiveUpgradeDraft to have at least 1 draft choice" );
            }

            if( !areDuplicatesAllowed )
            {
                for( int i = 0; i < draftChoices.Count; i++ )
                {
                    for( int n = i + 1; n < draftChoices.Count; n++ )
                    {
                        Log.Assert( LogGroups.Engine, draftChoices[i].GetStatusEffectDataId() != draftChoices[n].GetStatusEffectDataId() );
                    }
                }
            }
        }

        public string GetDraftDataId() { return draftDataId; }
        public int GetNumToDraft() { return numToDraft; }
        public RarityType GetBaseRarity() { return baseRarity; }
        public RarityType GetMaxRarity() { return maxRarity; }

        public override ActiveAbilityDraft CopyToAbstract( ActiveAbilityDraft dest ) { return CopyTo( dest as ActivePassiveUpgradeDraft ?? new ActivePassiveUpgradeDraft() ); }
        public ActivePassiveUpgradeDraft CopyTo( ActivePassiveUpgradeDraft dest )
        {
            BaseCopyTo( dest );
            dest.draftDataId = draftDataId;
            dest.numToDraft = numToDraft;
            dest.baseRarity = baseRarity;
            dest.maxRarity = maxRarity;
            CoreUtilShared.CopyTo( draftChoices, dest.draftChoices );
            return dest;
        }

        public override int GetVerifyHashInternal( VerifyHash hash )
        {
            hash.Advance( draftDataId );
            hash.Advance( numToDraft );
            hash.Advance( (int)baseRarity );
            hash.Advance( (int)maxRarity );
            hash.AdvanceList( draftChoices );

            return hash.hash;
        }

        [FlatBuffersGenClass( typeof( ActivePassiveUpgradeDraft ) )]
        public struct FbActivePassiveUpgradeDraft : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbActivePassiveUpgradeDraft GetRootAsFbActivePassiveUpgradeDraft(ByteBuffer _bb) { return GetRootAsFbActivePassiveUpgradeDraft(_bb, default(FbActivePassiveUpgradeDraft)); }
            public static FbActivePassiveUpgradeDraft GetRootAsFbActivePassiveUpgradeDraft(ByteBuffer _bb, FbActivePassiveUpgradeDraft obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbActivePassiveUpgradeDraft __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public string DraftDataId { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetDraftDataIdBytes() { return __p.__vector_as_span<byte>(4, 1); }
#else
            public ArraySegment<byte>? GetDraftDataIdBytes() { return __p.__vector_as_arraysegment(4); }
#endif
            public byte[] GetDraftDataIdArray() { return __p.__vector_as_array<byte>(4); }
            public int NumToDraft { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public byte BaseRarity { get { int o = __p.__offset(8); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
            public byte MaxRarity { get { int o = __p.__offset(10); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
            public ActivePassiveUpgradeDraftChoice.FbActivePassiveUpgradeDraftChoice? DraftChoices(int j) { int o = __p.__offset(12); return o != 0 ? (ActivePassiveUpgradeDraftChoice.FbActivePassiveUpgradeDraftChoice?)(new ActivePassiveUpgradeDraftChoice.FbActivePassiveUpgradeDraftChoice()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int DraftChoicesLength { get { int o = __p.__offset(12); return o != 0 ? __p.__vector_len(o) : 0; } }

            public static Offset<ActivePassiveUpgradeDraft.FbActivePassiveUpgradeDraft> CreateFbActivePassiveUpgradeDraft(FlatBufferBuilder builder, IFlatBufferContext context,
                StringOffset draftDataIdOffset = default,
                int numToDraft = 0,
                byte baseRarity = 0,
                byte maxRarity = 0,
                VectorOffset draftChoicesOffset = default)
            {
                builder.StartTable(5);
                ActivePassiveUpgradeDraft.FbActivePassiveUpgradeDraft.AddDraftChoices(builder, draftChoicesOffset);
                ActivePassiveUpgradeDraft.FbActivePassiveUpgradeDraft.AddNumToDraft(builder, numToDraft);
                ActivePassiveUpgradeDraft.FbActivePassiveUpgradeDraft.AddDraftDataId(builder, draftDataIdOffset);
                ActivePassiveUpgradeDraft.FbActivePassiveUpgradeDraft.AddMaxRarity(builder, maxRarity);
                ActivePassiveUpgradeDraft.FbActivePassiveUpgradeDraft.AddBaseRarity(builder, baseRarity);
                return ActivePassiveUpgradeDraft.FbActivePassiveUpgradeDraft.EndFbActivePassiveUpgradeDraft(builder);
            }

            public static void StartFbActivePassiveUpgradeDraft(FlatBufferBuilder builder) { builder.StartTable(5); }
            public static void AddDraftDataId(FlatBufferBuilder builder, StringOffset draftDataIdOffset) { builder.AddOffset(0, draftDataIdOffset.Value, 0); }
            public static void AddNumToDraft(FlatBufferBuilder builder, int numToDraft) { builder.AddInt(1, numToDraft, 0); }
            public static void AddBaseRarity(FlatBufferBuilder builder, byte baseRarity) { builder.AddByte(2, baseRarity, 0); }
            public static void AddMaxRarity(FlatBufferBuilder builder, byte maxRarity) { builder.AddByte(3, maxRarity, 0); }
            public static void AddDraftChoices(FlatBufferBuilder builder, VectorOffset draftChoicesOffset) { builder.AddOffset(4, draftChoicesOffset.Value, 0); }
            public static VectorOffset CreateDraftChoicesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<ActivePassiveUpgradeDraftChoice.FbActivePassiveUpgradeDraftChoice>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateDraftChoicesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<ActivePassiveUpgradeDraftChoice.FbActivePassiveUpgradeDraftChoice>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartDraftChoicesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static Offset<ActivePassiveUpgradeDraft.FbActivePassiveUpgradeDraft> EndFbActivePassiveUpgradeDraft(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<ActivePassiveUpgradeDraft.FbActivePassiveUpgradeDraft>(o);
            }
            public ActivePassiveUpgradeDraft UnPack() {
              var _o = new ActivePassiveUpgradeDraft();
              return this.UnPackTo(_o);
            }
            public ActivePassiveUpgradeDraft UnPackTo(ActivePassiveUpgradeDraft _o) {
              _o.draftDataId = this.DraftDataId;
              _o.numToDraft = this.NumToDraft;
              _o.baseRarity = (RarityType)this.BaseRarity;
              _o.maxRarity = (RarityType)this.MaxRarity;
              _o.draftChoices = new List<ActivePassiveUpgradeDraftChoice>();
              for (var _j = 0; _j < this.DraftChoicesLength; ++_j) {_o.draftChoices.Add(this.DraftChoices(_j).HasValue ? this.DraftChoices(_j).Value.UnPack() : null);}
              return _o;
            }
            public static Offset<FbActivePassiveUpgradeDraft> Pack(FlatBufferBuilder builder, ActivePassiveUpgradeDraft _o, IFlatBufferContext context) {
                if (_o == null)
                    return default(Offset<FbActivePassiveUpgradeDraft>);
                var draftDataId = _o.draftDataId == null ? default(StringOffset) : builder.CreateString(_o.draftDataId);
                var draftChoices = default(VectorOffset);
                if (_o.draftChoices != null)
                {
                    var __draftChoices = new Offset<ActivePassiveUpgradeDraftChoice.FbActivePassiveUpgradeDraftChoice>[_o.draftChoices.Count];
                    for (var _j = 0; _j < __draftChoices.Length; ++_j) { __draftChoices[_j] = ActivePassiveUpgradeDraftChoice.FbActivePassiveUpgradeDraftChoice.Pack(builder, _o.draftChoices[_j], context); }
                    draftChoices = CreateDraftChoicesVector(builder, context, __draftChoices);
                }
                return CreateFbActivePassiveUpgradeDraft(
                  builder, context,
                  draftDataId,
                  _o.numToDraft,
                  (byte)_o.baseRarity,
                  (byte)_o.maxRarity,
                  draftChoices);
            }
        }
    }
}
