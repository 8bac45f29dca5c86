namespace LansaLix.Ares
{
    using FlatBuffers;
    using System;
    
    public class PlayerVotingContext : ICopyTo<PlayerVotingContext>, IVerifyHash
    {
        private bool isInputLockedForChanneling;

        public EntityHandle GetOwnerEntityHandle()
        {
            return ownerEntHandle;
        }

        public string GetChannelingChunk()
        {
            return channelingChunk;
        }

        public string GetChannelingStage()
        {
            return channelingStage;
        }
        
        public string GetChannelingMutator()
        {
            return channelingMutator;
        }
        
        public string GetChannelingBook()
        {
            return channelingBook;
        }

        public EntityHandle GetChannelingCombatZone()
        {
            return channelingCombatZoneHandle;
        }

        public string GetChannelingVillain()
        {
            return channelingVillain;
        }

        public EntityHandle GetChannelingGenericInteractable()
        {
            return channelingGenericInteractable;
        }

        public EntityHandle GetChannelingNewRunInteractable()
        {
            return channelingNewRunInteractable;
        }

        public bool GetIsInputLockedForChanneling()
        {
            return isInputLockedForChanneling;
        }

        public EntityHandle GetPreviousAgreedVoteHandle()
        {
            return previousAgreedVoteHandle;
        }

        private EntityHandle ownerEntHandle = EntityHandle.InvalidEntity;
        private string channelingChunk = string.Empty;
        private string channelingStage = string.Empty;
        private string channelingMutator = string.Empty;
        private string channelingBook = string.Empty;
        private EntityHandle channelingCombatZoneHandle = EntityHandle.InvalidEntity;
        private string channelingVillain = string.Empty;
        private EntityHandle channelingGenericInteractable = EntityHandle.InvalidEntity;
        private EntityHandle channelingNewRunInteractable = EntityHandle.InvalidEntity;
        private EntityHandle previousAgreedVoteHandle = EntityHandle.InvalidEntity;

        public PlayerVotingContext()
        {
        }

        public PlayerVotingContext(EntityHandle setOwnerEntHandle)
        {
            ownerEntHandle = setOwnerEntHandle;
        }

        public void SetChannelingChunk(string setChannelingChunk)
        {
            channelingChunk = setChannelingChunk;
        }

        public void SetIsInputLockedForChanneling(bool setIsInputLockedForChanneling)
        {
            isInputLockedForChanneling = setIsInputLockedForChanneling;
        }
        
        public void SetPreviousAgreedVoteHandle(EntityHandle setPreviousAgreedVoteHandle)
        {
            previousAgreedVoteHandle = setPreviousAgreedVoteHandle;
        }

        public void ClearChannelingChunk()
        {
            channelingChunk = string.Empty;
        }

        public void SetChannelingStage(string setChannelingStage, string setChannelingMutator, string setChannelingBook)
        {
            channelingStage = setChannelingStage;
            channelingMutator = setChannelingMutator;
            channelingBook = setChannelingBook;
        }

        public void ClearChannelingStage()
        {
            channelingStage = string.Empty;
            channelingMutator = string.Empty;
            channelingBook = string.Empty;
        }

        public void SetChannelingVillain(string setChannelingVillain)
        {
            channelingVillain = setChannelingVillain;
        }

        public void ClearChannelingVillain()
        {
            channelingVillain = string.Empty;
        }

        public void SetChannelingCombatZone(EntityHandle setChannelingCombatZoneHandle)
        {
            channelingCombatZoneHandle = setChannelingCombatZoneHandle;
        }

        public void ClearChannelingCombatZone()
        {
            channelingCombatZoneHandle = EntityHandle.InvalidEntity;
        }

        public void SetChannelingGenericInteractable(EntityHandle setChannelingInteractable)
        {
            channelingGenericInteractable = setChannelingInteractable;
        }

        public void ClearChannelingGenericInteractable()
        {
            channelingGenericInteractable = EntityHandle.InvalidEntity;
        }

        public void SetChannelingNewRunInteractable(EntityHandle setInteractableHandle)
        {
            channelingNewRunInteractable = setInteractableHandle;
        }

        public void ClearChannelingNewRunInteractable()
        {
            channelingNewRunInteractable = EntityHandle.InvalidEntity;
        }

        public PlayerVotingContext CopyTo(PlayerVotingContext dest)
        {
            dest.ownerEntHandle = this.ownerEntHandle;
            dest.channelingChunk = this.channelingChunk;
            dest.channelingStage = this.channelingStage;
            dest.channelingMutator = this.channelingMutator;
            dest.channelingBook = this.channelingBook;
            dest.channelingCombatZoneHandle = this.channelingCombatZoneHandle;
            dest.channelingVillain = this.channelingVillain;
            dest.channelingGenericInteractable = this.channelingGenericInteractable;
            dest.channelingNewRunInteractable = this.channelingNewRunInteractable;
            dest.isInputLockedForChanneling = this.isInputLockedForChanneling;
            dest.previousAgreedVoteHandle = this.previousAgreedVoteHandle;
            return dest;
        }

        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(this.ownerEntHandle);
            hash.Advance(this.channelingChunk);
            hash.Advance(this.channelingStage);
            hash.Advance(this.channelingMutator);
            hash.Advance(this.channelingBook);
            hash.Advance(this.channelingCombatZoneHandle);
            hash.Advance(this.channelingVillain);
            hash.Advance(this.channelingGenericInteractable);
            hash.Advance(this.channelingNewRunInteractable);
            hash.Advance(this.isInputLockedForChanneling);
            hash.Advance(this.previousAgreedVoteHandle);
            
            return hash.hash;
        }
        
        public struct FbPlayerVotingContext : FlatBuffers.IFlatbufferObject
        {
            private FlatBuffers.Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static PlayerVotingContext.FbPlayerVotingContext GetRootAsFbPlayerVotingContext(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbPlayerVotingContext(_bb, new PlayerVotingContext.FbPlayerVotingContext()); }
            public static PlayerVotingContext.FbPlayerVotingContext GetRootAsFbPlayerVotingContext(FlatBuffers.ByteBuffer _bb, PlayerVotingContext.FbPlayerVotingContext obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public PlayerVotingContext.FbPlayerVotingContext __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

            public EntityHandle.FbEntityHandle? OwnerEntHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public string ChannelingChunk { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetChannelingChunkBytes() { return __p.__vector_as_span<byte>(6, 1); }
#else
            public ArraySegment<byte>? GetChannelingChunkBytes() { return __p.__vector_as_arraysegment(6); }
#endif
            public byte[] GetChannelingChunkArray() { return __p.__vector_as_array<byte>(6); }
            public string ChannelingStage { get { int o = __p.__offset(8); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetChannelingStageBytes() { return __p.__vector_as_span<byte>(8, 1); }
#else
            public ArraySegment<byte>? GetChannelingStageBytes() { return __p.__vector_as_arraysegment(8); }
#endif
            public byte[] GetChannelingStageArray() { return __p.__vector_as_array<byte>(8); }
            public string ChannelingMutator { get { int o = __p.__offset(10); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetChannelingMutatorBytes() { return __p.__vector_as_span<byte>(10, 1); }
#else
            public ArraySegment<byte>? GetChannelingMutatorBytes() { return __p.__vector_as_arraysegment(10); }
#endif
            public byte[] GetChannelingMutatorArray() { return __p.__vector_as_array<byte>(10); }
            public string ChannelingBook { get { int o = __p.__offset(12); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetChannelingBookBytes() { return __p.__vector_as_span<byte>(12, 1); }
#else
            public ArraySegment<byte>? GetChannelingBookBytes() { return __p.__vector_as_arraysegment(12); }
#endif
            public byte[] GetChannelingBookArray() { return __p.__vector_as_array<byte>(12); }
            public string ChannelingVillain { get { int o = __p.__offset(14); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetChannelingVillainBytes() { return __p.__vector_as_span<byte>(14, 1); }
#else
            public ArraySegment<byte>? GetChannelingVillainBytes() { return __p.__vector_as_arraysegment(14); }
#endif
            public byte[] GetChannelingVillainArray() { return __p.__vector_as_array<byte>(14); }
            public EntityHandle.FbEntityHandle? ChannelingCombatZoneHandle { get { int o = __p.__offset(16); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public EntityHandle.FbEntityHandle? ChannelingGenericInteractable { get { int o = __p.__offset(18); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public EntityHandle.FbEntityHandle? ChannelingNewRunInteractable { get { int o = __p.__offset(20); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public bool IsInputLockedForChanneling { get { int o = __p.__offset(22); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
            public EntityHandle.FbEntityHandle? PreviousAgreedVoteHandle { get { int o = __p.__offset(24); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }

            public static Offset<PlayerVotingContext.FbPlayerVotingContext> CreateFbPlayerVotingContext(FlatBufferBuilder builder, IFlatBufferContext context,
                EntityHandle ownerEntHandle = default,
                StringOffset channelingChunkOffset = default,
                StringOffset channelingStageOffset = default,
                StringOffset channelingMutatorOffset = default,
                StringOffset channelingBookOffset = default,
                StringOffset channelingVillainOffset = default,
                EntityHandle channelingCombatZoneHandle = default,
                EntityHandle channelingGenericInteractable = default,
                EntityHandle channelingNewRunInteractable = default,
                bool isInputLockedForChanneling = false,
                EntityHandle previousAgreedVoteHandle = default)
            {
                builder.StartTable(11);
                PlayerVotingContext.FbPlayerVotingContext.AddPreviousAgreedVoteHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, previousAgreedVoteHandle, context));
                PlayerVotingContext.FbPlayerVotingContext.AddChannelingNewRunInteractable(builder, EntityHandle.FbEntityHandle.Pack(builder, channelingNewRunInteractable, context));
                PlayerVotingContext.FbPlayerVotingContext.AddChannelingGenericInteractable(builder, EntityHandle.FbEntityHandle.Pack(builder, channelingGenericInteractable, context));
                PlayerVotingContext.FbPlayerVotingContext.AddChannelingCombatZoneHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, channelingCombatZoneHandle, context));
                PlayerVotingContext.FbPlayerVotingContext.AddChannelingVillain(builder, channelingVillainOffset);
                PlayerVotingContext.FbPlayerVotingContext.AddChannelingBook(builder, channelingBookOffset);
                PlayerVotingContext.FbPlayerVotingContext.AddChannelingMutator(builder, channelingMutatorOffset);
                PlayerVotingContext.FbPlayerVotingContext.AddChannelingStage(builder, channelingStageOffset);
                PlayerVotingContext.FbPlayerVotingContext.AddChannelingChunk(builder, channelingChunkOffset);
                PlayerVotingContext.FbPlayerVotingContext.AddOwnerEntHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, ownerEntHandle, context));
                PlayerVotingContext.FbPlayerVotingContext.AddIsInputLockedForChanneling(builder, isInputLockedForChanneling);
                return PlayerVotingContext.FbPlayerVotingContext.EndFbPlayerVotingContext(builder);
            }

            public static void StartFbPlayerVotingContext(FlatBufferBuilder builder) { builder.StartTable(11); }
            public static void AddOwnerEntHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> ownerEntHandleOffset) { builder.AddStruct(0, ownerEntHandleOffset.Value, 0); }
            public static void AddChannelingChunk(FlatBufferBuilder builder, StringOffset channelingChunkOffset) { builder.AddOffset(1, channelingChunkOffset.Value, 0); }
            public static void AddChannelingStage(FlatBufferBuilder builder, StringOffset channelingStageOffset) { builder.AddOffset(2, channelingStageOffset.Value, 0); }
            public static void AddChannelingMutator(FlatBufferBuilder builder, StringOffset channelingMutatorOffset) { builder.AddOffset(3, channelingMutatorOffset.Value, 0); }
            public static void AddChannelingBook(FlatBufferBuilder builder, StringOffset channelingBookOffset) { builder.AddOffset(4, channelingBookOffset.Value, 0); }
            public static void AddChannelingVillain(FlatBufferBuilder builder, StringOffset channelingVillainOffset) { builder.AddOffset(5, channelingVillainOffset.Value, 0); }
            public static void AddChannelingCombatZoneHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> channelingCombatZoneHandleOffset) { builder.AddStruct(6, channelingCombatZoneHandleOffset.Value, 0); }
            public static void AddChannelingGenericInteractable(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> channelingGenericInteractableOffset) { builder.AddStruct(7, channelingGenericInteractableOffset.Value, 0); }
            public static void AddChannelingNewRunInteractable(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> channelingNewRunInteractableOffset) { builder.AddStruct(8, channelingNewRunInteractableOffset.Value, 0); }
            public static void AddIsInputLockedForChanneling(FlatBufferBuilder builder, bool isInputLockedForChanneling) { builder.AddBool(9, isInputLockedForChanneling, false); }
            public static void AddPreviousAgreedVoteHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> previousAgreedVoteHandleOffset) { builder.AddStruct(10, previousAgreedVoteHandleOffset.Value, 0); }
            public static Offset<PlayerVotingContext.FbPlayerVotingContext> EndFbPlayerVotingContext(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<PlayerVotingContext.FbPlayerVotingContext>(o);
            }

            public PlayerVotingContext UnPack()
            {
                var _o = new PlayerVotingContext();
                this.UnPackTo(_o);
                return _o;
            }

            public PlayerVotingContext UnPackTo(PlayerVotingContext _o)
            {
                _o.ownerEntHandle = this.OwnerEntHandle != null ? this.OwnerEntHandle.Value.UnPack() : default;
                _o.channelingChunk = this.ChannelingChunk;
                _o.channelingStage = this.ChannelingStage;
                _o.channelingMutator = this.ChannelingMutator;
                _o.channelingBook = this.ChannelingBook;
                _o.channelingVillain = this.ChannelingVillain;
                _o.channelingCombatZoneHandle = this.ChannelingCombatZoneHandle != null ? this.ChannelingCombatZoneHandle.Value.UnPack() : default;
                _o.channelingGenericInteractable = this.ChannelingGenericInteractable != null ? this.ChannelingGenericInteractable.Value.UnPack() : default;
                _o.channelingNewRunInteractable = this.ChannelingNewRunInteractable != null ? this.ChannelingNewRunInteractable.Value.UnPack() : default;
                _o.isInputLockedForChanneling = this.IsInputLockedForChanneling;
                _o.previousAgreedVoteHandle = this.PreviousAgreedVoteHandle != null ? this.PreviousAgreedVoteHandle.Value.UnPack() : default;
                return _o;
            }

            public static Offset<PlayerVotingContext.FbPlayerVotingContext> Pack(FlatBufferBuilder builder, PlayerVotingContext _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<PlayerVotingContext.FbPlayerVotingContext>);
                var _channeling_chunk = _o.channelingChunk == null ? default(StringOffset) : builder.CreateString(_o.channelingChunk);
                var _channeling_stage = _o.channelingStage == null ? default(StringOffset) : builder.CreateString(_o.channelingStage);
                var _channeling_mutator = _o.channelingMutator == null ? default(StringOffset) : builder.CreateString(_o.channelingMutator);
                var _channeling_book = _o.channelingBook == null ? default(StringOffset) : builder.CreateString(_o.channelingBook);
                var _channeling_villain = _o.channelingVillain == null ? default(StringOffset) : builder.CreateString(_o.channelingVillain);
                return CreateFbPlayerVotingContext(
                    builder,
                    context,
                    _o.ownerEntHandle,
                    _channeling_chunk,
                    _channeling_stage,
                    _channeling_mutator,
                    _channeling_book,
                    _channeling_villain,
                    _o.channelingCombatZoneHandle,
                    _o.channelingGenericInteractable,
                    _o.channelingNewRunInteractable,
                    _o.isInputLockedForChanneling,
                    _o.previousAgreedVoteHandle);
            }
        }
    }
}
