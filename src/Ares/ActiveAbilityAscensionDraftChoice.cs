using System;
using FlatBuffers;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares
{
    public class ActiveAbilityAscensionDraftChoice : IVerifyHash, ICopyTo<ActiveAbilityAscensionDraftChoice>, ActiveAbilityAscensionDraftChoice.IReadonly
    {
        public string AscensionAbilityDataId { get { return ascensionAbilityDataId; } }
        public Handle<AbilityInUse> AbilityToAscend { get { return abilityToAscend; } }
        private string ascensionAbilityDataId = string.Empty;
        private Handle<AbilityInUse> abilityToAscend = Handle<AbilityInUse>.Invalid;

        public ActiveAbilityAscensionDraftChoice() {}
        public ActiveAbilityAscensionDraftChoice( string setAscensionAbilityDataId, Handle<AbilityInUse> setAbilityToAscend )
        {
            Log.Assert( LogGroups.Engine, !string.IsNullOrEmpty( setAscensionAbilityDataId ), "Expected setAscensionAbilityDataId to be valid" );
            Log.Assert( LogGroups.Engine, setAbilityToAscend.IsValid, "Expected setAbilityToAscend to be valid" );
            
            ascensionAbilityDataId = setAscensionAbilityDataId;
            abilityToAscend = setAbilityToAscend;
        }

        public ActiveAbilityAscensionDraftChoice CopyTo( ActiveAbilityAscensionDraftChoice dest )
        {
            dest.ascensionAbilityDataId = ascensionAbilityDataId;
            dest.abilityToAscend = abilityToAscend;
            return dest;
        }

        public int GetVerifyHash( VerifyHash hash )
        {
            hash.Advance( ascensionAbilityDataId );
            hash.Advance( abilityToAscend );
            return hash.hash;
        }
        
        [FlatBuffersGenClass( typeof( ActiveAbilityAscensionDraftChoice ) )]
        public struct FbActiveAbilityAscensionDraftChoice : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbActiveAbilityAscensionDraftChoice GetRootAsFbActiveAbilityAscensionDraftChoice(ByteBuffer _bb) { return GetRootAsFbActiveAbilityAscensionDraftChoice(_bb, default(FbActiveAbilityAscensionDraftChoice)); }
            public static FbActiveAbilityAscensionDraftChoice GetRootAsFbActiveAbilityAscensionDraftChoice(ByteBuffer _bb, FbActiveAbilityAscensionDraftChoice obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbActiveAbilityAscensionDraftChoice __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public string AscensionAbilityDataId { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetAscensionAbilityDataIdBytes() { return __p.__vector_as_span<byte>(4, 1); }
#else
            public ArraySegment<byte>? GetAscensionAbilityDataIdBytes() { return __p.__vector_as_arraysegment(4); }
#endif
            public byte[] GetAscensionAbilityDataIdArray() { return __p.__vector_as_array<byte>(4); }
            public FbHandleAbilityInUse? AbilityToAscend { get { int o = __p.__offset(6); return o != 0 ? (FbHandleAbilityInUse?)(new FbHandleAbilityInUse()).__assign(o + __p.bb_pos, __p.bb) : null; } }

            public static Offset<ActiveAbilityAscensionDraftChoice.FbActiveAbilityAscensionDraftChoice> CreateFbActiveAbilityAscensionDraftChoice(FlatBufferBuilder builder, IFlatBufferContext context,
                StringOffset ascensionAbilityDataIdOffset = default,
                FbHandleAbilityInUseT abilityToAscend = null)
            {
                builder.StartTable(2);
                ActiveAbilityAscensionDraftChoice.FbActiveAbilityAscensionDraftChoice.AddAbilityToAscend(builder, FbHandleAbilityInUse.Pack(builder, abilityToAscend, context));
                ActiveAbilityAscensionDraftChoice.FbActiveAbilityAscensionDraftChoice.AddAscensionAbilityDataId(builder, ascensionAbilityDataIdOffset);
                return ActiveAbilityAscensionDraftChoice.FbActiveAbilityAscensionDraftChoice.EndFbActiveAbilityAscensionDraftChoice(builder);
            }

            public static void StartFbActiveAbilityAscensionDraftChoice(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddAscensionAbilityDataId(FlatBufferBuilder builder, StringOffset ascensionAbilityDataIdOffset) { builder.AddOffset(0, ascensionAbilityDataIdOffset.Value, 0); }
            public static void AddAbilityToAscend(FlatBufferBuilder builder, Offset<FbHandleAbilityInUse> abilityToAscendOffset) { builder.AddStruct(1, abilityToAscendOffset.Value, 0); }
            public static Offset<ActiveAbilityAscensionDraftChoice.FbActiveAbilityAscensionDraftChoice> EndFbActiveAbilityAscensionDraftChoice(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<ActiveAbilityAscensionDraftChoice.FbActiveAbilityAscensionDraftChoice>(o);
            }
            public ActiveAbilityAscensionDraftChoice UnPack() {
                var _o = new ActiveAbilityAscensionDraftChoice();
                return this.UnPackTo(_o);
            }
            public ActiveAbilityAscensionDraftChoice UnPackTo(ActiveAbilityAscensionDraftChoice _o) {
                _o.ascensionAbilityDataId = this.AscensionAbilityDataId;
                _o.abilityToAscend = (Handle<AbilityInUse>)(this.AbilityToAscend.HasValue ? this.AbilityToAscend.Value.UnPack() : null);
                return _o;
            }
            public static Offset<FbActiveAbilityAscensionDraftChoice> Pack(FlatBufferBuilder builder, ActiveAbilityAscensionDraftChoice _o, IFlatBufferContext context) {
                if (_o == null)
                    return default(Offset<FbActiveAbilityAscensionDraftChoice>);
                var ascensionAbilityDataId = _o.ascensionAbilityDataId == null ? default(StringOffset) : builder.CreateString(_o.ascensionAbilityDataId);
                return CreateFbActiveAbilityAscensionDraftChoice(
                  builder, context,
                  ascensionAbilityDataId,
                  (FbHandleAbilityInUseT)_o.abilityToAscend);
            }
        }

        public interface IReadonly
        {
            string AscensionAbilityDataId { get; }
            Handle<AbilityInUse> AbilityToAscend { get; }
            ActiveAbilityAscensionDraftChoice CopyTo(ActiveAbilityAscensionDraftChoice dest);
        }
    }
}
