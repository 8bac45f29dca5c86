/*
 * Holds one player's entity handle and hit points, and converts between that object and a
 * FlatBuffers table. The nested struct reads fields lazily from a ByteBuffer. UnPack or UnPackTo
 * copy those fields into a PlayerHpState, and Pack writes one back through a FlatBufferBuilder.
 * CopyTo duplicates a state into an existing instance and GetVerifyHash folds it into a running
 * hash, while IReadonly exposes only the getters.
 */
using System;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class PlayerHpState : ICopyTo<PlayerHpState>, PlayerHpState.IReadonly, IVerifyHash
    {
        /// <summary>
        /// Starts as InvalidEntity, so an instance built with the parameterless constructor refers
        /// to no entity until it is filled.
        /// </summary>
        private EntityHandle playerHandle = EntityHandle.InvalidEntity;

        private Int32 hp;
        
        public EntityHandle UnitHandle {
            get {
                return playerHandle;
            }
        }
        
        public Int32 Hp {
            get {
                return hp;
            }
        }

		public PlayerHpState()
		{

		}

        public PlayerHpState(EntityHandle setPlayerHandle, Int32 setPlayerHp)
        {
            playerHandle = setPlayerHandle;
            hp = setPlayerHp;
        }
        
        /// <summary>
        /// Overwrites both fields of the given instance and returns it, so callers can reuse an
        /// object instead of allocating; a null argument throws NullReferenceException.
        /// </summary>
        public PlayerHpState CopyTo(PlayerHpState copyTo)
        {
            copyTo.playerHandle = playerHandle;
            copyTo.hp = hp;
            return copyTo;
        }

        /// <summary>
        /// Feeds the handle and then hp into the caller's hash and returns its current value; keep
        /// this field order fixed so that hashes of equal states match.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(playerHandle);
            hash.Advance(hp);
            return hash.hash;
        }
        
        public struct FbPlayerHpState : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbPlayerHpState GetRootAsFbPlayerHpState(ByteBuffer _bb) { return GetRootAsFbPlayerHpState(_bb, new FbPlayerHpState()); }
            public static FbPlayerHpState GetRootAsFbPlayerHpState(ByteBuffer _bb, FbPlayerHpState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbPlayerHpState __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Vtable slot 4 is the first field; when the buffer lacks it, __offset yields 0 and
            /// this returns null rather than a handle.
            /// </summary>
            public EntityHandle.FbEntityHandle? PlayerHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// An absent field reads as 0; because AddHp passes 0 as the default, an hp of 0 is
            /// normally not stored and still unpacks as 0.
            /// </summary>
            public Int32 Hp { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public static Offset<FbPlayerHpState> CreateFbPlayerHpState(FlatBufferBuilder builder, IFlatBufferContext context, EntityHandle playerHandle = default,
      Int32 hp = 0) {
                builder.StartTable(2);
                FbPlayerHpState.AddHp(builder, hp);
                // The handle is a struct, which FlatBuffers writes inline inside the table, so it
                // is packed immediately before AddStruct; building it earlier would make AddStruct
                // reject the offset.
                FbPlayerHpState.AddPlayerHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, playerHandle, context));
                return FbPlayerHpState.EndFbPlayerHpState(builder);
            }

            public static void StartFbPlayerHpState(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddPlayerHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerHandleOffset) { builder.AddStruct(0, playerHandleOffset.Value, 0); }
            public static void AddHp(FlatBufferBuilder builder, Int32 hp) { builder.AddInt(1, hp, 0); }
            public static Offset<FbPlayerHpState> EndFbPlayerHpState(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbPlayerHpState>(o);
            }
            public PlayerHpState UnPack() {
                var _o = new PlayerHpState();
                return this.UnPackTo(_o);
            }
            public PlayerHpState UnPackTo(PlayerHpState _o) {
                // A missing handle unpacks as new EntityHandle() rather than the InvalidEntity
                // value that the field starts with.
                _o.playerHandle = this.PlayerHandle.HasValue ? this.PlayerHandle.Value.UnPack() : new EntityHandle();
                _o.hp = this.Hp;
                return _o;
            }
            public static Offset<FbPlayerHpState> Pack(FlatBufferBuilder builder, PlayerHpState _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<FbPlayerHpState>);
                return CreateFbPlayerHpState(
                  builder, context,
                  _o.playerHandle,
                  _o.hp);
            }
        }
        
        public interface IReadonly : IVerifyHash {
            EntityHandle UnitHandle { get; }
            Int32 Hp { get; }
        }
    }
}
