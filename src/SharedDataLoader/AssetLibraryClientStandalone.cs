/*
 * Asset library for a standalone client that reads its manifest and asset data from a FlatBuffer
 * bundle under the streaming assets folder, delegating both steps to shared helpers on
 * AssetLibraryServerDesktop with the Assembly-CSharp assembly name.
 */
using System.IO;

#nullable enable

namespace LansaLix.SharedDataLoader
{
    public class AssetLibraryClientStandalone : AssetLibrary
    {
        FlatBufferAssetLoader _loader;

        public AssetLibraryClientStandalone() : base(false)
        {
            // The bundle path is built once, from the streaming assets path plus the desktop
            // bundle folder and file name.
            _loader = new FlatBufferAssetLoader(Path.Combine(global::UnityEngine.Application.streamingAssetsPath, AssetLibraryServerDesktop.BundleDir, AssetLibraryServerDesktop.BundleFileName));
        }

        protected override AssetLibraryManifest CreateManifest()
        {
            return AssetLibraryServerDesktop.CreateManifestCommon(_loader, "Assembly-CSharp");
        }

        protected override YamlTextResult LoadYamlTextOrBinary(AssetLibraryManifest.Entry entry)
        {
            return AssetLibraryServerDesktop.LoadYamlTextOrBinaryCommon(_loader, entry);
        }
    }
}
