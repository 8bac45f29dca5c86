/*
 * Pairs a list of PlayerRecordCondition with a localizable text entry; TextKey returns the stored
 * key as it is, not translated text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares;

[Serializable]
public sealed class PlayerRecordConditionalText
{
    public IReadOnlyList<PlayerRecordCondition> Conditions => conditions;
    
    public string TextKey => text;

    [SerializeField]
    private List<PlayerRecordCondition> conditions = new();

    [Localize]
    [SerializeField]
    private string text = string.Empty;
}
