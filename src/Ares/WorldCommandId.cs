/*
 * Identifies one command by the player handle that issued it, the frame it belongs to and its
 * position among that frame's commands. It is a value key in which equality and hashing cover all
 * three fields. The nested FlatBuffers struct lays them out in 12 bytes: the handle at offset 0,
 * the frame at 4 and the index at 8. The handle is read through EntityHandle's own buffer struct.
 */
using System;
using System.Runtime.InteropServices;
using FlatBuffers;
using UnityEngine;

namespace LansaLix.Ares {
  [StructLayout(LayoutKind.Sequential)]
  public struct WorldCommandId : IEquatable<WorldCommandId> {
    /// <summary>
    /// All three parts are -1, so IsValid is false for this value.
    /// </summary>
    static readonly WorldCommandId invalidId = new WorldCommandId(EntityHandle.InvalidEntity, -1, -1);

    public static WorldCommandId Invalid { get { return invalidId; } }

    EntityHandle clientPlayerHandle;
    int frame;
    /// <summary>
    /// 0-index based index of actions within a single frame
    /// </summary>
    int index;

    public WorldCommandId(EntityHandle setClientPlayerHandle, int setFrame, int setIndex) {
      clientPlayerHandle = setClientPlayerHandle;
      frame = setFrame;
      index = setIndex;
    }

    public EntityHandle ClientPlayerHandle { get { return clientPlayerHandle; } }
    public int Frame { get { return frame; } }
    public int Index { get { return index; } }
    /// <summary>
    /// All three parts must hold, so handle 5, frame 10, index -1 is still invalid.
    /// </summary>
    public bool IsValid { get { return clientPlayerHandle.IsValid && frame >= 0 && index >= 0; } }

    public override bool Equals(object obj) {
      if (obj is WorldCommandId) {
        var id = (WorldCommandId)obj;
        return Equals(id);
      }
      return false;
    }

    public bool Equals(WorldCommandId other) {
      return this.clientPlayerHandle.Equals(other.clientPlayerHandle) && this.frame == other.frame && this.index == other.index;
    }

    public override int GetHashCode() {
      return HashCode.Combine(clientPlayerHandle, frame, index);
    }

    public static bool operator ==(WorldCommandId left, WorldCommandId right) {
      return left.Equals(right);
    }

    public static bool operator !=(WorldCommandId left, WorldCommandId right) {
      return !(left == right);
    }

    public override string ToString() {
      // Handle 5, frame 10, index 0 formats as (EntityHandle:5)-10-0.
      return $"{clientPlayerHandle}-{frame}-{index}";
    }

    public struct FbWorldCommandId : IFlatbufferObject {
      private Struct __p;
      public ByteBuffer ByteBuffer { get { return __p.bb; } }
      public void __init(int _i, ByteBuffer _bb) { __p = new Struct(_i, _bb); }
      public FbWorldCommandId __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

      /// <summary>
      /// The nested handle sits at the start of this struct, so it shares bb_pos.
      /// </summary>
      public EntityHandle.FbEntityHandle ClientPlayerHandle { get { return new EntityHandle.FbEntityHandle().__assign(__p.bb_pos, __p.bb); } }
      public int Frame { get { return __p.bb.GetInt(__p.bb_pos + 4); } }
      public int Index { get { return __p.bb.GetInt(__p.bb_pos + 8); } }

      public static Offset<WorldCommandId.FbWorldCommandId> CreateFbWorldCommandId(FlatBufferBuilder builder, IFlatBufferContext context,
          int clientPlayerHandle_Handle, int Frame, int Index) {
        // FlatBufferBuilder writes backwards from the end of the buffer, so Index goes first and
        // the handle last, which leaves the handle at the lowest address. Prep reserves all 12
        // bytes at 4-byte alignment.
        builder.Prep(4, 12);
        builder.PutInt(Index);
        builder.PutInt(Frame);
        // Aligns for the nested 4-byte EntityHandle struct, and after two 4-byte ints this adds no
        // padding.
        builder.Prep(4, 4);
        builder.PutInt(clientPlayerHandle_Handle);
        return new Offset<WorldCommandId.FbWorldCommandId>(builder.Offset);
      }

      public WorldCommandId UnPack() {
        return UnPackTo(default(WorldCommandId));
      }
      /// <summary>
      /// As with EntityHandle.UnPackTo, _o is a by-value copy, and only the returned value carries
      /// the filled fields.
      /// </summary>
      public WorldCommandId UnPackTo(WorldCommandId _o) {
        _o.clientPlayerHandle = this.ClientPlayerHandle.UnPack();
        _o.frame = this.Frame;
        _o.index = this.Index;
        return _o;
      }
      public static Offset<WorldCommandId.FbWorldCommandId> Pack(FlatBufferBuilder builder, WorldCommandId _o, IFlatBufferContext context) {
        // Only the raw int is passed, because the nested struct is written inline by
        // CreateFbWorldCommandId.
        var clientPlayerHandle_Handle = _o.ClientPlayerHandle.Handle;
        return CreateFbWorldCommandId(builder, context, clientPlayerHandle_Handle, _o.frame, _o.index);
      }
    }
  }
}
