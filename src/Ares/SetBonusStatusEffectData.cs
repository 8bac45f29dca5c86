/*
 * Stores a status effect by GUID string rather than by asset reference, together with an
 * isAdditive flag; both are exposed as read-only properties.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace LansaLix.Ares;

[Serializable]
public sealed class SetBonusStatusEffectData
{
    public string StatusEffectGuid => statusEffectGuid;
    public bool IsAdditive => isAdditive;
    
    [ScriptableObjectToGuidList("Set Bonus Status Effect", typeof(StatusEffectData))]
    [FormerlySerializedAs("statusEffectData")]
    [SerializeField]
    private string statusEffectGuid;
    
    [SerializeField]
    private bool isAdditive;
}
