/*
 * Shows queued game notifications on two independent channels: a top one for level-up and victory,
 * and a bottom one for objective, quest, toast, count and unlock messages. Each Queue method takes
 * a pooled NotificationInfo, fills it with the clips and data for its type, and hands it to
 * QueueNotification, which merges it into a matching queued entry or appends it to that channel's
 * list. Update starts one LoopingNotificationCoroutine per channel on the frame after
 * StartNotificationCoroutines. Each loop takes entries in order, waits for blockers and pause to
 * clear, fills the labels, plays intro, audio, hold and outro, then returns the entry to the pool.
 */
#define LANSALIX_LOGGING_ENABLED

using System;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using UnityEngine.Video;
using LansaLix.UI;

namespace LansaLix
{
    public sealed class NotificationScreenVisual : BaseScreenVisual
    {
        /// <summary>
        /// Returned by GetResourceName as this screen's identifier.
        /// </summary>
        public const string ResourceName = "NotificationScreenVisual";

        #region Variables

        /// <summary>
        /// Fraction of numRequired used as the progress step between count toasts for milestone
        /// quests, e.g. 0.2 of 50 required gives a toast every 10.
        /// </summary>
        [SerializeField, Range(0f, 1f)]
        private float milestonePercentToNotifyOn = 0.2f;
        /// <summary>
        /// Same step fraction for non-milestone quests; 0.25 of 50 required floors to a step of 12.
        /// </summary>
        [SerializeField, Range(0f, 1f)]
        private float percentToNotifyOn = 0.25f;
        /// <summary>
        /// The count-toast step is clamped to at most this value plus one.
        /// </summary>
        [SerializeField]
        private int maxNumToNotifyOn = 100000;
        /// <summary>
        /// These four events are chosen by notification type in the coroutine's sfx switch and sent
        /// through OnRequestPlayAudio one frame after the intro starts.
        /// </summary>
        [SerializeField, Header("== Audio ==")]
        private EventReference notifGeneralAudio;
        [SerializeField]
        private EventReference notifCompleteAudio;
        [SerializeField]
        private EventReference notifAbilityUnlockAudio;
        [SerializeField]
        private EventReference notifVestigeUnlockAudio;

        /// <summary>
        /// The burst player overlays the level-up and unlock animations and has no canvas group of
        /// its own.
        /// </summary>
        [Header("== Burst Video ==")]
        [SerializeField]
        private VideoPlayer videoPlayerBurst;
        [SerializeField]
        private VideoClip levelUpBurstIntroClip;
        [SerializeField]
        private VideoClip levelUpBurstOutroClip;
        [SerializeField]
        private VideoClip unlockBurstClip;
        [SerializeField]
        private RectTransform burstRt;
        /// <summary>
        /// Local y position given to burstRt when the level-up burst plays; unlockBurstOffset plays
        /// the same role for unlock bursts.
        /// </summary>
        [SerializeField, Range(-1000f, 1000f)]
        private float levelUpBurstOffset;
        [SerializeField, Range(-1000f, 1000f)]
        private float unlockBurstOffset;
        /// <summary>
        /// Maps an unlock's rarity to the tint of the burst image and the HUD icon frame.
        /// </summary>
        [SerializeField]
        private RarityVisualData rarityVisualData;
        [SerializeField]
        private RawImage burstRawImage;

        /// <summary>
        /// Level-up and victory both play through this player, canvas group and Animation.
        /// </summary>
        [Header("== Top Video ==")]
        [SerializeField]
        private VideoPlayer videoPlayerTop;
        [SerializeField]
        private Animation animationTop;
        [SerializeField]
        private CanvasGroup canvasGroupTop;
        [SerializeField, Header("Level Up")]
        private VideoClip levelUpIntroClip;
        [SerializeField]
        private VideoClip levelUpOutroClip;
        /// <summary>
        /// Seconds between the end of the intro clip and the start of the outro; each type has its
        /// own hold time.
        /// </summary>
        [SerializeField, Range(0f, 10f)]
        private float levelUpHoldTime;
        [SerializeField]
        private EventReference levelUpSfx;
        [SerializeField, Header("Victory")]
        private VideoClip victoryIntroClip;
        [SerializeField]
        private VideoClip victoryOutroClip;
        [SerializeField, Range(0f, 10f)]
        private float victoryHoldTime;
        /// <summary>
        /// Receives the victory XP as its "xp" variable before the victory intro plays.
        /// </summary>
        [SerializeField]
        private LocalizeStringEvent xpLabelLocEvent;

        /// <summary>
        /// Every bottom-channel notification shares this player, canvas group, Animation and the
        /// two toast labels.
        /// </summary>
        [Header("== Bottom Video ==")]
        [SerializeField]
        private VideoPlayer videoPlayerBottom;
        [SerializeField]
        private Animation animationBottom;
        [SerializeField]
        private CanvasGroup canvasGroupBottom;
        [SerializeField]
        private TextMeshProUGUI toastPrimaryLabel;
        [SerializeField]
        private TextMeshProUGUI toastSecondaryLabel;

