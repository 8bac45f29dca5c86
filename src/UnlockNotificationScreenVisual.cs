/*
 * Shows queued unlock notifications one at a time as a full-screen overlay made of an intro video,
 * a burst video, an icon, and a localized title and description, ending with an outro. Callers run
 * Initialize, add UnlockNotificationInfo entries with QueueNotification and call
 * StartNotificationCoroutines. Update then starts a single looping coroutine, which waits for
 * entries, turns on the blocking image and empties the queue in FIFO order. Player input reaches
 * ApplyScreenInput, which sets the two skip flags the coroutine polls. Update also ticks the
 * addressable sprite helper and copies the offscreen image's color onto the icon every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using Newtonsoft.Json;
using QFSW.QC;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.PlayerLoop;
using UnityEngine.UI;
using UnityEngine.Video;
using LansaLix.UI;

namespace LansaLix {
    public sealed class UnlockNotificationScreenVisual : BaseScreenVisual
    {
        /// <summary>
        /// Value returned by GetResourceName.
        /// </summary>
        public const string ResourceName = "UnlockNotificationScreenVisual";
        [SerializeField] private CurrencyVisualData currencyVisualData;
        [SerializeField] private EventReference onUnlockAudio;
        [SerializeField] private Image blockingImage;

        [Header("Video Elements")]
        [SerializeField] private VideoPlayer videoPlayer;
        [SerializeField] private VideoPlayer videoPlayerBurst;
        [SerializeField] private Animation videoAnimation;
        [SerializeField] private CanvasGroup tweenableCanvas;
        [SerializeField]
        private VideoClip videoIntro;
        [SerializeField]
        private VideoClip videoOutro;
        [SerializeField]
        private VideoClip videoBurst;
        [SerializeField]
        private RarityVisualData rarityVisualData;
        [SerializeField] private RawImage burstRawImage;

        [Header("Canvas Elements")]
        [SerializeField]
        [Range(0, 10.0f)]
        private float holdTime = 2f;
        [SerializeField] private Image unlockableImage;
        [SerializeField] private LocalizeStringEvent titleLocEvent;
        [SerializeField] private LocalizeStringEvent descriptionLocEvent;
        [SerializeField] private LocalizedString cosmeticUnlockedLocString;
        [SerializeField] private LocalizedString cosmeticBundleUnlockedLocString;
        [SerializeField] private LocalizedString premiumCurrencyObtainedLocString;
        [SerializeField] private LocalizedString premiumCurrencyValueLocString;
        [SerializeField] private LocalizedString levelingPassObtainedLocString;
        [SerializeField] private LocalizedString vestigeUnlockedLocString;
        [SerializeField] private LocalizedString supporterPackUnlockedLocString;

        /// <summary>
        /// Visible only while a non-skippable notification is showing, and only then offered as the
        /// first gamepad selectable.
        /// </summary>
        [SerializeField] private ArtemisTextButton confirmButton;

        [Header("Cosmetics to never show notifs on")]
        [SerializeField] private List<CosmeticData> blacklistCosmetics = new List<CosmeticData>();

        private readonly VideoPlayerHelper videoPlayerHelperBurst = new VideoPlayerHelper();
        private readonly VideoPlayerHelper videoPlayerHelper = new VideoPlayerHelper();
        private readonly AddressableSpriteHelper addressableSpriteHelper = new AddressableSpriteHelper();

        /// <summary>
        /// Invoked once per notification, right after the intro starts, with onUnlockAudio as the
        /// argument.
        /// </summary>
        public Action<EventReference> OnRequestSoundEffectPlay;
        /// <summary>
        /// Receives true when the coroutine starts waiting on the confirm button and false once
        /// that wait ends.
        /// </summary>
        public Action<bool> OnConfirmButtonActivated;

        /// <summary>
        /// Appended by QueueNotification and consumed from index 0 by the coroutine. Entries added
        /// while one is on screen are shown by the inner loop without the blocking image turning
        /// off in between.
        /// </summary>
        private readonly List<UnlockNotificationInfo> notifQueue = new List<UnlockNotificationInfo>();
        /// <summary>
        /// Set by input to cut the current notification short; the coroutine resets it to false at
        /// the start of every notification.
        /// </summary>
        private bool skipCurrentNotification = false;
        /// <summary>
        /// False while a non-skippable notification waits for its confirm button; ApplyScreenInput
        /// sets it back to true when that button triggers.
        /// </summary>
        private bool canSkipCurrentNotification = true;

        [Header("Offscreen Hack is to solve addressable alpha issue, see comments")]
        [SerializeField] private Image offscreenAlphaHackForUnlockableIcon;
        
        /// <summary>
        /// Consumed in Update, so the coroutine starts on this component's next frame; repeated
        /// requests before that frame collapse into one start.
        /// </summary>
        private bool startCoroutineNextAvailability;
        /// <summary>
        /// Handle of the single running loop. Null means none is running, which lets Update start a
        /// new one.
        /// </summary>
        private Coroutine notifCoroutine;

        public override string GetResourceName()
        {
            return ResourceName;
        }

        public override Selectable FirstGamepadSelectable
        {
            // Returns null while the confirm button is hidden, i.e. while the current notification
            // is skippable or none is showing.
            get
            {
                if (!confirmButton.gameObject.activeSelf)
                {
                    return null;
                }

                return confirmButton.GetSelectable();
            }
        }
        
        private void OnDestroy()
        {
            // Stops the loop so it does not keep polling after this component is destroyed.
            KillCoroutine();
        }
        
        private void Update()
        {
            if (startCoroutineNextAvailability)
            {
                startCoroutineNextAvailability = false;

                // Ignores the request if a loop is already running, so at most one coroutine
                // drains the queue.
                if (notifCoroutine == null)
                {
                    notifCoroutine = StartCoroutine(LoopingNotificationCoroutine());
                }
            }

            // Ticked every frame, even while idle, with the icon image as the target and no
            // fallback sprite.
            addressableSpriteHelper.Update(unlockableImage, fallback: null);
            
            // Overwrites the icon's whole color each frame, so its tint and alpha follow the
            // offscreen image. The skip path sets that image to transparent white, which hides the
            // icon on the next frame.
            unlockableImage.color = offscreenAlphaHackForUnlockableIcon.color;
        }
        
        private void KillCoroutine()
        {
            if (notifCoroutine != null)
            {
                StopCoroutine(notifCoroutine);
            }
            
            // Cleared even when nothing was running, so a later start request always begins a
            // fresh loop.
            notifCoroutine = null;
        }

        public void StartNotificationCoroutines()
        {
            // Only raises the request flag; the coroutine itself starts in Update.
            startCoroutineNextAvailability = true;
        }
        
        public void StopNotificationCoroutines()
        {
            // Videos are stopped and cleared, but the blocking image, the canvas alpha and the
            // queue keep their state, so entries still queued play after a restart.
            KillCoroutine();

            this.videoPlayerHelper.StopAndClearVideo();
            this.videoPlayerHelperBurst.StopAndClearVideo();
        }

        public void Initialize(ClientAssetDB setClientAssetDb, EcsEventSystem.EventDB setEventDb)
        {
            // Must run before the coroutine plays anything: the burst helper gets a bare setup
            // with only its clip, and the main helper also gets the canvas it tweens.
            this.videoPlayerHelperBurst.InitializeBare(this.videoPlayerBurst, new []{this.videoBurst});
            this.videoPlayerHelper.Initialize(this.videoPlayer, this.tweenableCanvas, new []{videoOutro});

            this.addressableSpriteHelper.Initialize(setClientAssetDb, setEventDb);
        }

        public void QueueNotification(UnlockNotificationInfo notifToQueue)
        {
            // No duplicate or blacklist check is done here.
            notifQueue.Add(notifToQueue);
        }

        public bool IsBlockingImageActive()
        {
            // True from the moment the loop picks up a queued entry until the queue is empty
            // again.
            return blockingImage.gameObject.activeSelf;
        }

        private IEnumerator LoopingNotificationCoroutine()
        {
            // The canvas starts hidden before the first intro plays.
            tweenableCanvas.alpha = 0f;

            while (true)
            {
                // Hidden while idle, which also makes ApplyScreenInput ignore the skip inputs.
                blockingImage.gameObject.SetActive(false);

                yield return CoroutineHelper.WaitUntil(() => notifQueue.Count > 0);

                blockingImage.gameObject.SetActive(true);

                while (notifQueue.Count > 0) // Burn the queue incase 
                {
                    UnlockNotificationInfo notification = notifQueue[0];
                    notifQueue.RemoveAt(0);

                    // If no case matches or a case's data is missing or zero, these stay empty.
                    // The notification still plays, with an empty title and description and a
                    // warning logged for each.
                    string iconAddress = string.Empty;
                    Sprite iconSprite = null;
                    LocalizedString mainNameLocKey = null;
                    LocalizedString unlockMessageLocKey = null;
                    long? count = null;
                    LocalizedString localizedCurrencyType = null;

                    switch (notification.NotificationType)
                    {
                        case UnlockNotificationType.CosmeticUnlocked:
                            if (notification.CosmeticData != null)
                            {
                                iconAddress = notification.CosmeticData.AssetAddressIconStore;
                                mainNameLocKey = new LocalizedString(notification.CosmeticData.GetLocTableName(), notification.CosmeticData.NameKey);
                                
                                unlockMessageLocKey = cosmeticUnlockedLocString;
                            }
                            break;
                        case UnlockNotificationType.CosmeticBundleUnlocked:
                            if (notification.CosmeticBundleData != null)
                            {
                                iconAddress = notification.CosmeticBundleData.AssetAddressIconStore;
                                mainNameLocKey = new LocalizedString(notification.CosmeticBundleData.GetLocTableName(), notification.CosmeticBundleData.NameKey);
                                unlockMessageLocKey = cosmeticBundleUnlockedLocString;
                            }
                            break;
                        // Only PremiumCurrency and Trinket have visual entries; other types, or an
                        // amount of 0 or below, leave everything unset. Example: 500
                        // PremiumCurrency uses ShinesVisualEntry.Sprite256, sets count to 500 and
                        // uses the premium currency strings.
                        case UnlockNotificationType.CurrencyObtained:
                            if (notification.CurrencyAmount > 0)
                            {
                                CurrencyVisualEntry visEntry = null;
                                if (notification.CurrencyType == CurrencyType.PremiumCurrency)
                                {
                                    visEntry = currencyVisualData.ShinesVisualEntry;
                                }
                                else if (notification.CurrencyType == CurrencyType.Trinket)
                                {
                                    visEntry = currencyVisualData.TrinketCurrencyVisualEntry;
                                }

                                if (visEntry != null)
                                {
                                    iconSprite = visEntry.Sprite256;
                                    count = notification.CurrencyAmount;
                                    // A new LocalizedString pointing at the same table entry, so
                                    // the count variable added below goes on this object rather
                                    // than on visEntry.LocString.
                                    localizedCurrencyType = new LocalizedString
                                    {
                                        TableReference = visEntry.LocString.TableReference,
                                        TableEntryReference = visEntry.LocString.TableEntryReference
                                    };
                                    
                                    // Gives the currency name its own count, so its table entry
                                    // can use the amount, e.g. 500.
                                    localizedCurrencyType.Add("count", new LongVariable
                                    {
                                        Value = notification.CurrencyAmount
                                    });
                                    
                                    mainNameLocKey = premiumCurrencyValueLocString;
                                    unlockMessageLocKey = premiumCurrencyObtainedLocString;
                                }
                            }
                            break;
                        case UnlockNotificationType.SeasonPremiumPassObtained:
                            if (notification.SeasonPremiumPassData != null)
                            {
                                iconAddress = notification.SeasonPremiumPassData.AssetAddressIcon256;
                                mainNameLocKey = new LocalizedString(notification.SeasonPremiumPassData.GetLocTableName(), notification.SeasonPremiumPassData.NameKey);
                                unlockMessageLocKey = levelingPassObtainedLocString;
                            }
                            break;
                        case UnlockNotificationType.EquipmentData:
                            if (notification.EquipmentData != null)
                            {
                                iconAddress = notification.EquipmentData.AssetAddressIconLarge;
                                mainNameLocKey =
                                    new LocalizedString(notification.EquipmentData.GetLocTableName(), notification.EquipmentData.NameKey);

                                unlockMessageLocKey = vestigeUnlockedLocString;
                            }
                            break;
                        case UnlockNotificationType.SupporterPackObtained:
                            // Reads the same SeasonPremiumPassData fields as the premium pass case
                            // and differs only in the description string.
                            if (notification.SeasonPremiumPassData != null)
                            {
                                iconAddress = notification.SeasonPremiumPassData.AssetAddressIcon256;
                                mainNameLocKey = new LocalizedString(notification.SeasonPremiumPassData.GetLocTableName(), notification.SeasonPremiumPassData.NameKey);
                                unlockMessageLocKey = supporterPackUnlockedLocString;
                            }
                            break;
                    }

                    // A load address takes priority over a ready sprite. Only the currency case
                    // sets a sprite, and the other cases set only an address.
                    if (!string.IsNullOrEmpty(iconAddress))
                    {
                        // The load runs for this notification's player entity; the helper is given
                        // the icon image in Update.
                        this.addressableSpriteHelper.StartSpriteLoad(notification.PlayerEntityHandle, iconAddress);
                    }
                    else if (iconSprite != null)
                    {
                        unlockableImage.sprite = iconSprite;
                    }

                    if (mainNameLocKey != null)
                    {
                        titleLocEvent.StringReference = mainNameLocKey;
                    }
                    else
                    {
                        Log.Warning(LogGroups.UI, $"No title loc event set for unlock notification of type {notification.NotificationType}");
                        // Replaces the previous notification's reference rather than leaving its
                        // text in place.
                        titleLocEvent.StringReference = new LocalizedString();
                    }
                    
                    if (unlockMessageLocKey != null)
                    {
                        descriptionLocEvent.StringReference = unlockMessageLocKey;
                    }
                    else
                    {
                        Log.Warning(LogGroups.UI, $"No description loc event set for unlock notification of type {notification.NotificationType}");
                        descriptionLocEvent.StringReference = new LocalizedString();
                    }

                    // Only currency notifications set count, and both texts receive the same
                    // value.
                    if (count != null)
                    {
                        LocalizationHelper.SetLongVariable(titleLocEvent, "count", count.Value);
                        LocalizationHelper.SetLongVariable(descriptionLocEvent, "count", count.Value);
                    }

                    // Passes the currency name, which already holds its own count, into both texts
                    // as a nested string.
                    if (localizedCurrencyType != null)
                    {
                        LocalizationHelper.SetLocalizedStringVariable(titleLocEvent, "localizedCurrencyName", localizedCurrencyType);
                        LocalizationHelper.SetLocalizedStringVariable(descriptionLocEvent, "localizedCurrencyName", localizedCurrencyType);
                    }

                    this.videoPlayerHelperBurst.PlayVideoBare(this.videoBurst, false);
                    // The burst is tinted with the Legendary rarity color for every notification
                    // type.
                    this.burstRawImage.color = this.rarityVisualData.GetColor(RarityType.Legendary);
                    this.videoPlayerHelper.PlayVideo(this.videoIntro, this.videoAnimation, "UnlockNotificationScreen_Intro");


                    this.OnRequestSoundEffectPlay?.Invoke(onUnlockAudio);

                    this.skipCurrentNotification = false;
                    // A notification that cannot be skipped shows the confirm button and waits for
                    // it; a skippable one hides the button.
                    this.canSkipCurrentNotification = notification.CanSkipNotification;
                    this.confirmButton.gameObject.SetActive(!this.canSkipCurrentNotification);
                    
                    // Gives the intro a frame to start before IsPlaying is polled, so the wait
                    // below does not end on a player that has not begun yet.
                    yield return null;

                    yield return CoroutineHelper.WaitUntil(() => !this.videoPlayerHelper.IsPlaying());

                    // Now showing the unlock display, need to either wait for skip input, or force small delay before letting the skip input continue
                    if (!this.canSkipCurrentNotification)
                    {
                        // Waits here with no time limit until ApplyScreenInput sees the confirm
                        // button trigger.
                        OnConfirmButtonActivated?.Invoke(true);
                        yield return CoroutineHelper.WaitUntil(() => this.canSkipCurrentNotification);
                        OnConfirmButtonActivated?.Invoke(false);
                    }
                    else 
                    {
                        // Ends after holdTime seconds (default 2, range 0 to 10) or as soon as
                        // input sets the skip flag. A skip pressed during the intro is kept, so
                        // this wait returns at once when the intro ends.
                        yield return CoroutineHelper.WaitForSecondsOrCondition(holdTime, () => this.skipCurrentNotification);
                    }

                    // Without a skip, the outro plays out fully before the next entry. A skip
                    // removes everything at once with no outro.
                    if (!this.skipCurrentNotification)
                    {
                        this.videoPlayerHelper.PlayVideo(this.videoOutro, this.videoAnimation, "UnlockNotificationScreen_Outro");

                        yield return null;
                        
                        yield return CoroutineHelper.WaitUntil(() => !this.videoPlayerHelper.IsPlaying());
                    }
                    else
                    {
                        this.videoPlayerHelper.StopAndClearVideo();
                        this.videoPlayerHelperBurst.StopAndClearVideo();
                        this.addressableSpriteHelper.Clear();
                        // Makes the icon transparent through the per-frame color copy in Update,
                        // and the canvas alpha hides the rest until the next intro.
                        this.offscreenAlphaHackForUnlockableIcon.color = new Color(1, 1, 1, 0);
                        this.tweenableCanvas.alpha = 0f;
                    }
                }
            }
        }

        public bool IsCosmeticNotificationAllowed(CosmeticData cosmeticData)
        {
            // Linear search by Guid. An empty list allows every cosmetic.
            foreach (var blacklistCosmetic in this.blacklistCosmetics)
            {
                if (blacklistCosmetic.Guid == cosmeticData.Guid)
                {
                    return false;
                }
            }

            return true;
        }

        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            // Non-skippable mode: only the confirm button counts, and a trigger releases the wait
            // in the coroutine.
            if (!canSkipCurrentNotification)
            {
                if (confirmButton.TryTrigger(inputSignal))
                {
                    canSkipCurrentNotification = true;
                    return true;
                }
            }
            else if (!skipCurrentNotification && this.blockingImage.gameObject.activeSelf && (inputSignal.InputName == GameInputName.Click || inputSignal.InputName == GameInputName.AGeneric || inputSignal.InputName == GameInputName.BGeneric))
            {
                // Honored only while a notification is active and not already skipping, and only
                // for Click, AGeneric or BGeneric.
                skipCurrentNotification = true;
                return true;
            }

            // Any other input is left for other handlers.
            return false;
        }
    }
}
