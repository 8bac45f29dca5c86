/*
 * Shows a party member's difficulty-tier icon by looking up the tier's GUID in the visual data and
 * using that entry's party icon sprite.
 */
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class PartyRankIconUI : MonoBehaviour
    {
        [SerializeField] private Image icon;
        [SerializeField] private DifficultyTierVisualData difficultyTierVisualData;
        
        public void Set(Ares.SharedSOs.DifficultyTierData difficultyTierData)
        {
            // For an unknown GUID the previous sprite is left unchanged.
            if (difficultyTierVisualData.TryGetEntryForDifficultyTier(difficultyTierData.Guid, out var difficultyTierVisualEntry))
            {
                icon.sprite = difficultyTierVisualEntry.partyIconSprite;
            }
        }
    }
}
