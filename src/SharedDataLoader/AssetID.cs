using System;

#nullable enable

namespace LansaLix.SharedDataLoader
{
    /// <summary>
    /// Identifies an asset by its file id within a file plus the file's guid; both must match for
    /// equality.
    /// </summary>
    [Serializable]
    public struct AssetID : IEquatable<AssetID>
    {
        public long _fileID;
        public string _guid;

        public AssetID(long fileID, string guid)
        {
            _fileID = fileID;
            _guid = guid;
        }

        public override int GetHashCode()
        {
            // Uses ConsistentHash so the hash stays stable across runs and processes, unlike
            // string.GetHashCode.
            return (unchecked(43270662 * -1521134295) + ConsistentHash.GetHash(_fileID)) * -1521134295 + ConsistentHash.GetHash(_guid);
        }

        public bool Equals(AssetID other)
        {
            return _fileID == other._fileID
                && _guid == other._guid;
        }
    }
}
