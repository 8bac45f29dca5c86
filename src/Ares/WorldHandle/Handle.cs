/*
 * An integer handle tagged with a marker type T, so handles of different kinds can't be mixed at
 * compile time. The value -1 marks an invalid handle. Equality, hashing and the verify hash all
 * use only the raw int. Implicit conversions move the int to and from the FbHandle...T types, and
 * each one asserts at run time that T is the kind it serves.
 */
namespace LansaLix.Ares.WorldHandle {
    public struct Handle<T> : IVerifyHash, IHandle where T : IWorldHandle {
        /// <summary>
        /// Built from the const, so it is always equal to any handle holding -1.
        /// </summary>
        public static readonly Handle<T> Invalid = new Handle<T>(INVALID_VALUE);
        public const int INVALID_VALUE = -1;
        int handle;
        public int RawInt => handle;

        public Handle(int setHandle) {
            handle = setHandle;
        }

        public bool IsValid => handle != INVALID_VALUE;

        public bool IsInvalid => !IsValid;

        public static bool operator ==(Handle<T> a, Handle<T> b) => a.handle == b.handle;
        public static bool operator !=(Handle<T> a, Handle<T> b) => !(a.handle == b.handle);

        public override bool Equals(object obj) {
            if (obj is Handle<T> handle) {
                return this == handle;
            }
            return false;
        }

        /// <summary>
        /// The raw int is the hash, so equal handles always hash equal.
        /// </summary>
        public override int GetHashCode() => handle;

        public int GetVerifyHash(VerifyHash hash) {
            hash.Advance(handle);

            return hash.hash;
        }

        // Copy
        public Handle<T> CopyTo(Handle<T> copyTo) {
            // copyTo is a by-value struct parameter, so this write reaches the caller only through
            // the returned value.
            copyTo.handle = handle;

            return copyTo;
        }

        public override string ToString() {
            // nameof drops the type argument, so a handle of 5 prints "(Handle:5)" whatever T is.
            return $"({nameof(Handle<T>)}:{handle})";
        }

        public static implicit operator Handle<T>(FbHandleInvenT handleFb) {
            Log.Assert(LogGroups.Engine, typeof(T) == typeof(Inventory), typeof(T).Name);
            return new Handle<T>(handleFb.Handle);
        }

        public static implicit operator FbHandleInvenT(Handle<T> handle) {
            Log.Assert(LogGroups.Engine, typeof(T) == typeof(Inventory), typeof(T).Name);
            return new FbHandleInvenT { Handle = handle.handle };
        }

        public static implicit operator Handle<T>(FbHandleAbilityInUseT handleFb) {
            Log.Assert(LogGroups.Engine, typeof(T) == typeof(AbilityInUse), typeof(T).Name);
            return new Handle<T>(handleFb.Handle);
        }

        public static implicit operator FbHandleAbilityInUseT(Handle<T> handle) {
            Log.Assert(LogGroups.Engine, typeof(T) == typeof(AbilityInUse), typeof(T).Name);
            return new FbHandleAbilityInUseT { Handle = handle.handle };
        }

        public static implicit operator Handle<T>(FbHandleStatusEffectT handleFb) {
            Log.Assert(LogGroups.Engine, typeof(T) == typeof(StatusEffect), typeof(T).Name);
            return new Handle<T>(handleFb.Handle);
        }

        public static implicit operator FbHandleStatusEffectT(Handle<T> handle) {
            Log.Assert(LogGroups.Engine, typeof(T) == typeof(StatusEffect), typeof(T).Name);
            return new FbHandleStatusEffectT { Handle = handle.handle };
        }
    }
}
