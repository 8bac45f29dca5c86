// Builds the game data bundle, StreamingAssets/SharedScriptableObjects/SharedScriptableObjects.fb, from its source: the
// manifest (SharedSoManifest.json) and the YAML asset files under Data/SharedData, read as the product's editor library
// reads them (AssetLibraryEditor), each written to binary by the same pass (SoBinarySerializer), as the client's
// library reads them from the bundle. The folder given (default: host) stands for the Unity project's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using FlatBuffers;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.GameData
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Environment.SetEnvironmentVariable(Application.DataPathVariable, Path.GetFullPath(args.Length > 0 ? args[0] : "host"));
            // A missing asset, an unknown class or a field that doesn't parse stops the build.
            Log.SetErrorThrowsException(true);

            var library = new YamlAssetLibrary();
            library.Initialize();
            library.LoadAll();

            var bundle = new FbAssetBundleT { Assets = new List<FbAssetT>() };
            bundle.Assets.Add(new FbAssetT
            {
                Name = AssetLibraryServerDesktop.ManifestFileName,
                Asset = new FbAssetTypeUnion { Type = FbAssetType.FbTextAsset, Value = new FbTextAssetT { Text = JsonSerializerShared.Serialize(library.Manifest) } }
            });
            foreach (AssetLibraryManifest.Entry entry in library.Manifest.entries)
            {
                bundle.Assets.Add(new FbAssetT
                {
                    Name = entry.GetFbAssetName(),
                    Asset = new FbAssetTypeUnion { Type = FbAssetType.FbBytesAsset, Value = new FbBytesAssetT { Bytes = new List<byte>(library.Binaries[entry]) } }
                });
            }
            // The bundle finds its assets by a binary search on the name.
            bundle.Assets.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));

            var builder = new FlatBufferBuilder(1024);
            FbAssetBundle.FinishFbAssetBundleBuffer(builder, FbAssetBundle.Pack(builder, bundle, null));
            string path = Path.Combine(Application.streamingAssetsPath, AssetLibraryServerDesktop.BundleDir, AssetLibraryServerDesktop.BundleFileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, builder.SizedByteArray());
            Console.WriteLine($"{path}: {library.Manifest.entries.Count} assets");
            return 0;
        }

        // The editor library, reading the YAML text only, keeps the binary it writes of each asset instead of caching it.
        private sealed class YamlAssetLibrary : AssetLibraryEditor
        {
            public readonly Dictionary<AssetLibraryManifest.Entry, byte[]> Binaries = new Dictionary<AssetLibraryManifest.Entry, byte[]>();
            public AssetLibraryManifest Manifest { get; private set; }

            public YamlAssetLibrary() : base(loadBinary: false, writeBinary: true)
            {
            }

            protected override AssetLibraryManifest CreateManifest()
            {
                Manifest = base.CreateManifest();
                return Manifest;
            }

            protected override void WriteBinaryToCacheFile(SoBinarySerializer binarySerializer, AssetLibraryManifest.Entry entry)
            {
                Binaries[entry] = binarySerializer.GetSerializedBytes();
            }
        }
    }
}
