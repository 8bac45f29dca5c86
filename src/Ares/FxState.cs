/*
 * Lists the effect states an animation cue can be keyed on, with helpers to parse a state from its
 * name and to group intro and outro states.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares {
public enum FxState {
    /// <summary>
    /// Explicit -1 keeps Spawn at 0, with the later members numbered from there.
    /// </summary>
    INVALID = -1,
    
    Spawn,
    Intro,
    Idle,
    Summon,
    Deploy,
    Attack,
    SkillAnticipation,
    SkillAction,
    SkillRelease,
    SkillComplete,
    SkillCancel,
    AttackAoE,
    Hit,
    Miss,
    Healed,
    Debuffed,
    PowerAdjusted,
    Outro,
    PickedUp,
    Died,
    
    RUNTIME_HIT,
    
    // States the controllers and cinematics activate; they follow the others so no stored value moves.
    CinematicIntro,
    CinematicOutro,
    Hidden,
    Activated,
    TargetInRange,
    TargetOutOfRange,
    Aggro,
    Available,
    Arrived,
    Opened,
    Moving,
    Damaged,
    PlayedAbility,
    Dying,
    Cinematic01,
    Cinematic02,
    Cinematic03,
    Cinematic04,
    Cinematic05,
    Cinematic06,
    Cinematic07,
    Cinematic08,
    Cinematic09,
    Cinematic10,
    Cinematic11,
    Cinematic12,
    Small,
    Medium,
    Large,
    ExtraLarge
}

public static class FxStateExtensions {
    /// <summary>
    /// Returns false and leaves INVALID for null or empty input without logging; only a failed
    /// parse is logged.
    /// </summary>
    public static bool TryParseString(string fxStateName, out FxState fxState) {
        fxState = FxState.INVALID;
        
        try {
            if (!string.IsNullOrEmpty(fxStateName)) {
                // Enum.Parse is case-sensitive here and also accepts numeric strings, including
                // numbers with no named member.
                fxState = (FxState)Enum.Parse(typeof(FxState), fxStateName);
                return true;
            }
        }
        catch (Exception) {
            Log.Error(LogGroups.Gameplay, $"Could not convert '{fxStateName}' to a valid FxState value");
        }
        
        return false;
    }

    /// <summary>
    /// Only Spawn and Intro count; CinematicIntro returns false, as CinematicOutro does in
    /// IsOutroState.
    /// </summary>
    public static bool IsIntroState(this FxState state) {
        switch (state) {
            case FxState.Spawn: return true;
            case FxState.Intro: return true;
            default: return false;
        }
    }

    public static bool IsOutroState(this FxState state) {
        switch (state) {
            case FxState.Outro: return true;
            case FxState.PickedUp: return true;
            case FxState.Died: return true;
            default: return false;
        }
    }
}
}
