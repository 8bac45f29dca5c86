/*
 * Metadata for a shared string table entry that keeps English values keyed by string, in a
 * dictionary that starts empty and is never null on construction.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Localization.Metadata;

namespace LansaLix
{
    [Serializable, Metadata(AllowedTypes = MetadataType.SharedStringTableEntry)]
    public sealed class OriginalColumnsLocMetadata : IMetadata
    {
        public Dictionary<string, string> englishColumnValues = new Dictionary<string, string>();

        public OriginalColumnsLocMetadata() { }
    }
}
