using System;
using LansaLix;
using UnityEngine;

namespace LansaLix.Ares {
/// <summary>
/// Allows animations to play back testing a player record variable's value
/// <remarks>Used to create animation sequences testing different conditions</remarks>
/// </summary>
[Serializable]
public struct FxAnimSequencePlayerRecord {
    
    /// <summary>
    /// The player record variable. 
    /// <remarks>
    /// Use FxAnimSequencePlayerRecord.IsValid to test if the Guid string is valid
    /// </remarks>
    /// </summary>
    public PlayerRecordVariableData pr_Variable;
    
    /// <summary>
    /// The animation data for when the player record is 'true'
    /// </summary>
    public FxAnimData pr_TrueAnim;
    
    /// <summary>
    /// The animation data for when the player record is 'false'
    /// </summary>
    public FxAnimData pr_FalseAnim;

    /// <summary>
    /// Checks the variable is set and its guid is not just empty space and not null
    /// </summary>
    public bool IsValid => pr_Variable != null && !string.IsNullOrWhiteSpace(pr_Variable.Guid);

    /// <summary>
    /// Never null. Returns an empty string when the variable is missing or its Guid is blank or
    /// whitespace, so check IsValid rather than comparing against null.
    /// </summary>
    public string PR_Guid {
        get {
            if (!IsValid) return string.Empty;
            return pr_Variable.Guid;
        }
    }
}
}
