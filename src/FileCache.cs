/*
 * Persists byte payloads as separate files, each named by a GUID with a .cache extension, in one
 * directory, and hands them back as FileCacheEntry objects. A consumer calls
 * GetNextCacheEntryToProcess, reads GetContents and then RemoveFromCache; until the file is
 * deleted the same entry keeps coming back. Nothing is kept in memory: every query rescans the
 * directory, so files left from earlier runs are found as well.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LansaLix
{
    public class FileCache
    {
        private string CachePath { get; }

        public FileCache(string pathToStoreFiles)
        {
            CachePath = pathToStoreFiles;
            if (!Directory.Exists(pathToStoreFiles))
            {
                Directory.CreateDirectory(pathToStoreFiles);
            }
        }

        public void AddDataToCache(byte[] payload)
        {
            // The name must parse with Guid.TryParse, otherwise DiscoverFilesInCache skips the
            // file and it is never returned or counted.
            string guid = GuidProvider.Runtime.CreateGuid(isDoingStaticInit: false);
            File.WriteAllBytes(Path.Combine(CachePath, guid + ".cache"), payload);
        }

        public void RemoveFromCache(FileCacheEntry cacheEntry)
        {
            if (cacheEntry != null)
            {
                File.Delete(cacheEntry.Path);
            }
        }

        public FileCacheEntry GetNextCacheEntryToProcess()
        {
            List<FileCacheEntry> cacheEntries = DiscoverFilesInCache(CachePath);

            if (cacheEntries.Count > 0)
            {
                // The order is whatever Directory.EnumerateFiles yields, which .NET leaves
                // unspecified, so this is not necessarily the oldest entry.
                return cacheEntries[0];
            }

            return null;
        }

        public int NumFilesInCache
        {
            get
            {
                // Rescans the directory on every read, so keep it out of tight loops.
                return DiscoverFilesInCache(CachePath).Count;
            }
        }

        private static List<FileCacheEntry> DiscoverFilesInCache(string pathToExamine)
        {

            List<FileCacheEntry> cacheEntries = new List<FileCacheEntry>();
            foreach (string path in Directory.EnumerateFiles(pathToExamine, "*.cache"))
            {
                Guid parsedGuid;
                if (Guid.TryParse(Path.GetFileNameWithoutExtension(path), out parsedGuid))
                {
                    cacheEntries.Add(new FileCacheEntry(parsedGuid, path));
                }
            }

            return cacheEntries;
        }
    }

    public class FileCacheEntry
    {
        public Guid Guid { get; }
        public string Path { get; }

        public FileCacheEntry(Guid guid, string path)
        {
            Guid = guid;
            Path = path;
        }

        public byte[] GetContents()
        {
            return File.ReadAllBytes(Path);
        }
    }
}
