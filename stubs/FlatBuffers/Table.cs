// Stand-in for the FlatBuffers C# runtime (v1.12 API): Table and Struct, the readers the generated code wraps,
// and the small types it passes around (IFlatbufferObject, Offset<T>, StringOffset, VectorOffset,
// FlatBufferConstants, ByteBufferUtil).
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace FlatBuffers
{
    public interface IFlatbufferObject
    {
        void __init(int _i, ByteBuffer _bb);

        ByteBuffer ByteBuffer { get; }
    }

    public struct Offset<T> where T : struct
    {
        public int Value;

        public Offset(int value)
        {
            Value = value;
        }
    }

    public struct StringOffset
    {
        public int Value;

        public StringOffset(int value)
        {
            Value = value;
        }
    }

    public struct VectorOffset
    {
        public int Value;

        public VectorOffset(int value)
        {
            Value = value;
        }
    }

    public static class FlatBufferConstants
    {
        public const int FileIdentifierLength = 4;
        public const int SizePrefixLength = 4;

        /// <summary>Generated code calls this to check that it matches the runtime's version.</summary>
        public static void FLATBUFFERS_1_12_0() { }
    }

    public static class ByteBufferUtil
    {
        /// <summary>The size prefix at the buffer's position.</summary>
        public static int GetSizePrefix(ByteBuffer bb)
        {
            return bb.GetInt(bb.Position);
        }

        /// <summary>A view of the buffer past its size prefix.</summary>
        public static ByteBuffer RemoveSizePrefix(ByteBuffer bb)
        {
            ByteBuffer s = bb.Duplicate();
            s.Position += FlatBufferConstants.SizePrefixLength;
            return s;
        }
    }

    public struct Struct
    {
        public int bb_pos { get; private set; }
        public ByteBuffer bb { get; private set; }

        public Struct(int _i, ByteBuffer _bb) : this()
        {
            bb = _bb;
            bb_pos = _i;
        }
    }

    public struct Table
    {
        public int bb_pos { get; private set; }
        public ByteBuffer bb { get; private set; }

        public ByteBuffer ByteBuffer { get { return bb; } }

        public Table(int _i, ByteBuffer _bb) : this()
        {
            bb = _bb;
            bb_pos = _i;
        }

        /// <summary>Where the field with this vtable offset is, relative to the table; 0 when absent.</summary>
        public int __offset(int vtableOffset)
        {
            int vtable = bb_pos - bb.GetInt(bb_pos);
            return vtableOffset < bb.GetShort(vtable) ? (int)bb.GetShort(vtable + vtableOffset) : 0;
        }

        public static int __offset(int vtableOffset, int offset, ByteBuffer bb)
        {
            int vtable = bb.Length - offset;
            return (int)bb.GetShort(vtable + vtableOffset - bb.GetInt(vtable)) + vtable;
        }

        /// <summary>Follows the relative offset stored at offset.</summary>
        public int __indirect(int offset)
        {
            return offset + bb.GetInt(offset);
        }

        public static int __indirect(int offset, ByteBuffer bb)
        {
            return offset + bb.GetInt(offset);
        }

        public string __string(int offset)
        {
            offset += bb.GetInt(offset);
            int len = bb.GetInt(offset);
            int startPos = offset + sizeof(int);
            return bb.GetStringUTF8(startPos, len);
        }

        public int __vector_len(int offset)
        {
            offset += bb_pos;
            offset += bb.GetInt(offset);
            return bb.GetInt(offset);
        }

        /// <summary>Where the vector's elements start.</summary>
        public int __vector(int offset)
        {
            offset += bb_pos;
            return offset + bb.GetInt(offset) + sizeof(int);
        }

        public Span<T> __vector_as_span<T>(int offset, int elementSize) where T : struct
        {
            if (!BitConverter.IsLittleEndian)
                throw new NotSupportedException("Getting typed span on a Big Endian system is not supported");
            int o = __offset(offset);
            if (0 == o)
                return new Span<T>();
            int pos = __vector(o);
            int len = __vector_len(o);
            return MemoryMarshal.Cast<byte, T>(bb.ToSpan(pos, len * elementSize));
        }

        public ArraySegment<byte>? __vector_as_arraysegment(int offset)
        {
            int o = __offset(offset);
            if (0 == o)
                return null;
            int pos = __vector(o);
            int len = __vector_len(o);
            return bb.ToArraySegment(pos, len);
        }

        public T[] __vector_as_array<T>(int offset) where T : struct
        {
            if (!BitConverter.IsLittleEndian)
                throw new NotSupportedException("Getting typed arrays on a Big Endian system is not supported");
            int o = __offset(offset);
            if (0 == o)
                return null;
            int pos = __vector(o);
            int len = __vector_len(o);
            return bb.ToArray<T>(pos, len * ByteBuffer.SizeOf<T>());
        }

        public T __union<T>(int offset) where T : struct, IFlatbufferObject
        {
            T t = new T();
            t.__init(__indirect(offset), bb);
            return t;
        }

        public static bool __has_identifier(ByteBuffer bb, string ident)
        {
            if (ident.Length != FlatBufferConstants.FileIdentifierLength)
                throw new ArgumentException("FlatBuffers: file identifier must be length " + FlatBufferConstants.FileIdentifierLength, "ident");
            for (int i = 0; i < FlatBufferConstants.FileIdentifierLength; i++)
            {
                if (ident[i] != (char)bb.Get(bb.Position + sizeof(int) + i))
                    return false;
            }
            return true;
        }

        public static int CompareStrings(int offset_1, int offset_2, ByteBuffer bb)
        {
            offset_1 += bb.GetInt(offset_1);
            offset_2 += bb.GetInt(offset_2);
            int len_1 = bb.GetInt(offset_1);
            int len_2 = bb.GetInt(offset_2);
            int startPos_1 = offset_1 + sizeof(int);
            int startPos_2 = offset_2 + sizeof(int);
            int len = Math.Min(len_1, len_2);
            for (int i = 0; i < len; i++)
            {
                byte b1 = bb.Get(i + startPos_1);
                byte b2 = bb.Get(i + startPos_2);
                if (b1 != b2)
                    return b1 - b2;
            }
            return len_1 - len_2;
        }

        public static int CompareStrings(int offset_1, byte[] key, ByteBuffer bb)
        {
            offset_1 += bb.GetInt(offset_1);
            int len_1 = bb.GetInt(offset_1);
            int len_2 = key.Length;
            int startPos_1 = offset_1 + sizeof(int);
            int len = Math.Min(len_1, len_2);
            for (int i = 0; i < len; i++)
            {
                byte b = bb.Get(i + startPos_1);
                if (b != key[i])
                    return b - key[i];
            }
            return len_1 - len_2;
        }
    }
}