        [Header("Objective Complete")]
        [SerializeField]
        private VideoClip objectiveCompleteIntroClip;
        [SerializeField]
        private VideoClip objectiveCompleteOutroClip;
        [SerializeField, Range(0f, 10f)]
        private float objectiveCompleteHoldTime;

        [Header("Quest Complete")]
        [SerializeField]
        private VideoClip questCompleteIntroClip;
        [SerializeField]
        private VideoClip questCompleteOutroClip;
        /// <summary>
        /// Quests flagged RunOnly use these clips instead of the regular quest-complete pair.
        /// </summary>
        [SerializeField]
        private VideoClip runQuestCompleteIntroClip;
        [SerializeField]
        private VideoClip runQuestCompleteOutroClip;
        [SerializeField, Range(0f, 10f)]
        private float questCompleteHoldTime;

        [Header("Toast")]
        [SerializeField]
        private VideoClip toastIntroClip;
        [SerializeField]
        private VideoClip toastOutroClip;
        [SerializeField, Range(0f, 10f)]
        private float toastHoldTime;
        /// <summary>
        /// Text for NewQuests notifications, which reuse the toast clips and hold time.
        /// </summary>
        [SerializeField]
        private LocalizedString newQuestsUnlockedLocString;

        [Header("Toast Count")]
        [SerializeField]
        private VideoClip toastCountIntroClip;
        [SerializeField]
        private VideoClip toastCountOutroClip;
        [SerializeField, Range(0f, 10f)]
        private float toastCountHoldTime;
        /// <summary>
        /// Gets "amount" and "maxAmount" variables before it is shown on the secondary label.
        /// </summary>
        [SerializeField]
        private LocalizedString countLocString;

        [Header("Unlocks")]
        [SerializeField]
        private VideoClip unlockIntroClip;
        [SerializeField]
        private VideoClip unlockOutroClip;
        [SerializeField, Range(0f, 10f)]
        private float unlockHoldTime;
        /// <summary>
        /// Label text for the unlock type; equipment and vestige entries pick between their two
        /// strings by type.
        /// </summary>
        [SerializeField]
        private LocalizedString abilityUnlockedLocString;
        [SerializeField]
        private LocalizedString vestigeUnlockedLocString;
        [SerializeField]
        private LocalizedString equipmentUnlockedLocString;
        [SerializeField]
        private LocalizedString characterClassUnlockedLocString;
        [SerializeField]
        private TextMeshProUGUI unlockItemNameLabel;
        [SerializeField]
        private TextMeshProUGUI unlockTypeLabel;
        [SerializeField]
        private Image unlockableImage;
        [SerializeField]
        private Image hudIconFrame;
        /// <summary>
        /// Update copies this image's color onto unlockableImage every frame.
        /// </summary>
        [SerializeField, Header("Offscreen Hack is to solve addressable alpha issue, see comments")]
        private Image offscreenAlphaHackForUnlockableIcon;

        //  API
        public Action<EventReference> OnRequestPlayAudio;

        //internal
        private readonly VideoPlayerHelper videoPlayerHelperBurst = new VideoPlayerHelper();
        /// <summary>
        /// One helper per player; the burst helper is set up with InitializeBare and has no canvas
        /// group.
        /// </summary>
        private readonly VideoPlayerHelper videoPlayerHelperTop = new VideoPlayerHelper();
        private readonly VideoPlayerHelper videoPlayerHelperBottom = new VideoPlayerHelper();

        /// <summary>
        /// FIFO queues per channel: the coroutine always takes index 0, and QueueNotification
        /// appends or merges.
        /// </summary>
        private readonly List<NotificationInfo> notifInfosTop = new List<NotificationInfo>();
        private readonly List<NotificationInfo> notifInfosBottom = new List<NotificationInfo>();
        /// <summary>
        /// Loads unlock icons started by the coroutine and is ticked from Update.
        /// </summary>
        private readonly AddressableSpriteHelper addressableSpriteHelper = new AddressableSpriteHelper();

        private LocalizationSystem.State.IReadonly localizationRo;

        private Coroutine notifCoroutineTop;
        private Coroutine notifCoroutineBottom;
        /// <summary>
        /// Set by StartNotificationCoroutines and consumed by the next Update, which starts both
        /// loops together.
        /// </summary>
        private bool startCoroutineNextAvailability;
        /// <summary>
        /// Checked only before an entry begins, so an entry already playing runs to its end.
        /// </summary>
        private bool pauseNotifications;
        /// <summary>
        /// Recomputed by UpdateScreenBlockersActive and checked at the same point as
        /// pauseNotifications.
        /// </summary>
        private bool screenBlockersActive;
        /// <summary>
        /// Set when an entry starts on that channel and cleared after its outro;
        /// AreBottomNotificationsQueuedOrPlaying reads the bottom flag.
        /// </summary>
        private bool isVideoPlayingOrPausedTop;
        private bool isVideoPlayingOrPausedBottom;

