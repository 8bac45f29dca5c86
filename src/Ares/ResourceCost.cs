/*
 * Describes a cost as a ResourceType and an integer amount, with an optional cost-reducing
 * StatData reference that is read through a Try-style accessor.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares;

[Serializable]
public sealed class ResourceCost
{
    public ResourceCost()
    {
    }
    
    public ResourceCost(ResourceType type)
    {
        this.type = type;
    }
    
    public ResourceCost(ResourceType type, int amount)
    {
        this.type = type;
        this.amount = amount;
    }

    public ResourceType ResourceType => type;

    public int Amount => amount;

    /// <summary>
    /// Returns false with value null when no stat is assigned; otherwise it returns true and hands
    /// back that stat.
    /// </summary>
    public bool TryGetCostReducingStat(out StatData value)
    {
        bool success = false;
        value = null;
        if (costReducingStat != null)
        {
            value = costReducingStat;
            success = true;
        }

        return success;
    }

    /// <summary>
    /// The type defaults to NONE and the amount to 0, and the one-argument constructor leaves the
    /// amount at 0.
    /// </summary>
    [SerializeField]
    private ResourceType type = ResourceType.NONE;

    [SerializeField]
    private int amount;

    [SerializeField]
    private StatData costReducingStat;
}
