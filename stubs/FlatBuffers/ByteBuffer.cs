// Stand-in for the FlatBuffers C# runtime (v1.12 API): ByteBuffer, a little-endian view over a managed byte array,
// written from the calls of the generated code in src/. Data is read and written little-endian on every platform.
using System;
using System.Buffers.Binary;
using System.Runtime.InteropServices;
using System.Text;

namespace FlatBuffers
{
    public class ByteBuffer
    {
        byte[] _buffer;
        int _pos;

        public ByteBuffer(int size) : this(new byte[size]) { }

        public ByteBuffer(byte[] buffer) : this(buffer, 0) { }

        public ByteBuffer(byte[] buffer, int pos)
        {
            _buffer = buffer;
            _pos = pos;
        }

        public int Position
        {
            get { return _pos; }
            set { _pos = value; }
        }

        public int Length { get { return _buffer.Length; } }

        public void Reset()
        {
            _pos = 0;
        }

        public ByteBuffer Duplicate()
        {
            return new ByteBuffer(_buffer, Position);
        }

        /// <summary>Moves the data to the end of a larger array (the builder writes from the back).</summary>
        public void GrowFront(int newSize)
        {
            if ((Length & 0xC0000000) != 0)
                throw new Exception("ByteBuffer: cannot grow buffer beyond 2 gigabytes.");
            if (newSize < Length)
                throw new Exception("ByteBuffer: cannot truncate buffer.");
            byte[] newBuffer = new byte[newSize];
            Buffer.BlockCopy(_buffer, 0, newBuffer, newSize - Length, Length);
            _buffer = newBuffer;
        }

        public byte[] ToArray(int pos, int len)
        {
            return ToArray<byte>(pos, len);
        }

        public T[] ToArray<T>(int pos, int len) where T : struct
        {
            AssertOffsetAndLength(pos, len);
            T[] arr = new T[len / SizeOf<T>()];
            _buffer.AsSpan(pos, arr.Length * SizeOf<T>()).CopyTo(MemoryMarshal.AsBytes(arr.AsSpan()));
            return arr;
        }

        public byte[] ToSizedArray()
        {
            return ToArray<byte>(Position, Length - Position);
        }

        public byte[] ToFullArray()
        {
            return ToArray<byte>(0, Length);
        }

        public ArraySegment<byte> ToArraySegment(int pos, int len)
        {
            return new ArraySegment<byte>(_buffer, pos, len);
        }

        public Span<byte> ToSpan(int pos, int len)
        {
            return new Span<byte>(_buffer, pos, len);
        }

        public static int SizeOf<T>()
        {
            if (typeof(T) == typeof(bool))
                return 1;
            return Marshal.SizeOf<T>();
        }

        public static bool IsSupportedType<T>()
        {
            Type t = typeof(T);
            return t == typeof(bool) || t == typeof(byte) || t == typeof(sbyte) || t == typeof(short) || t == typeof(ushort)
                || t == typeof(int) || t == typeof(uint) || t == typeof(long) || t == typeof(ulong)
                || t == typeof(float) || t == typeof(double);
        }

        public static int ArraySize<T>(T[] x)
        {
            return SizeOf<T>() * x.Length;
        }

        public static int ArraySize<T>(Span<T> x)
        {
            return SizeOf<T>() * x.Length;
        }

        void AssertOffsetAndLength(int offset, int length)
        {
            if (offset < 0 || offset > _buffer.Length - length)
                throw new ArgumentOutOfRangeException();
        }

        public void PutSbyte(int offset, sbyte value)
        {
            AssertOffsetAndLength(offset, sizeof(sbyte));
            _buffer[offset] = (byte)value;
        }

        public void PutByte(int offset, byte value)
        {
            AssertOffsetAndLength(offset, sizeof(byte));
            _buffer[offset] = value;
        }

        public void PutByte(int offset, byte value, int count)
        {
            AssertOffsetAndLength(offset, sizeof(byte) * count);
            for (int i = 0; i < count; ++i)
                _buffer[offset + i] = value;
        }

        public void Put(int offset, byte value)
        {
            PutByte(offset, value);
        }

        public void PutStringUTF8(int offset, string value)
        {
            AssertOffsetAndLength(offset, value.Length);
            Encoding.UTF8.GetBytes(value, 0, value.Length, _buffer, offset);
        }

        public void PutShort(int offset, short value)
        {
            AssertOffsetAndLength(offset, sizeof(short));
            BinaryPrimitives.WriteInt16LittleEndian(_buffer.AsSpan(offset), value);
        }

        public void PutUshort(int offset, ushort value)
        {
            AssertOffsetAndLength(offset, sizeof(ushort));
            BinaryPrimitives.WriteUInt16LittleEndian(_buffer.AsSpan(offset), value);
        }

