/*
 * Fills the header of a vestige set tooltip with the localized set name and the set icon. It also
 * binds a "count" variable on the description's localization event to the set's current stat
 * value. Initialize passes the asset and event databases to the icon and belongs before Set, which
 * drives that icon.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using ITooltipArea = LansaLix.ITooltipArea;

namespace LansaLix
{
    public sealed class TooltipVestigeSetTitleArea : BaseTooltipArea
    {
        [SerializeField] TextMeshProUGUI titleField;
        [SerializeField] LocalizeStringEvent descriptionLocEvent;
        [SerializeField] VestigeIconUI vestigeIcon;
        /// <summary>
        /// Height is read from a size delta rather than measured from the labels, so longer text
        /// does not change it.
        /// </summary>
        public override float PreferredHeight => rt.sizeDelta.y;
        public override TooltipDashUI.HeaderType HeaderType => TooltipDashUI.HeaderType.None;
        public void Initialize(ClientAssetDB setClientAssetDb, EventDB setEventDb)
        {
            vestigeIcon.Initialize(setClientAssetDb, setEventDb);
        }

        public ITooltipArea Set(
            VestigeSetState vestigeSetState,
            EntityHandle entHandle,
            LocalizationSystem.State.IReadonly localizationRo)
        {
            VestigeSetData vestigeSetData = vestigeSetState.vestigeSetData;
            titleField.SetText(LocalizationSystemHelper.LocalizeSafe(
                localizationRo,
                vestigeSetData.HelperData.NameKey));
            // The description text is resolved by the localization event, so only its "count"
            // parameter is supplied here, taken from the set's current stat value.
            LocalizationHelper.SetIntVariable(
                descriptionLocEvent,
                "count",
                vestigeSetState.statEntryState.StatValue);
            vestigeIcon.Set(
                vestigeSetState,
                entHandle,
                false);
            return this;
        }
    }
}
