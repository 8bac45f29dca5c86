// Stand-in for Unity Localization's metadata (UnityEngine.Localization.Metadata): a collection
// that holds the metadata added to it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Localization.Metadata
{
    public interface IMetadata { }

    [Flags]
    public enum MetadataType
    {
        Locale = 1,
        SharedTableData = 2,
        StringTable = 4,
        AssetTable = 8,
        StringTableEntry = 16,
        AssetTableEntry = 32,
        SharedStringTableEntry = 64,
        SharedAssetTableEntry = 128,
        LocalizationSettings = 256,
        All = 511,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MetadataAttribute : Attribute
    {
        public bool AllowMultiple { get; set; } = true;
        public MetadataType AllowedTypes { get; set; } = MetadataType.All;
    }

    public interface IMetadataCollection
    {
        IList<IMetadata> MetadataEntries { get; }
        void AddMetadata(IMetadata md);
    }

    [Serializable]
    public class MetadataCollection : IMetadataCollection
    {
        private readonly List<IMetadata> m_Items = new List<IMetadata>();

        public IList<IMetadata> MetadataEntries { get { return m_Items; } }

        public void AddMetadata(IMetadata md)
        {
            m_Items.Add(md);
        }
    }
}
