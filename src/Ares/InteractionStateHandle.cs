/*
 * Wraps a 32-bit CRC of an interaction state name so states can be compared, hashed and serialized
 * as a plain uint instead of a string. Three sentinel handles (invalid = 0, any and don't-change)
 * are CRCs of fixed names, and IsValid rejects all of them. A static dictionary maps known values
 * back to names for ToString; it is seeded with the sentinels and can be extended in development
 * builds. A nested FlatBuffers struct writes and reads the value as a single 4-byte field.
 */
using System.Collections.Generic;
using System.Diagnostics;
using FlatBuffers;

namespace LansaLix.Ares
{
    [System.Serializable]
    public struct InteractionStateHandle : IVerifyHash, System.IEquatable<InteractionStateHandle>
    {
        public uint value;
        
        /// <summary>
        /// Zero is also the value a handle gets when built from a null or empty name, so such
        /// handles compare equal to this one.
        /// </summary>
        public static readonly InteractionStateHandle StateHandleInvalid = new InteractionStateHandle(0);
        public static readonly InteractionStateHandle StateHandleAny = new InteractionStateHandle(CoreCRC.GenerateCRC(SharedSOs.InteractionState.StateNameAny));
        public static readonly InteractionStateHandle StateHandleDontChange = new InteractionStateHandle(CoreCRC.GenerateCRC(SharedSOs.InteractionState.StateNameDontChange));

        public InteractionStateHandle(string name)
        {
            // A null or empty name is not hashed; the handle gets value 0, the invalid sentinel.
            if (!string.IsNullOrEmpty(name))
            {
                value = CoreCRC.GenerateCRC(name);
			}
            else
            {
                value = StateHandleInvalid.value;
            }
		}
        
        public InteractionStateHandle(uint crc)
        {
            value = crc;
		}

		public void Set(string name)
        {
            // Unlike the string constructor, a null or empty name leaves the current value
            // untouched instead of resetting it to 0.
            if (!string.IsNullOrEmpty(name))
            {
                value = CoreCRC.GenerateCRC(name);
            }
        }

        public void Set(uint crc)
        {
            value = crc;
        }

        public bool IsValid()
        {
            // Each sentinel counts as not valid, so a handle holding the any or don't-change
            // wildcard fails this check even though it holds a real CRC.
            if (value == StateHandleInvalid || value == StateHandleAny || value == StateHandleDontChange)
            {
                return false;
            }
            return true;
        }

        public bool IsInvalid()
        {
            return !(IsValid());
		}

        public int GetVerifyHash(VerifyHash hash)
        {
            // The value is reinterpreted as int, so values above int.MaxValue are fed in as
            // negative numbers.
            hash.Advance((int)value);
            return hash.hash;
        }

        // Implicit conversions
        public static implicit operator int(InteractionStateHandle handle) { return (int)handle.value; }
        public static implicit operator InteractionStateHandle(uint value)
        {
            return new InteractionStateHandle(value);
        }

        // Comparison operators
        public static bool operator ==(InteractionStateHandle lhs, InteractionStateHandle rhs) { return (lhs.value == rhs.value); }
        public static bool operator !=(InteractionStateHandle lhs, InteractionStateHandle rhs) { return !(lhs == rhs); }
        public static bool operator ==(InteractionStateHandle lhs, uint value) { return (lhs.value == value); }
        public static bool operator !=(InteractionStateHandle lhs, uint value) { return !(lhs == value); }
        public override bool Equals(System.Object obj) { return base.Equals(obj); }
        public bool Equals(InteractionStateHandle other) { return other.value == value; }
        /// <summary>
        /// The string is hashed through the constructor, so a null or empty string matches only a
        /// handle whose value is 0.
        /// </summary>
        public bool Equals(string other) { return new InteractionStateHandle(other).value == value; }

        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString()
        {
            // Example: a handle with the unregistered value 12345 prints "State: (12345)", while
            // the invalid handle prints "State: (invalid)".
            if (symbolTable != null
            && symbolTable.TryGetValue(value, out var stateName))
            {
                return "State: " + stateName;
            }
            else
            {
                return string.Format("State: ({0})", value);
            }
        }

        /// <summary>
        /// Calls are removed at compile time unless LANSALIX_DEVELOPMENT is defined. A later name
        /// for the same value overwrites the earlier one.
        /// </summary>
        [Conditional("LANSALIX_DEVELOPMENT")]
        private void DebugRegisterSymbol(uint value, string stateName)
        {
            if (symbolTable != null)
            {
                symbolTable[value] = stateName;
            }
        }

        /// <summary>
        /// Keyed by CRC value; it is filled with the three sentinels in the static constructor and
        /// added to only by DebugRegisterSymbol.
        /// </summary>
        private static readonly Dictionary<uint, string> symbolTable;
        static InteractionStateHandle()
        {
            // Static field initializers run before this body, so the sentinel handles already hold
            // their CRCs here. Add throws on a duplicate key, so the three sentinel CRCs must all
            // differ.
            symbolTable = new Dictionary<uint, string>(32);
            symbolTable.Add(StateHandleInvalid.value, "(invalid)");
            symbolTable.Add(StateHandleAny.value, SharedSOs.InteractionState.StateNameAny);
            symbolTable.Add(StateHandleDontChange.value, SharedSOs.InteractionState.StateNameDontChange);
        }

        #region FlatBuffer version
        // Flatbuffer
        public struct FbInteractionStateHandle : IFlatbufferObject
        {
            private Struct __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public void __init(int _i, ByteBuffer _bb) { __p = new Struct(_i, _bb); }
            public InteractionStateHandle.FbInteractionStateHandle __assign(int _i, ByteBuffer _bb) { this.__init(_i, _bb); return this; }

            public uint Value { get { return __p.bb.GetUint(__p.bb_pos + 0); } }
            public static Offset<InteractionStateHandle.FbInteractionStateHandle> CreateFbInteractionStateHandle(FlatBufferBuilder builder, IFlatBufferContext context, uint Value)
            {
                // Aligns the builder to 4 bytes and reserves room for the one uint, matching the
                // 4-byte layout that Value reads back at offset 0.
                builder.Prep(4, 4);
                builder.PutUint(Value);
                return new Offset<InteractionStateHandle.FbInteractionStateHandle>(builder.Offset);
            }

            // Serializer
            public InteractionStateHandle UnPack() { return UnPackTo(default(InteractionStateHandle)); }

            /// <summary>
            /// The handle is passed by value, so only the returned copy carries the decoded value;
            /// UnPack starts from a default handle.
            /// </summary>
            public InteractionStateHandle UnPackTo(InteractionStateHandle _o)
            {
                _o.value = Value;
                return _o;
            }

            public static Offset<InteractionStateHandle.FbInteractionStateHandle> Pack(FlatBufferBuilder builder, InteractionStateHandle _o, IFlatBufferContext context)
            {
                return CreateFbInteractionStateHandle(builder, context, _o.value);
            }
        }
        #endregion //FlatBuffer
    }
}
