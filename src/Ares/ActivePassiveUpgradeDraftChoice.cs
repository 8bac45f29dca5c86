using System;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class ActivePassiveUpgradeDraftChoice : IVerifyHash, ICopyTo<ActivePassiveUpgradeDraftChoice>, ActivePassiveUpgradeDraftChoice.IReadonly
    {
        public string GetStatusEffectDataId() { return statusEffectDataId; }
        public RarityType GetRarity() { return rarity; }
        private string statusEffectDataId = string.Empty;
        private RarityType rarity;

        public ActivePassiveUpgradeDraftChoice() {}
        public ActivePassiveUpgradeDraftChoice( string setStatusEffectDataId, RarityType setRarity )
        {
            Log.Assert( LogGroups.Engine, !string.IsNullOrEmpty( setStatusEffectDataId ), "Expected setStatusEffectDataId to be valid" );
            Log.Assert( LogGroups.Engine, setRarity != 0, "Expected setRarity to be valid" );
            statusEffectDataId = setStatusEffectDataId;
            rarity = setRarity;
        }

        public ActivePassiveUpgradeDraftChoice CopyTo( ActivePassiveUpgradeDraftChoice dest )
        {
            dest.statusEffectDataId = statusEffectDataId;
            dest.rarity = rarity;

            return dest;
        }

        public int GetVerifyHash( VerifyHash hash )
        {
            hash.Advance( statusEffectDataId );
            hash.Advance( (int)rarity );
            return hash.hash;
        }
        
        [FlatBuffersGenClass( typeof( ActivePassiveUpgradeDraftChoice ) )]
        public struct FbActivePassiveUpgradeDraftChoice : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbActivePassiveUpgradeDraftChoice GetRootAsFbActivePassiveUpgradeDraftChoice(ByteBuffer _bb) { return GetRootAsFbActivePassiveUpgradeDraftChoice(_bb, default(FbActivePassiveUpgradeDraftChoice)); }
            public static FbActivePassiveUpgradeDraftChoice GetRootAsFbActivePassiveUpgradeDraftChoice(ByteBuffer _bb, FbActivePassiveUpgradeDraftChoice obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbActivePassiveUpgradeDraftChoice __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public string StatusEffectDataId { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetStatusEffectDataIdBytes() { return __p.__vector_as_span<byte>(4, 1); }
#else
            public ArraySegment<byte>? GetStatusEffectDataIdBytes() { return __p.__vector_as_arraysegment(4); }
#endif
            public byte[] GetStatusEffectDataIdArray() { return __p.__vector_as_array<byte>(4); }
            public byte Rarity { get { int o = __p.__offset(6); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }

            public static Offset<ActivePassiveUpgradeDraftChoice.FbActivePassiveUpgradeDraftChoice> CreateFbActivePassiveUpgradeDraftChoice(FlatBufferBuilder builder,IFlatBufferContext context,
                StringOffset statusEffectDataIdOffset = default,
                byte rarity = 0)
            {
                builder.StartTable(2);
                ActivePassiveUpgradeDraftChoice.FbActivePassiveUpgradeDraftChoice.AddStatusEffectDataId(builder, statusEffectDataIdOffset);
                ActivePassiveUpgradeDraftChoice.FbActivePassiveUpgradeDraftChoice.AddRarity(builder, rarity);
                return ActivePassiveUpgradeDraftChoice.FbActivePassiveUpgradeDraftChoice.EndFbActivePassiveUpgradeDraftChoice(builder);
            }

            public static void StartFbActivePassiveUpgradeDraftChoice(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddStatusEffectDataId(FlatBufferBuilder builder, StringOffset statusEffectDataIdOffset) { builder.AddOffset(0, statusEffectDataIdOffset.Value, 0); }
            public static void AddRarity(FlatBufferBuilder builder, byte rarity) { builder.AddByte(1, rarity, 0); }
            public static Offset<ActivePassiveUpgradeDraftChoice.FbActivePassiveUpgradeDraftChoice> EndFbActivePassiveUpgradeDraftChoice(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<ActivePassiveUpgradeDraftChoice.FbActivePassiveUpgradeDraftChoice>(o);
            }
            public ActivePassiveUpgradeDraftChoice UnPack() {
              var _o = new ActivePassiveUpgradeDraftChoice();
              return this.UnPackTo(_o);
            }
            public ActivePassiveUpgradeDraftChoice UnPackTo(ActivePassiveUpgradeDraftChoice _o) {
              _o.statusEffectDataId = this.StatusEffectDataId;
              _o.rarity = (RarityType)this.Rarity;
              return _o;
            }
            public static Offset<FbActivePassiveUpgradeDraftChoice> Pack(FlatBufferBuilder builder, ActivePassiveUpgradeDraftChoice _o, IFlatBufferContext context) {
                if (_o == null)
                    return default(Offset<FbActivePassiveUpgradeDraftChoice>);
                var statusEffectDataId = _o.statusEffectDataId == null ? default(StringOffset) : builder.CreateString(_o.statusEffectDataId);
                return CreateFbActivePassiveUpgradeDraftChoice(
                  builder, context,
                  statusEffectDataId,
                  (byte)_o.rarity);
            }
        }

        public interface IReadonly
        {
            string GetStatusEffectDataId();
            RarityType GetRarity();
            ActivePassiveUpgradeDraftChoice CopyTo(ActivePassiveUpgradeDraftChoice dest);
        }
    }
}
