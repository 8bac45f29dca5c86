/*
 * Asset library for the editor that reads the manifest as JSON and each asset as YAML text from
 * the project's asset folder, and keeps a binary cache of deserialized assets keyed by the YAML
 * CRC. LoadYamlTextOrBinary hands the base class a cached binary stream when its version and CRC
 * still match, otherwise the text; the base class then calls WriteBinaryToCacheFile after a YAML
 * load when writing is enabled.
 */
using System;
using System.IO;

#nullable enable

namespace LansaLix.SharedDataLoader
{
    public class AssetLibraryEditor : AssetLibrary
    {
        bool _loadBinary;
        bool _writeBinary;
        string _assetDir;
        string _cacheDir;

        public AssetLibraryEditor(bool loadBinary = true, bool writeBinary = true, bool buildFbMode = false) : base(buildFbMode)
        {
            _loadBinary = InitLoadBinary(loadBinary);
            _writeBinary = writeBinary;
            // Both folders are resolved to full paths from the data path, the cache one level
            // above it.
            _assetDir = Path.GetFullPath(Path.Combine(global::UnityEngine.Application.dataPath, AssetLibraryServerDesktop.EditorSoDir));
            _cacheDir = Path.GetFullPath(Path.Combine(global::UnityEngine.Application.dataPath, "..", "ArtemisCache", "SoBinaryAssets"));
        }

        protected override bool ShouldWriteBinary()
        {
            return _writeBinary;
        }

        protected override AssetLibraryManifest CreateManifest()
        {
            // Class types are not serialized, so they are filled in from class names right after
            // parsing.
            var manifest = JsonSerializerShared.Deserialize<AssetLibraryManifest>(File.ReadAllText(Path.Combine(_assetDir, AssetLibraryServerDesktop.ManifestFileName)));
            AssetLibraryServerDesktop.SetManifestClassTypes(manifest, "Assembly-CSharp");
            return manifest;
        }

        protected override YamlTextResult LoadYamlTextOrBinary(AssetLibraryManifest.Entry entry)
        {
            // A failed read gives an empty result, which the base class marks loaded without
            // deserializing.
            var yamlStr = LoadYamlText(entry);
            if (yamlStr == null)
            {
                return new YamlTextResult();
            }

            uint yamlCrc = CoreCRC.GenerateCRC(yamlStr);
            if (!_loadBinary)
            {
                return new YamlTextResult(yamlStr, yamlCrc);
            }

            // Falls back to the text when there is no usable cache file, such as a stale CRC or
            // other version.
            Stream? binaryData = LoadBinaryFromCacheFile(entry, yamlCrc);
            if (binaryData == null)
            {
                return new YamlTextResult(yamlStr, yamlCrc);
            }

            return new YamlTextResult(binaryData);
        }

        private string? LoadYamlText(AssetLibraryManifest.Entry entry)
        {
            try
            {
                return File.ReadAllText(Path.Combine(_assetDir, entry.name + ".asset"));
            }
            catch (Exception ex)
            {
                Log.Error(LogGroups.AssetLoading, ex.Message);
                return null;
            }
        }

        private string GetBinaryFilePath(AssetLibraryManifest.Entry entry)
        {
            // The \\?\ prefix allows Windows paths beyond the usual length limit but turns off
            // path normalization, so forward slashes are replaced with backslashes here.
            return @"\\?\" + Path.Combine(_cacheDir, "Assets", AssetLibraryServerDesktop.EditorSoDir, entry.GetUniqueFileName() + ".asset.bin").Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// The caller owns the returned stream; an expectedYamlCrc of 0 skips the CRC comparison.
        /// </summary>
        public Stream? LoadBinaryFromCacheFile(AssetLibraryManifest.Entry entry, uint expectedYamlCrc = 0)
        {
            string filePath = GetBinaryFilePath(entry);

            if (!File.Exists(filePath))
            {
                return null;
            }

            Stream? fileStream = null;
            try
            {
                fileStream = new BufferedStream(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read));
                SoBinaryDeserializer binaryDeserializer = new SoBinaryDeserializer();
                // Only the header is read to get the version and CRC, then the stream is rewound
                // for the real deserialization.
                binaryDeserializer.Open(fileStream, _fieldCache, true);
                binaryDeserializer.Close();
                fileStream.Position = 0;

                // A cache file of any version other than 0 is rejected.
                if (binaryDeserializer.GetVersion() != 0)
                {
                    fileStream.Close();
                    return null;
                }
                if (expectedYamlCrc > 0 && expectedYamlCrc != binaryDeserializer.GetYamlCrc())
                {
                    fileStream.Close();
                    return null;
                }

                return fileStream;
            }
            catch (Exception ex)
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
                Log.Error(LogGroups.AssetLoading, ex.Message);
                return null;
            }
        }

        protected override void WriteBinaryToCacheFile(SoBinarySerializer binarySerializer, AssetLibraryManifest.Entry? entry)
        {
            string filePath = GetBinaryFilePath(entry);

            // A failed serialization leaves any existing cache file untouched.
            if (binarySerializer.HadError())
            {
                Log.Error(LogGroups.AssetLoading, $"Didn't write SO binary cache file because there was an error during serialization. {entry} {filePath}");
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            // FileMode.Create replaces an existing cache file of the same name.
            using (var fileStream = File.Open(filePath, FileMode.Create))
            {
                fileStream.Write(binarySerializer.GetSerializedBytes());
                fileStream.Close();
            }
        }

        private static bool InitLoadBinary(bool loadBinary)
        {
            return loadBinary;
        }
    }
}
