/*
 * Serializable metadata for a string table entry with two string fields, fromEnglish and round,
 * both empty by default.
 */
using System;
using UnityEngine.Localization.Metadata;

namespace LansaLix
{
    [Serializable, Metadata(AllowedTypes = MetadataType.StringTableEntry)]
    public sealed class ImportHistoryLocMetadata : IMetadata
    {
        public string fromEnglish = "";
        public string round = "";

        public ImportHistoryLocMetadata() { }
    }
}
