using System;
using System.Collections.Generic;
using LansaLix;

namespace LansaLix.Ares
{
    public class InteractableState : IVerifyHash, ICopyTo<InteractableState>, InteractableState.IReadonly
    {
        public struct FbInteractableState : global::FlatBuffers.IFlatbufferObject
        {
            private global::FlatBuffers.Table __p;
            /// <summary> Access to the byte buffer for this flatbuffer object </summary>
            public global::FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { global::FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static InteractableState.FbInteractableState GetRootAsFbInteractableState(global::FlatBuffers.ByteBuffer _bb) { return GetRootAsFbInteractableState(_bb, new InteractableState.FbInteractableState()); }
            public static InteractableState.FbInteractableState GetRootAsFbInteractableState(global::FlatBuffers.ByteBuffer _bb, InteractableState.FbInteractableState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, global::FlatBuffers.ByteBuffer _bb) { __p = new global::FlatBuffers.Table(_i, _bb); }
            public InteractableState.FbInteractableState __assign(int _i, global::FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

            public LansaLix.Ares.EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (LansaLix.Ares.EntityHandle.FbEntityHandle?)(new LansaLix.Ares.EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public string InteractableDataGuid { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
      public Span<byte> GetInteractableDataGuidBytes() { return __p.__vector_as_span<byte>(6, 1); }
#else
            public ArraySegment<byte>? GetInteractableDataGuidBytes() { return __p.__vector_as_arraysegment(6); }
#endif
            public byte[] GetInteractableDataGuidArray() { return __p.__vector_as_array<byte>(6); }
            public string AuxDataGuid { get { int o = __p.__offset(8); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
      public Span<byte> GetAuxDataGuidBytes() { return __p.__vector_as_span<byte>(8, 1); }
#else
            public ArraySegment<byte>? GetAuxDataGuidBytes() { return __p.__vector_as_arraysegment(8); }
#endif
            public byte[] GetAuxDataGuidArray() { return __p.__vector_as_array<byte>(8); }
            public string Aux2DataGuid { get { int o = __p.__offset(10); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
      public Span<byte> GetAux2DataGuidBytes() { return __p.__vector_as_span<byte>(10, 1); }
#else
            public ArraySegment<byte>? GetAux2DataGuidBytes() { return __p.__vector_as_arraysegment(10); }
#endif
            public byte[] GetAux2DataGuidArray() { return __p.__vector_as_array<byte>(10); }
            public byte CurrencyType { get { int o = __p.__offset(12); return o != 0 ? (byte)__p.bb.Get(o + __p.bb_pos) : (byte)0; } }
            public LansaLix.Ares.InteractionStateHandle.FbInteractionStateHandle? SharedInteractionStateHandle { get { int o = __p.__offset(14); return o != 0 ? (LansaLix.Ares.InteractionStateHandle.FbInteractionStateHandle?)(new LansaLix.Ares.InteractionStateHandle.FbInteractionStateHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public LansaLix.Ares.EntityHandle.FbEntityHandle? UsedByUnitHandles(int j) { int o = __p.__offset(16); return o != 0 ? (LansaLix.Ares.EntityHandle.FbEntityHandle?)(new LansaLix.Ares.EntityHandle.FbEntityHandle()).__assign(__p.__vector(o) + j * 4, __p.bb) : null; }
            public int UsedByUnitHandlesLength { get { int o = __p.__offset(16); return o != 0 ? __p.__vector_len(o) : 0; } }
            public LansaLix.Ares.InteractablePerPlayerUnitState.FbInteractablePerPlayerUnitState? PerPlayerUnitState(int j) { int o = __p.__offset(18); return o != 0 ? (LansaLix.Ares.InteractablePerPlayerUnitState.FbInteractablePerPlayerUnitState?)(new LansaLix.Ares.InteractablePerPlayerUnitState.FbInteractablePerPlayerUnitState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int PerPlayerUnitStateLength { get { int o = __p.__offset(18); return o != 0 ? __p.__vector_len(o) : 0; } }
            public LansaLix.Ares.EntityHandle.FbEntityHandle? EntityHandleLinkedTo { get { int o = __p.__offset(20); return o != 0 ? (LansaLix.Ares.EntityHandle.FbEntityHandle?)(new LansaLix.Ares.EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public int ChunkLocalIdentifier { get { int o = __p.__offset(22); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }

            public static global::FlatBuffers.Offset<InteractableState.FbInteractableState> CreateFbInteractableState(global::FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context,
                LansaLix.Ares.EntityHandle entityHandle = default(LansaLix.Ares.EntityHandle),
                global::FlatBuffers.StringOffset interactableDataGuidOffset = default(global::FlatBuffers.StringOffset),
                global::FlatBuffers.StringOffset auxDataGuidOffset = default(global::FlatBuffers.StringOffset),
                global::FlatBuffers.StringOffset aux2DataGuidOffset = default(global::FlatBuffers.StringOffset),
                byte currencyType = 0,
                LansaLix.Ares.InteractionStateHandle sharedInteractionStateHandle = default(LansaLix.Ares.InteractionStateHandle),
                global::FlatBuffers.VectorOffset usedByUnitHandlesOffset = default(global::FlatBuffers.VectorOffset),
                global::FlatBuffers.VectorOffset perPlayerUnitStateOffset = default(global::FlatBuffers.VectorOffset),
                LansaLix.Ares.EntityHandle entityHandleLinkedTo = default(LansaLix.Ares.EntityHandle),
                int chunkLocalIdentifier = 0)
            {
                builder.StartTable(10);
                InteractableState.FbInteractableState.AddChunkLocalIdentifier(builder, chunkLocalIdentifier);
                InteractableState.FbInteractableState.AddEntityHandleLinkedTo(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandleLinkedTo, context));
                InteractableState.FbInteractableState.AddPerPlayerUnitState(builder, perPlayerUnitStateOffset);
                InteractableState.FbInteractableState.AddUsedByUnitHandles(builder, usedByUnitHandlesOffset);
                InteractableState.FbInteractableState.AddSharedInteractionStateHandle(builder, LansaLix.Ares.InteractionStateHandle.FbInteractionStateHandle.Pack(builder, sharedInteractionStateHandle, context));
                InteractableState.FbInteractableState.AddAux2DataGuid(builder, aux2DataGuidOffset);
                InteractableState.FbInteractableState.AddAuxDataGuid(builder, auxDataGuidOffset);
                InteractableState.FbInteractableState.AddInteractableDataGuid(builder, interactableDataGuidOffset);
                InteractableState.FbInteractableState.AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
                InteractableState.FbInteractableState.AddCurrencyType(builder, currencyType);
                return InteractableState.FbInteractableState.EndFbInteractableState(builder);
            }

            public static void StartFbInteractableState(global::FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(10); }
            public static void AddEntityHandle(global::FlatBuffers.FlatBufferBuilder builder, global::FlatBuffers.Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            public static void AddInteractableDataGuid(global::FlatBuffers.FlatBufferBuilder builder, global::FlatBuffers.StringOffset interactableDataGuidOffset) { builder.AddOffset(1, interactableDataGuidOffset.Value, 0); }
            public static void AddAuxDataGuid(global::FlatBuffers.FlatBufferBuilder builder, global::FlatBuffers.StringOffset auxDataGuidOffset) { builder.AddOffset(2, auxDataGuidOffset.Value, 0); }
            public static void AddAux2DataGuid(global::FlatBuffers.FlatBufferBuilder builder, global::FlatBuffers.StringOffset aux2DataGuidOffset) { builder.AddOffset(3, aux2DataGuidOffset.Value, 0); }
            public static void AddCurrencyType(global::FlatBuffers.FlatBufferBuilder builder, byte currencyType) { builder.AddByte(4, currencyType, 0); }
            public static void AddSharedInteractionStateHandle(global::FlatBuffers.FlatBufferBuilder builder, global::FlatBuffers.Offset<LansaLix.Ares.InteractionStateHandle.FbInteractionStateHandle> sharedInteractionStateHandleOffset) { builder.AddStruct(5, sharedInteractionStateHandleOffset.Value, 0); }
            public static void AddUsedByUnitHandles(global::FlatBuffers.FlatBufferBuilder builder, global::FlatBuffers.VectorOffset usedByUnitHandlesOffset) { builder.AddOffset(6, usedByUnitHandlesOffset.Value, 0); }
            public static void StartUsedByUnitHandlesVector(global::FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddPerPlayerUnitState(global::FlatBuffers.FlatBufferBuilder builder, global::FlatBuffers.VectorOffset perPlayerUnitStateOffset) { builder.AddOffset(7, perPlayerUnitStateOffset.Value, 0); }
            public static global::FlatBuffers.VectorOffset CreatePerPlayerUnitStateVector(global::FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, global::FlatBuffers.Offset<LansaLix.Ares.InteractablePerPlayerUnitState.FbInteractablePerPlayerUnitState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static global::FlatBuffers.VectorOffset CreatePerPlayerUnitStateVectorBlock(global::FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, global::FlatBuffers.Offset<LansaLix.Ares.InteractablePerPlayerUnitState.FbInteractablePerPlayerUnitState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartPerPlayerUnitStateVector(global::FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddEntityHandleLinkedTo(global::FlatBuffers.FlatBufferBuilder builder, global::FlatBuffers.Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> entityHandleLinkedToOffset) { builder.AddStruct(8, entityHandleLinkedToOffset.Value, 0); }
            public static void AddChunkLocalIdentifier(global::FlatBuffers.FlatBufferBuilder builder, int chunkLocalIdentifier) { builder.AddInt(9, chunkLocalIdentifier, 0); }

            public static global::FlatBuffers.Offset<FbInteractableState> EndFbInteractableState(global::FlatBuffers.FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new global::FlatBuffers.Offset<FbInteractableState>(o);
            }

            public InteractableState UnPack()
            {
                var _o = new InteractableState();
                this.UnPackTo(_o);
                return _o;
            }

            public InteractableState UnPackTo(InteractableState _o)
            {
                _o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : new LansaLix.Ares.EntityHandle();
                _o.interactableDataGuid = this.InteractableDataGuid;
                _o.auxDataGuid = this.AuxDataGuid;
                _o.aux2DataGuid = this.Aux2DataGuid;
                _o.currencyType = (LansaLix.Ares.CurrencyType)this.CurrencyType;
                _o.sharedInteractionStateHandle = this.SharedInteractionStateHandle.HasValue ? this.SharedInteractionStateHandle.Value.UnPack() : new LansaLix.Ares.InteractionStateHandle();
                _o.usedByUnitHandles = new List<LansaLix.Ares.EntityHandle>();
                for (var _j = 0; _j < this.UsedByUnitHandlesLength; ++_j) { _o.usedByUnitHandles.Add(this.UsedByUnitHandles(_j).HasValue ? this.UsedByUnitHandles(_j).Value.UnPack() : new LansaLix.Ares.EntityHandle()); }
                _o.perPlayerUnitState = new List<LansaLix.Ares.InteractablePerPlayerUnitState>();
                for (var _j = 0; _j < this.PerPlayerUnitStateLength; ++_j) { _o.perPlayerUnitState.Add(this.PerPlayerUnitState(_j).HasValue ? this.PerPlayerUnitState(_j).Value.UnPack() : null); }
                _o.entityHandleLinkedTo = this.EntityHandleLinkedTo.HasValue ? this.EntityHandleLinkedTo.Value.UnPack() : new LansaLix.Ares.EntityHandle();
                _o.chunkLocalIdentifier = this.ChunkLocalIdentifier;
                return _o;
            }

            public static global::FlatBuffers.Offset<InteractableState.FbInteractableState> Pack(global::FlatBuffers.FlatBufferBuilder builder, InteractableState _o, IFlatBufferContext context)
            {
                if (_o == null) return default(global::FlatBuffers.Offset<InteractableState.FbInteractableState>);
                var _interactableDataGuid = _o.interactableDataGuid == null ? default(global::FlatBuffers.StringOffset) : builder.CreateString(_o.interactableDataGuid);
                var _auxDataGuid = _o.auxDataGuid == null ? default(global::FlatBuffers.StringOffset) : builder.CreateString(_o.auxDataGuid);
                var _aux2DataGuid = _o.aux2DataGuid == null ? default(global::FlatBuffers.StringOffset) : builder.CreateString(_o.aux2DataGuid);
                var _usedByUnitHandles = default(global::FlatBuffers.VectorOffset);
                if (_o.usedByUnitHandles != null)
                {
                    InteractableState.FbInteractableState.StartUsedByUnitHandlesVector(builder, _o.usedByUnitHandles.Count);
                    for (var _j = _o.usedByUnitHandles.Count - 1; _j >= 0; --_j) LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, _o.usedByUnitHandles[_j], context);
                    _usedByUnitHandles = builder.EndVector();
                }
                var _perPlayerUnitState = default(global::FlatBuffers.VectorOffset);
                if (_o.perPlayerUnitState != null)
                {
                    var __perPlayerUnitState = new global::FlatBuffers.Offset<LansaLix.Ares.InteractablePerPlayerUnitState.FbInteractablePerPlayerUnitState>[_o.perPlayerUnitState.Count];
                    for (var _j = 0; _j < __perPlayerUnitState.Length; ++_j) { __perPlayerUnitState[_j] = LansaLix.Ares.InteractablePerPlayerUnitState.FbInteractablePerPlayerUnitState.Pack(builder, _o.perPlayerUnitState[_j], context); }
                    _perPlayerUnitState = InteractableState.FbInteractableState.CreatePerPlayerUnitStateVector(builder, context, __perPlayerUnitState);
                }
                return InteractableState.FbInteractableState.CreateFbInteractableState(
                  builder, context,
                  _o.entityHandle,
                  _interactableDataGuid,
                  _auxDataGuid,
                  _aux2DataGuid,
                  (byte)_o.currencyType,
                  _o.sharedInteractionStateHandle,
                  _usedByUnitHandles,
                  _perPlayerUnitState,
                  _o.entityHandleLinkedTo,
                  _o.chunkLocalIdentifier);
            }
        }

        public interface IReadonly
        {
            LansaLix.Ares.EntityHandle GetEntHandle();
            LansaLix.Ares.EntityHandle GetEntHandleLinkedTo();
            string GetInteractableDataGuid();
            string GetAuxDataGuid();
            string GetAux2DataGuid();
            CurrencyType GetCurrencyType();
            LansaLix.Ares.InteractionStateHandle GetSharedInteractionStateHandle();

            [Obsolete]
            IReadOnlyList<LansaLix.Ares.EntityHandle> GetUsedByUnitHandles();
            IReadOnlyList<LansaLix.Ares.InteractablePerPlayerUnitState> GetPerPlayerUnitState();
        }
        public CurrencyType currencyType;
        public int chunkLocalIdentifier;

        #region State

        public string interactableDataGuid = string.Empty;
        public string auxDataGuid = string.Empty;
        public string aux2DataGuid = string.Empty;
        public LansaLix.Ares.EntityHandle entityHandle = LansaLix.Ares.EntityHandle.InvalidEntity;
        public LansaLix.Ares.InteractionStateHandle sharedInteractionStateHandle = LansaLix.Ares.InteractionStateHandle.StateHandleInvalid;
        public List<LansaLix.Ares.EntityHandle> usedByUnitHandles = new List<LansaLix.Ares.EntityHandle>();
        public List<LansaLix.Ares.InteractablePerPlayerUnitState> perPlayerUnitState = new List<LansaLix.Ares.InteractablePerPlayerUnitState>();
        public LansaLix.Ares.EntityHandle entityHandleLinkedTo = LansaLix.Ares.EntityHandle.InvalidEntity;

        #endregion

        public InteractableState() { }

        public InteractableState(EntityHandle setEntHandle)
        {
            entityHandle = setEntHandle;
        }

        public EntityHandle GetEntHandle()
        {
            return entityHandle;
        }

        public string GetInteractableDataGuid()
        {
            return interactableDataGuid;
        }

        public string GetAuxDataGuid()
        {
            return auxDataGuid;
        }

        public string GetAux2DataGuid()
        {
            return aux2DataGuid;
        }

        public CurrencyType GetCurrencyType()
        {
            return currencyType;
        }

        public InteractionStateHandle GetSharedInteractionStateHandle()
        {
            return sharedInteractionStateHandle;
        }

        [Obsolete]
        public IReadOnlyList<EntityHandle> GetUsedByUnitHandles()
        {
            return usedByUnitHandles;
        }

        public IReadOnlyList<InteractablePerPlayerUnitState> GetPerPlayerUnitState()
        {
            return perPlayerUnitState;
        }

        public EntityHandle GetEntHandleLinkedTo()
        {
            return entityHandleLinkedTo;
        }

        public InteractableState CopyTo(InteractableState copyTo)
        {
            copyTo.entityHandle = entityHandle;
            copyTo.interactableDataGuid = interactableDataGuid;
            copyTo.auxDataGuid = auxDataGuid;
            copyTo.aux2DataGuid = aux2DataGuid;
            copyTo.currencyType = currencyType;
            copyTo.sharedInteractionStateHandle = sharedInteractionStateHandle;
            usedByUnitHandles.ShallowCopyTo(copyTo.usedByUnitHandles);
            perPlayerUnitState.CopyTo(copyTo.perPlayerUnitState);
            copyTo.entityHandleLinkedTo = entityHandleLinkedTo;
            copyTo.chunkLocalIdentifier = chunkLocalIdentifier;
            return copyTo;
        }

        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(entityHandle);
            hash.Advance(interactableDataGuid);
            hash.Advance(auxDataGuid);
            hash.Advance(aux2DataGuid);
            hash.Advance((int)(byte)currencyType);
            hash.Advance((int)sharedInteractionStateHandle);
            hash.AdvanceStructList(usedByUnitHandles);
            hash.AdvanceList(perPlayerUnitState);
            hash.Advance(entityHandleLinkedTo);
            hash.Advance(chunkLocalIdentifier);
            return hash.hash;
        }
    }

    public class InteractablePerPlayerUnitState : IVerifyHash, ICopyTo<InteractablePerPlayerUnitState>, InteractablePerPlayerUnitState.IReadonly
    {
        public struct FbInteractablePerPlayerUnitState : global::FlatBuffers.IFlatbufferObject
        {
            private global::FlatBuffers.Table __p;
            /// <summary> Access to the byte buffer for this flatbuffer object </summary>
            public global::FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { global::FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static InteractablePerPlayerUnitState.FbInteractablePerPlayerUnitState GetRootAsFbInteractablePerPlayerUnitState(global::FlatBuffers.ByteBuffer _bb) { return GetRootAsFbInteractablePerPlayerUnitState(_bb, new InteractablePerPlayerUnitState.FbInteractablePerPlayerUnitState()); }
            public static InteractablePerPlayerUnitState.FbInteractablePerPlayerUnitState GetRootAsFbInteractablePerPlayerUnitState(global::FlatBuffers.ByteBuffer _bb, InteractablePerPlayerUnitState.FbInteractablePerPlayerUnitState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, global::FlatBuffers.ByteBuffer _bb) { __p = new global::FlatBuffers.Table(_i, _bb); }
            public InteractablePerPlayerUnitState.FbInteractablePerPlayerUnitState __assign(int _i, global::FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

            public LansaLix.Ares.EntityHandle.FbEntityHandle? PlayerUnitHandle { get { int o = __p.__offset(4); return o != 0 ? (LansaLix.Ares.EntityHandle.FbEntityHandle?)(new LansaLix.Ares.EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public LansaLix.Ares.InteractionStateHandle.FbInteractionStateHandle? InteractionStateHandle { get { int o = __p.__offset(6); return o != 0 ? (LansaLix.Ares.InteractionStateHandle.FbInteractionStateHandle?)(new LansaLix.Ares.InteractionStateHandle.FbInteractionStateHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public int ChanceModifier { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }

            public static global::FlatBuffers.Offset<InteractablePerPlayerUnitState.FbInteractablePerPlayerUnitState> CreateFbInteractablePerPlayerUnitState(global::FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context,
                LansaLix.Ares.EntityHandle playerUnitHandle = default(LansaLix.Ares.EntityHandle),
                LansaLix.Ares.InteractionStateHandle interactionStateHandle = default(LansaLix.Ares.InteractionStateHandle),
                int chanceModifier = 0)
            {
                builder.StartTable(3);
                InteractablePerPlayerUnitState.FbInteractablePerPlayerUnitState.AddChanceModifier(builder, chanceModifier);
                InteractablePerPlayerUnitState.FbInteractablePerPlayerUnitState.AddInteractionStateHandle(builder, LansaLix.Ares.InteractionStateHandle.FbInteractionStateHandle.Pack(builder, interactionStateHandle, context));
                InteractablePerPlayerUnitState.FbInteractablePerPlayerUnitState.AddPlayerUnitHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, playerUnitHandle, context));
                return InteractablePerPlayerUnitState.FbInteractablePerPlayerUnitState.EndFbInteractablePerPlayerUnitState(builder);
            }

            public static void StartFbInteractablePerPlayerUnitState(global::FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(3); }
            public static void AddPlayerUnitHandle(global::FlatBuffers.FlatBufferBuilder builder, global::FlatBuffers.Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> playerUnitHandleOffset) { builder.AddStruct(0, playerUnitHandleOffset.Value, 0); }
            public static void AddInteractionStateHandle(global::FlatBuffers.FlatBufferBuilder builder, global::FlatBuffers.Offset<LansaLix.Ares.InteractionStateHandle.FbInteractionStateHandle> interactionStateHandleOffset) { builder.AddStruct(1, interactionStateHandleOffset.Value, 0); }
            public static void AddChanceModifier(global::FlatBuffers.FlatBufferBuilder builder, int chanceModifier) { builder.AddInt(2, chanceModifier, 0); }
            public static global::FlatBuffers.Offset<InteractablePerPlayerUnitState.FbInteractablePerPlayerUnitState> EndFbInteractablePerPlayerUnitState(global::FlatBuffers.FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new global::FlatBuffers.Offset<InteractablePerPlayerUnitState.FbInteractablePerPlayerUnitState>(o);
            }

            public InteractablePerPlayerUnitState UnPack()
            {
                var _o = new InteractablePerPlayerUnitState();
                this.UnPackTo(_o);
                return _o;
            }
            public InteractablePerPlayerUnitState UnPackTo(InteractablePerPlayerUnitState _o)
            {
                _o.playerUnitHandle = PlayerUnitHandle.HasValue ? PlayerUnitHandle.Value.UnPack() : new LansaLix.Ares.EntityHandle();
                _o.interactionStateHandle = this.InteractionStateHandle.HasValue ? this.InteractionStateHandle.Value.UnPack() : new LansaLix.Ares.InteractionStateHandle();
                _o.chanceModifier = this.ChanceModifier;
                return _o;
            }

            public static global::FlatBuffers.Offset<InteractablePerPlayerUnitState.FbInteractablePerPlayerUnitState> Pack(global::FlatBuffers.FlatBufferBuilder builder, InteractablePerPlayerUnitState _o, IFlatBufferContext context)
            {
                if (_o == null) return default(global::FlatBuffers.Offset<InteractablePerPlayerUnitState.FbInteractablePerPlayerUnitState>);
                return InteractablePerPlayerUnitState.FbInteractablePerPlayerUnitState.CreateFbInteractablePerPlayerUnitState(
                  builder, context,
                  _o.playerUnitHandle,
                  _o.interactionStateHandle,
                  _o.chanceModifier);
            }
        }

        public interface IReadonly
        {
            LansaLix.Ares.EntityHandle PlayerUnitHandle { get; }
            LansaLix.Ares.InteractionStateHandle InteractionStateHandle { get; }
        }

        #region State

        private LansaLix.Ares.EntityHandle playerUnitHandle = LansaLix.Ares.EntityHandle.InvalidEntity;
        private LansaLix.Ares.InteractionStateHandle interactionStateHandle = LansaLix.Ares.InteractionStateHandle.StateHandleInvalid;
        int chanceModifier;
        #endregion

        #region Property Access

        public LansaLix.Ares.EntityHandle PlayerUnitHandle { get { return playerUnitHandle; } }
        public LansaLix.Ares.InteractionStateHandle InteractionStateHandle { get { return interactionStateHandle; } }
        public int ChanceModifier { get { return chanceModifier; } }

        public static InteractablePerPlayerUnitState Create(LansaLix.Ares.EntityHandle playerUnitHandle, LansaLix.Ares.InteractionStateHandle interactionStateHandle)
        {
            return new InteractablePerPlayerUnitState
            {
                playerUnitHandle = playerUnitHandle,
                interactionStateHandle = interactionStateHandle,
            };
        }

        public void SetInteractionStateHandle(LansaLix.Ares.InteractionStateHandle interactionStateHandle)
        {
            this.interactionStateHandle = interactionStateHandle;
        }

        public void SetChanceModifier(int chanceModifier)
        {
            this.chanceModifier = chanceModifier;
        }

        public InteractablePerPlayerUnitState CopyTo(InteractablePerPlayerUnitState copyTo)
        {
            copyTo.playerUnitHandle = playerUnitHandle;
            copyTo.interactionStateHandle = interactionStateHandle;
            copyTo.chanceModifier = chanceModifier;
            return copyTo;
        }

        #endregion

        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(playerUnitHandle);
            hash.Advance((int)interactionStateHandle);
            hash.Advance(chanceModifier);
            return hash.hash;
        }
    }
}
