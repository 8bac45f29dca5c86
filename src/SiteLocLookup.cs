/*
 * Keeps a dictionary from key to English text and saves or loads it as a binary file. The file
 * holds a version integer, an entry count, then each key and its text as length-prefixed strings.
 * ReadFromFile clears the dictionary first; both file methods log any exception and swallow it.
 */
using System.Collections.Generic;
using System.IO;

namespace LansaLix
{
    public sealed class SiteLocLookup
    {
        public const string FileName = "ArtemisSiteLocalization.bin";
        public const string EditorBuildRelDir = @"Tools\ArtemisSiteLocalization";

        private const int Version = 0;
        
        public int Count => keyToEnglishDict.Count;
        private readonly Dictionary<string, string> keyToEnglishDict = new Dictionary<string, string>();

        public string Localize(string key)
        {
            if (key == null)
            {
                // A null key returns null, and an unknown key returns the key itself, so a missing
                // entry shows up as its key.
                return null;
            }

            if (!TryGetEnglishText(key, out string translation))
            {
                // Translation not found
                return key;
            }

            return translation;
        }

        public bool TryGetEnglishText(string key, out string englishText)
        {
            if (keyToEnglishDict.TryGetValue(key, out englishText))
            {
                return true;
            }

            // On a miss, englishText is set to an empty string rather than left null.
            englishText = "";
            return false;
        }

        public void ReadFromFile(string fileFullPath)
        {
            keyToEnglishDict.Clear();
            
            try
            {
                using var fileStream = File.Open(fileFullPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                using var byteStream = new BufferedStream(fileStream);
                using var reader = new BinaryReader(byteStream);
                // The version is read and discarded, so loading does no format check.
                reader.ReadInt32(); // version
                int count = reader.ReadInt32();
                for (int i = 0; i < count; ++i)
                {
                    string key = reader.ReadString();
                    string englishText = reader.ReadString();
                    // Add throws on a duplicate key; the catch then logs the error, and the
                    // entries read before it are kept.
                    keyToEnglishDict.Add(key, englishText);
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(LogGroups.AssetLoading, $"SiteLocLookup.ReadFromFile: {ex.Message}");
            }
        }

        public void WriteToFile(string fileFullPath)
        {
            try
            {
                // FileMode.Create truncates any existing file before writing.
                using var fileStream = File.Open(fileFullPath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                // The using declarations dispose the writer, the 10240-byte buffer and the file in
                // reverse order at the end of scope, which flushes the data.
                using var byteStream = new BufferedStream(fileStream, 10240);
                using var writer = new BinaryWriter(byteStream);
                writer.Write(Version);
                writer.Write(keyToEnglishDict.Count);
                foreach (var keyValuePair in keyToEnglishDict)
                {
                    writer.Write(keyValuePair.Key);
                    writer.Write(keyValuePair.Value);
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(LogGroups.AssetLoading, $"SiteLocLookup.WriteToFile: {ex.Message}");
            }
        }
    }
}
