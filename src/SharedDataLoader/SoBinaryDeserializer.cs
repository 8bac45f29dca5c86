using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Mime;
using System.Reflection;
using LansaLix.SharedDataLoader.UnityEngine;
using YamlDotNet.Helpers;
using static LansaLix.SharedDataLoader.UnityAssetNodeDeserializer;

namespace LansaLix.SharedDataLoader
{
// Deserializes a stream containing binary format data
public sealed class SoBinaryDeserializer : SoBinarySerializerBase
{
    /// <summary>
    /// Shared empty reader so reader is never null while closed; reads on it fail at end of stream.
    /// </summary>
    private static BinaryReader readerNone = new BinaryReader(new MemoryStream(new byte[0]));
    
    /// <summary>
    /// The stream must be seekable: it is rewound to 0 and the header is read as int32 version then
    /// uint32 yaml CRC, matching SoBinarySerializer.Open.
    /// </summary>
    public void Open(Stream stream, ClassFieldCache setFieldCache, bool leaveStreamOpen)
    {
        Log.Assert(LogGroups.AssetLoading, !open);
        // Opening twice is ignored after the assert, leaving the first stream in place.
        if (open)
        {
            return;
        }

        open = true;
        stream.Position = 0;
        
        reader = new BinaryReader(stream, new System.Text.UTF8Encoding(), leaveStreamOpen);
        
        fieldCache = setFieldCache;

        version  = reader.ReadInt32();
        yamlCrc = reader.ReadUInt32();
    }
    
    private BinaryReader reader = readerNone;
    
    public override void Close()
    {
        if (open)
        {
            reader.Dispose();
            reader = readerNone;
            open = false;
        }
    }
    
    /// <summary>
    /// Any failed Assert aborts deserialization by throwing; Deserialize catches it and sets
    /// hadError.
    /// </summary>
    protected override void OnAssert(string msg)
    {
        throw new SoBinaryException(msg);
    }
    
    private Token ReadToken()
    {
        return (Token)reader.ReadByte();
    }
    
    private UnityAsset assetDeserialized;
    private ClassFieldCache fieldCache;
    private string parentAssetGuid;
    private string parentAssetDebugName;
    Queue<UnityAsset> assetsToLoad;
    AssetLibrary assetLibrary;
    int numObjectsSoFar;

    /// <summary>
    /// Reads one top-level value into assetStub; errors are logged and recorded in hadError, never
    /// rethrown, so callers must check HadError.
    /// </summary>
    public void Deserialize(UnityAsset assetStub, string setParentAssetGuid, string setParentAssetDebugName, 
                            Queue<UnityAsset> setAssetsToLoad, AssetLibrary setAssetLibrary)
    {
        assetDeserialized = assetStub;
        parentAssetGuid = setParentAssetGuid;
        parentAssetDebugName = setParentAssetDebugName;
        assetsToLoad = setAssetsToLoad;
        assetLibrary = setAssetLibrary;
        numObjectsSoFar = 0;
        try
        {
            DeserializeValue(assetStub.GetType());
        }
        catch (Exception exc)
        {
            hadError = true;
            Log.Error(LogGroups.AssetLoading, exc.ToString());
        }
    }
    
    private object DeserializeValue(Type expectedType)
    {
        Token token = ReadToken();
        // A type hint may precede any value and replaces the declared field type, e.g. a subclass
        // stored in a base-class field.
        if (token == Token.ExpectedTypeHint)
        {
            // Can override expectedType that we figured out from the parent object when we deserialized its fields.
            expectedType = DeserializeExpectedTypeHint();
            token = ReadToken();
        }
        switch (token)
        {
            case Token.Primitive: return DeserializePrimitive(expectedType);
            case Token.Enum:      return DeserializeEnum(expectedType);
            case Token.Object:    return DeserializeObject(expectedType);
            case Token.Array:     return DeserializeArray(expectedType);
            case Token.List:      return DeserializeList(expectedType);
            case Token.Null:      return DeserializeNull(expectedType);
            case Token.Guid:      return DeserializeGuid(expectedType);
            default:
                Assert(false, $"{nameof(SoBinaryDeserializer)}: Unknown token {token}");
                return null;
        }
    }
    
    /// <summary>
    /// Layout: int32 length, that many values, then an End token.
    /// </summary>
    private object DeserializeArray(Type expectedType)
    {
        int arrayLength = reader.ReadInt32();
        Type typeToDeserialize = expectedType.GetElementType();
        var array = Array.CreateInstance(typeToDeserialize, arrayLength);
        
        for (int i = 0; i < arrayLength; i++)
        {
            array.SetValue(DeserializeValue(typeToDeserialize), i);
        }
        
        Token expectToken = ReadToken();
        Assert(expectToken == Token.End);
        
        return array;
    }
    
    // typeToDeserialize is the type of the generic list such as "List<int>", not the type wrapped in a list.
    // Returns an instance of the list - it's returned from DeserializeValue, which is pulled from a field of a parent object.
    private object DeserializeList(Type expectedType)
    {
        // Layout matches arrays: int32 count, items, End token; expectedType must be a generic
        // type whose first argument is the item type.
        int listCount = reader.ReadInt32();
        
