using System;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class AbilityUpgradeState : IVerifyHash, ICopyTo<AbilityUpgradeState>, AbilityUpgradeState.IReadonly
    {
        public interface IReadonly
        {
            string GetAbilityUpgradeGuid();
            RarityType GetRarity();
        }

        private string abilityUpgradeGuid = String.Empty;
        private RarityType rarity;

        public AbilityUpgradeState() { }

        public AbilityUpgradeState(string setAbilityUpgradeGuid, RarityType setRarity)
        {
            this.abilityUpgradeGuid = setAbilityUpgradeGuid;
            this.rarity = setRarity;
        }

        public string GetAbilityUpgradeGuid()
        {
            return abilityUpgradeGuid;
        }
        
        public RarityType GetRarity()
        {
            return rarity;
        }

        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(this.abilityUpgradeGuid);
            hash.Advance((int)this.rarity);
            return hash.hash;
        }

        public AbilityUpgradeState CopyTo(AbilityUpgradeState dest)
        {
            dest.abilityUpgradeGuid = this.abilityUpgradeGuid;
            dest.rarity = rarity;
            return dest;
        }

        public struct FbAbilityUpgradeState : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbAbilityUpgradeState GetRootAsFbAbilityUpgradeState(ByteBuffer _bb) { return GetRootAsFbAbilityUpgradeState(_bb, new FbAbilityUpgradeState()); }
            public static FbAbilityUpgradeState GetRootAsFbAbilityUpgradeState(ByteBuffer _bb, FbAbilityUpgradeState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbAbilityUpgradeState __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public string AbilityUpgradeGuid { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetAbilityUpgradeGuidBytes() { return __p.__vector_as_span<byte>(4, 1); }
#else
            public ArraySegment<byte>? GetAbilityUpgradeGuidBytes() { return __p.__vector_as_arraysegment(4); }
#endif
            public byte[] GetAbilityUpgradeGuidArray() { return __p.__vector_as_array<byte>(4); }
            public byte Rarity { get { int o = __p.__offset(6); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
            public static Offset<FbAbilityUpgradeState> CreateFbAbilityUpgradeState(FlatBufferBuilder builder,
               IFlatBufferContext context,
               StringOffset abilityUpgradeGuidOffset = default(StringOffset),
               byte rarity = 0)
            {
               builder.StartTable(2);
               AddAbilityUpgradeGuid(builder, abilityUpgradeGuidOffset);
               AddRarity(builder, rarity);
                return EndFbAbilityUpgradeState(builder);
            }

            public static void StartFbAbilityUpgradeState(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddAbilityUpgradeGuid(FlatBufferBuilder builder, StringOffset abilityUpgradeGuidOffset) { builder.AddOffset(0, abilityUpgradeGuidOffset.Value, 0); }
            public static void AddRarity(FlatBufferBuilder builder, byte rarity) { builder.AddByte(1, rarity, 0); }
            public static Offset<FbAbilityUpgradeState> EndFbAbilityUpgradeState(FlatBufferBuilder builder) {
                return new Offset<FbAbilityUpgradeState>(builder.EndTable());
            }
            public AbilityUpgradeState UnPack() {
                AbilityUpgradeState _o = new AbilityUpgradeState();
                return UnPackTo(_o);
            }
            public AbilityUpgradeState UnPackTo(AbilityUpgradeState _o) {
                _o.abilityUpgradeGuid = this.AbilityUpgradeGuid;
                _o.rarity = (RarityType)this.Rarity;
                return _o;
            }
            public static Offset<FbAbilityUpgradeState> Pack(FlatBufferBuilder builder, AbilityUpgradeState _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<FbAbilityUpgradeState>);
                var _abilityUpgradeGuid = _o.abilityUpgradeGuid == null ? default(StringOffset) : builder.CreateString(_o.abilityUpgradeGuid);
                return CreateFbAbilityUpgradeState(
                  builder,
                  context,
                  _abilityUpgradeGuid,
                  (byte)_o.rarity);
            }
        }
    }
}
