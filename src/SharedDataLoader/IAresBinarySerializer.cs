using System;

namespace LansaLix.SharedDataLoader
{
    /// <summary>
    /// Handed to the YAML converters while an asset is read, so that what they read is also written
    /// to the binary cache (SoBinarySerializer). May be null when no cache is written.
    /// </summary>
    public interface IAresBinarySerializer
    {
        void SerializeListBegin(Type itemType);
        void SerializeListEnd(int listCount);
        void SerializeEnum(Type enumType, object value);
        void SerializePrimitive(TypeCode typeCode, object value);
        void SerializeExpectedTypeHint(string guid, long fileID);
    }
}
