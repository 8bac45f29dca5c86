/*
 * Asset that maps each rarity to a display color and a localized name, edited as a list in the
 * inspector. Both lookups scan the list and use the first entry whose rarity matches; a rarity
 * with no entry falls back to white or null.
 */
using System.Collections.Generic;
using LansaLix.Ares;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.UI
{
    [CreateAssetMenu(fileName = "RarityVisualData", menuName = "Artemis/AllGameData/RarityVisualData")]
    public sealed class RarityVisualData : ScriptableObject
    {
        public LocalizedString GetNameKey(RarityType rarityType)
        {
            foreach (var rarityColor in rarityColors)
            {
                if (rarityColor.Rarity == rarityType)
                {
                    // An entry with an empty name string yields null, the same as a missing
                    // rarity, so callers need only one null check.
                    return rarityColor.NameLocString.IsEmpty ? null : rarityColor.NameLocString;
                }
            }

            return null;
        }

        public Color GetColor(RarityType rarityType)
        {
            foreach (var rarityColor in rarityColors)
            {
                if (rarityColor.Rarity == rarityType)
                {
                    return rarityColor.Color;
                }
            }

            // White is the fallback when no entry has this rarity.
            return Color.white;
        }
        
        
        [SerializeField] List<RarityVisualEntry> rarityColors = new List<RarityVisualEntry>();
    }

    [System.Serializable]
    public class RarityVisualEntry : IRarity
    {
        public RarityType Rarity => rarity;
        public LocalizedString NameLocString => rarityNameLocString;
        public Color Color => color;
        
        
        [SerializeField] RarityType rarity;
        [SerializeField] LocalizedString rarityNameLocString;
        /// <summary>
        /// Values serialized under the name cardFrameColor still load into this field.
        /// </summary>
        [FormerlySerializedAs("cardFrameColor")]
        [SerializeField] Color color = Color.white;
    }
}
