/*
 * Asset library for the cloud server that reads its manifest and asset data from a FlatBuffer
 * bundle at a relative path, using the shared desktop helpers with the ArtemisSimulationShared
 * assembly name.
 */
using System.IO;

#nullable enable

namespace LansaLix.SharedDataLoader
{
    public class AssetLibraryServerCloud : AssetLibrary
    {
        public static readonly string BundleDir = "SharedData";
        public static readonly string BundleFileName = "SharedScriptableObjects.fb";

        FlatBufferAssetLoader _loader;

        public AssetLibraryServerCloud() : base(false)
        {
            // The path is relative, so it is resolved against the process's current working
            // directory.
            _loader = new FlatBufferAssetLoader(Path.Combine(BundleDir, BundleFileName));
        }

        protected override AssetLibraryManifest CreateManifest()
        {
            return AssetLibraryServerDesktop.CreateManifestCommon(_loader, "ArtemisSimulationShared");
        }

        protected override YamlTextResult LoadYamlTextOrBinary(AssetLibraryManifest.Entry entry)
        {
            return AssetLibraryServerDesktop.LoadYamlTextOrBinaryCommon(_loader, entry);
        }
    }
}
