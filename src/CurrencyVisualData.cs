/*
 * Per-currency display settings: each CurrencyVisualEntry holds a localized name, a color and icon
 * sprites at fixed pixel sizes, and the asset maps CurrencyType values to entries. The lookups map
 * only Gold, Run and Trinket, with Gold using the glyphs entry and Run the kwillings entry. The sp
 * and shines entries are reachable only through their properties.
 */
using System;
using LansaLix.Ares;
using UnityEngine;

namespace LansaLix {
[CreateAssetMenu( fileName = "CurrencyVisualData", menuName = "Artemis/AllGameData/CurrencyVisualData" )]
public sealed class CurrencyVisualData : ScriptableObject
{
    [SerializeField]
    private Color costUnaffordableColor = Color.white;

    /// <summary>
    /// Each entry field is initialized inline so it starts non-null, which lets
    /// TryGetCurrencyVisualEntry use null to mean only an unmapped type.
    /// </summary>
    [SerializeField]
    private CurrencyVisualEntry glyphsVisualEntry = new CurrencyVisualEntry();

    [SerializeField]
    private CurrencyVisualEntry spVisualEntry = new CurrencyVisualEntry();

    [SerializeField]
    private CurrencyVisualEntry kwillingsVisualEntry = new CurrencyVisualEntry();

    [SerializeField]
    private CurrencyVisualEntry shinesVisualEntry = new CurrencyVisualEntry();

    [SerializeField]
    private CurrencyVisualEntry trinketCurrencyVisualEntry = new CurrencyVisualEntry();

    public Color CostUnaffordableColor => costUnaffordableColor;
    public CurrencyVisualEntry GlyphsVisualEntry => glyphsVisualEntry;
    public CurrencyVisualEntry SpVisualEntry => spVisualEntry;
    public CurrencyVisualEntry KwillingsVisualEntry => kwillingsVisualEntry;
    public CurrencyVisualEntry ShinesVisualEntry => shinesVisualEntry;
    public CurrencyVisualEntry TrinketCurrencyVisualEntry => trinketCurrencyVisualEntry;

    /// <summary>
    /// An unmapped currency type falls back to white rather than failing.
    /// </summary>
    public Color GetCurrencyColor( CurrencyType currencyType )
    {
        return currencyType switch
        {
            CurrencyType.Gold => glyphsVisualEntry.Color,
            CurrencyType.Run => kwillingsVisualEntry.Color,
            CurrencyType.Trinket => trinketCurrencyVisualEntry.Color,
            _ => Color.white
        };
    }

    /// <summary>
    /// Returns false, with value set to null, for any currency type outside the three mapped ones.
    /// </summary>
    public bool TryGetCurrencyVisualEntry( CurrencyType currencyType, out CurrencyVisualEntry value )
    {
        value = currencyType switch
        {
            CurrencyType.Gold => glyphsVisualEntry,
            CurrencyType.Run => kwillingsVisualEntry,
            CurrencyType.Trinket => trinketCurrencyVisualEntry,
            _ => null
        };

        return value != null;
    }
}

/// <summary>
/// Serializable so it can be nested and edited inside the asset.
/// </summary>
[Serializable]
public sealed class CurrencyVisualEntry
{
    [SerializeField]
    private UnityEngine.Localization.LocalizedString currencyLocString;

    [SerializeField]
    private Color color = Color.white;

    /// <summary>
    /// Five pre-sized variants of the currency icon (256, 128, 64, 32 and 20 pixels); callers pick
    /// the property for the size they need.
    /// </summary>
    [SerializeField]
    private Sprite sprite256px;

    [SerializeField]
    private Sprite sprite128px;

    [SerializeField]
    private Sprite sprite64px;

    [SerializeField]
    private Sprite sprite32px;

    [SerializeField]
    private Sprite sprite20px;

    public UnityEngine.Localization.LocalizedString LocString => currencyLocString;
    public Color Color => color;
    public Sprite Sprite256 => sprite256px;
    public Sprite Sprite128 => sprite128px;
    public Sprite Sprite64 => sprite64px;
    public Sprite Sprite32 => sprite32px;
    public Sprite Sprite20 => sprite20px;
}

}
