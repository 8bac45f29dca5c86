/*
 * Pages the active quests of one milestone section through a fixed list of MilestoneEntryUI slots.
 * Initialize picks the first non-empty section of the first quest set that contains milestones,
 * initializes and hides every slot, and builds a PaginationHelper from the slot count and the
 * quest count. When no section is found, the upsell container is shown in place of the main one.
 * Left and right buttons or the LT and RT inputs page through ApplyScreenInput, and Update redraws
 * slots only when the helper reports RefreshNextTick.
 */
namespace LansaLix {
  using Ares;
  using EcsEventSystem;
  using System.Collections.Generic;
  using UnityEngine;
  using UnityEngine.Localization.Components;

  /// <summary>
  /// Displays a pageable list of milestone entries.
  /// </summary>
  /// <seealso cref="UnityEngine.MonoBehaviour" />
  public sealed class MilestonesInnerAreaUI : MonoBehaviour {
    [SerializeField] private List<MilestoneEntryUI> milestoneEntries = new List<MilestoneEntryUI>();
    [SerializeField] private GameUIButton leftButton;
    [SerializeField] private GameUIButton rightButton;
    [SerializeField] private LocalizeStringEvent paginationLocEvent;
    [SerializeField] private GameObject mainContainer;
    [SerializeField] private GameObject upsellContainer;
    /// <summary>
    /// The quest category wrapper holding the milestones.
    /// </summary>
    private PlayerQuestSetSectionWrapper milestoneCategoryWrapper;
    /// <summary>
    /// The pagination helper.
    /// </summary>
    private PaginationHelper paginationHelper;
    /// <summary>
    /// Update the milestone entries if pagination is needed.
    /// </summary>
    private void Update() {
      // Check for pagination refresh to prevent the UI from pagination multiple times in one frame
      if (paginationHelper?.RefreshNextTick ?? false) {
        this.RenderCurrentPage();
      }
    }
    /// <summary>
    /// Initializes the milestone entries and pagination.
    /// </summary>
    public void Initialize(
        EntityHandle playerEntHandle,
        PlayerQuestsWrapper setPlayerQuestsWrapper,
        ClientAssetDB setClientAssetDb,
        EventDB setEventDb
    ) {
      // Cleared first so a repeated Initialize never keeps a section from an earlier player state.
      this.milestoneCategoryWrapper = null;
      foreach (var questSetContainerWrapper in setPlayerQuestsWrapper.questSetContainerWrappers) {
        foreach (var questSetWrapper in questSetContainerWrapper.questSetWrappers) {
          if (questSetWrapper.ContainsMilestones()) {
            var sectionWrappers = questSetWrapper.questCategoryWrappers;
            if (sectionWrappers.Count > 0) {
              this.milestoneCategoryWrapper = sectionWrappers[0];
              // This break leaves only the inner loop; the check below stops the outer one.
              break;
            }
          }
        }
        if (this.milestoneCategoryWrapper != null) {
          break;
        }
      }
      // All slots start hidden; RenderCurrentPage shows only those it fills.
      foreach (var milestoneEntry in this.milestoneEntries) {
        milestoneEntry.Initialize(
            playerEntHandle,
            setClientAssetDb,
            setEventDb
        );
        milestoneEntry.gameObject.SetActive(false);
      }
      paginationHelper = new PaginationHelper(
          leftButton,
          rightButton,
          paginationLocEvent
      );
      // A missing section counts as zero items, so the helper still gets valid sizes.
      paginationHelper.Initialize(this.milestoneEntries.Count, this.milestoneCategoryWrapper?.activeQuestInfos.Count ?? 0);
      this.mainContainer.SetActive(this.milestoneCategoryWrapper != null);
      this.upsellContainer.SetActive(this.milestoneCategoryWrapper == null);
    }
    /// <summary>
    /// Renders the current page of papers based on the milestones in the quest category.
    /// </summary>
    private void RenderCurrentPage() {
      // Nothing is drawn before Initialize or when no milestone section exists.
      if (paginationHelper == null || milestoneCategoryWrapper == null) {
        return;
      }
      var currentPage = paginationHelper.CurrentPage;
      // With 4 items per page on page 2, the offset is 8: slot i shows quest 8 + i, so with 10
      // quests slots 0 and 1 show quests 8 and 9 and slots 2 and 3 are hidden.
      var offset = paginationHelper.ItemsPerPage * currentPage;
      var questInfos = this.milestoneCategoryWrapper.activeQuestInfos;
      for (var i = 0; i < this.milestoneEntries.Count; i++) {
        var milestoneEntry = this.milestoneEntries[i];
        var milestoneQuestIndex = offset + i;
        if (milestoneQuestIndex < questInfos.Count) {
          var questInfo = questInfos[milestoneQuestIndex];
          // Set activates the slot itself, so only the out-of-range branch needs to change
          // visibility.
          milestoneEntry.Set(questInfo);
        }
        else {
          milestoneEntry.gameObject.SetActive(false);
        }
      }
    }
    /// <summary>
    /// Returns true when the input was used. Left is tested first, so a signal matching both
    /// directions pages left only; before Initialize a matching input is still consumed, but no
    /// paging happens.
    /// </summary>
    public bool ApplyScreenInput(InputSignal inputSignal) {
      if (this.leftButton.TryTrigger(inputSignal)
          || inputSignal.GetDidPressThisFrame(GameInputName.LTGeneric)) {
        paginationHelper?.PaginateLeft();
        return true;
      }
      if (this.rightButton.TryTrigger(inputSignal)
          || inputSignal.GetDidPressThisFrame(GameInputName.RTGeneric)) {
        paginationHelper?.PaginateRight();
        return true;
      }
      return false;
    }
  }
}
