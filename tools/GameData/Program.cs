// Builds the game data bundle, StreamingAssets/SharedScriptableObjects/SharedScriptableObjects.fb, from its source: the
// manifest (SharedSoManifest.json) and the YAML asset files under Data/SharedData, read as the product's editor library
// reads them (AssetLibraryEditor), each written to binary by the same pass (SoBinarySerializer), as the client's
// library reads them from the bundle. It also bakes each chunk's navigation mesh, StreamingAssets/Navigation/
// <chunk id>_NavMeshTiles.bytes, with the product's navigation tool (NavigationSurfaceController) from the chunk's
// walkable area (its aabbMin to aabbMax), and copies each ink story under Data/Ink (the ink compiler's JSON) as it is
// to StreamingAssets/Addressables/<guid>.json, the guid read from the story's Unity .meta file, where the Addressables
// stand-in loads it. The folder given (default: host) stands for the Unity project's data folder.
// The bake is an editor tool: calls to it are kept only where UNITY_EDITOR is defined.
#define UNITY_EDITOR
using System;
using System.Collections.Generic;
using System.IO;
using FlatBuffers;
using LansaLix.Ares;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.AI;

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

            string addressablesPath = Path.Combine(Application.streamingAssetsPath, "Addressables");
            Directory.CreateDirectory(addressablesPath);
            foreach (string storyPath in Directory.GetFiles(Path.Combine(Application.dataPath, "Data", "Ink"), "*.json"))
            {
                string guid = Array.Find(File.ReadAllLines(storyPath + ".meta"), line => line.StartsWith("guid: ")).Substring("guid: ".Length);
                string addressablePath = Path.Combine(addressablesPath, guid + ".json");
                File.Copy(storyPath, addressablePath, true);
                Console.WriteLine($"{addressablePath}: {Path.GetFileName(storyPath)}");
            }

            // The engine stand-in always reports itself playing, so the bake's editor-only asserts are only logged.
            Log.SetErrorThrowsException(false);
            Directory.CreateDirectory(WorldStateNavigation.NavDataRootPath);
            WorldStateNavigation.CreateClientInstance();
            foreach (Chunk chunk in library.GetDataList<Chunk>())
            {
                BakeNavigation(chunk);
            }
            return 0;
        }

        // The chunk's walkable area as one ground rectangle under the navigation tool, baked into the chunk's tile file.
        private static void BakeNavigation(Chunk chunk)
        {
            Vector2 min = new Vector2((float)chunk.aabbMin.fixedX, (float)chunk.aabbMin.fixedY);
            Vector2 max = new Vector2((float)chunk.aabbMax.fixedX, (float)chunk.aabbMax.fixedY);
            GameObject chunkObject = new GameObject(chunk.name);
            NavigationSurfaceController surface = chunkObject.AddComponent<NavigationSurfaceController>();
            surface.UseGeometry = NavMeshCollectGeometry.RenderMeshes;
            GameObject ground = new GameObject("Ground");
            ground.transform.SetParent(chunkObject.transform);
            Mesh mesh = new Mesh
            {
                vertices = new[] { new Vector3(min.x, 0, min.y), new Vector3(max.x, 0, min.y), new Vector3(max.x, 0, max.y), new Vector3(min.x, 0, max.y) },
                triangles = new[] { 0, 1, 2, 0, 2, 3 }
            };
            mesh.RecalculateBounds();
            ground.AddComponent<MeshFilter>().sharedMesh = mesh;

            string navigationPath = WorldStateNavigation.GetNavMeshAssetFilePath(chunk.Guid);
            File.Delete(navigationPath);
            surface.BuildNavigationAsset(chunk.Guid);
            UnityEngine.Object.DestroyImmediate(chunkObject);
            Console.WriteLine($"{navigationPath}: {chunk.name}");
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
