using System;
using UnityEngine;

namespace LansaLix.SharedDataLoader.UnityEngine
{
    /// <summary>
    /// Base of every asset the asset library loads. A reference to another asset deserializes as
    /// an instance holding only that asset's file id and guid, which the loader then swaps for the
    /// library's single instance.
    /// </summary>
    public class UnityAsset : ScriptableObject
    {
        /// <summary>
        /// Names match the keys of a serialized reference, e.g. {fileID: 11400000, guid: ...}; a
        /// file id of 0 is a null reference.
        /// </summary>
        [SerializeField]
        private long fileID;

        [SerializeField]
        private string guid;

        /// <summary>
        /// Set by the loader once the asset's own data was read, so it is not queued again.
        /// </summary>
        [NonSerialized]
        private bool isLoaded;

        public bool IsLoaded
        {
            get { return isLoaded; }
            set { isLoaded = value; }
        }

        public long GetFileID()
        {
            return fileID;
        }

        public void SetFileID(long setFileID)
        {
            fileID = setFileID;
        }

        public string GetGuid()
        {
            return guid;
        }

        public void SetGuid(string setGuid)
        {
            guid = setGuid;
        }

        public bool IsNullAssetRef()
        {
            return fileID == 0;
        }

        /// <summary>
        /// A reference into the same file carries no guid.
        /// </summary>
        public bool IsNullGuid()
        {
            return string.IsNullOrEmpty(guid);
        }
    }
}