        /// <summary>
        /// Pooled entries go back to the pool after they play, or at once if QueueNotification
        /// merges them into an existing entry.
        /// </summary>
        private readonly GenericPool<NotificationInfo> notifInfoPool = new GenericPool<NotificationInfo>(null, null);

        /// <summary>
        /// Keys of quests and objectives already notified; nothing in this class removes them, so
        /// each key is announced at most once per object lifetime.
        /// </summary>
        private readonly List<string> questCompletedGuids = new List<string>();
        private readonly List<string> objectiveCompletedGuids = new List<string>();

        #endregion

        #region Monobehaviours

        public override string GetResourceName()
        {
            return ResourceName;
        }

        /// <summary>
        /// Runs each frame to start the loops when flagged and to keep the unlock icon and its
        /// frame in step with the alpha image.
        /// </summary>
        private void Update()
        {
            if (startCoroutineNextAvailability)
            {
                startCoroutineNextAvailability = false;
                // Both channels start together, so top and bottom notifications can play at the
                // same time.
                notifCoroutineTop = StartCoroutine(LoopingNotificationCoroutine(true));
                notifCoroutineBottom = StartCoroutine(LoopingNotificationCoroutine(false));
            }
            addressableSpriteHelper.Update(unlockableImage, null, 1f);
            //NOTE: offscreenAlphaHackForUnlockableIcon exists because of a strange issue where the image loaded
            //via addressables maintains a transparent state the very first time, only in the main menu, but not in the hub.
            //If the icon is made the same size (slightly smaller) as its mask, 16x16 in this case, then the transparency fixes itself somehow.
            //If the image is slightly larger than the mask (ex: 32x32), the transparency isn't corrected. :(
            unlockableImage.color = offscreenAlphaHackForUnlockableIcon.color;
            // The frame keeps the tint set from rarity at unlock time and only takes the icon's
            // alpha, so it fades with the icon.
            hudIconFrame.color = hudIconFrame.color.SetAlpha(unlockableImage.color.a);
        }

        /// <summary>
        /// Stores the localization reader, sets up sprite loading, and gives each video helper its
        /// player and the outro clips it will play; the top and bottom helpers also get their
        /// canvas group. It ends by hiding both channels, so nothing shows before the first
        /// notification runs.
        /// </summary>
        public void Initialize(ClientAssetDB setClientAssetDb, EventDB setEventDb, LocalizationSystem.State.IReadonly setLocalizationRo)
        {
            localizationRo = setLocalizationRo;
            addressableSpriteHelper.Initialize(setClientAssetDb, setEventDb);

            videoPlayerHelperBurst.InitializeBare(videoPlayerBurst, new[] {
                levelUpBurstOutroClip,
                unlockBurstClip
            });

            videoPlayerHelperTop.Initialize(videoPlayerTop, canvasGroupTop,
                new[]{
                levelUpOutroClip,
                victoryOutroClip
                }//end array init
            );

            videoPlayerHelperBottom.Initialize(videoPlayerBottom, canvasGroupBottom,
                new[]{
                objectiveCompleteOutroClip,
                questCompleteOutroClip,
                runQuestCompleteOutroClip,
                toastOutroClip,
                toastCountOutroClip,

                unlockOutroClip,
                }//end array init
            ); //end init

            DisableAllElements();
        }

        /// <summary>
        /// Hides the top and bottom channels through their canvas groups; the burst image is left
        /// as it is.
        /// </summary>
        private void DisableAllElements()
        {
            canvasGroupTop.alpha = 0f;
            canvasGroupBottom.alpha = 0f;
        }

        /// <summary>
        /// Stops both loops before the video helpers are deinitialized, so no pending coroutine
        /// step runs against a helper that has been torn down.
        /// </summary>
        protected override void OnDestroyInternal()
        {
            KillCoroutines();
            videoPlayerHelperBurst.Deinitialize();
            videoPlayerHelperTop.Deinitialize();
            videoPlayerHelperBottom.Deinitialize();
        }

        /// <summary>
        /// Clears both handles even when they are already null, so StartNotificationCoroutines sees
        /// the loops as stopped and can start them again.
        /// </summary>
        private void KillCoroutines()
        {
            if (notifCoroutineTop != null)
            {
                StopCoroutine(notifCoroutineTop);
            }
            notifCoroutineTop = null;
            if (notifCoroutineBottom != null)
            {
                StopCoroutine(notifCoroutineBottom);
            }
            notifCoroutineBottom = null;
        }

        #endregion

        #region API

        /// <summary>
        /// Takes effect the next time a loop reaches its pause gate.
        /// </summary>
        public void SetPauseNotifications(bool setPauseNotifications)
        {
            pauseNotifications = setPauseNotifications;
        }

