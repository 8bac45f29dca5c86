/*
 * Couples a list of PlayerRecordCondition entries with one text field marked Localize.
 */
using System;
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class PlayerRecordConditionalText
    {
        [ SerializeField ] private List< PlayerRecordCondition > conditions = new List< PlayerRecordCondition >();
        [ Localize, SerializeField ] private string text = string.Empty;

        public IReadOnlyList< PlayerRecordCondition > Conditions => conditions;
        /// <summary>
        /// Returns the serialized text string exactly as stored, under a name that marks it as a
        /// key.
        /// </summary>
        public string TextKey => text;
    }
}
