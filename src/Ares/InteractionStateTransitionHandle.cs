/*
 * Builds a 32-bit key for a state transition by seeding a CRC chain with a trigger value and then
 * appending the source and target state names. The key is compared, hashed and serialized as a
 * plain uint, and 0 is reserved as the invalid handle. A static dictionary maps values to readable
 * names for ToString; it holds only the invalid entry unless DebugRegisterSymbol adds more in
 * development builds. A nested FlatBuffers struct writes and reads the key as one 4-byte field.
 */
using System.Collections.Generic;
using System.Diagnostics;
using FlatBuffers;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public struct InteractionStateTransitionHandle : System.IEquatable<InteractionStateTransitionHandle>
    {
        public const uint TransitionHandleInvalid = 0;
        public uint value;

        public InteractionStateTransitionHandle(uint crc)
        {
            value = crc;
		}

        /// <summary>
        /// Only 0 is rejected here; this handle has no wildcard sentinels.
        /// </summary>
        public bool IsValid() { return value != TransitionHandleInvalid; }
        public bool IsInvalid() { return (value == TransitionHandleInvalid); }

        public void Set(InteractionStateTransitionTrigger triggerSource, LansaLix.Ares.SharedSOs.InteractionState stateFrom, LansaLix.Ares.SharedSOs.InteractionState stateTo)
        {
            // The trigger's numeric value is the CRC seed, so the same pair of states under
            // different triggers gives different keys. The from name is appended before the to
            // name, so their order is part of the key.
            value = (uint)triggerSource;
            value = CoreCRC.AppendCRC(value, stateFrom.GetStateName());
            value = CoreCRC.AppendCRC(value, stateTo.GetStateName());
        }

        public void Set(InteractionStateTransitionTrigger triggerSource, string stateFromName, string stateToName)
        {
            value = (uint)triggerSource;
            // If either name is null or empty, no name is appended and the key is just the trigger
            // value; a trigger whose value is 0 then yields the invalid handle.
            if (!string.IsNullOrEmpty(stateFromName) && !string.IsNullOrEmpty(stateToName))
            {
                value = CoreCRC.AppendCRC(value, stateFromName);
                value = CoreCRC.AppendCRC(value, stateToName);
            }
		}

        // Conversion
        public static implicit operator int(InteractionStateTransitionHandle handle) { return (int)handle.value; }
        public static implicit operator InteractionStateTransitionHandle(uint value)
        {
            return new InteractionStateTransitionHandle(value);
        }

        // Comparison operators
        public static bool operator ==(InteractionStateTransitionHandle lhs, InteractionStateTransitionHandle rhs) { return (lhs.value == rhs.value); }
        public static bool operator !=(InteractionStateTransitionHandle lhs, InteractionStateTransitionHandle rhs) { return !(lhs == rhs); }
        public static bool operator ==(InteractionStateTransitionHandle lhs, uint value) { return (lhs.value == value); }
        public static bool operator !=(InteractionStateTransitionHandle lhs, uint value) { return !(lhs == value); }
        public override bool Equals(System.Object obj) { return base.Equals(obj); }
        public bool Equals(InteractionStateTransitionHandle other) { return other.value == value; }
        /// <summary>
        /// Compares against the CRC of the single string, not a trigger-seeded chain; a null
        /// argument throws NullReferenceException at other.ToString().
        /// </summary>
        public bool Equals(string other) { return (value == CoreCRC.GenerateCRC(other.ToString())); }

        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString()
        {
            if (symbolTable != null
            && symbolTable.TryGetValue(value, out var stateTransitionName))
            {
                // A registered entry is returned as stored, with no "Transition:" prefix, and a
                // null entry becomes an empty string. Example: the unregistered value 42 prints
                // "Transition: (42)".
                return stateTransitionName ?? "";
            }
            else
            {
                return string.Format("Transition: ({0})", value);
            }
        }
        /// <summary>
        /// Calls are removed at compile time unless LANSALIX_DEVELOPMENT is defined. Names are
        /// stored as "(from) to (to)", overwriting any earlier entry for the value.
        /// </summary>
        [Conditional("LANSALIX_DEVELOPMENT")]
        private void DebugRegisterSymbol(uint value, string stateFromName, string stateToName)
        {
            if (symbolTable != null)
            {
                symbolTable[value] = "(" + stateFromName + ") to (" + stateToName + ")";
            }
        }

        private static readonly Dictionary<uint, string> symbolTable;
        static InteractionStateTransitionHandle()
        {
            // Only the invalid key is seeded, so any other value shows its number until it is
            // registered.
            symbolTable = new Dictionary<uint, string>(32);
            symbolTable.Add(TransitionHandleInvalid, "(invalid)");
        }

        #region FlatBuffer version
        // Flatbuffer
        public struct FbInteractionStateTransitionHandle : FlatBuffers.IFlatbufferObject
        {
            private FlatBuffers.Struct __p;
            public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Struct(_i, _bb); }
            public InteractionStateTransitionHandle.FbInteractionStateTransitionHandle __assign(int _i, FlatBuffers.ByteBuffer _bb) { this.__init(_i, _bb); return this; }

            public uint Value { get { return __p.bb.GetUint(__p.bb_pos + 0); } }
            public static FlatBuffers.Offset<InteractionStateTransitionHandle.FbInteractionStateTransitionHandle> CreateFbInteractionStateTransitionHandle(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, uint Value)
            {
                // Aligns to 4 bytes and reserves space for the single uint that Value reads back
                // at offset 0 of the struct.
                builder.Prep(4, 4);
                builder.PutUint(Value);
                return new FlatBuffers.Offset<InteractionStateTransitionHandle.FbInteractionStateTransitionHandle>(builder.Offset);
            }

            // Serializer
            public InteractionStateTransitionHandle UnPack() { return UnPackTo(default(InteractionStateTransitionHandle)); }

            /// <summary>
            /// The argument is a copy, so callers must use the return value; UnPack passes a
            /// default handle, so the result depends only on the stored Value.
            /// </summary>
            public InteractionStateTransitionHandle UnPackTo(InteractionStateTransitionHandle _o)
            {
                _o.value = Value;
                return _o;
            }

            public static FlatBuffers.Offset<InteractionStateTransitionHandle.FbInteractionStateTransitionHandle> Pack(FlatBuffers.FlatBufferBuilder builder, InteractionStateTransitionHandle _o, IFlatBufferContext context)
            {
                return CreateFbInteractionStateTransitionHandle(builder, context, _o.value);
            }
        }
        #endregion
    }
}
