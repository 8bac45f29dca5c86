/*
 * Groups the inspector settings for stage mutators: a fixed StageMutatorListData and a random one,
 * integer counts named for good, bad and good-or-bad mutators, and a target difficulty multiplier,
 * all read-only to callers.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares;

[Serializable]
public sealed class StageMutatorConfiguration
{
    public StageMutatorListData FixedMutatorList => fixedMutatorList;
    public StageMutatorListData RandomMutatorList => randomMutatorList;
    public int NumGoodMutators => numGoodMutators;
    public int NumBadMutators => numBadMutators;
    public int NumGoodOrBadMutators => numGoodOrBadMutators;
    public int TargetDifficultyMultiplier => targetDifficultyMultiplier;
    
    [SerializeField]
    private StageMutatorListData fixedMutatorList;

    [SerializeField]
    private StageMutatorListData randomMutatorList;

    /// <summary>
    /// The integer settings default to 0 and have no range limit here, so negative values are not
    /// rejected.
    /// </summary>
    [SerializeField]
    private int numGoodMutators;
    
    [SerializeField]
    private int numBadMutators;
    
    [SerializeField]
    private int numGoodOrBadMutators;
    
    [SerializeField]
    private int targetDifficultyMultiplier;
}
