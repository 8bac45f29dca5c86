/*
 * Nameplate for an interactable that has a price. Set localizes the item name from the data's name
 * key. When the first listed currency cost has visual data, Set also shows that currency's icon
 * and colour and feeds the amount into the cost text as the "cost" variable. Clear blanks both
 * localized texts, and IsSet reports whether the item text holds anything besides whitespace.
 */
using System.Linq;
using LansaLix;
using LansaLix.Ares.SharedSOs;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class CostedNameplateDisplay : OverheadComponent
    {
        [SerializeField]
        private RectTransform rt = null;
        
        [SerializeField]
        private TextMeshProUGUI itemText = null;
        [SerializeField]
        private LocalizeStringEvent itemTextLocEvent = null;
        
        [SerializeField]
        private Image costIcon = null;
        [SerializeField]
        private TextMeshProUGUI costText = null;
        [SerializeField]
        private LocalizeStringEvent costTextLocEvent = null;
        
        [SerializeField]
        private CurrencyVisualData currencyVisualData = null;

        public override float ComponentHeight => rt.rect.height;
        
        public bool IsSet()
        {
            return !string.IsNullOrWhiteSpace(itemText.text);
        }
        
        public override void Clear()
        {
            itemTextLocEvent.SetEmptyTextOverride();
            costTextLocEvent.SetEmptyTextOverride();
        }

        public void Set(InteractableData interactableData, LocalizationSystem.State.IReadonly localizationRo)
        {
            LocalizationHelper.SetLocalization(itemTextLocEvent, interactableData.NameKey, interactableData.GetType());
            
            //cost stuff
            var cost = interactableData.CurrencyCost.FirstOrDefault();
            // Only the first cost entry is shown. If there is no cost, or no visual entry exists
            // for its currency, the icon, cost text and colour keep whatever they held before.
            if (cost != null && currencyVisualData.TryGetCurrencyVisualEntry(cost.CurrencyType, out var visualEntry))
            {
                costIcon.sprite = visualEntry.Sprite20;
                LocalizationHelper.SetLongVariable(costTextLocEvent, "cost", cost.CurrencyCost);
                costText.color = visualEntry.Color;
            }
        }
    }
}
