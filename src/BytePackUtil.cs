/*
 * Writes unsigned values in 0, 1, 2 or 4 bytes, and writes ints as a one-byte offset from a
 * reference value when they are close enough. The writer never stores the chosen size. Instead the
 * caller gets two flag bits from GetUIntMinSizeAsBits, keeps them somewhere else, and passes them
 * back to the reader as booleans. Entity handles are shifted up by one before packing and back
 * down after reading.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using LansaLix.Ares;

namespace LansaLix
{
    public static class BytePackUtil
    {
		/// <summary>
		/// Maps a value to a size code: 0 means no bytes, bit1 means one byte, bit2 means two bytes
		/// and both bits mean four bytes. For example, 300 gives bit2. The size chosen here matches
		/// the branches of WriteUIntValueMinimized.
		/// </summary>
		public static byte GetUIntMinSizeAsBits(uint value, byte bit1, byte bit2, bool throwException)
		{
			Assert(bit1 != 0, "", throwException);
			Assert(bit2 != 0, "", throwException);
			Assert(bit1 != bit2, "", throwException);

			byte bits;
			if (value == 0)
			{
				bits = 0;
			}
			else if (value <= byte.MaxValue)
			{
				bits = bit1;
			}
			else if (value <= ushort.MaxValue)
			{
				bits = bit2;
			}
			else
			{
				bits = (byte)(bit1 | bit2);
			}

			return bits;
		}
		public static byte GetEntityHandleMinSizeAsBits(EntityHandle entityHandle, byte bit1, byte bit2, bool throwException)
		{
			// The +1 here is undone by the -1 in ReadEntityHandleMinimized, so a handle whose
			// value plus one is zero costs no bytes.
			return GetUIntMinSizeAsBits(entityHandle.Handle + 1, bit1, bit2, throwException);
		}

		public static byte GetUIntMinSizeAsBits(int value, byte bit1, byte bit2, bool throwException)
		{
			Assert(value >= 0, "", throwException);
			return GetUIntMinSizeAsBits((uint)value, bit1, bit2, throwException);
		}

		public static void WriteUIntValueMinimized(BinaryWriter writer, uint value)
		{
			// Zero writes nothing at all, and the reader returns 0 when neither flag is set.
			if (value != 0)
			{
				if (value <= byte.MaxValue)
				{
					writer.Write((byte)value);
				}
				else if (value <= ushort.MaxValue)
				{
					writer.Write((ushort)value);
				}
				else
				{
					writer.Write(value);
				}
			}
		}

		public static void WriteEntityHandleMinimized(BinaryWriter writer, EntityHandle entityHandle)
		{
			WriteUIntValueMinimized(writer, entityHandle.Handle + 1);
		}

		public static void WriteUIntValueMinimized(BinaryWriter writer, int value)
		{
			Assert(value >= 0);
			WriteUIntValueMinimized(writer, (uint)value);
		}

		public static uint ReadUIntValueMinimized(BinaryReader reader, bool bit1, bool bit2)
		{
			// Both flags must be checked first, because a four-byte value also has each single
			// flag set.
			if (bit1 && bit2)
			{
				return reader.ReadUInt32();
			}
			if (bit2)
			{
				return reader.ReadUInt16();
			}
			if (bit1)
			{
				return reader.ReadByte();
			}
			return 0;
		}

		public static EntityHandle ReadEntityHandleMinimized(BinaryReader reader, bool bit1, bool bit2, bool throwException)
		{
			return new EntityHandle(ReadUIntValueMinimizedAsInt(reader, bit1, bit2, throwException) - 1);
		}

		public static int ReadUIntValueMinimizedAsInt(BinaryReader reader, bool bit1, bool bit2, bool throwException)
		{
			uint value = ReadUIntValueMinimized(reader, bit1, bit2);
			Assert(value <= int.MaxValue, "", throwException);
			return (int)value;
		}

		/// <summary>
		/// True when the difference fits in -128..127. For example, value 1005 with reference 1000
		/// gives 5.
		/// </summary>
		public static bool CanUseSByteOffset(int value, int valueReference)
		{
			int offset = value - valueReference;
			return offset >= sbyte.MinValue && offset <= sbyte.MaxValue;
		}

		public static void WriteIntAsSByteOffset(BinaryWriter writer, int value, int valueReference)
		{
			if (CanUseSByteOffset(value, valueReference))
			{
				writer.Write((sbyte)(value - valueReference));
			}
			else
			{
				writer.Write(value);
			}
		}

		/// <summary>
		/// wasWrittenAsOffset must match the choice the writer made, such as the result of
		/// CanUseSByteOffset for the same pair. Otherwise the reader consumes the wrong number of
		/// bytes.
		/// </summary>
		public static int ReadIntAsSByteOffset(BinaryReader reader, int valueReference, bool wasWrittenAsOffset)
		{
			if (wasWrittenAsOffset)
			{
				sbyte offset = reader.ReadSByte();
				return valueReference + offset;
			}
			else
			{
				return reader.ReadInt32();
			}
		}

		/// <summary>
		/// A failed check either throws or logs together with the caller's member, file and line.
		/// It does nothing when the check passes.
		/// </summary>
		public static void Assert(bool exprTrue, string message = "", bool throwException = false, [CallerMemberName] string methodName = "???", [CallerFilePath] string sourceFile = "???", [CallerLineNumber] int lineNumber = 0)
		{
			if (!exprTrue)
			{
				if (throwException)
				{
					throw new Exception(message);
				}
				else
				{
					Log.Error(LogGroups.Engine, message, LogOptions.None, methodName, sourceFile, lineNumber);
				}
			}
		}
	}
}
