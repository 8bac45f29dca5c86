/*
 * Holds one status effect handle and its stack count, and keeps them in step with three other
 * forms: a field-by-field copy into another instance, a verification hash, and a FlatBuffers
 * table. Pack writes the current fields into a FlatBufferBuilder, and UnPack or UnPackTo read a
 * table back into a new or existing instance.
 */
using FlatBuffers;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares
{
    public class AbilityInUseStatusEffectState : IVerifyHash, ICopyTo<AbilityInUseStatusEffectState>, AbilityInUseStatusEffectState.IReadonly
    {
        /// <summary>
        /// Starts as Handle.Invalid, so a state made with the parameterless constructor has no
        /// usable handle until a setter, CopyTo or UnPackTo replaces it.
        /// </summary>
        private Handle<StatusEffect> statusEffectInstanceHandle = Handle<StatusEffect>.Invalid;
        private int stackCount;
        
        public Handle<StatusEffect> StatusEffectInstanceHandle => statusEffectInstanceHandle;
        public int StackCount => stackCount;
        
        public AbilityInUseStatusEffectState() { }
        public AbilityInUseStatusEffectState(Handle<StatusEffect> setStatusEffectInstanceHandle, int setStackCount)
        {
            statusEffectInstanceHandle = setStatusEffectInstanceHandle;
            stackCount = setStackCount;
        }

        /// <summary>
        /// Overwrites both fields of the destination, then returns that same object so calls can be
        /// chained; the destination must not be null.
        /// </summary>
        public AbilityInUseStatusEffectState CopyTo(AbilityInUseStatusEffectState copyTo)
        {
            copyTo.statusEffectInstanceHandle = this.statusEffectInstanceHandle;
            copyTo.stackCount = this.stackCount;
            return copyTo;
        }
        
        /// <summary>
        /// Feeds the handle first and then the stack count into the given VerifyHash, then returns
        /// its running value.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(this.statusEffectInstanceHandle);
            hash.Advance(this.stackCount);
            return hash.hash;
        }

        /// <summary>
        /// Gives read-only access to the two values; changes go through SetStatusEffectHandle and
        /// SetStackCount on the class.
        /// </summary>
        public interface IReadonly
        {
            Handle<StatusEffect> StatusEffectInstanceHandle { get; }
            int StackCount { get; }
        }

        public void SetStatusEffectHandle(Handle<StatusEffect> setStatusEffectHandle)
        {
            statusEffectInstanceHandle = setStatusEffectHandle;
        }
        
        public void SetStackCount(int setStackCount)
        {
            stackCount = setStackCount;
        }

        public override string ToString()
        {
            return $"{nameof(AbilityInUseStatusEffectState)}-{nameof(statusEffectInstanceHandle)}:{statusEffectInstanceHandle}-{nameof(stackCount)}:{stackCount}";
        }
        
        public struct FbAbilityInUseStatusEffectState : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbAbilityInUseStatusEffectState GetRootAsFbAbilityInUseStatusEffectState(ByteBuffer _bb) { return GetRootAsFbAbilityInUseStatusEffectState(_bb, new FbAbilityInUseStatusEffectState()); }
            /// <summary>
            /// The buffer starts with a 32-bit offset to the root table, so that offset plus the
            /// current position gives the table's location.
            /// </summary>
            public static FbAbilityInUseStatusEffectState GetRootAsFbAbilityInUseStatusEffectState(ByteBuffer _bb, FbAbilityInUseStatusEffectState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbAbilityInUseStatusEffectState __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Slot 4 is field 0; if the buffer has no handle, the property returns null instead of
            /// an empty struct.
            /// </summary>
            public FbHandleStatusEffect? StatusEffectInstanceHandle { get { int o = __p.__offset(4); return o != 0 ? (FbHandleStatusEffect?)(new FbHandleStatusEffect()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// Slot 6 is field 1; a missing value reads as 0, and a stack count of 0 is normally
            /// left out when written, so the two cases look the same.
            /// </summary>
            public int StackCount { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public static Offset<FbAbilityInUseStatusEffectState> CreateFbAbilityInUseStatusEffectState(FlatBufferBuilder builder,
               IFlatBufferContext context,
               FbHandleStatusEffectT statusEffectInstanceHandle = null,
               int stackCount = 0)
            {
               // Declares two fields; the handle struct has to be written inline while this table
               // is open, so its Pack call sits inside the Add call.
               builder.StartTable(2);
               AddStackCount(builder, stackCount);
               AddStatusEffectInstanceHandle(builder, FbHandleStatusEffect.Pack(builder, statusEffectInstanceHandle, context));
                return EndFbAbilityInUseStatusEffectState(builder);
            }

            public static void StartFbAbilityInUseStatusEffectState(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddStatusEffectInstanceHandle(FlatBufferBuilder builder, Offset<FbHandleStatusEffect> statusEffectInstanceHandleOffset) { builder.AddStruct(0, statusEffectInstanceHandleOffset.Value, 0); }
            public static void AddStackCount(FlatBufferBuilder builder, int stackCount) { builder.AddInt(1, stackCount, 0); }
            public static Offset<FbAbilityInUseStatusEffectState> EndFbAbilityInUseStatusEffectState(FlatBufferBuilder builder) {
                return new Offset<FbAbilityInUseStatusEffectState>(builder.EndTable());
            }
            public AbilityInUseStatusEffectState UnPack() {
                AbilityInUseStatusEffectState _o = new AbilityInUseStatusEffectState();
                return UnPackTo(_o);
            }
            public AbilityInUseStatusEffectState UnPackTo(AbilityInUseStatusEffectState _o) {
                // The handle comes only from the buffer; a missing handle does not fall back to
                // the Invalid default from the field initializer.
                _o.statusEffectInstanceHandle = (Handle<StatusEffect>)(StatusEffectInstanceHandle.HasValue ? StatusEffectInstanceHandle.Value.UnPack() : null);
                _o.stackCount = this.StackCount;
                return _o;
            }
            public static Offset<FbAbilityInUseStatusEffectState> Pack(FlatBufferBuilder builder, AbilityInUseStatusEffectState _o, IFlatBufferContext context) {
                // A null state writes nothing and returns a zero offset, which callers can treat
                // as "no table".
                if (_o == null) return default(Offset<FbAbilityInUseStatusEffectState>);
                return CreateFbAbilityInUseStatusEffectState(
                  builder,
                  context,
                  (FbHandleStatusEffectT)_o.statusEffectInstanceHandle,
                  _o.stackCount);
            }
        }
    }
}
