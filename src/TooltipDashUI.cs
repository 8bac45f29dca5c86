/*
 * Configures a tooltip divider: SetDivider picks the rule sprite, image width, label colour and
 * header text from the divider type, header type and ascended flag. ThinShort, and any divider
 * type not listed, keeps the short thin defaults. ThinLong widens the rule, and ThickLong also
 * shows the localized header. The ascended flag swaps in gold sprites and the gold label colour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace LansaLix
{
   public sealed class TooltipDashUI : MonoBehaviour
   {
      [SerializeField] private RectTransform rt;

      [SerializeField] private Image image;
      [SerializeField] private RectTransform imageRt;

      [SerializeField] private TextMeshProUGUI label;
      [SerializeField, Range(0, 500)] private float widthLong;
      [SerializeField, Range(0, 500)] private float widthShort;

      [SerializeField] private Sprite horizontalRuleThickLong;
      [SerializeField] private Sprite horizontalRuleThinLong;
      [SerializeField] private Sprite horizontalRuleThinShort;

      [SerializeField] private Sprite horizontalRuleThickLongGold;
      [SerializeField] private Sprite horizontalRuleThinLongGold;
      [SerializeField] private Sprite horizontalRuleThinShortGold;

      [SerializeField] private Color labelColor = Color.white;
      [SerializeField] private Color labelColorGold = Color.white;

      [SerializeField] private LocalizedString typeLocString;
      [SerializeField] private LocalizedString upgradeLocString;
      [SerializeField] private LocalizedString statusEffectLocString;

      public RectTransform RectTransform => rt;

      public void SetDivider(DividerType dividerType, HeaderType headerType, bool isAscended)
      {
         float width = widthShort;
         Sprite sprite = isAscended ? horizontalRuleThinShortGold : horizontalRuleThinShort;
         label.color = isAscended ? labelColorGold : labelColor;
         // Stays empty except on ThickLong, so other dividers clear any earlier label text.
         string locString = string.Empty;

         switch (dividerType)
         {
            case DividerType.ThickLong:
               width = widthLong;
               sprite = isAscended ? horizontalRuleThickLongGold : horizontalRuleThickLong;
               // HeaderType.None and unknown values give an empty label.
               locString = headerType switch
               {
                  HeaderType.Type => typeLocString.GetLocalizedString(),
                  HeaderType.Upgrades => upgradeLocString.GetLocalizedString(),
                  HeaderType.StatusEffect => statusEffectLocString.GetLocalizedString(),
                  _ => string.Empty
               };

               break;
            case DividerType.ThinLong:
               width = widthLong;
               sprite = isAscended ? horizontalRuleThinLongGold : horizontalRuleThinLong;
               break;
         }

         image.sprite = sprite;
         label.SetText(locString);
         // Only the width changes; the image keeps its current height.
         imageRt.sizeDelta = new Vector2(width, imageRt.sizeDelta.y);
      }

      public enum DividerType
      {
         ThickLong,
         ThinLong,
         ThinShort
      }

      /// <summary>
      /// Chooses the text shown on a ThickLong divider and is ignored for other divider types.
      /// </summary>
      public enum HeaderType
      {
         None,
         Type,
         Upgrades,
         StatusEffect
      }
   }
}