        /// <summary>
        /// Does nothing while either loop handle is set; otherwise it only raises the flag, so
        /// several calls before the next Update still start a single pair of loops.
        /// </summary>
        public void StartNotificationCoroutines()
        {
            if (notifCoroutineTop != null || notifCoroutineBottom != null)
                return;

            KillCoroutines();
            startCoroutineNextAvailability = true;
        }

        /// <summary>
        /// Stops the loops and clears all three players; entries still in the lists stay queued and
        /// play after the loops are restarted.
        /// </summary>
        public void StopNotificationCoroutines()
        {
            KillCoroutines();
            videoPlayerHelperBurst.StopAndClearVideo();
            videoPlayerHelperTop.StopAndClearVideo();
            videoPlayerHelperBottom.StopAndClearVideo();
        }

        /// <summary>
        /// The result is the OR of every argument, so one true value blocks notifications and an
        /// empty call clears the block.
        /// </summary>
        public void UpdateScreenBlockersActive(params bool[] screenStates)
        {
            screenBlockersActive = false;
            //@note: Any screen being true will cause screen blockers to activate
            for (int i = 0; i < screenStates.Length; i++)
            {
                screenBlockersActive |= screenStates[i];
            }
        }

        /// <summary>
        /// Goes to the top channel; if a level-up is already queued, that entry takes this one's
        /// XpValue and this one is released.
        /// </summary>
        public void QueueLevelUpNotification()
        {
            var notifInfo = notifInfoPool.Get().SetForLevelUp(levelUpIntroClip, levelUpOutroClip, videoPlayerHelperTop, canvasGroupTop, animationTop, levelUpHoldTime);
            QueueNotification(notifInfo);
        }

        /// <summary>
        /// Lets callers play the level-up sound; the coroutine's sfx switch gives LevelUp no audio
        /// of its own.
        /// </summary>
        public EventReference GetLevelUpSound()
        {
            return levelUpSfx;
        }

        /// <summary>
        /// The flag covers the entry that has already been removed from the list but is still
        /// playing.
        /// </summary>
        public bool AreBottomNotificationsQueuedOrPlaying()
        {
            return notifInfosBottom.Count > 0 || isVideoPlayingOrPausedBottom;
        }

        /// <summary>
        /// Only one victory can wait in the queue; a second one is released and the first one's XP
        /// value is kept.
        /// </summary>
        public void QueueVictoryNotification(int xpValue)
        {
            var notifInfo = notifInfoPool.Get().SetForVictory(victoryIntroClip, victoryOutroClip, videoPlayerHelperTop, canvasGroupTop, animationTop, victoryHoldTime, xpValue);
            QueueNotification(notifInfo);
        }

        public void QueueObjectiveCompleteNotification(QuestData questData, QuestObjectiveData questObjectiveData, QuestSubObjectiveData questSubObjectiveData)
        {
            // Key joins the quest and sub-objective record guids, e.g. "Q1" and "S3" give "Q1+S3",
            // so the same sub-objective in another quest counts separately.
            var guid = questData.Guid + "+" + questSubObjectiveData.PlayerRecord.Guid;
            // The guid list outlives playback, so a repeated completion is ignored even after its
            // notification has finished.
            if (objectiveCompletedGuids.Contains(guid))
                return;
            objectiveCompletedGuids.Add(guid);
            var notifInfo = notifInfoPool.Get().SetForObjectiveComplete(objectiveCompleteIntroClip, objectiveCompleteOutroClip, videoPlayerHelperBottom, canvasGroupBottom, animationBottom, objectiveCompleteHoldTime, questData, questObjectiveData, questSubObjectiveData);
            QueueNotification(notifInfo);
        }

        public void QueueQuestCompleteNotification(QuestData questData)
        {
            if (questCompletedGuids.Contains(questData.Guid))
                return;
            questCompletedGuids.Add(questData.Guid);
            // RunOnly quests get the run-specific intro and outro clips.
            var introVideo = questData.RunOnly ? runQuestCompleteIntroClip : questCompleteIntroClip;
            var outroVideo = questData.RunOnly ? runQuestCompleteOutroClip : questCompleteOutroClip;
            var notifInfo = notifInfoPool.Get().SetForQuestComplete(introVideo, outroVideo, videoPlayerHelperBottom, canvasGroupBottom, animationBottom, questCompleteHoldTime, questData);
            QueueNotification(notifInfo);
        }

        /// <summary>
        /// No guid memory here, so the same sub-objective can toast again once its earlier toast
        /// has left the queue.
        /// </summary>
        public void QueueToastNotification(QuestData questData, QuestObjectiveData questObjectiveData, QuestSubObjectiveData questSubObjectiveData)
        {
            var notifInfo = notifInfoPool.Get().SetForToast(toastIntroClip, toastOutroClip, videoPlayerHelperBottom, canvasGroupBottom, animationBottom, toastHoldTime, questData, questObjectiveData, questSubObjectiveData);
            QueueNotification(notifInfo);
        }