        // Get the type of the value that the generic list holds
        Type itemType = expectedType.GetGenericArguments()[0];
        
        // Create a list of that type.
        IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
        
        // Populate the list with the data:
        for (int i = 0; i < listCount; i++)
        {
            list.Add(DeserializeValue(itemType));
        }
        
        Token expectToken = ReadToken();
        Assert(expectToken == Token.End);
        
        return list;
    }
    
    private object DeserializeNull(Type expectedType)
    {
        return null;
    }
    
    /// <summary>
    /// Layout: int32 field count, then per field a string name, a uint16 skip size and the value,
    /// then an End token.
    /// </summary>
    private object DeserializeObject(Type expectedType)
    {
        int numFields     = reader.ReadInt32();

        // The first object read fills the supplied stub so the caller's instance is the one
        // populated; every later object is created fresh and needs a parameterless constructor.
        object deserializedObject = numObjectsSoFar == 0 ? assetDeserialized : Activator.CreateInstance(expectedType);

        ++numObjectsSoFar;

        for (int i = 0; i < numFields; ++i)
        {
            string fieldName  = reader.ReadString();
            // Position before the size field, because the writer measures the skip from there.
            long fieldStart   = reader.BaseStream.Position;
            ushort fieldSize  = reader.ReadUInt16();
            
            // Ignoring the classname for now since we know what the object type should be from the loader.

            FieldInfo fieldInfo = fieldCache.GetFieldInfo(expectedType, fieldName);
            
            // Fields are matched by name only, so reordered or added fields still load.
            if (fieldInfo != null)
            {
                object value = DeserializeValue(fieldInfo.FieldType);
                fieldInfo.SetValue(deserializedObject, value);
            }
            else
            {
                Log.Assert(LogGroups.AssetLoading, fieldSize > 0, $"Failed to deserialize {expectedType} trying to skip field {fieldName} but its skip offset is too large.  Ask Riley to fix the data by hand.");
                
                // Field value doesn't exist in current type, so skip past it.
                // If the data has been corrupted this will definitely fail, so we have
                // to be careful about that.
                reader.BaseStream.Position = fieldStart + fieldSize;
            }
        }

        Token expectToken = ReadToken();
        Assert(expectToken == Token.End);
        
        // Runs after all fields are set so post-processing sees the complete object.
        PostObjectDeserialization(true, ref deserializedObject, parentAssetGuid, parentAssetDebugName, assetsToLoad, assetLibrary);

        return deserializedObject;
    }
    
    /// <summary>
    /// An Enum token is always followed by a Primitive token holding the underlying integer value.
    /// </summary>
    private object DeserializeEnum(Type expectedType)
    {
        Assert(expectedType.IsEnum, expectedType.Name);
        Token expectToken = ReadToken();
        Assert(expectToken == Token.Primitive);
        
        // We stored it as a primitive type, so grab the number value first
        object value = DeserializePrimitive(expectedType.GetEnumUnderlyingType());
        
        // Then convert back to the enum.
        return Enum.ToObject(expectedType, value);
    }
    
    private object DeserializePrimitive(Type expectedType)
    {
        // We use TypeCode to identify types because it is much faster than the old string based
        // handling that came from FlatBuffers.
        TypeCode typeCode = (TypeCode)reader.ReadByte();
        
        switch (typeCode)
        {
            case TypeCode.Boolean: return reader.ReadBoolean();
            case TypeCode.Byte:    return reader.ReadByte();
            case TypeCode.Int16:   return reader.ReadInt16();
            case TypeCode.Int32:   return reader.ReadInt32();
            case TypeCode.Int64:   return reader.ReadInt64();
            case TypeCode.SByte:   return reader.ReadSByte();
            case TypeCode.UInt16:  return reader.ReadUInt16();
            case TypeCode.UInt32:  return reader.ReadUInt32();
            case TypeCode.UInt64:  return reader.ReadUInt64();
            case TypeCode.Single:  return reader.ReadSingle();
            case TypeCode.Double:  return reader.ReadDouble();
            case TypeCode.Decimal: return reader.ReadDecimal();
            case TypeCode.String:  return reader.ReadString();
            case TypeCode.Char:    return reader.ReadChar();
            default:               Assert(false, $"Unsupported primitive {typeCode}"); return null;
        }
    }
    
    // Deserializes a guid, returning an instance of the System.Guid type.
    private object DeserializeGuid(Type expectedType)
    {
        Assert(expectedType == typeof(Guid), expectedType.Name);
        // The GUID is stored as a string and must parse as a Guid or this throws.
        return new Guid(reader.ReadString());
    }
    
    /// <summary>
    /// Reads a string guid and int64 fileID; the class type is resolved through the asset library,
    /// which must be set by Deserialize first.
    /// </summary>
    public Type DeserializeExpectedTypeHint()
    {
        string guid = reader.ReadString();
        long fileID = reader.ReadInt64();
        
        Type expectedType = assetLibrary.GetClassTypeByGuid(guid, fileID);
        Assert(expectedType != null);

        return expectedType;
    }
}
} // namespace LansaLix.SharedDataLoader
