/*
 * Drives one quest-set entry in a list, its icon, title, progress bar and status icons, from a
 * PlayerQuestSetWrapper, and passes screen input on to listeners. Set must run before
 * ApplyScreenInput does anything, since input is ignored while QuestSetData is still null. Set
 * starts an addressable icon load, and Update hands the icon image to the same helper each frame.
 * Whether the entry is selected picks between the default and active sprites and text colour;
 * whether it is locked sets the title text, the button state, interactability and opacity.
 */
using System;
using LansaLix.Ares;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;
using SharedSOs = LansaLix.Ares.SharedSOs;

namespace LansaLix {
public sealed class QuestSetButtonUI : MonoBehaviour {
    public SharedSOs.QuestSetData QuestSetData { get; private set; }
    /// <summary>
    /// Raised when the button triggers, with this entry as the argument.
    /// </summary>
    public Action<QuestSetButtonUI> OnQuestSetButtonSelected;
    /// <summary>
    /// Raised on a NavEnter input aimed at this entry's active button.
    /// </summary>
    public Action<QuestSetButtonUI> OnQuestSetButtonNavEnter;

    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] [Range(0f, 1f)] private float lockedOpacity = 0.5f;
    [SerializeField] private RectTransform rt;
    [SerializeField] private GameUIButton button;
    [SerializeField] private Image icon;
    [SerializeField] private TMPro.TextMeshProUGUI titleLabel;
    [SerializeField] private LocalizeStringEvent titleLocEvent;
    [SerializeField] private Image progressBg;
    [SerializeField] private Image progressFill;
    [SerializeField] private Image questTrackerIcon;
    [SerializeField] private Image questsCompletedIcon;
    [SerializeField] private Image questsLockedIcon;

    [SerializeField] private Color defaultTextColor = Color.white;
    [SerializeField] private Color activeTextColor = Color.white;

    [Header("Stateful Graphics")]
    [SerializeField] private Sprite defaultSprite;
    [SerializeField] private SpriteState defaultSpriteState;
    [SerializeField] private Sprite activeSprite;
    [SerializeField] private SpriteState activeSpriteState;
    [SerializeField] private Sprite defaultProgressBgSprite;
    [SerializeField] private Sprite defaultProgressFillSprite;
    [SerializeField] private Sprite activeProgressBgSprite;
    [SerializeField] private Sprite activeProgressFillSprite;

    /// <summary>
    /// Set initialises this helper and starts the load; Update passes it the icon image every
    /// frame.
    /// </summary>
    private readonly AddressableSpriteHelper addressableSpriteHelper = new AddressableSpriteHelper();

    public GameUIButton GetGameUIButton() => button;

    private void Update()
    {
        addressableSpriteHelper.Update(icon);
    }

    public void Set(PlayerQuestSetWrapper playerQuestSetWrapper, EntityHandle entityHandle,
        ClientAssetDB clientAssetDb, EcsEventSystem.EventDB eventDb, LocalizationSystem.State.IReadonly localizationRo)
    {
        QuestSetData = playerQuestSetWrapper.questSetData;

        // The icon is hidden before the new load starts.
        icon.gameObject.SetActive(false);
        addressableSpriteHelper.Initialize(clientAssetDb, eventDb, entityHandle);
        addressableSpriteHelper.StartSpriteLoad(QuestSetData.AssetAddressIcon);

        var isLocked = playerQuestSetWrapper.isLocked;
        playerQuestSetWrapper.GetNumQuests(out var numCompleted, out _, out var numAvailable, false,
            QuestSetData.Category == QuestSetCategory.CoreAbility);
        // Floors the count at 1 so the division below cannot be by zero: with 0 completed of 0
        // available the fill is 0/1 = 0, and with 3 of 4 it is 0.75.
        numAvailable = Mathf.Max(numAvailable, 1);

        progressFill.fillAmount = Mathf.Clamp01((float)numCompleted / numAvailable);
        // True once the completed count reaches the floored available count, so a set with no
        // quests, now 0 against 1, does not count as complete.
        var completedOrLocked = numCompleted >= numAvailable;

        var isSelected = playerQuestSetWrapper.isSelected;

        var image = button.Button.image;
        image.sprite = isSelected ? activeSprite : defaultSprite;

        button.Button.spriteState = isSelected ? activeSpriteState : defaultSpriteState;

        progressBg.sprite = isSelected ? activeProgressBgSprite : defaultProgressBgSprite;
        progressFill.sprite = isSelected ? activeProgressFillSprite : defaultProgressFillSprite;
        titleLabel.color = isSelected ? activeTextColor : defaultTextColor;

        // The tracker icon shows only for an incomplete, tracked set, and the completed icon shows
        // in its place once the set is complete.
        questTrackerIcon.gameObject.SetActive(!completedOrLocked && playerQuestSetWrapper.IsTracked());
        questsCompletedIcon.gameObject.SetActive(completedOrLocked);

        questsLockedIcon.gameObject.SetActive(isLocked);
        // A locked set shows the wrapper's locked text instead of its own name.
        if (isLocked)
        {
            titleLocEvent.StringReference = playerQuestSetWrapper.questLockedLocString;
        }
        else
        {
            titleLocEvent.StringReference = new LocalizedString(QuestSetData.GetLocTableName(), QuestSetData.NameKey);
            // The name string gets an argument from the read-only localization state.
            LocalizationHelper.AddArgument(titleLocEvent, localizationRo, true);
        }

        var stateType = isLocked ? GameUIButton.StateType.Locked : GameUIButton.StateType.Enabled;
        // The visual state and Unity's interactable flag are both set, so a locked entry looks
        // locked and also ignores clicks.
        button.SetState(stateType, false);
        button.Button.interactable = !isLocked;

        canvasGroup.alpha = isLocked ? lockedOpacity : 1f;
    }

    public RectTransform GetRectTransform() => rt;

    public bool ApplyScreenInput(InputSignal inputSignal)
    {
        // Returns false until Set has run, so input is never reported as consumed by an empty
        // entry.
        if (QuestSetData == null) return false;

        if (button.TryTrigger(inputSignal))
        {
            OnQuestSetButtonSelected?.Invoke(this);
            return true;
        }

        // A NavEnter counts only when the signal targets this button's component and its
        // selectable is active. Returning true tells the caller the input was used.
        if (button.IsGameUIComponent(inputSignal.GameUI) && button.SelectableIsActive() && inputSignal.InputName == GameInputName.NavEnter)
        {
            OnQuestSetButtonNavEnter?.Invoke(this);
            return true;
        }

        return false;
    }
}
}
