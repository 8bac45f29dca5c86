/*
 * Metadata for a shared string table entry that stores where a dialogue line comes from: its
 * speaker, its source file name and its knot. All three are plain strings and default to empty.
 */
using System;
using UnityEngine.Localization.Metadata;

namespace LansaLix
{
    [Serializable, Metadata(AllowedTypes = MetadataType.SharedStringTableEntry)]
    public sealed class DialogueLineLocMetadata : IMetadata
    {
        public string speaker = "";
        public string fileName = "";
        public string knot = "";

        public DialogueLineLocMetadata() { }

        public DialogueLineLocMetadata(string setSpeaker, string setFileName, string setKnot)
        {
            speaker = setSpeaker;
            fileName = setFileName;
            knot = setKnot;
        }
    }
}
