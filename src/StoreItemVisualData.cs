/*
 * Asset holding the colors and localized strings used to style a store item's price. SetState
 * writes the current price into the cost label and, when given one, sets up the original-price
 * label for discounts. It then either switches the cost label to the owned string or colors it by
 * affordability and discount. Finally it returns whether purchase should be enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;

using TMPro;
using LansaLix.Ares;
using LansaLix.SharedDataLoader;

namespace LansaLix
{
    [CreateAssetMenu(fileName = "StoreItemVisualData", menuName = "Artemis/AllGameData/StoreItemVisualData")]
    public sealed class StoreItemVisualData : ScriptableObject
    {
        [SerializeField]
        Color costDefaultColor = Color.white;

        [SerializeField]
        Color costDiscountColor = Color.white;

        [SerializeField]
        Color costUnaffordableColor = Color.white;

        [SerializeField]
        Color costPurchasedColor = Color.white;

        [SerializeField]
        LocalizedString digitsSeparatorLocString;

        [SerializeField]
        LocalizedString ownedLocString;

        public Color CostDefaultColor => costDefaultColor;
        public Color CostPurchasedColor => costPurchasedColor;

        public bool SetState((LocalizeStringEvent, TMPro.TextMeshProUGUI) costLabel, (LocalizeStringEvent, TMPro.TextMeshProUGUI)? originalCostLabel, bool isOwned, bool hasInitializedPremiumCurrency, int ownedPremiumCurrency, int originalCost, int currentCost)
        {
            costLabel.Item2.gameObject.SetActive(true);

            LocalizationHelper.SetLocalization(costLabel.Item1, digitsSeparatorLocString.TableEntryReference, digitsSeparatorLocString.TableReference);
            // The "count" variable fills the digits-separator string with the current price.
            LocalizationHelper.SetLongVariable(costLabel.Item1, "count", currentCost);

            if (originalCostLabel != null)
            {
                (LocalizeStringEvent, TMPro.TextMeshProUGUI) originalCostLabelValue = originalCostLabel.Value;
                // Shown only for a discount on an unowned item: an original of 100 with a current
                // price of 80 shows it, while equal prices hide it.
                originalCostLabelValue.Item2.gameObject.SetActive(!isOwned && (currentCost < originalCost));
                LocalizationHelper.SetLocalization(originalCostLabelValue.Item1, digitsSeparatorLocString.TableEntryReference, digitsSeparatorLocString.TableReference);
                LocalizationHelper.SetLongVariable(originalCostLabelValue.Item1, "count", originalCost);
            }

            if (isOwned)
            {
                // For owned items the price string is replaced by the owned string and the
                // purchased color.
                LocalizationHelper.SetLocalization(costLabel.Item1, ownedLocString.TableEntryReference, ownedLocString.TableReference);
                costLabel.Item2.color = costPurchasedColor;
            }
            else
            {
                Color costColor = costDefaultColor;

                // Until premium currency is initialized the label keeps the default color, even
                // when the item is discounted.
                if (hasInitializedPremiumCurrency)
                {
                    // Unaffordable takes priority over discount: owning 50 with a current price of
                    // 80 and an original of 100 gives the unaffordable color.
                    if (ownedPremiumCurrency < currentCost)
                    {
                        costColor = costUnaffordableColor;
                    }
                    else if (currentCost < originalCost)
                    {
                        costColor = costDiscountColor;
                    }
                }

                costLabel.Item2.color = costColor;
            }

            // Unlike the coloring above, this uses the currency amount even when it is not
            // initialized. For example, owning 80 for a cost of 80 enables purchase.
            bool isPurchaseEnabled = (ownedPremiumCurrency >= currentCost) && !isOwned;
            return isPurchaseEnabled;
        }
    }
}
