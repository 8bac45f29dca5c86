/*
 * Visual settings per difficulty tier, plus one fixed set of challenge sprites and a rank label
 * color for authored challenges. Each DifficultyTierVisualEntry holds one tier's sprites and
 * colors and lists the DifficultyTierData assets it covers. A tier is found either by its position
 * in the entries list or by searching the covered tier data for a matching Guid.
 */
using LansaLix.Ares;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using LansaLix.Ares.SharedSOs;

namespace LansaLix {
[CreateAssetMenu( fileName = "DifficultyTierVisualData", menuName = "Artemis/AllGameData/DifficultyTierVisualData" )]
public sealed class DifficultyTierVisualData : ScriptableObject
{
    /// <summary>
    /// List position is the tier number used by the int overload of TryGetEntryForDifficultyTier.
    /// </summary>
    [SerializeField]
    private List< DifficultyTierVisualEntry > entries = new List<DifficultyTierVisualEntry>();

    [SerializeField]
    private Color challengeRankLabelColor = Color.red;

    /// <summary>
    /// These challenge sprites are single values shared by all tiers, not stored per entry.
    /// </summary>
    [Header("Authored Challenges")]
    [SerializeField, AssertNotNull]
    private Sprite challengeRunStartEmblem;

    [SerializeField, AssertNotNull]
    private Sprite challengeRunStartFrame;

    [SerializeField, AssertNotNull]
    private Sprite challengeRunDetailsEmblem;

    [SerializeField, AssertNotNull]
    private Sprite challengeRunDetailsFrame;

    [SerializeField, AssertNotNull]
    private Sprite challengeHudRunRingSprite;

    [SerializeField, AssertNotNull]
    private Sprite challengeHudRunRankSprite;

    [SerializeField, AssertNotNull]
    private Sprite challengeRunDetailsSprite;

    /// <summary>
    /// Returns the first entry, or null when the list is empty.
    /// </summary>
    public DifficultyTierVisualEntry GetFirstOrDefault()
    {
        return entries.FirstOrDefault();
    }

    /// <summary>
    /// Indexes directly, so tier 2 returns entries[2]; a negative or too-large tier, or a null
    /// element in that slot, returns false.
    /// </summary>
    public bool TryGetEntryForDifficultyTier( int difficultyTier, out DifficultyTierVisualEntry result )
    {
        result = null;
        if ( difficultyTier >= 0 && difficultyTier < entries.Count )
            result = entries[difficultyTier];

        return result != null;
    }

    /// <summary>
    /// Scans every entry's tier data for a matching Guid and stops at the first hit, so if two
    /// entries list the same Guid the earlier one wins. No match returns false with a null result.
    /// </summary>
    public bool TryGetEntryForDifficultyTier( string difficultyTierGuid, out DifficultyTierVisualEntry result )
    {
        result = null;
        foreach ( DifficultyTierVisualEntry entry in entries )
        {
            foreach ( DifficultyTierData difficultyTierData in entry.difficultyTierDatas )
            {
                if ( difficultyTierData.Guid == difficultyTierGuid )
                {
                    result = entry;
                    break;
                }
            }

            if ( result != null )
                break;
        }
        return result != null;
    }

    public Sprite GetChallengeRunStartEmblem() => challengeRunStartEmblem;
    public Sprite GetChallengeRunStartFrame() => challengeRunStartFrame;
    public Sprite GetChallengeRunDetailsEmblem() => challengeRunDetailsEmblem;
    public Sprite GetChallengeRunDetailsFrame() => challengeRunDetailsFrame;
    public Sprite GetChallengeHudRunRingSprite() => challengeHudRunRingSprite;
    public Sprite GetChallengeHudRunRankSprite() => challengeHudRunRankSprite;
    public Sprite GetChallengeRunDetailsSprite() => challengeRunDetailsSprite;
    public Color GetChallengeRankLabelColor() => challengeRankLabelColor;
}

/// <summary>
/// Plain public fields that callers read directly, one entry per tier position.
/// </summary>
[Serializable]
public sealed class DifficultyTierVisualEntry
{
    [SerializeField]
    public bool isUnrankedOrLegendary;

    [SerializeField]
    public Sprite rankSprite;

    [SerializeField]
    public Sprite profileRimSprite;

    [SerializeField]
    public Sprite runStartEmblem;
    
    [SerializeField]
    public Sprite runStartFrame;

    [SerializeField]
    public Sprite runDetailsEmblem;

    [SerializeField]
    public Sprite runDetailsFrame;

    [SerializeField]
    public Sprite partyIconSprite;

    [SerializeField]
    public Sprite hudRunRingSprite;

    [SerializeField]
    public Sprite hudRankSprite;

    [SerializeField]
    public Sprite seasonRewardFrameSprite;

    [SerializeField]
    public Sprite seasonRewardButtonSprite;

    [SerializeField]
    public SpriteState seasonRewardButtonSpriteState;

    [SerializeField]
    public Sprite runDetailsSprite;

    [SerializeField]
    public Color rankLabelColor = Color.white;

    [SerializeField]
    public Color profileBgColor = Color.white;

    /// <summary>
    /// The tier data assets this entry represents; the Guid lookup searches these.
    /// </summary>
    [SerializeField, AssertNotNull]
    public List<DifficultyTierData> difficultyTierDatas = new List<DifficultyTierData>();
}

}
