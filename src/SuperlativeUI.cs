/*
 * Shows one end-of-run superlative card in one of two states: a filled card with an icon loaded by
 * address, the player's name and an accolade line with its count, or an empty no-record display.
 * Initialize hides the card and turns on the empty display, Set switches to the filled display,
 * and SetIsDailyChallenge picks the no-record wording. PlayerSuperlativeEndRunEntry carries the
 * data that Set reads.
 */
using FMODUnity;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class SuperlativeUI : MonoBehaviour
    {
        /// <summary>
        /// Picks the explainer line: PersonalBest shows the new-personal-best string, and TeamBest
        /// shows the most-in-run string.
        /// </summary>
        public enum AccoladeType
        {
            TeamBest,
            PersonalBest
        }

        private readonly AddressableSpriteHelper addressableSpriteHelper = new AddressableSpriteHelper();
        
        [SerializeField]
        private Image icon;

        [SerializeField]
        private TextMeshProUGUI playerNameLabel;

        [SerializeField]
        private LocalizeStringEvent accoladeLocEvent;

        [SerializeField]
        private LocalizeStringEvent explainerLocEvent;

        [SerializeField]
        private LocalizedString newPersonalBestLocString;

        [SerializeField]
        private LocalizedString mostInRunLocString;

        [SerializeField]
        private GameObject fullDisplayContainer;

        [SerializeField]
        private GameObject emptyDisplayContainer;

        [SerializeField]
        private LocalizeStringEvent noRecordLocEvent;

        [SerializeField]
        private LocalizedString noRecordDefaultLocString;
        
        [SerializeField]
        private LocalizedString noRecordDailyChallengeLocString;

        private void Update()
        {
            // Passes the icon to the helper every frame so the sprite is applied once the load
            // started in Set has a result.
            addressableSpriteHelper.Update(icon);
        }

        public void Initialize(ClientAssetDB clientAssetDb, EcsEventSystem.EventDB eventDb, EntityHandle ownerEntHandle)
        {
            addressableSpriteHelper.Initialize(clientAssetDb, eventDb, ownerEntHandle);
            // The whole card starts inactive, so only a later activation, such as the one in Set,
            // shows it.
            gameObject.SetActive(false);
            fullDisplayContainer.SetActive(false);
            emptyDisplayContainer.SetActive(true);
        }

        public void Set(PlayerSuperlativeEndRunEntry entry)
        {
            gameObject.SetActive(true);
            fullDisplayContainer.SetActive(true);
            emptyDisplayContainer.SetActive(false);

            addressableSpriteHelper.StartSpriteLoad(entry.superlativeData.AssetAddressIcon64);
            playerNameLabel.SetText(entry.playerName);
            // The accolade text gets the superlative's name key as "accolade" and the entry value
            // as "count"; a value of 12, for example, sets count to 12.
            LocalizationHelper.SetLocalizedStringVariable(accoladeLocEvent, "accolade", entry.superlativeData.NameKey, entry.superlativeData.GetLocTableName());
            LocalizationHelper.SetIntVariable(accoladeLocEvent, "count", entry.value);

            explainerLocEvent.StringReference = entry.accoladeType == AccoladeType.PersonalBest ? newPersonalBestLocString : mostInRunLocString;
        }

        public void SetIsDailyChallenge(bool isDailyChallenge)
        {
            // Changes only the empty-state wording. Showing the card is left to the caller.
            noRecordLocEvent.StringReference = isDailyChallenge ? noRecordDailyChallengeLocString : noRecordDefaultLocString;
        }
    }

    /// <summary>
    /// Data for one card, set once in the constructor and read-only after that.
    /// </summary>
    public sealed class PlayerSuperlativeEndRunEntry
    {
        public readonly EntityHandle entityHandle;
        public readonly string playerName;
        public readonly SuperlativeData superlativeData;
        public readonly int value;
        public readonly SuperlativeUI.AccoladeType accoladeType;
        
        public PlayerSuperlativeEndRunEntry(EntityHandle setEntityHandle, string setPlayerName, SuperlativeData setSuperlativeData, int setValue, SuperlativeUI.AccoladeType setAccoladeType)
        {
            entityHandle = setEntityHandle;
            playerName = setPlayerName;
            accoladeType = setAccoladeType;
            superlativeData = setSuperlativeData;
            value = setValue;
        }
    }
}
