/*
 * Holds one entity's AI intent, with two optional slots, a regular intent and a direct-attack
 * intent, and serializes it to and from FlatBuffers. Each slot has three parts: a nested state
 * object, a state-transition name and a presence flag. The Set and Clear methods change the flag,
 * and the TryGet methods read it. CopyTo and GetVerifyHash cover every field, so instances can be
 * copied and compared by hash. The nested FbAIActionIntentState struct writes the table with Pack
 * and reads it back with UnPack, using seven field slots.
 */
using System;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class AIActionIntentState : IVerifyHash, ICopyTo<AIActionIntentState>, AIActionIntentState.IReadonly
    {
        public EntityHandle EntityHandle => entityHandle;
        /// <summary>
        /// Starts as InvalidEntity; the parameterless constructor keeps that value until UnPackTo
        /// or CopyTo overwrites it.
        /// </summary>
        private EntityHandle entityHandle = EntityHandle.InvalidEntity;
        [WsNullOk] private AIActionRegularIntentState regularIntentState = default;
        private string regularIntentAIStateTransition = string.Empty;
        /// <summary>
        /// Presence flag for the regular slot; TryGetRegularIntentState looks only at this, not at
        /// whether regularIntentState is null.
        /// </summary>
        private bool hasRegularIntentState = false;
        [WsNullOk] private AIActionDirectAttackIntentState directAttackIntentState = default;
        private string directAttackIntentAIStateTransition = string.Empty;
        private bool hasDirectAttackIntentState = false;

        public AIActionIntentState()
        {
        }

        public AIActionIntentState(EntityHandle entityHandle)
        {
            this.entityHandle = entityHandle;
        }


        /// <summary>
        /// Copies into an existing instance rather than allocating, reusing copyTo's nested state
        /// objects through SafeCopyTo; returns copyTo so calls can be chained. Strings are shared
        /// by reference, which is harmless because they are immutable.
        /// </summary>
        public AIActionIntentState CopyTo(AIActionIntentState copyTo)
        {
            copyTo.entityHandle = entityHandle;
            copyTo.regularIntentState = CoreUtilShared.SafeCopyTo(regularIntentState, copyTo.regularIntentState);
            copyTo.regularIntentAIStateTransition = regularIntentAIStateTransition;
            copyTo.hasRegularIntentState = hasRegularIntentState;
            copyTo.directAttackIntentState = CoreUtilShared.SafeCopyTo(directAttackIntentState, copyTo.directAttackIntentState);
            copyTo.directAttackIntentAIStateTransition = directAttackIntentAIStateTransition;
            copyTo.hasDirectAttackIntentState = hasDirectAttackIntentState;
            return copyTo;
        }

        /// <summary>
        /// Feeds every field into the supplied hash in a fixed order, with booleans turned into 1
        /// or 0, then returns the accumulated value. Two instances whose fields all match give the
        /// same input sequence.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(entityHandle);
            hash.Advance(regularIntentState);
            hash.Advance(regularIntentAIStateTransition);
            hash.Advance(hasRegularIntentState ? 1 : 0);
            hash.Advance(directAttackIntentState);
            hash.Advance(directAttackIntentAIStateTransition);
            hash.Advance(hasDirectAttackIntentState ? 1 : 0);
            return hash.hash;
        }

        /// <summary>
        /// Marks the slot present but leaves the transition name as it was; set it separately with
        /// SetRegularIntentAIStateTransition.
        /// </summary>
        public void SetRegularIntentState(AIActionRegularIntentState value)
        {
            this.regularIntentState = value;
            this.hasRegularIntentState = true;
        }


        /// <summary>
        /// Does not touch the presence flag, so a transition set without a state is not reported by
        /// TryGetRegularIntentState.
        /// </summary>
        public void SetRegularIntentAIStateTransition(string transitionToStateName)
        {
            regularIntentAIStateTransition = transitionToStateName;
        }


        /// <summary>
        /// Outputs are reset to default first, so callers get null for both on a false return. On a
        /// true return, the transition is the empty string if none was ever set.
        /// </summary>
        public bool TryGetRegularIntentState(out AIActionRegularIntentState result, out string transitionToStateName)
        {
            bool ret = false;
            result = default;
            transitionToStateName = default;
            if (hasRegularIntentState)
            {

                result = regularIntentState;
                transitionToStateName = regularIntentAIStateTransition;
                ret = true;

            }
            return ret;
        }


        /// <summary>
        /// Resets all three parts of the slot, so a later SetRegularIntentState does not pick up
        /// the old transition name.
        /// </summary>
        public void ClearRegularIntentState()
        {
            regularIntentState = default;
            regularIntentAIStateTransition = String.Empty;
            hasRegularIntentState = false;
        }


        public void SetDirectAttackIntentState(AIActionDirectAttackIntentState value)
        {
            this.directAttackIntentState = value;
            this.hasDirectAttackIntentState = true;
        }


        /// <summary>
        /// Like the regular slot, this leaves hasDirectAttackIntentState unchanged.
        /// </summary>
        public void SetDirectAttackIntentAIStateTransition(string transitionToStateName)
        {
            directAttackIntentAIStateTransition = transitionToStateName;
        }


        public bool TryGetDirectAttackIntentState(out AIActionDirectAttackIntentState result, out string transitionToStateName)
        {
            bool ret = false;
            result = default;
            transitionToStateName = default;
            if (hasDirectAttackIntentState)
            {

                result = directAttackIntentState;
                transitionToStateName = directAttackIntentAIStateTransition;
                ret = true;

            }
            return ret;
        }


        /// <summary>
        /// Resets state, transition and flag together, mirroring ClearRegularIntentState.
        /// </summary>
        public void ClearDirectAttackIntentState()
        {
            directAttackIntentState = default;
            directAttackIntentAIStateTransition = String.Empty;
            hasDirectAttackIntentState = false;
        }


        /// <summary>
        /// Read-only view over a serialized table in a ByteBuffer; each getter reads straight from
        /// the buffer, and nothing is cached.
        /// </summary>
        public struct FbAIActionIntentState : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer => __p.bb;

            /// <summary>
            /// Calls a FlatBuffers runtime constant method, so building against a runtime without
            /// that method fails at compile time.
            /// </summary>
            public static void ValidateVersion()
            {
                FlatBufferConstants.FLATBUFFERS_1_12_0();
            }


            public static FbAIActionIntentState GetRootAsFbAIActionIntentState(ByteBuffer _bb)
            {
                return GetRootAsFbAIActionIntentState(_bb, default);
            }


            /// <summary>
            /// Reads the 32-bit root offset stored at the buffer's current Position and adds
            /// Position to find the table. For example, Position 0 holding 12 puts the table at
            /// byte 12.
            /// </summary>
            public static FbAIActionIntentState GetRootAsFbAIActionIntentState(ByteBuffer _bb, FbAIActionIntentState obj)
            {
                return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
            }


            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }


            public FbAIActionIntentState __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }


            /// <summary>
            /// Field slot 0 is a struct stored inline, so it is read at o + bb_pos without
            /// __indirect. An absent field gives null.
            /// </summary>
            public EntityHandle.FbEntityHandle? EntityHandle
            {
                get
                {
                    // The vtable slot for field index n is 4 + 2n; here n is 0. A result of 0
                    // means the field was not written.
                    int o = __p.__offset(4);
                    return o != 0 ? (EntityHandle.FbEntityHandle?)new EntityHandle.FbEntityHandle().__assign(o + __p.bb_pos, __p.bb) : null;
                }
            }


            /// <summary>
            /// Field index 1 (vtable slot 6) is a nested table, so the stored offset is followed
            /// with __indirect.
            /// </summary>
            public AIActionRegularIntentState.FbAIActionRegularIntentState? RegularIntentState
            {
                get
                {
                    int o = __p.__offset(6);
                    return o != 0 ? (AIActionRegularIntentState.FbAIActionRegularIntentState?)new AIActionRegularIntentState.FbAIActionRegularIntentState().__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
                }
            }


            /// <summary>
            /// Returns null, not the empty string, when the field is absent.
            /// </summary>
            public string RegularIntentAIStateTransition
            {
                get
                {
                    int o = __p.__offset(8);
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }


            /// <summary>
            /// The raw UTF-8 bytes of the same field, for reading without building a string.
            /// </summary>
            public ArraySegment<byte>? GetRegularIntentAIStateTransitionBytes()
            {
                return __p.__vector_as_arraysegment(8);
            }


            public byte[] GetRegularIntentAIStateTransitionArray()
            {
                return __p.__vector_as_array<byte>(8);
            }


            /// <summary>
            /// Field index 3: 4 + 2×3 = 10. A missing field reads as false, which matches the false
            /// default given to AddBool.
            /// </summary>
            public bool HasRegularIntentState
            {
                get
                {
                    int o = __p.__offset(10);
                    return o != 0 && 0 != __p.bb.Get(o + __p.bb_pos);
                }
            }


            /// <summary>
            /// Field index 4 (vtable slot 12), read like RegularIntentState.
            /// </summary>
            public AIActionDirectAttackIntentState.FbAIActionDirectAttackIntentState? DirectAttackIntentState
            {
                get
                {
                    int o = __p.__offset(12);
                    return o != 0 ? (AIActionDirectAttackIntentState.FbAIActionDirectAttackIntentState?)new AIActionDirectAttackIntentState.FbAIActionDirectAttackIntentState().__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
                }
            }


            public string DirectAttackIntentAIStateTransition
            {
                get
                {
                    int o = __p.__offset(14);
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }


            public ArraySegment<byte>? GetDirectAttackIntentAIStateTransitionBytes()
            {
                return __p.__vector_as_arraysegment(14);
            }


            public byte[] GetDirectAttackIntentAIStateTransitionArray()
            {
                return __p.__vector_as_array<byte>(14);
            }


            /// <summary>
            /// Field index 6 (vtable slot 16); absent means false.
            /// </summary>
            public bool HasDirectAttackIntentState
            {
                get
                {
                    int o = __p.__offset(16);
                    return o != 0 && 0 != __p.bb.Get(o + __p.bb_pos);
                }
            }


            /// <summary>
            /// Builds the whole table in one call. Strings and nested tables must already be in the
            /// builder, because FlatBuffers does not allow creating them while a table is open;
            /// Pack does this first.
            /// </summary>
            public static Offset<FbAIActionIntentState> CreateFbAIActionIntentState(FlatBufferBuilder builder,
                IFlatBufferContext context,
                EntityHandle entityHandle = default,
                Offset<AIActionRegularIntentState.FbAIActionRegularIntentState> regularIntentStateOffset = default,
                StringOffset regularIntentAIStateTransitionOffset = default,
                bool hasRegularIntentState = false,
                Offset<AIActionDirectAttackIntentState.FbAIActionDirectAttackIntentState> directAttackIntentStateOffset = default,
                StringOffset directAttackIntentAIStateTransitionOffset = default,
                bool hasDirectAttackIntentState = false
                )
            {
                builder.StartTable(7);
                // Four-byte offsets are added before the struct and the one-byte bools, so larger
                // fields come first, which keeps alignment padding down.
                AIActionIntentState.FbAIActionIntentState.AddDirectAttackIntentAIStateTransition(builder, directAttackIntentAIStateTransitionOffset);
                AIActionIntentState.FbAIActionIntentState.AddDirectAttackIntentState(builder, directAttackIntentStateOffset);
                AIActionIntentState.FbAIActionIntentState.AddRegularIntentAIStateTransition(builder, regularIntentAIStateTransitionOffset);
                AIActionIntentState.FbAIActionIntentState.AddRegularIntentState(builder, regularIntentStateOffset);
                // The entity handle struct is packed here, between StartTable and EndTable,
                // because FlatBuffers structs must be written inline inside the open table.
                AIActionIntentState.FbAIActionIntentState.AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
                AIActionIntentState.FbAIActionIntentState.AddHasDirectAttackIntentState(builder, hasDirectAttackIntentState);
                AIActionIntentState.FbAIActionIntentState.AddHasRegularIntentState(builder, hasRegularIntentState);
                return AIActionIntentState.FbAIActionIntentState.EndFbAIActionIntentState(builder);
            }


            public static void StartFbAIActionIntentState(FlatBufferBuilder builder) { builder.StartTable(7); }
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            /// <summary>
            /// A zero offset matches the default 0 and is not written, so a null nested state
            /// becomes an absent field that reads back as null.
            /// </summary>
            public static void AddRegularIntentState(FlatBufferBuilder builder, Offset<AIActionRegularIntentState.FbAIActionRegularIntentState> regularIntentStateOffset) { builder.AddOffset(1, regularIntentStateOffset.Value, 0); }
            public static void AddRegularIntentAIStateTransition(FlatBufferBuilder builder, StringOffset regularIntentAIStateTransitionOffset) { builder.AddOffset(2, regularIntentAIStateTransitionOffset.Value, 0); }
            /// <summary>
            /// A false value equals the default and is left out, taking no space in the table.
            /// </summary>
            public static void AddHasRegularIntentState(FlatBufferBuilder builder, bool hasRegularIntentState) { builder.AddBool(3, hasRegularIntentState, false); }
            public static void AddDirectAttackIntentState(FlatBufferBuilder builder, Offset<AIActionDirectAttackIntentState.FbAIActionDirectAttackIntentState> directAttackIntentStateOffset) { builder.AddOffset(4, directAttackIntentStateOffset.Value, 0); }
            public static void AddDirectAttackIntentAIStateTransition(FlatBufferBuilder builder, StringOffset directAttackIntentAIStateTransitionOffset) { builder.AddOffset(5, directAttackIntentAIStateTransitionOffset.Value, 0); }
            public static void AddHasDirectAttackIntentState(FlatBufferBuilder builder, bool hasDirectAttackIntentState) { builder.AddBool(6, hasDirectAttackIntentState, false); }
            public static Offset<FbAIActionIntentState> EndFbAIActionIntentState(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbAIActionIntentState>(o);
            }

            public AIActionIntentState UnPack()
            {
                AIActionIntentState _o = new AIActionIntentState();
                return this.UnPackTo(_o);
            }

            /// <summary>
            /// Fills an existing instance field by field. An absent nested table or string becomes
            /// null, so a round trip keeps null and empty transition names distinct.
            /// </summary>
            public AIActionIntentState UnPackTo(AIActionIntentState _o)
            {
                // If the handle field is absent, this stores default(EntityHandle), not the
                // InvalidEntity value set by the field initializer.
                _o.entityHandle = EntityHandle == null ? default(EntityHandle) : EntityHandle.Value.UnPack();
                _o.regularIntentState = RegularIntentState.HasValue ? RegularIntentState.Value.UnPack() : null;
                _o.regularIntentAIStateTransition = RegularIntentAIStateTransition;
                _o.hasRegularIntentState = HasRegularIntentState;
                _o.directAttackIntentState = DirectAttackIntentState.HasValue ? DirectAttackIntentState.Value.UnPack() : null;
                _o.directAttackIntentAIStateTransition = DirectAttackIntentAIStateTransition;
                _o.hasDirectAttackIntentState = HasDirectAttackIntentState;
                return _o;
            }

            /// <summary>
            /// A null instance gives a default offset, meaning no table. Otherwise the strings and
            /// nested tables are created first, with null ones left as default offsets, and then
            /// CreateFbAIActionIntentState builds the table.
            /// </summary>
            public static Offset<FbAIActionIntentState> Pack(FlatBufferBuilder builder, AIActionIntentState _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<FbAIActionIntentState>);
                var _regularIntentState = _o.regularIntentState == null ? default(Offset<AIActionRegularIntentState.FbAIActionRegularIntentState>) : AIActionRegularIntentState.FbAIActionRegularIntentState.Pack(builder, _o.regularIntentState, context);
                // An empty string is written as an empty string and reads back as "", while null
                // is skipped and reads back as null.
                var _regularIntentAIStateTransition = _o.regularIntentAIStateTransition == null ? default(StringOffset) : builder.CreateString(_o.regularIntentAIStateTransition);
                var _directAttackIntentState = _o.directAttackIntentState == null ? default(Offset<AIActionDirectAttackIntentState.FbAIActionDirectAttackIntentState>) : AIActionDirectAttackIntentState.FbAIActionDirectAttackIntentState.Pack(builder, _o.directAttackIntentState, context);
                var _directAttackIntentAIStateTransition = _o.directAttackIntentAIStateTransition == null ? default(StringOffset) : builder.CreateString(_o.directAttackIntentAIStateTransition);
                return CreateFbAIActionIntentState(
                        builder,
                        context,
                        _o.entityHandle,
                        _regularIntentState,
                        _regularIntentAIStateTransition,
                        _o.hasRegularIntentState,
                        _directAttackIntentState,
                        _directAttackIntentAIStateTransition,
                        _o.hasDirectAttackIntentState);
            }


        }

        /// <summary>
        /// Narrow view for callers that may only read: the handle and the two TryGet accessors,
        /// with no setters or Clear methods.
        /// </summary>
        public interface IReadonly
        {
            EntityHandle EntityHandle { get; }
            bool TryGetRegularIntentState(out AIActionRegularIntentState result, out string transitionToStateName);
            bool TryGetDirectAttackIntentState(out AIActionDirectAttackIntentState result, out string transitionToStateName);

        }
    }
}
