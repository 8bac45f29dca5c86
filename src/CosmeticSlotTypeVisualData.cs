/*
 * Maps cosmetic slot types to localized display names, with one shared emote name and a separate
 * bundle name.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using UnityEngine;
using UnityEngine.Localization;

namespace LansaLix {
[CreateAssetMenu( fileName = "CosmeticSlotTypeVisualData", menuName = "Artemis/AllGameData/CosmeticSlotTypeVisualData" )]
public sealed class CosmeticSlotTypeVisualData : ScriptableObject
{
    [SerializeField]
    private LocalizedString emoteLocString;

    [SerializeField]
    private LocalizedString cosmeticBundleLocString;

    [SerializeField]
    private List< CosmeticSlotTypeVisualEntry > cosmeticSlotTypeVisualEntries = new List< CosmeticSlotTypeVisualEntry >();

    /// <summary>
    /// Unless useFullEmoteName is set, every emote slot returns the single emoteLocString. Other
    /// slots use the first entry with a matching type, and an unmatched type yields a new empty
    /// LocalizedString rather than null.
    /// </summary>
    public LocalizedString GetCosmeticSlotTypeLocString( CosmeticSlotType cosmeticSlotType, bool useFullEmoteName )
    {
        if ( !useFullEmoteName && cosmeticSlotType.IsEmoteSlot() )
            return emoteLocString;

        foreach ( CosmeticSlotTypeVisualEntry entry in cosmeticSlotTypeVisualEntries )
        {
            if ( entry.CosmeticSlotType == cosmeticSlotType )
                return entry.LocString;
        }

        return new LocalizedString();
    }

    public LocalizedString GetCosmeticBundleLocString() => cosmeticBundleLocString;

    /// <summary>
    /// An inspector entry pairing one slot type with its display name.
    /// </summary>
    [Serializable]
    public sealed class CosmeticSlotTypeVisualEntry
    {
        [SerializeField]
        private CosmeticSlotType cosmeticSlotTypeRaw;

        [SerializeField]
        private LocalizedString locString;

        public CosmeticSlotType CosmeticSlotType => cosmeticSlotTypeRaw;
        public LocalizedString LocString => locString;
    }
}

}
