/*
 * Serializable metadata for a string table entry that holds an older translation text and a
 * changed flag, starting empty and false.
 */
using System;
using UnityEngine.Localization.Metadata;

namespace LansaLix
{
    [Serializable, Metadata(AllowedTypes = MetadataType.StringTableEntry)]
    public sealed class ImportInfoLocMetadata : IMetadata
    {
        public string translationOld = "";
        public bool changed = false;

        public ImportInfoLocMetadata() { }
    }
}
