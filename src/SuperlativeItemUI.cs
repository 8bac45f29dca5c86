/*
 * Shows one superlative row. The title comes from the superlative's own localization table and
 * name key, and the player's value is passed as the integer variable "count" into the value
 * string. SuperlativeInnerAreaUI calls Set and reads GetRectTransform to stack rows by height.
 */
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;

namespace LansaLix
{
    public sealed class SuperlativeItemUI : MonoBehaviour
    {
        [SerializeField] private LocalizeStringEvent titleLocEvent;
        [SerializeField] private LocalizeStringEvent valueLocEvent;
        [SerializeField] private RectTransform rt;

        public void Set(PlayerSuperlativeItemWrapper superlativeItemWrapper)
        {
            SuperlativeData superlativeData = superlativeItemWrapper.superlativeData;
            titleLocEvent.StringReference = new LocalizedString(superlativeData.GetLocTableName(),
                superlativeData.NameKey);
            LocalizationHelper.SetIntVariable(valueLocEvent, "count", superlativeItemWrapper.value);
        }

        public RectTransform GetRectTransform()
        {
            return rt;
        }
    }
}