        /// <summary>
        /// Queues a count toast only when progress crosses a step boundary or reaches the
        /// requirement. Example: 50 required at 0.25 gives a step of 12; with 30 done after +6, the
        /// previous total 24 lies on boundary 24 and 30 &lt; 36, so nothing is queued. After +7,
        /// the previous total 23 floors to 12 and 30 ≥ 24, so a toast is queued.
        /// </summary>
        public void QueueToastCountNotification(QuestData questData, QuestObjectiveData questObjectiveData, QuestSubObjectiveData questSubObjectiveData, bool isMilestoneQuest, int progressDelta, int numComplete, int numRequired)
        {
            var percentToSplit = isMilestoneQuest ? milestonePercentToNotifyOn : percentToNotifyOn;
            var numThreshold = Mathf.FloorToInt(numRequired * percentToSplit);
            // The lower bound of 1 prevents division by zero in the next line when numRequired
            // times the fraction floors to 0, e.g. 3 × 0.25; every step then notifies.
            numThreshold = Mathf.Clamp(numThreshold, 1, maxNumToNotifyOn + 1);
            // The integer division finds the last boundary at or below the total before this
            // change; a negative previous total is treated as 0.
            var lastNotifNum = Mathf.FloorToInt(Mathf.Max(numComplete - progressDelta, 0) / numThreshold) * numThreshold;

            // Reaching or passing numRequired always queues a toast, even when no boundary was
            // crossed.
            if (numComplete >= numRequired || numComplete >= lastNotifNum + numThreshold)
            {
                var notifInfo = notifInfoPool.Get().SetForToastCount(toastCountIntroClip, toastCountOutroClip, videoPlayerHelperBottom, canvasGroupBottom, animationBottom, toastCountHoldTime, questData, questObjectiveData, questSubObjectiveData, numComplete, numRequired);
                QueueNotification(notifInfo);
            }
        }

        /// <summary>
        /// A NewQuests entry already waiting absorbs any later one.
        /// </summary>
        public void QueueNewQuestsUnlockedNotification()
        {
            var notifInfo = notifInfoPool.Get().SetForNewQuests(toastIntroClip, toastOutroClip, videoPlayerHelperBottom, canvasGroupBottom, animationBottom, toastHoldTime);
            QueueNotification(notifInfo);
        }

        /// <summary>
        /// All unlock types share the unlock clips and hold time; the entity handle is passed on to
        /// the sprite loader when the entry plays.
        /// </summary>
        public void QueueAbilityUnlockNotification(AbilityData abilityData, EntityHandle addressableEntityHandle)
        {
            var notifInfo = notifInfoPool.Get().SetForAbilityUnlock(unlockIntroClip, unlockOutroClip, videoPlayerHelperBottom, canvasGroupBottom, animationBottom, unlockHoldTime, abilityData, addressableEntityHandle);
            QueueNotification(notifInfo);
        }

        public void QueueEquipmentUnlockNotification(EquipmentData equipmentData, EntityHandle addressableEntityHandle)
        {
            var notifInfo = notifInfoPool.Get().SetForEquipmentUnlock(unlockIntroClip, unlockOutroClip, videoPlayerHelperBottom, canvasGroupBottom, animationBottom, unlockHoldTime, equipmentData, addressableEntityHandle);
            QueueNotification(notifInfo);
        }

        public void QueueCharacterClassUnlockNotification(CharacterClassData characterClassData, EntityHandle addressableEntityHandle)
        {
            var notifInfo = notifInfoPool.Get().SetForCharacterClassUnlock(unlockIntroClip, unlockOutroClip, videoPlayerHelperBottom, canvasGroupBottom, animationBottom, unlockHoldTime, characterClassData, addressableEntityHandle);
            QueueNotification(notifInfo);
        }

