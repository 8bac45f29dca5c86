/*
 * Pairs an original InteractableData with the InteractableData meant to replace it.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares;

[Serializable]
public class StageMutatorInteractableSwapData
{
    [SerializeField]
    private InteractableData originalInteractableData;

    [SerializeField]
    private InteractableData swappedInteractableData;
    
    /// <summary>
    /// IsValid is true only when both the original and the swapped references are non-null.
    /// </summary>
    public bool IsValid => originalInteractableData != null && swappedInteractableData != null;
    public InteractableData OriginalInteractableData => originalInteractableData;
    public InteractableData SwappedInteractableData => swappedInteractableData;
}
