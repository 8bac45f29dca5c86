/*
 * Reads a FlatBuffer asset bundle file on first use and returns typed assets looked up by name.
 * The whole file is read into a buffer on the first LoadAsset call, and the buffer and root bundle
 * are kept for later calls. If loading throws, the buffer is reset to null, so the next call tries
 * the file again. Before reading, a bundle under the shared scriptable objects streaming-assets
 * path has its write time compared with the files in the SharedData folder, and warnings are
 * logged when it is missing or older. IsBundleOutOfDate is public and static, so it can run
 * without an instance.
 */
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.Logging;
using FlatBuffers;
using System.IO;
using System.Collections.Generic;

namespace LansaLix.SharedDataLoader
{
    public class FlatBufferAssetLoader
    {
        private string _fbFilePath;
        /// <summary>
        /// Null means not loaded yet or the last load failed; IsFileLoaded depends only on this.
        /// </summary>
        private ByteBuffer _byteBuffer;
        private FbAssetBundle _assetBundle;

        public FlatBufferAssetLoader(string fbFilePath)
        {
            _fbFilePath = fbFilePath;
        }

        private bool IsFileLoaded()
        {
            return _byteBuffer != null;
        }

        private void LoadFile()
        {
            Log.Info(LogGroups.Engine, "Begin loading FlatBuffer asset file");

            // Any exception, including a missing file, is logged and swallowed here; LoadAsset
            // then returns null.
            try
            {
                CheckForBundleOutOfDate();

                _byteBuffer = new ByteBuffer(File.ReadAllBytes(_fbFilePath));
                _assetBundle = FbAssetBundle.GetRootAsFbAssetBundle(_byteBuffer);
            }
            catch (System.Exception e)
            {
                Log.Error(LogGroups.AssetLoading, $"Failed to load {_fbFilePath} {e}");
                // Clearing the buffer marks the load as failed, so TryToLoadFile reports false and
                // retries on the next call.
                _byteBuffer = null;
            }

            Log.Info(LogGroups.Engine, "End loading FlatBuffer asset file");
        }
        
        /// <summary>
        /// Attempts the load only while no buffer is held, then reports whether one is now
        /// available.
        /// </summary>
        private bool TryToLoadFile()
        {
            if (!IsFileLoaded())
            {
                LoadFile();
            }

            return IsFileLoaded();
        }

        /// <summary>
        /// Returns null, with an error logged, when the file can't be loaded, the name isn't in the
        /// bundle, the stored type differs from assetType, or the asset's table can't be read as T.
        /// </summary>
        public T? LoadAsset<T>(FbAssetType assetType, string assetName) where T : struct, IFlatbufferObject
        {
            // Will need to separate this logic out when we have an asset bundles that holds multiple types
            if (!TryToLoadFile())
            {
                return null;
            }

            // The asset is looked up by its name key in the bundle's asset vector.
            FbAsset ? asset = _assetBundle.AssetsByKey(assetName);
            if (!asset.HasValue)
            {
                Log.Error(LogGroups.AssetLoading, "Failed to find asset " + assetName + " in " + _fbFilePath);
                return null;
            }
            
            if (asset.Value.AssetType != assetType)
            {
                Log.Error(LogGroups.AssetLoading, $"Failed to load asset {assetName} in {_fbFilePath}.  Expected type {assetType} but asset is type {asset.Value.AssetType}.");
                return null;
            }

            T? flatBuffObject = asset.Value.Asset<T>();
            T? typedThing = flatBuffObject.HasValue ? flatBuffObject.Value : default(T?);
            if (!typedThing.HasValue)
            {
                Log.Error(LogGroups.AssetLoading, "Failed to load text asset " + assetName + " in " + _fbFilePath + ".  Failed to cast it or asset was null.");
                return null;
            }

            return typedThing.Value;
        }

