/*
 * Builds an asset library from one FlatBuffer bundle file. CreateManifest reads a JSON manifest
 * text asset from the bundle, deserializes it, and resolves each entry's class name to a Type in a
 * named assembly. LoadYamlTextOrBinary then fetches a single entry's bytes from the same bundle
 * and wraps them in a stream. The static Common methods take the loader and assembly name as
 * parameters instead of using the instance field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LansaLix.Ares;
using UnityEngine;
using YamlDotNet.Serialization;

namespace LansaLix.SharedDataLoader
{
public class AssetLibraryServerDesktop : AssetLibrary
{
    public static readonly string EditorSoDir = "Data/SharedData";
    
    public static readonly string ManifestFileName = "SharedSoManifest.json";

    public static readonly string BundleDir      = "SharedScriptableObjects";
    
    public static readonly string BundleFileName = "SharedScriptableObjects.fb";
    
    private FlatBufferAssetLoader _loader;

    public AssetLibraryServerDesktop() : base(false)
    {
        // The Bundle loader currently takes the entire path instead of joining dir and file together, so we do that here.
        string binaryBundlePath = Path.Combine("./../../../../../../ArtemisClientUnity/Assets/StreamingAssets", BundleDir, BundleFileName);
        // The combined path is relative to the process's current working directory, so the bundle
        // is found only when the process starts at the matching directory depth.
        _loader = new FlatBufferAssetLoader(binaryBundlePath);
    }

    protected override AssetLibraryManifest CreateManifest()
    {
        return CreateManifestCommon(_loader, "ArtemisSimulationShared");
    }

    protected override YamlTextResult LoadYamlTextOrBinary(AssetLibraryManifest.Entry entry)
    {
        return LoadYamlTextOrBinaryCommon(_loader, entry);
    }

    public static AssetLibraryManifest CreateManifestCommon(FlatBufferAssetLoader loader, string assemblyName)
    {
        Log.Info(LogGroups.Engine, $"Begin loading FlatBuffer asset from file: {ManifestFileName}");
        // LoadAsset returns a nullable, and a missing or unreadable manifest shows up as HasValue
        // being false.
        FbTextAsset? manifestAsset = loader.LoadAsset<FbTextAsset>(FbAssetType.FbTextAsset, ManifestFileName);
        Log.Info(LogGroups.Engine, $"End loading FlatBuffer asset from file");
        
        if (!manifestAsset.HasValue)
        {
            Log.Error(LogGroups.AssetLoading, $"Failed to load manifest {ManifestFileName}");
            // Returns a default-constructed manifest instead of null; no class types are resolved
            // for it.
            return new AssetLibraryManifest();
        }

        Log.Info(LogGroups.Engine, $"Begin deserializing FlatBuffer text asset");
        AssetLibraryManifest manifest = JsonSerializerShared.Deserialize<AssetLibraryManifest>(manifestAsset.Value.Text);
        Log.Info(LogGroups.Engine, $"End deserializing FlatBuffer text asset");
        
        SetManifestClassTypes(manifest, assemblyName);
        
        return manifest;
    }

    public static void SetManifestClassTypes(AssetLibraryManifest manifest, string assemblyName)
    {
        Log.Info(LogGroups.Engine, $"Begin determining class types for all manifest entries - count: {manifest.entries.Count}");
        // Classtype lookups here are very expensive (554 lookups take 1007 ms), so we create a 
        // dictionary to cache the results from class name strings.
        var classNameToTypeCache = new Dictionary<string, Type>();
        foreach (AssetLibraryManifest.Entry entry in manifest.entries)
        {
            // See AssetLibraryManifest.Entry.className for why we get the class type this way:
            string assemblyQualifiedClassName = entry.className + "," + assemblyName;

            if (!classNameToTypeCache.TryGetValue(assemblyQualifiedClassName, out Type type))
            {
                // This Type.GetType overload returns null rather than throwing when the type is
                // missing. The null is cached too, so each unknown name is looked up once but
                // logged for every entry that uses it.
                type = Type.GetType(assemblyQualifiedClassName);
                classNameToTypeCache[assemblyQualifiedClassName] = type;
            }

            entry.classType = type;

            if (entry.classType == null)
            {
                Log.Error(LogGroups.AssetLoading, $"CreateManifest: Failed to find class named {assemblyQualifiedClassName}");
            }
        }
        Log.Info(LogGroups.Engine, $"End determining class types for all manifest entries");
    }

    public static YamlTextResult LoadYamlTextOrBinaryCommon(FlatBufferAssetLoader loader, AssetLibraryManifest.Entry entry)
    {
        string fbAssetName = entry.GetFbAssetName();
        FbBytesAsset? fbAsset = loader.LoadAsset<FbBytesAsset>(FbAssetType.FbBytesAsset, fbAssetName);
        if (fbAsset.HasValue)
        {
            // The stream wraps the bundle bytes directly and starts at position 0.
            return new YamlTextResult(new MemoryStream(fbAsset.Value.GetBytesArray()));
        }
        
        Log.Error(LogGroups.AssetLoading, $"Failed to load asset {fbAssetName} {entry}");
        // A default result signals failure to the caller after the error is logged.
        return new YamlTextResult();
    }
}
} // namespace LansaLix.SharedDataLoader