        /// <summary>
        /// Puts Victory and LevelUp on the top list and all other types on the bottom list, then
        /// looks for an entry of the same type. Victory and NewQuests match any entry of their
        /// type; the rest match on their quest, sub-objective or unlocked data. A match keeps the
        /// queued entry, with LevelUp and ToastCount refreshing its values, and returns the new one
        /// to the pool. Only queued entries are compared, so an entry that is already playing never
        /// absorbs a new one.
        /// </summary>
        private void QueueNotification(NotificationInfo notifToQueue)
        {
            var notifInfos = notifToQueue.NotificationType == NotificationType.Victory || notifToQueue.NotificationType == NotificationType.LevelUp ? notifInfosTop : notifInfosBottom;

            var shouldAdd = true;
            foreach (var testingInfo in notifInfos)
            {
                if (testingInfo.NotificationType == notifToQueue.NotificationType)
                {
                    switch (testingInfo.NotificationType)
                    {
                        case NotificationType.Victory:
                            shouldAdd = false;
                            break;

                        case NotificationType.LevelUp:
                            testingInfo.XpValue = notifToQueue.XpValue;
                            shouldAdd = false;
                            break;

                        case NotificationType.ObjectiveComplete:
                            // Inside the switch, continue moves on to the next queued entry and
                            // leaves shouldAdd unchanged.
                            if (testingInfo.QuestData != notifToQueue.QuestData || testingInfo.SubObjectiveData != notifToQueue.SubObjectiveData)
                                continue;
                            shouldAdd = false;
                            break;

                        case NotificationType.QuestComplete:
                            if (testingInfo.QuestData != notifToQueue.QuestData)
                                continue;
                            shouldAdd = false;
                            break;

                        case NotificationType.Toast:
                            if (testingInfo.QuestData != notifToQueue.QuestData || testingInfo.SubObjectiveData != notifToQueue.SubObjectiveData)
                                continue;
                            shouldAdd = false;
                            break;

                        case NotificationType.ToastCount:
                            if (testingInfo.QuestData != notifToQueue.QuestData || testingInfo.SubObjectiveData != notifToQueue.SubObjectiveData)
                                continue;
                            // The queued toast takes the newest counts, so it shows the latest
                            // progress when it plays.
                            testingInfo.NumCompleted = notifToQueue.NumCompleted;
                            testingInfo.NumRequired = notifToQueue.NumRequired;
                            shouldAdd = false;
                            break;

                        case NotificationType.NewQuests:
                            shouldAdd = false;
                            break;

                        case NotificationType.AbilityUnlocked:
                            if (testingInfo.AbilityData != notifToQueue.AbilityData)
                                continue;
                            shouldAdd = false;
                            break;

                        case NotificationType.CharacterClassUnlocked:
                            if (testingInfo.CharacterClassData != notifToQueue.CharacterClassData)
                                continue;
                            shouldAdd = false;
                            break;

                        // Vestige and equipment entries both compare EquipmentData, because both
                        // carry their item there.
                        case NotificationType.VestigeUnlocked:
                        case NotificationType.EquipmentUnlocked:
                            if (testingInfo.EquipmentData != notifToQueue.EquipmentData)
                                continue;
                            shouldAdd = false;
                            break;
                    }
                }
            }

            // A rejected entry goes straight back to the pool, because nothing else holds it.
            if (shouldAdd)
            {
                notifInfos.Add(notifToQueue);
            }
            else
            {
                notifInfoPool.Release(notifToQueue);
            }
        }

        #endregion

        #region Coroutines

