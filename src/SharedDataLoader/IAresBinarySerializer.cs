using System;

namespace LansaLix.SharedDataLoader
{
    /// <summary>
    /// Handed to the YAML deserializers while an asset is read, so that what they read is also
    /// written to the binary cache (SoBinarySerializer). May be null when no cache is written.
    /// </summary>
    public interface IAresBinarySerializer
    {
        void SerializeNull();
        void SerializeArrayBegin(Type itemType);
        void SerializeArrayEnd(int arrayLength);
        void SerializeListBegin(Type itemType);
        void SerializeListEnd(int listCount);
        void SerializeObjectBegin(Type objectType);
        void SerializeObjectEnd(int numFields);
        void SerializeObjectFieldBegin(string fieldName);
        void SerializeObjectFieldEnd();
        void SerializeEnum(Type enumType, object value);
        void SerializePrimitive(TypeCode typeCode, object value);
        void SerializeGuid(string guidAsString);
        void SerializeExpectedTypeHint(string guid, long fileID);
    }
}
