/*
 * Writes the binary asset format into an in-memory stream. Open writes a header of format version
 * and YAML CRC, each Serialize call emits a one-byte token and its payload, and Close flushes and
 * copies the finished bytes for GetSerializedBytes. Arrays, lists, objects and fields first write
 * a zero placeholder and push a State holding its position onto a stack. The matching End call
 * pops that State and back-patches the real count or skip size, so Begin and End calls must nest
 * strictly. Failed checks here only log and set the error flag, because OnAssert is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using LansaLix.SharedDataLoader.UnityEngine;
using YamlDotNet.Serialization;
using Debug = UnityEngine.Debug;

namespace LansaLix.SharedDataLoader
{
    public sealed class SoBinarySerializer : SoBinarySerializerBase, IAresBinarySerializer
    {
        // Serializes to an in memory stream so that we can compute a checksum over the output
        private MemoryStream writeStream;
        
        // This value should match up with the FileBufferStreamLength computed by UnityAssetManifest.cs
        private const int MemoryBufferSize = 1024;
        
        /// <summary>
        /// A second Open while already open asserts and returns without touching the stream.
        /// </summary>
        public void Open(uint setYamlCrc)
        {
            Log.Assert(LogGroups.AssetLoading, !open);
            if (open)
            {
                return;
            }

            open = true;
            writeStream = new MemoryStream();
            writer = new BinaryWriter(new BufferedStream(writeStream, MemoryBufferSize));
            version  = 0;
            // The header is 8 bytes, an Int32 version followed by a UInt32 CRC, in the same order
            // the binary reader's Open reads them.
            writer.Write(version);
            yamlCrc = setYamlCrc;
            writer.Write(yamlCrc);
        }
        
        private BinaryWriter writer = writerNone;
        /// <summary>
        /// Stays empty until the first Close and then holds the last closed result, even across a
        /// later Open.
        /// </summary>
        private byte[] serializedBytes = new byte[0];
        
        public override void Close()
        {
            if (open)
            {
                writer.Close();
                // Closing the writer flushes the BufferedStream into writeStream first;
                // MemoryStream.ToArray still works after the stream is closed.
                serializedBytes = writeStream.ToArray();
                
                writer.Dispose();
                writer = writerNone;
                writeStream = null;
                open = false;
            }
        }

        public byte[] GetSerializedBytes()
        {
            return serializedBytes;
        }

        /// <summary>
        /// A placeholder so that writer is never null while the serializer is closed.
        /// </summary>
        private static BinaryWriter writerNone = new BinaryWriter(new MemoryStream(new byte[0]));
        
        /// <summary>
        /// Intentionally empty, so a failed Assert lets writing continue here, whereas the reader
        /// throws SoBinaryException.
        /// </summary>
        protected override void OnAssert(string msg)
        {
        }

        /// <summary>
        /// The Conditional attribute strips every call unless NEVER_DEFINED is defined; the output
        /// is indented four spaces per open state.
        /// </summary>
        [Conditional("NEVER_DEFINED")]
        private void Trace(string msg)
        {
            string prefix = new string(' ', 4 * states.Count);
            Log.Info(LogGroups.AssetLoading, prefix + msg);
        }
        
        private Stack<State> states = new Stack<State>();
        
        private State PopState()
        {
            // An empty stack returns a default State whose token is None, so an unmatched End
            // fails the caller's token Assert instead of throwing InvalidOperationException from
            // Stack.Pop.
            if (states.Count > 0)
            {
                return states.Pop();
            }

            return new State();
        }
        
        private void WriteToken(Token token)
        {
            writer.Write((byte)token);
        }

        private void WriteIntAtPos(long pos, int value)
        {
            long old = writer.BaseStream.Position;
            writer.BaseStream.Position = pos;
            writer.Write(value);
            // The position is restored so that later writes keep appending after the patched
            // value.
            writer.BaseStream.Position = old;
        }
        
        private void WriteUShortAtPos(long pos, ushort value)
        {
            long old = writer.BaseStream.Position;
            writer.BaseStream.Position = pos;
            writer.Write(value);
            writer.BaseStream.Position = old;
        }

        public void SerializeNotSupported()
        {
            Assert(false, nameof(SerializeNotSupported));
        }
        
        public void SerializeArrayBegin(Type itemType) 
        {
            using(new ProfilingUtils.Sample("BinaryAssetLoader.Serialize.ArrayBegin"))
            {
                // Layout for three Int32 elements: Array token, Int32 count patched to 3, three
                // 6-byte primitives, then an End token.
                WriteToken(Token.Array);
                long pos = writer.BaseStream.Position;
                writer.Write(0);
                states.Push(new State(Token.Array, pos));
            }
        }

        public void SerializeArrayEnd(int arrayLength)
        {
            using(new ProfilingUtils.Sample("BinaryAssetLoader.Serialize.ArrayEnd"))
            {
                State state = PopState();
                Assert(state.token == Token.Array);
                // The caller supplies arrayLength; it must equal the number of values written
                // since Begin, because the reader reads exactly that many before expecting End.
                WriteIntAtPos(state.streamPos, arrayLength);
                WriteToken(Token.End);
            }
        }
        
        public void SerializeListBegin(Type itemType)
        {
            using(new ProfilingUtils.Sample("BinaryAssetLoader.Serialize.ListBegin"))
            {
                // Same layout as an array; the reader rebuilds a List<T> from the field type's
                // generic argument.
                WriteToken(Token.List);
                long pos = writer.BaseStream.Position;
                writer.Write(0);
                states.Push(new State(Token.List, pos));
            }
        }

        public void SerializeListEnd(int listCount)
        {
            using(new ProfilingUtils.Sample("BinaryAssetLoader.Serialize.ListEnd"))
            {
                State state = PopState();
                Assert(state.token == Token.List);
                WriteIntAtPos(state.streamPos, listCount);
                WriteToken(Token.End);
            }
        }

        public void SerializeNull()
        {
            using(new ProfilingUtils.Sample("BinaryAssetLoader.Serialize.Null"))
            {
                WriteToken(Token.Null);
            }
        }
        
        public void SerializeObjectBegin(Type objectType)
        {
            using(new ProfilingUtils.Sample("BinaryAssetLoader.Serialize.ObjectBegin"))
            {
                WriteToken(Token.Object);
                long pos = writer.BaseStream.Position;
                writer.Write(0);
                states.Push(new State(Token.Object, pos));
            }
        }
        
        public void SerializeObjectEnd(int numFields)
        {
            using(new ProfilingUtils.Sample("BinaryAssetLoader.Serialize.ObjectEnd"))
            {
                State state = PopState();
                Assert(state.token == Token.Object);
                // numFields must equal the number of field Begin/End pairs written, because the
                // reader loops that many times before expecting End.
                WriteIntAtPos(state.streamPos, numFields);
                WriteToken(Token.End);
            }
        }

        public void SerializeObjectFieldBegin(string fieldName)
        {
            using (new ProfilingUtils.Sample("BinaryAssetLoader.Serialize.FieldBegin"))
            {
                // A field is a length-prefixed name, a UInt16 skip size and then the value; no
                // token byte is written for the field itself.
                writer.Write(fieldName);
                long skipPos = writer.BaseStream.Position;

                // The spot where we write the skip offset once we know it.  65535 should be more than
                // enough here to hold a skip offset.
                writer.Write((ushort) 0);

                states.Push(new State(Token.Field, skipPos));
            }
        }

        public void SerializeObjectFieldEnd()
        {
            using (new ProfilingUtils.Sample("BinaryAssetLoader.Serialize.FieldEnd"))
            {
                State state = PopState();
                Assert(state.token == Token.Field);
                // The offset counts from the start of the ushort slot, so it includes those 2
                // bytes. For an Int32 value it is 2 + 1 token + 1 type code + 4 = 8, and the
                // reader skips an unknown field by seeking to slot start + 8, which lands just
                // past the value.
                long skipOffset = writer.BaseStream.Position - state.streamPos;
                Assert(skipOffset > 0, "The field skip offset is zero");
                if (skipOffset > ushort.MaxValue)
                {
                    // A size that does not fit is stored as 0. The reader asserts a nonzero size
                    // before skipping, so such a field can be read into a known field but not
                    // skipped.
                    skipOffset = 0;
                }

                ushort skipOffsetUShort = (ushort)skipOffset;
                WriteUShortAtPos(state.streamPos, skipOffsetUShort);
            }
        }

        public void SerializeEnum(Type enumType, object value)
        {
            using(new ProfilingUtils.Sample("BinaryAssetLoader.Serialize.Enum"))
            {
                WriteToken(Token.Enum);
            
                // Serialize the enum as its underlying primtive value so that we
                // can serialize any changes to the ordinal value of the enum.
                SerializePrimitive(Type.GetTypeCode(enumType.GetEnumUnderlyingType()), value);
            }
        }
        
        public void SerializePrimitive(TypeCode typeCode, object value)
        {
            using(new ProfilingUtils.Sample("BinaryAssetLoader.Serialize.Primitive"))
            {
                WriteToken(Token.Primitive);

                // We use TypeCode to identify primitives because its faster than what the FlatBuffer
                // serialization code did.
                writer.Write((byte) typeCode);

                switch (typeCode)
                {
                    // Each cast unboxes, so the boxed value must be exactly the type named by
                    // typeCode; a boxed int with TypeCode.Int64 throws InvalidCastException.
                    case TypeCode.Boolean: writer.Write((bool)  value); break;
                    case TypeCode.Byte:    writer.Write((byte)  value); break;
                    case TypeCode.Int16:   writer.Write((short) value); break;
                    case TypeCode.Int32:   writer.Write((int)   value); break;
                    case TypeCode.Int64:   writer.Write((long)  value); break;
                    case TypeCode.SByte:   writer.Write((sbyte) value); break;
                    case TypeCode.UInt16:  writer.Write((ushort)value); break;
                    case TypeCode.UInt32:  writer.Write((uint)  value); break;
                    case TypeCode.UInt64:  writer.Write((ulong) value); break;
                    case TypeCode.Single:  writer.Write((float) value); break;
                    case TypeCode.Double:  writer.Write((double)value); break;
                    case TypeCode.Decimal: writer.Write((decimal)value);break;
                    // BinaryWriter writes strings as a length prefix followed by UTF-8 bytes,
                    // which matches the reader's UTF8Encoding.
                    case TypeCode.String:  writer.Write((string)value); break;
                    case TypeCode.Char:    writer.Write((char)  value); break;
                    // An unsupported code leaves only the token and type-code bytes in the stream,
                    // with no value.
                    default:               Assert(false, $"Unsupported primitive {typeCode}"); break;
                }
            }
        }
        
        public void SerializeGuid(string guidAsString)
        {
            using(new ProfilingUtils.Sample("BinaryAssetLoader.Serialize.Guid"))
            {
                WriteToken(Token.Guid);
                // Stored as text; the reader parses it back with new Guid(string).
                writer.Write(guidAsString);
            }
        }
        
        public void SerializeExpectedTypeHint(string guid, long fileID)
        {
            // Written immediately before the value it applies to. The reader resolves the guid and
            // fileID to a Type that replaces the expected type taken from the parent field.
            WriteToken(Token.ExpectedTypeHint);
            writer.Write(guid);
            writer.Write(fileID);
        }
    }
} // namespace LansaLix.SharedDataLoader