        public void PutInt(int offset, int value)
        {
            AssertOffsetAndLength(offset, sizeof(int));
            BinaryPrimitives.WriteInt32LittleEndian(_buffer.AsSpan(offset), value);
        }

        public void PutUint(int offset, uint value)
        {
            AssertOffsetAndLength(offset, sizeof(uint));
            BinaryPrimitives.WriteUInt32LittleEndian(_buffer.AsSpan(offset), value);
        }

        public void PutLong(int offset, long value)
        {
            AssertOffsetAndLength(offset, sizeof(long));
            BinaryPrimitives.WriteInt64LittleEndian(_buffer.AsSpan(offset), value);
        }

        public void PutUlong(int offset, ulong value)
        {
            AssertOffsetAndLength(offset, sizeof(ulong));
            BinaryPrimitives.WriteUInt64LittleEndian(_buffer.AsSpan(offset), value);
        }

        public void PutFloat(int offset, float value)
        {
            AssertOffsetAndLength(offset, sizeof(float));
            BinaryPrimitives.WriteSingleLittleEndian(_buffer.AsSpan(offset), value);
        }

        public void PutDouble(int offset, double value)
        {
            AssertOffsetAndLength(offset, sizeof(double));
            BinaryPrimitives.WriteDoubleLittleEndian(_buffer.AsSpan(offset), value);
        }

        /// <summary>Copies a scalar array so that it ends at offset (the builder writes backwards).</summary>
        public int Put<T>(int offset, T[] x) where T : struct
        {
            if (x == null)
                throw new ArgumentNullException("Cannot put a null array");
            return Put(offset, new Span<T>(x));
        }

        public int Put<T>(int offset, Span<T> x) where T : struct
        {
            if (x.Length == 0)
                throw new ArgumentException("Cannot put an empty array");
            if (!IsSupportedType<T>())
                throw new ArgumentException("Cannot put an array of type " + typeof(T) + " into this buffer");
            // On a big-endian machine this stub throws NotSupportedException, while the
            // FlatBuffers runtime throws NotImplementedException at this point, so code that
            // catches the exception by type sees a different type here.
            if (!BitConverter.IsLittleEndian)
                throw new NotSupportedException("ByteBuffer: typed arrays need a little-endian machine.");
            int numBytes = ArraySize(x);
            offset -= numBytes;
            AssertOffsetAndLength(offset, numBytes);
            MemoryMarshal.AsBytes(x).CopyTo(_buffer.AsSpan(offset, numBytes));
            return offset;
        }

        public sbyte GetSbyte(int index)
        {
            AssertOffsetAndLength(index, sizeof(sbyte));
            return (sbyte)_buffer[index];
        }

        public byte Get(int index)
        {
            AssertOffsetAndLength(index, sizeof(byte));
            return _buffer[index];
        }

        public byte GetByte(int index)
        {
            return Get(index);
        }

        public string GetStringUTF8(int startPos, int len)
        {
            return Encoding.UTF8.GetString(_buffer, startPos, len);
        }

        public short GetShort(int index)
        {
            AssertOffsetAndLength(index, sizeof(short));
            return BinaryPrimitives.ReadInt16LittleEndian(_buffer.AsSpan(index));
        }

        public ushort GetUshort(int index)
        {
            AssertOffsetAndLength(index, sizeof(ushort));
            return BinaryPrimitives.ReadUInt16LittleEndian(_buffer.AsSpan(index));
        }

        public int GetInt(int index)
        {
            AssertOffsetAndLength(index, sizeof(int));
            return BinaryPrimitives.ReadInt32LittleEndian(_buffer.AsSpan(index));
        }

        public uint GetUint(int index)
        {
            AssertOffsetAndLength(index, sizeof(uint));
            return BinaryPrimitives.ReadUInt32LittleEndian(_buffer.AsSpan(index));
        }

        public long GetLong(int index)
        {
            AssertOffsetAndLength(index, sizeof(long));
            return BinaryPrimitives.ReadInt64LittleEndian(_buffer.AsSpan(index));
        }

        public ulong GetUlong(int index)
        {
            AssertOffsetAndLength(index, sizeof(ulong));
            return BinaryPrimitives.ReadUInt64LittleEndian(_buffer.AsSpan(index));
        }

        public float GetFloat(int index)
        {
            AssertOffsetAndLength(index, sizeof(float));
            return BinaryPrimitives.ReadSingleLittleEndian(_buffer.AsSpan(index));
        }

        public double GetDouble(int index)
        {
            AssertOffsetAndLength(index, sizeof(double));
            return BinaryPrimitives.ReadDoubleLittleEndian(_buffer.AsSpan(index));
        }
    }
}
