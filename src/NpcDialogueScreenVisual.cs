/*
 * Drives the popup shown for NPC or narrator dialogue and for quest start and turn-in. Initialize
 * stores the player entity, copies the reward-hover callbacks into the rewards panel and hides the
 * screen, so callers must assign those callback fields before calling it. Each Set call restyles
 * the panel for a dialogue type, fills localized text and rewards, starts the portrait load and
 * shows the screen. Update then passes the fade flag to the sprite helper every frame and slides
 * the portrait according to its alpha. ApplyScreenInput turns input into advance-story or accept
 * callbacks depending on the type, while the dazzle state swallows all input.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using FMODUnity;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class NpcDialogueScreenVisual : BaseScreenVisual
    {
        public const string ResourceName = "NpcDialogueScreenVisual";

        [SerializeField]
        private Color npcTextColor = Color.white;

        [SerializeField]
        private Color narratorTextColor = Color.white;

        [SerializeField]
        private NpcDialogueAudioData npcDialogueAudioData;

        private readonly AddressableSpriteHelper addressableSpriteHelper = new AddressableSpriteHelper();

        [SerializeField]
        private GameUIButton fullScreenButton;
        [SerializeField]
        private LocalizeStringEvent speakerTitleLabelLocEvent;

        [SerializeField]
        private Image backgroundImage;
        [SerializeField]
        private Sprite npcBackgroundSprite;
        [SerializeField]
        private Sprite narratorBackgroundSprite;
        [SerializeField]
        private Image questCompleteImage;
        [SerializeField]
        private Sprite npcQuestCompleteSprite;
        [SerializeField]
        private Sprite narratorQuestCompleteSprite;
        [SerializeField]
        private RectTransform bodyRt;
        /// <summary>
        /// Local x of the body panel in NPC style; SetDialogueType picks this or narratorOffset.
        /// </summary>
        [Range(-1920, 1920)]
        [SerializeField]
        private float npcOffset;
        [Range(-1920, 1920)]
        [SerializeField]
        private float narratorOffset;
        [SerializeField]
        private Spinner spinner;
        /// <summary>
        /// Handed to the sprite helper every frame as the fade speed while the fader is on.
        /// </summary>
        [SerializeField]
        private float npcFadeSpeed = 0.25f;
        [SerializeField]
        private EventReference onDialogueBoxDefaultOpen;
        [SerializeField]
        private EventReference onDialogueBoxTurnInOpen;
        [SerializeField]
        private EventReference onDialogueBoxAdvance;
        [SerializeField]
        private EventReference onDialogueBoxClose;

        [Header("NPC Art")]
        [SerializeField]
        private Image npcSpeakerImage;
        [SerializeField]
        private RectTransform npcSpeakerRt;
        /// <summary>
        /// Start and goal of the portrait's anchored position. Update interpolates between them by
        /// the image alpha, and the z component is dropped when assigned to anchoredPosition.
        /// </summary>
        [SerializeField]
        private Vector3 npcLocalPositionStart;
        [SerializeField]
        private Vector3 npcLocalPositionGoal;

        [Header("Dialogue Section")]
        [SerializeField]
        private GameObject dialogueContainer;
        [SerializeField]
        private TextMeshProUGUI dialogueBodyLabel;
        [SerializeField]
        private LocalizeStringEvent dialogueBodyLabelLocEvent;
        [SerializeField]
        private GameUIButton advanceButton;
        [SerializeField]
        private Sprite npcAdvanceButtonSprite;
        [SerializeField]
        private SpriteState npcAdvanceButtonSpriteState;
        [SerializeField]
        private Sprite narratorAdvanceButtonSprite;
        [SerializeField]
        private SpriteState narratorAdvanceButtonSpriteState;

        [Header("Quests Section - Body")]
        [SerializeField]
        private GameObject questsContainer;
        [SerializeField]
        private TextMeshProUGUI questTitleLabel;
        [SerializeField]
        private LocalizeStringEvent questTitleLabelLocEvent;
        [SerializeField]
        private Image questTitleUnderlineImage;
        [SerializeField]
        private Sprite npcQuestTitleUnderlineSprite;
        [SerializeField]
        private Sprite narratorQuestTitleUnderlineSprite;
        [SerializeField]
        private Image questRewardsLeftImage;
        [SerializeField]
        private Image questRewardsRightImage;
        [SerializeField]
        private Sprite npcQuestRewardsLeftSprite;
        [SerializeField]
        private Sprite npcQuestRewardsRightSprite;
        [SerializeField]
        private Sprite narratorQuestRewardsLeftSprite;
        [SerializeField]
        private Sprite narratorQuestRewardsRightSprite;
        [SerializeField]
        private TextMeshProUGUI questBodyLabel;
        [SerializeField]
        private LocalizeStringEvent questBodyLabelLocEvent;
        [SerializeField]
        private TextMeshProUGUI questRewardsHeaderLabel;
        [SerializeField]
        private NpcDialogueRewardsUI questRewards;
        [SerializeField]
        private InputIconContainerUI questInputIconContainer;

        [Header("Quests Section - Buttons")]
        [SerializeField]
        private GameUIButton questAcceptButton;
        [SerializeField]
        private GameUIButton questTurnInButton;
        [SerializeField]
        private Image questTurnInContainerImage;
        [SerializeField]
        private Sprite npcQuestTurnInContainerSprite;
        [SerializeField]
        private Sprite narratorQuestTurnInContainerSprite;
        [SerializeField]
        private GameObject npcQuestTurnInCornerDecoration;

        // Callbacks
        public Action CloseCallback; 
        /// <summary>
        /// Invoked from ApplyScreenInput for the quest types when accept, turn-in, advance or
        /// interact input arrives.
        /// </summary>
        public Action OnAcceptCallback;
        /// <summary>
        /// Invoked from ApplyScreenInput for the two text types when the full-screen button,
        /// advance button, advance or interact input fires.
        /// </summary>
        public Action OnAdvanceStoryCallback;
        /// <summary>
        /// These hover callbacks and OnRewardUnhovered are copied into questRewards by Initialize,
        /// so reassigning them afterwards does not reach the rewards panel.
        /// </summary>
        public Action<IItemable, InventoryItemUI> OnItemRewardHovered;
        public Action<AbilityData, InventoryItemUI> OnAbilityRewardHovered;
        public Action<CosmeticData, InventoryItemUI> OnCosmeticRewardHovered;
        public Action<long, HoverItemValueType, InventoryItemUI> OnValueRewardHovered;
        public Action OnRewardUnhovered;
        /// <summary>
        /// Raised from SetVisible only when visibility actually flips, with the new value.
        /// </summary>
        public Action<bool> OnVisibilityChanged;

        public NpcDialogueType DialogueType { get; private set; }

        /// <summary>
        /// Player entity used to resolve quest rewards in Set; stays invalid until Initialize.
        /// </summary>
        private EntityHandle playerEntHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// While true, the advance and turn-in controls are hidden, the spinner shows and
        /// ApplyScreenInput consumes every input.
        /// </summary>
        private bool isDazzle;
        /// <summary>
        /// Tells the sprite helper to fade the portrait. Set when Set loads a new address; cleared
        /// once alpha reaches 1 or visibility changes.
        /// </summary>
        private bool useSpriteFader = false;
        /// <summary>
        /// Address of the portrait last loaded while visible, so a repeat address skips the fade;
        /// emptied on every visibility change.
        /// </summary>
        private string lastAddressableSprite = string.Empty;

        public override string GetResourceName()
        {
            return ResourceName;
        }

        /// <summary>
        /// Checks the buttons in the order advance, accept, turn-in. A button counts only if it is
        /// active in the hierarchy and Enabled. Returns null when none qualifies.
        /// </summary>
        public override Selectable FirstGamepadSelectable
        {
            get
            {
                if (advanceButton.gameObject.activeInHierarchy && advanceButton.State == GameUIButton.StateType.Enabled)
                {
                    return advanceButton.GetSelectable();
                }
                if (questAcceptButton.gameObject.activeInHierarchy && questAcceptButton.State == GameUIButton.StateType.Enabled)
                {
                    return questAcceptButton.GetSelectable();
                }
                if (questTurnInButton.gameObject.activeInHierarchy && questTurnInButton.State == GameUIButton.StateType.Enabled)
                {
                    return questTurnInButton.GetSelectable();
                }

                return null;
            }
        }

        public NpcDialogueAudioData GetAudioData()
        {
            return npcDialogueAudioData;
        }

        public GameUIButton GetAdvanceButton()
        {
            return advanceButton;
        }

        public GameUIButton GetQuestAcceptButton()
        {
            return questAcceptButton;
        }

        public GameUIButton GetQuestTurnInButton()
        {
            return questTurnInButton;
        }

        public EventReference GetOnDialogueBoxDefaultOpenAudio()
        {
            return onDialogueBoxDefaultOpen;
        }

        public EventReference GetOnDialogueBoxTurnInAudio()
        {
            return onDialogueBoxTurnInOpen;
        }

        public EventReference GetOnDialogueBoxAdvanceAudio()
        {
            return onDialogueBoxAdvance;
        }

        public EventReference GetOnDialogueBoxAdvanceClose()
        {
            return onDialogueBoxClose;
        }

        private void Update()
        {
            // Runs every frame, so the portrait load and fade progress without further calls.
            addressableSpriteHelper.Update(npcSpeakerImage, null, 1.0f, useSpriteFader, npcFadeSpeed);
            // The position follows the alpha. For example, alpha 0.5 puts the portrait halfway
            // between start and goal, so it slides in as it fades in.
            npcSpeakerRt.anchoredPosition = Vector3.Lerp(npcLocalPositionStart, npcLocalPositionGoal, npcSpeakerImage.color.a);
            // Approximate comparison, since a faded alpha may not land exactly on 1; switching the
            // fader off stops further fading for this portrait.
            if (Mathf.Approximately(npcSpeakerImage.color.a, 1.0f))
            {
                useSpriteFader = false;
            }
        }

        public void Initialize(EntityHandle setEntHandle, ClientAssetDB setClientAssetDb, EventDB setEventDb)
        {
            playerEntHandle = setEntHandle;

            addressableSpriteHelper.Initialize(setClientAssetDb, setEventDb, setEntHandle);

            // Hidden and transparent, so the portrait starts at npcLocalPositionStart when it
            // first appears.
            npcSpeakerImage.gameObject.SetActive(false);
            npcSpeakerImage.color = Color.clear;

            // Copies the callback values as they are now, which is why they must be set before
            // Initialize.
            questRewards.OnItemHovered = OnItemRewardHovered;
            questRewards.OnAbilityHovered = OnAbilityRewardHovered;
            questRewards.OnCosmeticHovered = OnCosmeticRewardHovered;
            questRewards.OnValueHovered = OnValueRewardHovered;
            questRewards.OnUnhovered = OnRewardUnhovered;

            questRewards.Initialize(setClientAssetDb, setEventDb);

            // NONE is neither dialogue nor quest, so both containers are hidden, and it is not NPC
            // style, so narrator art is applied.
            SetDialogueType(NpcDialogueType.NONE, false);
            SetVisible(false);

            questInputIconContainer.SetState(InputIconContainerUI.State.Inspect);
        }

        /// <summary>
        /// Reads visibility before and after the base call so the reset runs only on a real change.
        /// Both showing and hiding clear the portrait, its cached address and the fade flag, which
        /// is why Set shows the screen before it starts a load.
        /// </summary>
        public override void SetVisible(bool visible)
        {
            bool wasVisible = IsVisible();
            base.SetVisible(visible);
            bool isVisible = IsVisible();

            if (wasVisible != isVisible)
            {
                OnVisibilityChanged?.Invoke(isVisible);

                lastAddressableSprite = string.Empty;
                npcSpeakerImage.color = Color.clear;
                npcSpeakerImage.gameObject.SetActive(false);
                addressableSpriteHelper.Clear();
                useSpriteFader = false;
            }
        }

        /// <summary>
        /// Applies every visual that depends on the type: which container shows, NPC versus
        /// narrator sprites, the offset and text colour, and the controls that depend on dazzle.
        /// The final navigation call reads button activity set here, so it must stay last.
        /// </summary>
        private void SetDialogueType(NpcDialogueType setDialogueType, bool setIsDazzle)
        {
            DialogueType = setDialogueType;
            isDazzle = setIsDazzle;

            bool isDialogue = DialogueType.IsDialogue();
            bool isQuest = DialogueType.IsQuest();
            bool isQuestComplete = DialogueType.IsQuestComplete();
            bool isNpcStyle = DialogueType.IsNpcStyle();

            dialogueContainer.SetActive(isDialogue);
            questsContainer.SetActive(isQuest);

            backgroundImage.sprite = isNpcStyle ? npcBackgroundSprite : narratorBackgroundSprite;

            float xOffset = (isNpcStyle ? npcOffset : narratorOffset);
            bodyRt.localPosition = new Vector2(xOffset, 0.0f);

            // Hidden here and turned back on by Set, after the content is filled, when dazzle is
            // active.
            spinner.SetVisible(false);
            advanceButton.Button.image.sprite = isNpcStyle ? npcAdvanceButtonSprite : narratorAdvanceButtonSprite;
            advanceButton.Button.spriteState = isNpcStyle ? npcAdvanceButtonSpriteState : narratorAdvanceButtonSpriteState;
            advanceButton.gameObject.SetActive(!isDazzle);

            questTurnInContainerImage.gameObject.SetActive(!isDazzle);
            questTurnInContainerImage.sprite = isNpcStyle ? npcQuestTurnInContainerSprite : narratorQuestTurnInContainerSprite;
            // Only the NPC quest-end type gets the corner decoration.
            npcQuestTurnInCornerDecoration.SetActive(DialogueType == NpcDialogueType.NpcQuestEnd);

            // The quest-end types show the complete badge in place of the accept button; dazzle
            // hides both.
            questCompleteImage.gameObject.SetActive(isQuestComplete && !isDazzle);
            questAcceptButton.gameObject.SetActive(!isQuestComplete && !isDazzle);
            questCompleteImage.sprite = isNpcStyle ? npcQuestCompleteSprite : narratorQuestCompleteSprite;

            questTitleUnderlineImage.sprite = isNpcStyle ? npcQuestTitleUnderlineSprite : narratorQuestTitleUnderlineSprite;
            questRewardsLeftImage.sprite = isNpcStyle ? npcQuestRewardsLeftSprite : narratorQuestRewardsLeftSprite;
            questRewardsRightImage.sprite = isNpcStyle ? npcQuestRewardsRightSprite : narratorQuestRewardsRightSprite;

            Color applyColor = isNpcStyle ? npcTextColor : narratorTextColor;
            // The chained assignment gives all four labels the same colour.
            questTitleLabel.color = questRewardsHeaderLabel.color = questBodyLabel.color = dialogueBodyLabel.color = applyColor;

            NavigationHelper.SetNavigationSelectable(FirstGamepadSelectable);
        }

        /// <summary>
        /// Sets the type and styling first, then the text, then shows the screen before it starts
        /// the portrait load.
        /// </summary>
        public void Set(NpcDialogueType dialogueType, Ares.SharedSOs.NpcDialogueData npcData, QuestData questData, string bodyTextKey, LocalizationSystem.State.IReadonly localizationRo, bool setIsDazzle = false, Ares.SharedSOs.NpcDialogueData.PortraitMode protraitMode = Ares.SharedSOs.NpcDialogueData.PortraitMode.Default)
        {
            SetDialogueType(dialogueType, setIsDazzle);

            if (npcData != null)
            {
                // Without NPC data the speaker title is forced empty rather than keeping the
                // previous speaker.
                LocalizationHelper.SetLocalization(speakerTitleLabelLocEvent, npcData.DisplayName, npcData.GetType());
            }
            else
            {
                speakerTitleLabelLocEvent.SetEmptyTextOverride(true);
            }

            // Hidden again because SetVisible does not reset the portrait when the screen is
            // already shown; this stops an old portrait from lingering for a type that loads none.
            npcSpeakerImage.gameObject.SetActive(false);
            npcSpeakerImage.color = Color.clear;

            // With no quest data, the quest title and rewards keep whatever an earlier call set.
            if (questData != null)
            {
                LocalizationHelper.SetLocalization(questTitleLabelLocEvent, questData.NameKey, questData.GetType());
                LocalizationHelper.AddArgument(questTitleLabelLocEvent, localizationRo);

                questRewards.SetRewards(playerEntHandle, new[]{ questData });
            }

            if (!string.IsNullOrEmpty(bodyTextKey))
            {
                // The same key fills both the dialogue and quest body labels from the dialogue
                // string table; SetDialogueType leaves only one of their containers active.
                LocalizationHelper.SetLocalization(dialogueBodyLabelLocEvent, bodyTextKey, "InkDialogueStringTable");
                LocalizationHelper.AddArgument(dialogueBodyLabelLocEvent, localizationRo);

                LocalizationHelper.SetLocalization(questBodyLabelLocEvent, bodyTextKey, "InkDialogueStringTable");
                LocalizationHelper.AddArgument(questBodyLabelLocEvent, localizationRo);
            }
            else
            {
                dialogueBodyLabelLocEvent.SetEmptyTextOverride(true);
                questBodyLabelLocEvent.SetEmptyTextOverride(true);
            }

            // Portraits load only for NPC-style types that have NPC data; narrator types keep the
            // hidden portrait.
            if (dialogueType.IsNpcStyle() && npcData != null)
            {
                string portraitAssetAddress = string.Empty;
                // The player-record modes use the true or false portrait only when the NPC has
                // valid player-record assets, otherwise the default portrait. A mode not listed
                // leaves the address empty, so nothing loads.
                switch (protraitMode)
                {
                    case Ares.SharedSOs.NpcDialogueData.PortraitMode.Default:
                        portraitAssetAddress = npcData.PortraitSpriteAddress;
                        break;
                    case Ares.SharedSOs.NpcDialogueData.PortraitMode.PlayerRecordVarTrue:
                        portraitAssetAddress = npcData.HasValidPlayerRecordAssets() ? npcData.PR_TruePortraitSpriteAddress : npcData.PortraitSpriteAddress;
                        break;
                    case Ares.SharedSOs.NpcDialogueData.PortraitMode.PlayerRecordVarFalse:
                        portraitAssetAddress = npcData.HasValidPlayerRecordAssets() ? npcData.PR_FalsePortraitSpriteAddress : npcData.PortraitSpriteAddress;
                        break;
                }

                if(!string.IsNullOrEmpty(portraitAssetAddress))
                {
                    // Showing the screen resets the portrait state, so it happens before the load.
                    SetVisible(true);
                    // Fades only when the address differs from the one last loaded while visible.
                    // After a hide and show the cache is empty, so the portrait fades again.
                    useSpriteFader = lastAddressableSprite != portraitAssetAddress;
                    lastAddressableSprite = portraitAssetAddress;
                    addressableSpriteHelper.StartSpriteLoad(portraitAssetAddress);
                }
            }

            spinner.SetVisible(isDazzle);

            // Shows the screen for every type, including those without a portrait; if the screen
            // is already shown, nothing is reset.
            SetVisible(true);
        }

        /// <summary>
        /// Returns true when the input is consumed. Dazzle takes everything, then the rewards panel
        /// gets the first chance, then the dialogue type decides.
        /// </summary>
        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            if (isDazzle)
            {
                return true;
            }

            if (questRewards.ApplyScreenInput(inputSignal))
            {
                return true;
            }

            switch (DialogueType)
            {
                case NpcDialogueType.NpcText:
                case NpcDialogueType.NarratorText:
                    // The || chain stops at the first hit, so later buttons are not tried once one
                    // triggers.
                    if (fullScreenButton.TryTrigger(inputSignal) ||
                        advanceButton.TryTrigger(inputSignal) ||
                        inputSignal.InputName == GameInputName.AdvanceDialogue ||
                        inputSignal.InputName == GameInputName.InteractClosest)
                    {
                        OnAdvanceStoryCallback?.Invoke();
                        return true;
                    }
                    break;

                case NpcDialogueType.NpcQuestStart:
                case NpcDialogueType.NpcQuestEnd:
                case NpcDialogueType.NarratorQuestStart:
                case NpcDialogueType.NarratorQuestEnd:
                    // Accept and turn-in both report through OnAcceptCallback; only which button
                    // is active differs by type.
                    if (questAcceptButton.TryTrigger(inputSignal) ||
                        questTurnInButton.TryTrigger(inputSignal) ||
                        inputSignal.InputName == GameInputName.AdvanceDialogue ||
                        inputSignal.InputName == GameInputName.InteractClosest)
                    {
                        OnAcceptCallback?.Invoke();
                        return true;
                    }
                    break;

                // NONE and any other type consume nothing, so the input passes on.
                default:
                    break;
            }

            return false;
        }
    }
}
