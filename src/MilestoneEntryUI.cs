/*
 * Shows one milestone quest as a frame, icon, title, progress text, fill bar and either an XP
 * reward or a checkmark. Initialize must run before Set: it makes the icon transparent and hands
 * the entity and databases to the sprite helper. Set fills every visual from an ActiveQuestInfo,
 * picks complete or default styling, starts the icon load and activates the entry. Update passes
 * the icon image to the helper every frame so a loaded sprite can be applied to it.
 */
namespace LansaLix {
  using Ares;
  using EcsEventSystem;
  using TMPro;
  using UnityEngine;
  using UnityEngine.Localization;
  using UnityEngine.Localization.Components;
  using UnityEngine.UI;

  /// <summary>
  /// This class maintains the display for a single milestone.
  /// </summary>
  /// <seealso cref="UnityEngine.MonoBehaviour" />
  public sealed class MilestoneEntryUI : MonoBehaviour {
    [SerializeField] private Image mainFrame;
    [SerializeField] private Sprite defaultFrameSprite;
    [SerializeField] private Sprite completeFrameSprite;
    [SerializeField] private Image mainIcon;
    [SerializeField] private TextMeshProUGUI titleField;
    [SerializeField] private LocalizeStringEvent titleLocEvent;
    [SerializeField] private Color defaultLabelColor = Color.white;
    [SerializeField] private Color completeLabelColor = Color.white;
    [SerializeField] private TextMeshProUGUI progressField;
    [SerializeField] private LocalizeStringEvent progressLocEvent;
    [SerializeField] private LocalizedString progressLocString;
    [SerializeField] private LocalizedString completeLocString;
    [SerializeField] private Image fillBar;
    [SerializeField] private Sprite defaultFillBarSprite;
    [SerializeField] private Sprite completeFillBarSprite;
    [SerializeField] private GameObject xpContainer;
    [SerializeField] private GameObject checkmarkContainer;
    [SerializeField] private LocalizeStringEvent xpLocEvent;
    /// <summary>
    /// Each entry owns its own helper, so icon loads of different entries never share state.
    /// </summary>
    private readonly AddressableSpriteHelper addressableSpriteHelper = new AddressableSpriteHelper();
    private void Update() {
      addressableSpriteHelper.Update(
          mainIcon,
          fallback: null,
          maxOpacity: 1f,
          alwaysFade: false,
          fadeTimeMultiplier: 1f,
          setDimensions: false
      );
    }
    public void Initialize(
        EntityHandle setEntityHandle,
        ClientAssetDB setClientAssetDb,
        EventDB setEventDb
    ) {
      // The icon starts fully transparent (Color.clear), while Update later passes a maximum
      // opacity of 1 to the helper.
      mainIcon.color = Color.clear;
      addressableSpriteHelper.Initialize(
          setClientAssetDb,
          setEventDb,
          setEntityHandle
      );
    }
    /// <summary>
    /// Completion is read only from the single-sub-objective progress, and the entry activates
    /// itself at the end, so a caller only needs to hide entries it does not fill.
    /// </summary>
    public void Set(ActiveQuestInfo questInfo) {
      var questData = questInfo.QuestData;
      LocalizationHelper.SetLocalization(
          titleLocEvent,
          questInfo.QuestData.NameKey,
          questInfo.QuestData.GetType(),
          true
      );
      var isQuestComplete = false;
      if (QuestItemUI.TryGetProgressIfOnlyOneSubObjective(
              questInfo,
              out var currentProgress,
              out var requiredProgress
          )) {
        if (requiredProgress <= 0) {
          // This is for correctness of the float division that comes next
          Log.Warning(LogGroups.UI, $"Required progress for quest {questData.DebugName} is set to 0. Setting to 1 to avoid a DivideByZero exception");
          // With current 3 and required 0, required becomes 1, the ratio 3/1 clamps to 1 and the
          // entry is drawn as complete.
          requiredProgress = 1;
        }
        progressLocEvent.StringReference = progressLocString;
        LocalizationHelper.SetIntVariable(progressLocEvent, "currentProgress", currentProgress);
        LocalizationHelper.SetIntVariable(progressLocEvent, "requiredProgress", requiredProgress);
        // The cast makes the division floating point: 3 of 4 gives 0.75, a three-quarter bar, and
        // 5 of 4 gives 1.25, clamped to a full bar.
        var clampedPercentage = Mathf.Clamp01(currentProgress / (float)requiredProgress);
        // Completion is only decided when there is a single sub-objective; otherwise the entry is
        // always drawn as not complete, shows the progress text and has an empty fill bar.
        isQuestComplete = Mathf.Approximately(clampedPercentage, 1f);
        fillBar.fillAmount = clampedPercentage;
      } else {
        progressLocEvent.StringReference = progressLocString;
        fillBar.fillAmount = 0f;
      }
      var xpReward = questData.CompletionXPReward;
      LocalizationHelper.SetIntVariable(xpLocEvent, "count", xpReward);
      // Frame, bar sprite and both label colors switch together, and the XP reward and checkmark
      // are shown one at a time.
      mainFrame.sprite = isQuestComplete ? completeFrameSprite : defaultFrameSprite;
      fillBar.sprite = isQuestComplete ? completeFillBarSprite : defaultFillBarSprite;
      titleField.color = progressField.color = isQuestComplete ? completeLabelColor : defaultLabelColor;
      xpContainer.SetActive(!isQuestComplete);
      checkmarkContainer.SetActive(isQuestComplete);
      // The complete string replaces the progress string only after the integer variables were
      // set, so a finished entry shows no count.
      if (isQuestComplete) {
        progressLocEvent.StringReference = completeLocString;
      }
      // A new icon load is requested on every Set, including when an entry is reused for another
      // quest on a new page.
      addressableSpriteHelper.StartSpriteLoad(questData.AssetAddressIcon);
      gameObject.SetActive(true);
    }
  }
}