        /// <summary>
        /// Runs forever for one channel, and only a StopCoroutine ends it. For each entry it hides
        /// the channel and waits for the gates. It then sets text, marks the channel busy and plays
        /// intro, sound, hold and outro in that order. Last, it releases the entry.
        /// </summary>
        private IEnumerator LoopingNotificationCoroutine(bool isTopNotif)
        {
            var notifInfos = isTopNotif ? notifInfosTop : notifInfosBottom;
            while (true)
            {
                yield return CoroutineHelper.WaitUntil(() => notifInfos.Count > 0); // wait until batch has items

                while (notifInfos.Count > 0)
                {
                    var info = notifInfos[0];
                    notifInfos.RemoveAt(0);
                    // Keeps the channel hidden while the entry waits on blockers or pause.
                    info.CanvasGroup.alpha = 0f;

                    var questData = info.QuestData;
                    var objectiveData = info.ObjectiveData;
                    var subObjectiveData = info.SubObjectiveData;

                    // Blockers are waited out first and pause second; each is checked once on the
                    // way through.
                    yield return CoroutineHelper.WaitUntil(() => !screenBlockersActive);
                    yield return CoroutineHelper.WaitUntil(() => !pauseNotifications);

                    //Set text based on notification type
                    switch (info.NotificationType)
                    {
                        case NotificationType.Victory:
                            LocalizationHelper.SetIntVariable(xpLabelLocEvent, "xp", info.XpValue);
                            break;

                        // The quest name goes on the secondary label and the sub-objective text on
                        // the primary one; a composite objective uses its shared description
                        // instead.
                        case NotificationType.ObjectiveComplete:
                            var objTitle = string.Empty;
                            if (questData != null)
                            {
                                objTitle = LocalizationSystemHelper.LocalizeSafe(localizationRo, questData.NameKey);
                                toastSecondaryLabel.SetText(objTitle.StripColorCodes());
                            }
                            else
                            {
                                toastSecondaryLabel.SetText(string.Empty);
                            }
                            if (objectiveData != null && subObjectiveData != null)
                            {
                                var objDesc = subObjectiveData.Description;
                                if (objectiveData.IsCompositeObjective)
                                {
                                    objDesc = objectiveData.CompositeObjectiveDescription;
                                }
                                objDesc = LocalizationSystemHelper.LocalizeSafe(localizationRo, objDesc);
                                toastPrimaryLabel.SetText(objDesc.StripColorCodes());
                            }
                            else
                            {
                                toastPrimaryLabel.SetText(string.Empty);
                            }
                            break;

                        // Shows the objective description, falling back to the quest name when the
                        // description is empty or the quest is Passive; with no quest data the
                        // description stays, even if empty.
                        case NotificationType.QuestComplete:
                        case NotificationType.Toast:
                            var descString = string.Empty;
                            if (objectiveData != null && subObjectiveData != null)
                            {
                                var objDesc = subObjectiveData.Description;
                                if (objectiveData.IsCompositeObjective)
                                {
                                    objDesc = objectiveData.CompositeObjectiveDescription;
                                }
                                objDesc = LocalizationSystemHelper.LocalizeSafe(localizationRo, objDesc);
                                descString = objDesc.Trim();
                            }
                            if (string.IsNullOrEmpty(descString) || (questData != null && questData.Passive))
                            {
                                if (questData != null)
                                {
                                    descString = LocalizationSystemHelper.LocalizeSafe(localizationRo, questData.NameKey).Trim();
                                }
                            }
                            toastPrimaryLabel.SetText(descString.StripColorCodes());
                            break;

                        // Chooses the primary text the same way as Toast, then puts the completed
                        // and required counts on the secondary label.
                        case NotificationType.ToastCount:
                            var countString = string.Empty;
                            if (objectiveData != null && subObjectiveData != null)
                            {
                                var objDesc = subObjectiveData.Description;
                                if (objectiveData.IsCompositeObjective)
                                {
                                    objDesc = objectiveData.CompositeObjectiveDescription;
                                }
                                objDesc = LocalizationSystemHelper.LocalizeSafe(localizationRo, objDesc);
                                countString = objDesc.Trim();
                            }
                            if (string.IsNullOrEmpty(countString) || (questData != null && questData.Passive))
                            {
                                if (questData != null)
                                {
                                    countString = LocalizationSystemHelper.LocalizeSafe(localizationRo, questData.NameKey).Trim();
                                }
                            }
                            toastPrimaryLabel.SetText(countString.StripColorCodes());

                            LocalizationHelper.SetIntVariable(countLocString, "amount", info.NumCompleted);
                            LocalizationHelper.SetIntVariable(countLocString, "maxAmount", info.NumRequired);
                            toastSecondaryLabel.SetText(countLocString.GetLocalizedString());
                            break;

                        case NotificationType.NewQuests:
                            toastPrimaryLabel.SetText(newQuestsUnlockedLocString.GetLocalizedString().StripColorCodes());
                            break;

                        // Sets the type and item labels and starts the icon load; Update keeps
                        // applying the loaded sprite to unlockableImage.
                        case NotificationType.AbilityUnlocked:
                            unlockTypeLabel.SetText(abilityUnlockedLocString.GetLocalizedString().StripColorCodes());
                            if (info.AbilityData != null)
                            {
                                unlockItemNameLabel.SetText(LocalizationSystemHelper.LocalizeSafe(localizationRo, info.AbilityData.NameKey));
                                addressableSpriteHelper.StartSpriteLoad(info.AddressableEntityHandle, info.AbilityData.AssetAddressIcon);
                            }
                            else
                            {
                                Log.Warning(LogGroups.UI, "No ability found");
                                unlockItemNameLabel.SetText(string.Empty);
                            }
                            break;

                        case NotificationType.CharacterClassUnlocked:
                            unlockTypeLabel.SetText(characterClassUnlockedLocString.GetLocalizedString());
                            if (info.CharacterClassData != null)
                            {
                                unlockItemNameLabel.SetText(LocalizationSystemHelper.LocalizeSafe(localizationRo, info.CharacterClassData.NameKey));
                                addressableSpriteHelper.StartSpriteLoad(info.AddressableEntityHandle, info.CharacterClassData.AssetAddressIcon64);
                            }
                            else
                            {
                                Log.Warning(LogGroups.UI, "No class found");
                                unlockItemNameLabel.SetText(string.Empty);
                            }
                            break;

                        case NotificationType.VestigeUnlocked:
                        case NotificationType.EquipmentUnlocked:
                            var commonUnlockString = info.NotificationType == NotificationType.EquipmentUnlocked ? equipmentUnlockedLocString : vestigeUnlockedLocString;
                            unlockTypeLabel.SetText(commonUnlockString.GetLocalizedString());
                            if (info.EquipmentData != null)
                            {
                                unlockItemNameLabel.SetText(LocalizationSystemHelper.LocalizeSafe(localizationRo, info.EquipmentData.NameKey));
                                addressableSpriteHelper.StartSpriteLoad(info.AddressableEntityHandle, info.EquipmentData.AssetAddressIcon);
                            }
                            else
                            {
                                Log.Warning(LogGroups.UI, "No equipment found");
                                unlockItemNameLabel.SetText(string.Empty);
                            }
                            break;
                    }

                    // Only one of the two flags becomes true, based on which helper this entry
                    // plays on.
                    isVideoPlayingOrPausedTop = (info.VideoPlayerHelper == videoPlayerHelperTop);
                    isVideoPlayingOrPausedBottom = (info.VideoPlayerHelper == videoPlayerHelperBottom);

                    // LevelUp and Victory map to null, so those entries send no audio request.
                    var sfx = info.NotificationType switch
                    {
                        NotificationType.ObjectiveComplete or
                        NotificationType.QuestComplete => notifCompleteAudio,
                        NotificationType.AbilityUnlocked or
                        NotificationType.CharacterClassUnlocked => notifAbilityUnlockAudio,
                        NotificationType.VestigeUnlocked or
                        NotificationType.EquipmentUnlocked => notifVestigeUnlockAudio,
                        NotificationType.Toast or
                        NotificationType.ToastCount or
                        NotificationType.NewQuests => notifGeneralAudio,
                        _ => (EventReference?)null,
                    };
                    //play intro
                    info.NotificationType = info.NotificationType == NotificationType.NewQuests ? NotificationType.Toast :
                        (info.NotificationType == NotificationType.VestigeUnlocked ||
                         info.NotificationType == NotificationType.EquipmentUnlocked ||
                         info.NotificationType == NotificationType.AbilityUnlocked ||
                         info.NotificationType == NotificationType.CharacterClassUnlocked) ? NotificationType.AbilityUnlocked : info.NotificationType;
                    // The type was just rewritten after the text and sound were chosen: NewQuests
                    // became Toast and every unlock type became AbilityUnlocked. The clip name is
                    // built from that type, so an equipment unlock plays
                    // "NotificationScreen_AbilityUnlocked_Intro".
                    info.VideoPlayerHelper.PlayVideo(info.IntroClip, info.Animation, $"NotificationScreen_{info.NotificationType}_Intro", null);
                    switch (info.NotificationType)
                    {
                        // The level-up burst sits at its own offset with an untinted white image.
                        case NotificationType.LevelUp:
                            videoPlayerHelperBurst.PlayVideoBare(levelUpBurstIntroClip, false);
                            burstRt.localPosition = new Vector3(0f, levelUpBurstOffset);
                            burstRawImage.color = Color.white;
                            break;
                        // The unlock burst and the HUD frame share the rarity color; Update then
                        // drives the frame's alpha from the icon.
                        case NotificationType.AbilityUnlocked:
                        case NotificationType.CharacterClassUnlocked:
                        case NotificationType.VestigeUnlocked:
                        case NotificationType.EquipmentUnlocked:
                            videoPlayerHelperBurst.PlayVideoBare(unlockBurstClip, false);
                            burstRt.localPosition = new Vector3(0f, unlockBurstOffset);
                            burstRawImage.color = hudIconFrame.color = rarityVisualData.GetColor(info.GetRarityType());
                            break;
                    }

                    //HACK... waiting an additional frame for our canvasGroup.alpha to update.
                    //The PlayVideo above sets the alpha to 0 and fades it up, and if we don't wait an additional frame things get flakey!
                    yield return null;

                    // The sound is requested one frame after the intro starts, once the canvas has
                    // updated.
                    if (sfx != null)
                    {
                        OnRequestPlayAudio?.Invoke(sfx.Value);
                    }
                    // Waits for the intro clip to finish before the hold time starts.
                    yield return CoroutineHelper.WaitUntil(() => !info.VideoPlayerHelper.IsPlaying());

                    //wait hold time
                    yield return CoroutineHelper.WaitForSeconds(info.HoldTime);

                    //play outro
                    info.VideoPlayerHelper.PlayVideo(info.OutroClip, info.Animation, $"NotificationScreen_{info.NotificationType}_Outro", null);
                    // Only level-up plays a burst outro; the unlock burst is one clip with no
                    // outro.
                    if (info.NotificationType == NotificationType.LevelUp)
                    {
                        videoPlayerHelperBurst.PlayVideoBare(levelUpBurstOutroClip, false);
                    }

                    // Waiting a frame and then for playback to begin stops the not-yet-started
                    // outro from being read as already finished.
                    yield return null;
                    yield return CoroutineHelper.WaitUntil(() => info.VideoPlayerHelper.IsPlaying());
                    yield return CoroutineHelper.WaitUntil(() => !info.VideoPlayerHelper.IsPlaying());

                    // The released entry can be handed out again by a later Queue call.
                    notifInfoPool.Release(info);
                    // Clears both channel flags once this entry's outro has ended.
                    isVideoPlayingOrPausedTop = isVideoPlayingOrPausedBottom = false;

                } // notification infos loop

            } // continuous loop
        }
        #endregion
    }
}
