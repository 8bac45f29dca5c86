/*
 * Wraps an int entity identifier as a value type in which -1 marks the invalid handle, and
 * equality, ordering and hashing all use that int directly. The nested FlatBuffers struct stores
 * the handle as a single 4-byte int, and Pack and UnPack convert between it and the managed
 * struct.
 */
using System;
using System.Runtime.InteropServices;
using FlatBuffers;
using UnityEngine;

namespace LansaLix.Ares {
  [StructLayout(LayoutKind.Sequential)]
  public partial struct EntityHandle : IVerifyHash, IEquatable<EntityHandle>, IClientAssetOwnerId, IComparable<EntityHandle> {
    /// <summary>
    /// IsValid compares against this sentinel only, so any other value, even another negative one,
    /// counts as valid.
    /// </summary>
    public const int INVALID_VALUE = -1;
    static readonly EntityHandle invalidEntity = new EntityHandle(INVALID_VALUE);

    public static EntityHandle InvalidEntity { get { return invalidEntity; } }

    int handle;

    public int Handle { get { return handle; } }

    public EntityHandle(int setHandle) {
      handle = setHandle;
    }

    public bool IsValid { get { return Handle != INVALID_VALUE; } }
    public bool IsInvalid { get { return !IsValid; } }

    public static bool operator ==(EntityHandle a, EntityHandle b) {
      return a.handle == b.handle;
    }

    public static bool operator !=(EntityHandle a, EntityHandle b) {
      return a.handle != b.handle;
    }

    public override bool Equals(object obj) {
      if (obj is EntityHandle) {
        var handle = (EntityHandle)obj;
        return this == handle;
      }
      return false;
    }

    public bool Equals(EntityHandle other) {
      return this.handle == other.handle;
    }

    public int CompareTo(EntityHandle other) {
      return handle.CompareTo(other.handle);
    }

    public override int GetHashCode() {
      // The raw int serves as the hash, so distinct handles always give distinct hash codes.
      return handle;
    }

    public struct FbEntityHandle : IFlatbufferObject {
      private Struct __p;
      public ByteBuffer ByteBuffer { get { return __p.bb; } }
      public void __init(int _i, ByteBuffer _bb) { __p = new Struct(_i, _bb); }
      public FbEntityHandle __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

      /// <summary>
      /// Reads the 4 bytes at this struct's position in the buffer, since FlatBuffers structs are
      /// fixed-layout inline data.
      /// </summary>
      public int Handle { get { return __p.bb.GetInt(__p.bb_pos); } }

      public static Offset<EntityHandle.FbEntityHandle> CreateFbEntityHandle(FlatBufferBuilder builder, IFlatBufferContext context,
          int Handle) {
        // Aligns to 4 bytes and reserves room for the single int, and the returned offset then
        // points at it.
        builder.Prep(4, 4);
        builder.PutInt(Handle);
        return new Offset<EntityHandle.FbEntityHandle>(builder.Offset);
      }

      public EntityHandle UnPack() {
        return UnPackTo(default(EntityHandle));
      }
      /// <summary>
      /// EntityHandle is a struct, so _o is a copy and the caller must use the returned value.
      /// </summary>
      public EntityHandle UnPackTo(EntityHandle _o) {
        _o.handle = this.Handle;
        return _o;
      }
      public static Offset<EntityHandle.FbEntityHandle> Pack(FlatBufferBuilder builder, EntityHandle _o, IFlatBufferContext context) {
        return CreateFbEntityHandle(builder, context, _o.handle);
      }
    }
  }

  public partial struct EntityHandle
  {
    public int GetVerifyHash(VerifyHash hash) {
      // Only the handle feeds the running hash, so equal handles contribute identically.
      hash.Advance(handle);

      return hash.hash;
    }

    /// <summary>
    /// Only the by-value parameter changes, so the caller must keep the returned copy.
    /// </summary>
    public EntityHandle CopyTo(EntityHandle copyTo) {
      copyTo.handle = handle;
      return copyTo;
    }

    public override string ToString() {
      return $"({nameof(EntityHandle)}:{handle})";
    }
  }
}
