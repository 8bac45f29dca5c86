/*
 * Sits in front of the standard object node deserializer and resolves references between Unity
 * assets. For fields typed Node or NodeGraph, it takes the concrete class from the fileID on the
 * current YAML line and looks it up under the parent asset's GUID. Any other node is built by the
 * wrapped deserializer and then passed to PostObjectDeserialization. That step runs Unity's
 * after-deserialize callback and swaps any UnityAsset reference for the asset library's shared
 * instance, queueing assets not yet deserialized.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using LansaLix.Logging;
using LansaLix.SharedDataLoader.UnityEngine;
using UnityEngine;
using XNode;
using LansaLix.SharedDataLoader.YamlDotNet.Core;
using LansaLix.SharedDataLoader.YamlDotNet.Serialization;

namespace LansaLix.SharedDataLoader
{
    public sealed class UnityAssetNodeDeserializer : INodeDeserializer
    {
        private INodeDeserializer _objectNodeDeserializer;
        private string _parentAssetGuid;
        private string _parentAssetDebugName;
        private Queue<UnityAsset> _assetsToLoad;
        private AssetLibrary _assetLibrary;
        private string _yamlText;
        
        public UnityAssetNodeDeserializer(INodeDeserializer objectNodeDeserializer, string parentAssetGuid, string parentAssetDebugName,
            Queue<UnityAsset> assetsToLoad, AssetLibrary assetLibrary, string yamlText)
        {
            _objectNodeDeserializer = objectNodeDeserializer;
            _parentAssetGuid = parentAssetGuid;
            _parentAssetDebugName = parentAssetDebugName;
            _assetsToLoad = assetsToLoad;
            _assetLibrary = assetLibrary;
            _yamlText = yamlText;
        }
        
        public bool Deserialize(IParser reader, Type expectedType, Func<IParser, Type, IAresBinarySerializer, object> nestedObjectDeserializer,
            IAresBinarySerializer binarySerializer, out object value)
        {
            // handle Node as a special situation because we need to instantiate the Node instead of just using expectedType
            if (expectedType == typeof(Node) || expectedType == typeof(NodeGraph))
            {
                // The fileID is read from the raw YAML text from the current event's start to the
                // next newline; a line holding {fileID: -123} yields -123.
                Mark mark = reader.Current.Start;
                int endOfLine = _yamlText.IndexOf('\n', mark.Index);
                string line = _yamlText.Substring(mark.Index, endOfLine - mark.Index);
                
                const string captureFileIdRegex = @"{fileID: (-?\w+)}";
                Match match = Regex.Match(line, captureFileIdRegex);
                long fileID = long.Parse(match.Groups[1].Value);
                
                Type type = _assetLibrary.GetClassTypeByGuid(_parentAssetGuid, fileID);
                // The fileID hint lets the binary serializer record which concrete type to build
                // for this field.
                binarySerializer?.SerializeExpectedTypeHint(_parentAssetGuid, fileID);
                value = nestedObjectDeserializer(reader, type, binarySerializer);
                // intentionally skip PostObjectDeserialization since we don't want to call it twice
                return true;
            }
            
            bool success = _objectNodeDeserializer.Deserialize(reader, expectedType, nestedObjectDeserializer, binarySerializer, out value);
            PostObjectDeserialization(success, ref value, _parentAssetGuid, _parentAssetDebugName, _assetsToLoad, _assetLibrary);
            return success;
        }
        
        /// <summary>
        /// Public and static so other deserialization paths can apply the same reference
        /// resolution.
        /// </summary>
        public static void PostObjectDeserialization(bool success, ref object deserializedObject, string parentAssetGuid, string parentAssetDebugName,
            Queue<UnityAsset> assetsToLoad, AssetLibrary assetLibrary)
        {
            {
                // The callback runs even when deserialization failed, before the success check.
                ISerializationCallbackReceiver callback = deserializedObject as ISerializationCallbackReceiver;
                callback?.OnAfterDeserialize();
            }

            if (!success)
                return;

            UnityAsset unityAsset = deserializedObject as UnityAsset;
            if (unityAsset == null)
                return;
            
            if (unityAsset.IsNullAssetRef())
            {
                // A reference that points at no asset becomes a null field value.
                deserializedObject = null;
                return;
            }

            if (unityAsset.IsNullGuid())
            {
                // A reference without a GUID points into the parent asset's own file, so it takes
                // the parent's GUID.
                unityAsset.SetGuid(parentAssetGuid);
            }

            bool isDeserialized = assetLibrary.HasAsset(unityAsset.GetGuid(), unityAsset.GetFileID());

            // A reference that is neither loaded nor listed in the library is logged and replaced
            // with null.
            if (!isDeserialized && !(unityAsset is UnknownAsset))
            {
                // don't worry about UnknownAsset because it can exist without an AssetEntry
                if (assetLibrary.FindEntryFromGuid(unityAsset.GetGuid(), unityAsset.GetFileID(), false) == null)
                {
                    Log.Error(LogGroups.AssetLoading, $"Reference GUID {unityAsset.GetGuid()}, File ID {unityAsset.GetFileID()} couldn't be found in {parentAssetDebugName}");
                    deserializedObject = null;
                    return;
                }
            }

            // make sure we load other assets if a file references external assets by tag
            if (!isDeserialized)
            {
                // Queued so the caller goes on to load assets that are referenced but not yet
                // deserialized.
                assetsToLoad.Enqueue(unityAsset);
            }

            // overwrite the object being deserialized with the existing one
            deserializedObject = assetLibrary.GetAssetOrAddStub(unityAsset);
        }
    }
}
