/*
 * Drives a quest-set container row that can expand to show a stacked list of QuestSetButtonUI
 * children taken from a pool, and places itself in a vertical list through a y cursor shared with
 * the caller. Set fills the row from a PlayerQuestSetContainerWrapper, copies the child callbacks
 * into each child, lays the children out, hides unused pool instances and moves the caller's
 * cursor past the row. The callbacks must therefore be assigned before Set, because later changes
 * do not reach children already set. Containers with daily quests have no children and use a timer
 * status that only RefreshTimerLabel fills in. ApplyScreenInput gives visible children the first
 * chance at input, then the row's own button.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;
using SharedSOs = LansaLix.Ares.SharedSOs;

namespace LansaLix {
public sealed class QuestSetContainerButtonUI : MonoBehaviour {
    public SharedSOs.QuestSetContainerData QuestSetContainerData { get; private set; }
    public Action<QuestSetContainerButtonUI> OnQuestSetContainerButtonSelected;
    public Action<QuestSetContainerButtonUI> OnQuestSetContainerButtonNavEnter;

    /// <summary>
    /// Copied into every child button on each Set call.
    /// </summary>
    public Action<QuestSetButtonUI> OnQuestSetButtonSelected;
    public Action<QuestSetButtonUI> OnQuestSetButtonNavEnter;

    [SerializeField] private RectTransform rt;
    /// <summary>
    /// Height of the collapsed row; Set adds the sub-area height to it when the row is expanded.
    /// </summary>
    [SerializeField, Range(0, 500)] private float defaultHeight;
    [SerializeField] private GameUIButton button;
    [SerializeField] private Image iconFrame;
    [SerializeField] private Image icon;
    [SerializeField] private Image questTrackerIcon;
    [SerializeField] private Image questsCompleteIcon;
    [SerializeField] private LocalizeStringEvent titleLocEvent;

    [SerializeField] private TMPro.TextMeshProUGUI statusLabel;
    [SerializeField] private LocalizeStringEvent statusLocEvent;
    [SerializeField] private LocalizedString timeRemainingLocString;
    [SerializeField] private LocalizedString questsAvailableLocString;
    [SerializeField] private LocalizedString questsCompleteLocString;

    [SerializeField] private Image progressBg;
    [SerializeField] private Image progressFill;

    [SerializeField] private QuestSetButtonUI questSetButtonPrefab;
    [SerializeField] private RectTransform questSetSubAreaRt;

    [SerializeField] private Color defaultTextColor = Color.white;
    [SerializeField] private Color activeTextColor = Color.white;

    [Header("Stateful Graphics")]
    [SerializeField] private Sprite defaultSprite;
    [SerializeField] private SpriteState defaultSpriteState;
    [SerializeField] private Sprite expandedSprite;
    [SerializeField] private SpriteState expandedSpriteState;
    [SerializeField] private Sprite activeSprite;
    [SerializeField] private SpriteState activeSpriteState;
    [SerializeField] private Sprite defaultIconTrim;
    [SerializeField] private Sprite activeIconTrim;
    [SerializeField] private Sprite defaultProgressBgSprite;
    [SerializeField] private Sprite defaultProgressFillSprite;
    [SerializeField] private Sprite activeProgressBgSprite;
    [SerializeField] private Sprite activeProgressFillSprite;

    private readonly AddressableSpriteHelper addressableSpriteHelper = new AddressableSpriteHelper();
    /// <summary>
    /// Created on the first Set that gets past the lock check and reused afterwards, so instances
    /// build up and are hidden rather than destroyed.
    /// </summary>
    private PrefabPoolingHelper<QuestSetButtonUI> questSetSubButtonPoolingHelper;

    private enum StatusType { Timer, Quests }
    /// <summary>
    /// Set picks Timer for containers with daily quests; RefreshTimerLabel only writes the label in
    /// Timer mode.
    /// </summary>
    private StatusType statusType = StatusType.Quests;

    public GameUIButton GetGameUIButton() => button;
    /// <summary>
    /// Both are null until a Set call has created the pool.
    /// </summary>
    public IReadOnlyList<QuestSetButtonUI> SubQuestButtonUIs => questSetSubButtonPoolingHelper?.GetInstances();
    public QuestSetButtonUI FirstQuestSetButtonUI => questSetSubButtonPoolingHelper?.GetAtIndex(0);

    private void Update()
    {
        addressableSpriteHelper.Update(icon);
    }

    public void Set(PlayerQuestSetContainerWrapper playerQuestSetContainerWrapper, EntityHandle entityHandle,
		            ClientAssetDB clientAssetDb, EcsEventSystem.EventDB eventDb, LocalizationSystem.State.IReadonly localizationRo,
                    ref float yPos)
    {
        QuestSetContainerData = playerQuestSetContainerWrapper.questSetContainerData;

        var isLocked = playerQuestSetContainerWrapper.IsLocked();
        // A locked container hides itself and returns before touching yPos, so it takes up no
        // space in the list. Its data is still assigned, though, and its children keep their
        // previous state.
        gameObject.SetActive(!isLocked);
        if (isLocked) return;

        addressableSpriteHelper.Initialize(clientAssetDb, eventDb, entityHandle);
        addressableSpriteHelper.StartSpriteLoad(QuestSetContainerData.AssetAddressIcon);

        titleLocEvent.StringReference = new LocalizedString(QuestSetContainerData.GetLocTableName(), QuestSetContainerData.NameKey);

        playerQuestSetContainerWrapper.GetNumQuests(out var numCompleted, out var numAvailableToday, out var numAvailableTotal, false, false);
        int numRemainingToday = numAvailableToday - numCompleted;
        int numRemainingTotal = numAvailableTotal - numCompleted;
        // Daily containers are judged on today's quests and the rest on all quests. For example,
        // with 5 in total, 2 today and 2 completed, today leaves 0 and the total leaves 3, so a
        // daily container counts as having nothing left.
        bool isAnyRemaining = playerQuestSetContainerWrapper.ContainsDailyQuests() ? numRemainingToday > 0 : numRemainingTotal > 0;
        // The progress bar always uses the total, floored at 1 to avoid dividing by zero.
        numAvailableTotal = Mathf.Max(numAvailableTotal, 1);
        progressFill.fillAmount = Mathf.Clamp01((float)numCompleted / numAvailableTotal);

        statusType = playerQuestSetContainerWrapper.ContainsDailyQuests() ? StatusType.Timer : StatusType.Quests;

        if(statusType == StatusType.Quests)
        {
            // With no quests left overall the status shows the complete string; otherwise it shows
            // the available string with its count variable taken from today's remaining number.
            if(numRemainingTotal <= 0)
            {
                statusLocEvent.StringReference = questsCompleteLocString;
            }
            else
            {
                statusLocEvent.StringReference = questsAvailableLocString;
                LocalizationHelper.SetIntVariable(statusLocEvent, "count", numRemainingToday);
            }
        }
        else
        {
            // Timer mode clears the status to an empty string until RefreshTimerLabel supplies the
            // time.
            statusLocEvent.StringReference = new LocalizedString();            
        }

        var isExpanded = playerQuestSetContainerWrapper.isExpanded;
        var isActive = playerQuestSetContainerWrapper.IsSelected();
        var image = button.Button.image;
        // Active takes priority over expanded, which takes priority over default. The trim,
        // progress sprites and text colour below only switch between active and default.
        image.sprite = isActive ? activeSprite : isExpanded ? expandedSprite : defaultSprite;

        button.Button.spriteState = isActive ? activeSpriteState : isExpanded ? expandedSpriteState : defaultSpriteState;

        iconFrame.sprite = isActive ? activeIconTrim : defaultIconTrim;
        progressBg.sprite = isActive ? activeProgressBgSprite : defaultProgressBgSprite;
        progressFill.sprite = isActive ? activeProgressFillSprite : defaultProgressFillSprite;
        statusLabel.color = isActive ? activeTextColor : defaultTextColor;

        questTrackerIcon.gameObject.SetActive(isAnyRemaining && playerQuestSetContainerWrapper.IsTracked());
        questsCompleteIcon.gameObject.SetActive(!isAnyRemaining);

        // Creates the pool lazily so repeated Set calls reuse the same instances.
        questSetSubButtonPoolingHelper ??= new PrefabPoolingHelper<QuestSetButtonUI>(questSetButtonPrefab);
        bool containsDailyQuests = playerQuestSetContainerWrapper.ContainsDailyQuests();
        if (!containsDailyQuests)
        {
            float subYPos = 0f;
            for (var i = 0; i < playerQuestSetContainerWrapper.questSetWrappers.Count; i++)
            {
                // The pool only grows, until it has an instance at index i. Extra instances left
                // over from an earlier, larger container are hidden below.
                while (i >= questSetSubButtonPoolingHelper.GetNumInstances())
                {
                    questSetSubButtonPoolingHelper.InstantiateNew(questSetSubAreaRt);
                }

                var questSetWrapper = playerQuestSetContainerWrapper.questSetWrappers[i];
                var questSetButtonUI = questSetSubButtonPoolingHelper.GetAtIndex(i);

                if (questSetButtonUI != null)
                {
                    questSetButtonUI.gameObject.SetActive(true);
                    questSetButtonUI.OnQuestSetButtonSelected = OnQuestSetButtonSelected;
                    questSetButtonUI.OnQuestSetButtonNavEnter = OnQuestSetButtonNavEnter;
                    // Each child gets the same entity, asset, event and localization context as
                    // the container.
                    questSetButtonUI.Set(questSetWrapper, entityHandle, clientAssetDb, eventDb, localizationRo);

                    var subRt = questSetButtonUI.GetRectTransform();
                    // Children stack downwards from the top of the sub-area. With three children
                    // 60 high they sit at 0, -60 and -120, and subYPos ends at 180. A null
                    // instance is skipped and takes up no space.
                    subRt.anchoredPosition = new Vector2(0f, -subYPos);
                    subYPos += subRt.sizeDelta.y;
                }
            }

            // The sub-area is sized to exactly fit the stacked children.
            questSetSubAreaRt.sizeDelta = new Vector2(questSetSubAreaRt.sizeDelta.x, subYPos);
        }
        else
        {
            questSetSubAreaRt.sizeDelta = new Vector2(questSetSubAreaRt.sizeDelta.x, 0f);
        }

        // Every pool instance from this index on is hidden. For daily containers that is all of
        // them.
        int numUsedRows = containsDailyQuests ? 0 : playerQuestSetContainerWrapper.questSetWrappers.Count;
        IReadOnlyList<QuestSetButtonUI> questSetButtonUIs = questSetSubButtonPoolingHelper.GetInstances();
        for (var i = numUsedRows; i < questSetButtonUIs.Count; i++)
        {
            questSetButtonUIs[i].gameObject.SetActive(false);
        }

        // The sub-area is shown only when the row is expanded, even though its size was worked out
        // either way.
        questSetSubAreaRt.gameObject.SetActive(isExpanded);

        // The row is placed at the current cursor, and the cursor is then moved down. Starting at
        // 0 with a defaultHeight of 100 and an expanded 180-high sub-area, the next row starts at
        // 280.
        rt.anchoredPosition = new Vector2(0f, -yPos);
        yPos += defaultHeight + (isExpanded ? questSetSubAreaRt.sizeDelta.y : 0f);
    }

    public void RefreshTimerLabel(TimeSpan timeSpan)
    {
        if (statusType == StatusType.Timer)
        {
            statusLocEvent.StringReference = timeRemainingLocString;
            // The hours come from TotalHours cut down to a whole number, so days are folded in: 1
            // day, 2 hours and 5 minutes gives hours 26, minutes 5.
            LocalizationHelper.SetIntVariable(statusLocEvent, "hours", (int)timeSpan.TotalHours);
            LocalizationHelper.SetIntVariable(statusLocEvent, "minutes", timeSpan.Minutes);
            LocalizationHelper.SetIntVariable(statusLocEvent, "seconds", timeSpan.Seconds);
        }
    }

    public bool ApplyScreenInput(InputSignal inputSignal, out RectTransform selectedRect)
    {
        selectedRect = null;
        // selectedRect stays null whenever false is returned.
        if (QuestSetContainerData == null) return false;

        if (questSetSubButtonPoolingHelper != null)
        {
            foreach (QuestSetButtonUI questSetButtonUI in questSetSubButtonPoolingHelper.GetInstances())
            {
                // activeSelf reads only the child's own flag, so children whose instances are in
                // use are still offered the input while the sub-area is collapsed.
                if (!questSetButtonUI.gameObject.activeSelf) continue;
                if (questSetButtonUI.ApplyScreenInput(inputSignal))
                {
                    // The first child that takes the input stops the search, and its transform is
                    // handed back as the selected rect.
                    if (questSetButtonUI.transform is RectTransform selectedRT)
                    {
                        selectedRect = selectedRT;
                    }

                    return true;
                }
            }
        }

        if (button.TryTrigger(inputSignal))
        {
            if (button.transform is RectTransform selectedRT)
            {
                selectedRect = selectedRT;
            }

            // The row's rect is set before the selected callback runs.
            OnQuestSetContainerButtonSelected?.Invoke(this);
            return true;
        }
        else if (button.IsGameUIComponent(inputSignal.GameUI) && button.SelectableIsActive() && inputSignal.InputName == GameInputName.NavEnter)
        {
            // Here the nav-enter callback runs before the rect is set.
            OnQuestSetContainerButtonNavEnter?.Invoke(this);
            if (button.transform is RectTransform selectedRT)
            {
                selectedRect = selectedRT;
            }

            return true;
        }

        return false;
    }
}
}
