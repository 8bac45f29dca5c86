/*
 * Holds the settings for one notification, split into shared presentation fields (intro and outro
 * clips, video helper, canvas group, animation, hold time) and payload that depends on the kind.
 * Each SetFor method first calls Clear, which assigns the shared fields and resets every payload
 * field to null, zero or an invalid handle. It then sets NotificationType and only the payload
 * that kind uses, and returns this. Because Clear always runs first, the same instance can be
 * reconfigured for a different kind without leftover quest, item or count data. GetRarityType
 * derives a rarity from whichever item payload is present.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using UnityEngine.Video;

namespace LansaLix
{
    public sealed class NotificationInfo
    {
        /// <summary>
        /// Every SetFor method assigns this after Clear. Unlike the other presentation and payload
        /// fields, it is also publicly writable.
        /// </summary>
        public NotificationType NotificationType { get; set; }
        public VideoClip IntroClip { get; private set; }
        public VideoClip OutroClip { get; private set; }
        public VideoPlayerHelper VideoPlayerHelper { get; private set; }
        public CanvasGroup CanvasGroup { get; private set; }
        public Animation Animation { get; private set; }
        public float HoldTime { get; private set; }
        public QuestData QuestData { get; private set; }
        public QuestObjectiveData ObjectiveData { get; private set; }
        public QuestSubObjectiveData SubObjectiveData { get; private set; }
        public AbilityData AbilityData { get; private set; }
        public EquipmentData EquipmentData { get; private set; }
        public CharacterClassData CharacterClassData { get; private set; }
        /// <summary>
        /// Starts as InvalidEntity and goes back to it in Clear. Only the ability, character class
        /// and equipment unlock setters store a real handle.
        /// </summary>
        public EntityHandle AddressableEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        /// <summary>
        /// NumCompleted and NumRequired are set only by SetForToastCount, and XpValue only by
        /// SetForVictory. All three are otherwise zero after Clear, but callers can still write
        /// them directly.
        /// </summary>
        public int NumCompleted { get; set; }
        public int NumRequired { get; set; }
        public int XpValue { get; set; }

        /// <summary>
        /// Checks the payloads in a fixed order (ability, then equipment, then character class),
        /// and the first non-null one decides the result. For example, a victory or quest
        /// notification has none set and yields Common. A character class unlock always yields
        /// Legendary, whatever its data holds. If more than one payload were set directly, ability
        /// rarity would win.
        /// </summary>
        public RarityType GetRarityType()
        {
            RarityType returnVal = RarityType.Common;
            
            if (AbilityData != null)
            {
                returnVal = AbilityData.Rarity;
            } else if (EquipmentData != null)
            {
                returnVal = EquipmentData.Rarity;
            } else if (CharacterClassData != null)
            {
                returnVal = RarityType.Legendary;
            }

            return returnVal;
        }
        
        /// <summary>
        /// Despite the name, this assigns the six shared presentation values from its arguments as
        /// well as wiping the payload. It leaves NotificationType alone, so each caller sets the
        /// type right after it.
        /// </summary>
        private void Clear(VideoClip setIntroClip, VideoClip setOutroClip, VideoPlayerHelper setVideoPlayerHelper,
            CanvasGroup setCanvasGroup, Animation setAnimation, float setHoldTime)
        {
            IntroClip = setIntroClip;
            OutroClip = setOutroClip;
            VideoPlayerHelper = setVideoPlayerHelper;
            CanvasGroup = setCanvasGroup;
            Animation = setAnimation;
            HoldTime = setHoldTime;
            QuestData = null;
            ObjectiveData = null;
            SubObjectiveData = null;
            AbilityData = null;
            EquipmentData = null;
            CharacterClassData = null;
            AddressableEntityHandle = EntityHandle.InvalidEntity;
            NumCompleted = 0;
            NumRequired = 0;
            XpValue = 0;
        }

        /// <summary>
        /// A level-up carries no payload, so after Clear only the type changes.
        /// </summary>
        public NotificationInfo SetForLevelUp(VideoClip setIntroClip,VideoClip setOutroClip, VideoPlayerHelper setVideoPlayerHelper,CanvasGroup setCanvasGroup, Animation setAnimation, float setHoldTime)
        {
            Clear(setIntroClip, setOutroClip, setVideoPlayerHelper, setCanvasGroup, setAnimation, setHoldTime);
            NotificationType = NotificationType.LevelUp;
            return this;
        }

        /// <summary>
        /// The only kind that keeps an XP amount; every other kind leaves XpValue at zero.
        /// </summary>
        public NotificationInfo SetForVictory(VideoClip setIntroClip,VideoClip setOutroClip, VideoPlayerHelper setVideoPlayerHelper,CanvasGroup setCanvasGroup, Animation setAnimation, float setHoldTime, int setXpValue)
        {
            Clear(setIntroClip, setOutroClip, setVideoPlayerHelper, setCanvasGroup, setAnimation, setHoldTime);
            NotificationType = NotificationType.Victory;
            XpValue = setXpValue;
            return this;
        }

        /// <summary>
        /// Stores all three quest levels as passed, with no null checks here.
        /// </summary>
        public NotificationInfo SetForObjectiveComplete(VideoClip setIntroClip,VideoClip setOutroClip, VideoPlayerHelper setVideoPlayerHelper,CanvasGroup setCanvasGroup, Animation setAnimation, float setHoldTime, QuestData setQuestData, QuestObjectiveData setObjectiveData, QuestSubObjectiveData setSubObjectiveData)
        {
            Clear(setIntroClip, setOutroClip, setVideoPlayerHelper, setCanvasGroup, setAnimation, setHoldTime);
            NotificationType = NotificationType.ObjectiveComplete;
            QuestData = setQuestData;
            ObjectiveData = setObjectiveData;
            SubObjectiveData = setSubObjectiveData;
            return this;
        }

        public NotificationInfo SetForQuestComplete(VideoClip setIntroClip,VideoClip setOutroClip, VideoPlayerHelper setVideoPlayerHelper,CanvasGroup setCanvasGroup, Animation setAnimation, float setHoldTime,QuestData setQuestData)
        {
            Clear(setIntroClip, setOutroClip, setVideoPlayerHelper, setCanvasGroup, setAnimation, setHoldTime);
            NotificationType = NotificationType.QuestComplete;
            QuestData = setQuestData;

            return this;
        }
        
        /// <summary>
        /// Carries the same payload as SetForObjectiveComplete and differs from it only in
        /// NotificationType. Consumers must tell the two apart by type, not by which fields are
        /// filled.
        /// </summary>
        public NotificationInfo SetForToast(VideoClip setIntroClip,VideoClip setOutroClip, VideoPlayerHelper setVideoPlayerHelper,CanvasGroup setCanvasGroup, Animation setAnimation, float setHoldTime, QuestData setQuestData, QuestObjectiveData setObjectiveData, QuestSubObjectiveData setSubObjectiveData)
        {
            Clear(setIntroClip, setOutroClip, setVideoPlayerHelper, setCanvasGroup, setAnimation, setHoldTime);
            NotificationType = NotificationType.Toast;
            QuestData = setQuestData;
            ObjectiveData = setObjectiveData;
            SubObjectiveData = setSubObjectiveData;
            return this;
        }
        
        /// <summary>
        /// Stores progress counts exactly as given; nothing here checks that NumCompleted is within
        /// 0..NumRequired.
        /// </summary>
        public NotificationInfo SetForToastCount(VideoClip setIntroClip,VideoClip setOutroClip, VideoPlayerHelper setVideoPlayerHelper,CanvasGroup setCanvasGroup, Animation setAnimation, float setHoldTime, QuestData setQuestData, QuestObjectiveData setObjectiveData, QuestSubObjectiveData setSubObjectiveData, int setNumCompleted, int setNumRequired)
        {
            Clear(setIntroClip, setOutroClip, setVideoPlayerHelper, setCanvasGroup, setAnimation, setHoldTime);
            NotificationType = NotificationType.ToastCount;
            QuestData = setQuestData;
            ObjectiveData = setObjectiveData;
            SubObjectiveData = setSubObjectiveData;
            NumCompleted = setNumCompleted;
            NumRequired = setNumRequired;
            return this;
        }
        
        /// <summary>
        /// Like level-up, this sets only the type and keeps the shared presentation fields.
        /// </summary>
        public NotificationInfo SetForNewQuests(VideoClip setIntroClip,VideoClip setOutroClip, VideoPlayerHelper setVideoPlayerHelper,CanvasGroup setCanvasGroup, Animation setAnimation, float setHoldTime)
        {
            Clear(setIntroClip, setOutroClip, setVideoPlayerHelper, setCanvasGroup, setAnimation, setHoldTime);
            NotificationType = NotificationType.NewQuests;
            return this;
        }
        
        /// <summary>
        /// Pairs the ability data with an entity handle, so GetRarityType will report the ability's
        /// rarity.
        /// </summary>
        public NotificationInfo SetForAbilityUnlock(VideoClip setIntroClip,VideoClip setOutroClip, VideoPlayerHelper setVideoPlayerHelper,CanvasGroup setCanvasGroup, Animation setAnimation, float setHoldTime, AbilityData setAbilityData, EntityHandle addressableEntityHandle)
        {
            Clear(setIntroClip, setOutroClip, setVideoPlayerHelper, setCanvasGroup, setAnimation, setHoldTime);
            NotificationType = NotificationType.AbilityUnlocked;
            AbilityData = setAbilityData;
            AddressableEntityHandle = addressableEntityHandle;
            return this;
        }
        
        /// <summary>
        /// Setting CharacterClassData makes GetRarityType return Legendary for this notification.
        /// </summary>
        public NotificationInfo SetForCharacterClassUnlock(VideoClip setIntroClip,VideoClip setOutroClip, VideoPlayerHelper setVideoPlayerHelper,CanvasGroup setCanvasGroup, Animation setAnimation, float setHoldTime, CharacterClassData setCharacterClassData, EntityHandle addressableEntityHandle)
        {
            Clear(setIntroClip, setOutroClip, setVideoPlayerHelper, setCanvasGroup, setAnimation, setHoldTime);
            NotificationType = NotificationType.CharacterClassUnlocked;
            CharacterClassData = setCharacterClassData;
            AddressableEntityHandle = addressableEntityHandle;
            return this;
        }
        
        public NotificationInfo SetForEquipmentUnlock(VideoClip setIntroClip,VideoClip setOutroClip, VideoPlayerHelper setVideoPlayerHelper,CanvasGroup setCanvasGroup, Animation setAnimation, float setHoldTime, EquipmentData setEquipmentData, EntityHandle addressableEntityHandle)
        {
            Clear(setIntroClip, setOutroClip, setVideoPlayerHelper, setCanvasGroup, setAnimation, setHoldTime);
            // Accessory equipment is reported as VestigeUnlocked and all other equipment as
            // EquipmentUnlocked. setEquipmentData is dereferenced here, so a null argument throws
            // NullReferenceException after Clear has already reset the payload.
            NotificationType = setEquipmentData.EquipmentType == EquipmentType.Accessory ?
                NotificationType.VestigeUnlocked 
                : NotificationType.EquipmentUnlocked;
            EquipmentData = setEquipmentData;
            AddressableEntityHandle = addressableEntityHandle;
            return this;
        }
    }
}
