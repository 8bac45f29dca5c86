using System;

/// <summary>
/// Serializable, so these values can be edited and saved in the Inspector.
/// </summary>
[Serializable]
public class StageToolsPlayModeOverride
{
    public string stageOverride;

    public int seedOverride;

    public int tierOverride;

    public bool isRankedOverride;

    public int difficultyOverride;
}