        /// <summary>
        /// Only logs warnings; loading goes ahead whether or not the bundle is stale.
        /// </summary>
        private void CheckForBundleOutOfDate()
        {
            string lcFbFilePath = LansaLix.CoreUtilShared.NormalizePath(_fbFilePath);

            string fbAssetBundlePathFragment = Path.Combine("ArtemisClientUnity", "Assets", "StreamingAssets", "SharedScriptableObjects");

            // Bundles outside the shared scriptable objects folder skip the staleness check.
            if (!lcFbFilePath.Contains(fbAssetBundlePathFragment))
            {
                return;
            }
            List<FileInfo> newerFilesFound = new List<FileInfo>();
            // An empty list with a true result means the bundle file itself doesn't exist, which
            // the else branch reports as not found.
            if (!IsBundleOutOfDate(lcFbFilePath, newerFilesFound))
            {
                return;
            }

            if (newerFilesFound.Count > 0)
            {
                Log.Warning(LogGroups.AssetLoading, "***");
                Log.Warning(LogGroups.AssetLoading, "*** WARNING: ASSET BUNDLE OLDER THAN SCRIPTABLE OBJECT ASSETS ***");
                Log.Warning(LogGroups.AssetLoading, "***");
                Log.Warning(LogGroups.AssetLoading, "*** Asset bundle file: " + Path.GetFileName(lcFbFilePath));

                foreach (FileInfo file in newerFilesFound)
                {
                    Log.Warning(LogGroups.AssetLoading, "*** Newer file: " + Path.GetFileName(file.FullName));
                }
                Log.Warning(LogGroups.AssetLoading, "***");
                Log.Warning(LogGroups.AssetLoading, "*** In the Editor, do the \"LansaLix/Refresh Shared Data\" menu item");
                Log.Warning(LogGroups.AssetLoading, "***");
                
            }
            else
            {
                Log.Warning(LogGroups.AssetLoading, "***");
                Log.Warning(LogGroups.AssetLoading, "*** ERROR: ASSET BUNDLE NOT FOUND ***");
                Log.Warning(LogGroups.AssetLoading, "***");
                Log.Warning(LogGroups.AssetLoading, "*** Asset bundle file: " + Path.GetFileName(lcFbFilePath));
                Log.Warning(LogGroups.AssetLoading, "***");
                Log.Warning(LogGroups.AssetLoading, "*** In the Editor, do the \"LansaLix/Refresh Shared Data\" menu item");
                Log.Warning(LogGroups.AssetLoading, "***");
            }
        }

        // Returns true if the fbFilePath bundle is out of date from the SharedData asset files.   Optionally recieve
        // a list of the files that are newer than the bundle file.
        public static bool IsBundleOutOfDate(string fbFilePath, List<FileInfo> newerAssetFilesResult = null)
        {
            FileInfo bundleFileInfo = new FileInfo(fbFilePath);
            if (!bundleFileInfo.Exists)
            {
                return true;
            }

            // The source folder is two levels above the bundle's folder, under Data/SharedData;
            // for a bundle in Assets/StreamingAssets/SharedScriptableObjects this resolves to
            // Assets/Data/SharedData.
            DirectoryInfo assetDataSharedDirInfo = new DirectoryInfo(Path.Combine(Path.GetDirectoryName(fbFilePath), "../../Data/SharedData"));
            if (!assetDataSharedDirInfo.Exists)
            {
                // With no source folder there is nothing to compare against, so the bundle counts
                // as up to date.
                return false;
            }

            List<FileInfo> newerFilesFound = newerAssetFilesResult == null ? new List<FileInfo>() : newerAssetFilesResult;
            // A list supplied by the caller is cleared so it holds only this scan's results.
            newerFilesFound.Clear();

            // Check if the asset files are newer than the asset bundle
            foreach (var file in assetDataSharedDirInfo.GetFiles("*.*", SearchOption.AllDirectories))
            {
                // Unity .meta files are ignored; only a strictly later write time than the
                // bundle's counts as newer.
                if (Path.GetExtension(file.Name) != ".meta" && file.LastWriteTime > bundleFileInfo.LastWriteTime)
                {
                    newerFilesFound.Add(file);
                }
            }

            return newerFilesFound.Count > 0;
        }
    }
}
