/*
 * Data asset holding a list of ability assets, returned as a read-only view of that same list;
 * AbilityDraftChoice refers to one of these as the list it draws from.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FixedPointy;
using LansaLix;
using LansaLix.SharedDataLoader;
using UnityEngine;
using TMPro;
using Unity.Mathematics;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Scripting;
using UnityEngine.Timeline;

namespace LansaLix.Ares.SharedSOs;

public class AbilityListData : BaseData
{
    [SerializeField]
    private List<AbilityData> abilities = new List<AbilityData>();

    public IReadOnlyList<AbilityData> Abilities => abilities;
}
