/*
 * Turns one asset's YAML text into the object passed in as the stub, filling that object in place.
 * The deserializer it builds uses AssetObjectFactory, so the first object of the stub's type is
 * the stub itself. It also uses UnityAssetNodeDeserializer to resolve and queue references to
 * other assets, hex list converters to read packed integer lists, and the given binary serializer,
 * which all of these feed as they read. Parsing starts past the stream, document and mapping
 * openings and the first key, so only the asset's body goes to the deserializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LansaLix;
using LansaLix.SharedDataLoader.UnityEngine;
using XNode;
using LansaLix.SharedDataLoader.YamlDotNet.Core;
using LansaLix.SharedDataLoader.YamlDotNet.Core.Events;
using LansaLix.SharedDataLoader.YamlDotNet.Serialization;
using LansaLix.SharedDataLoader.YamlDotNet.Serialization.NodeDeserializers;
using LansaLix.SharedDataLoader.YamlDotNet.Serialization.ObjectFactories;
using Log = LansaLix.Log;

namespace LansaLix.SharedDataLoader
{
    public static class DeserializeUnityAsset
    {
        public static bool Deserialize(UnityAsset assetStub, string parentAssetGuid, string parentAssetDebugName, string yamlText,
            Queue<UnityAsset> assetsToLoad, AssetLibrary assetLibrary, IAresBinarySerializer binarySerializer)
        {
            // convert yaml text into deserialized object
            StringReader input = new StringReader(yamlText);
            
            DeserializerBuilder deserializerBuilder = new DeserializerBuilder();
            deserializerBuilder.IgnoreUnmatchedProperties();
            deserializerBuilder.WithObjectFactory(new AssetObjectFactory(assetStub, new DefaultObjectFactory()));
            // The new node deserializer wraps the builder's existing ObjectNodeDeserializer, so
            // plain objects are still built by it before any reference handling runs.
            deserializerBuilder.WithNodeDeserializer(new UnityAssetNodeDeserializer(deserializerBuilder.FindNodeDeserializer(typeof(ObjectNodeDeserializer)),
                parentAssetGuid, parentAssetDebugName, assetsToLoad, assetLibrary, yamlText));
            // Each converter gets the number of hex digits per element and whether its byte pairs
            // must be reversed; the one-byte types (sbyte, byte) use 2 digits and need no
            // reversing.
            deserializerBuilder.WithTypeConverter(new ListTypeConverter<int>(8, true, i => Convert.ToInt32(i,16)));
            deserializerBuilder.WithTypeConverter(new ListTypeConverter<sbyte>(2, false, i => Convert.ToSByte(i, 16)));
            deserializerBuilder.WithTypeConverter(new ListTypeConverter<short>(4, true, i => Convert.ToInt16(i, 16)));
            deserializerBuilder.WithTypeConverter(new ListTypeConverter<long>(16, true, i => Convert.ToInt64(i, 16)));
            deserializerBuilder.WithTypeConverter(new ListTypeConverter<uint>(8, true, i => Convert.ToUInt32(i, 16)));
            deserializerBuilder.WithTypeConverter(new ListTypeConverter<byte>(2, false, i => Convert.ToByte(i, 16)));
            deserializerBuilder.WithTypeConverter(new ListTypeConverter<ushort>(4, true, i => Convert.ToUInt16(i, 16)));
            deserializerBuilder.WithTypeConverter(new ListTypeConverter<ulong>(16, true, i => Convert.ToUInt64(i, 16)));
            deserializerBuilder.WithAresBinarySerializer(binarySerializer);
            IDeserializer deserializer = deserializerBuilder.Build();
                
            Parser parser = new Parser(input);
            parser.Expect<StreamStart>();
            parser.Expect<DocumentStart>();
            parser.Expect<MappingStart>();

            // This scalar is the top-level key of the mapping and its value is not used; reading
            // it leaves the parser at the start of the asset body.
            Scalar scalar = parser.Expect<Scalar>();
            UnityAsset result = deserializer.Deserialize(parser, assetStub.GetType()) as UnityAsset;

            // Because the object factory hands back the stub for the first object of its type, the
            // result should be that same instance; otherwise this is logged as a failed assertion.
            Log.Assert(LogGroups.AssetLoading, assetStub == result, nameof(assetStub) + "==" + nameof(result));
            
            // Returns true whenever it gets here; parse or deserialize problems surface as
            // exceptions instead.
            return true;
        }
    }
}
