/*
 * Describes the serialized list of assets a library can load: each entry pairs an asset id with
 * its name, class name, optional data id and the offset of its YAML text, plus the runtime class
 * type and loaded object, which are not serialized.
 */
using System;
using System.Collections.Generic;
#nullable enable

namespace LansaLix.SharedDataLoader
{
    [Serializable]
    public class AssetLibraryManifest
    {
        public const int CurrentVersion = 2;

        [Serializable]
        public class Entry
        {
            public AssetID assetID;
            public string name;

            public string className;
            [NonSerialized]
            public Type classType;

            public string? dataId;

            public int yamlTextIndex;

            // When used as an optimization for BaseData classes (i.e. the SO asset libraries), holds an instance of a class that is also
            // a BaseData class.
            [NonSerialized]
            public UnityEngine.UnityAsset? asset;

            public bool HasAsset()
            {
                return asset != null;
            }

            /// <summary>
            /// Drops the namespace, so name X, class Game.Item, guid g and file id 5 give
            /// X-Item-g-5; a class name ending in a dot is kept whole.
            /// </summary>
            public string GetUniqueFileName()
            {
                var cName = className;
                int index = className.LastIndexOf('.');
                if (index >= 0 && index + 1 < className.Length)
                {
                    cName = className.Substring(index + 1);
                }
                return $"{name}-{cName}-{assetID._guid}-{assetID._fileID}";
            
            }

            public string GetFbAssetName()
            {
                return $"{assetID._guid}-{assetID._fileID}";
            }

            public override string ToString()
            {
                // A null data id becomes an empty string, so the text starts with a dash.
                return dataId + "-" + name + "-" + className;
            }
        };

        public int version = CurrentVersion;
        public List<Entry> entries = new List<Entry>();
    }
}
