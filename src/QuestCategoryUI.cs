/*
 * Lays out one quest section as a title block over a column of pooled quest rows, and reports on,
 * links and routes input to those rows. Set fills the title and description, places the row
 * container under them, then either pairs ability quests into ability rows or lists every active
 * quest as a short or verbose row, growing the pools and sizing both rects as it goes. The three
 * pools persist across Set calls and are hidden at the start of each one, while questUIs holds
 * only the rows of the latest layout, in order. The hover and tracking callbacks must be assigned
 * before rows are created, because each new row copies them once.
 */
namespace LansaLix {
	using Ares;
	using Ares.SharedSOs;
	using EcsEventSystem;
	using static LansaLix.LocalizationSystem;
	using static LansaLix.LocalizationSystem.State;
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.Localization;
	using UnityEngine.Localization.Components;
	using UnityEngine.Localization.Tables;
	using UnityEngine.UI;

	public sealed class QuestCategoryUI : MonoBehaviour {
		/// <summary>
		/// These callbacks are copied into a row when it is instantiated; assigning a new delegate
		/// here later does not reach rows that already exist.
		/// </summary>
		public Action<QuestData> OnQuestHovered;
		public Action<QuestData, bool> OnTrackQuestSelected;
		public Action<IItemable, InventoryItemUI> OnItemRewardHovered;
		public Action<AbilityData, InventoryItemUI> OnAbilityRewardHovered;
		public Action<CosmeticData, InventoryItemUI> OnCosmeticRewardHovered;
		public Action<long, HoverItemValueType, InventoryItemUI> OnValueRewardHovered;
		public Action OnRewardUnhovered;
		[SerializeField] private RectTransform rt;
		[SerializeField] private GameObject titleDescriptionContainer;
		[SerializeField] private GameObject descriptionContainer;
		[SerializeField] private LocalizeStringEvent titleLocEvent;
		[SerializeField] private LocalizeStringEvent descriptionLocEvent;
		[SerializeField] private RectTransform questsContainer;
		[SerializeField] private QuestItemUI questItemShortPrefab;
		[SerializeField] private QuestItemUI questItemVerbosePrefab;
		[SerializeField] private QuestItemAbilityUI questItemAbilityPrefab;
		[SerializeField] private TableReference questSetDataTableRef = null;
		/// <summary>
		/// bannerExtraSpace is added below the rows; questsOffset and noDescrtiptionOffset push the
		/// rows down under a title with or without a description.
		/// </summary>
		[SerializeField, Range(0, 100)] private float bannerExtraSpace;
		[SerializeField, Range(0, 300)] private float questsOffset;
		[SerializeField] [Range(0, 300)] private float noDescrtiptionOffset;
		private EntityHandle playerEntityHandle = EntityHandle.InvalidEntity;
		private PrefabPoolingHelper<QuestItemUI> questItemShortPoolingHelper;
		private PrefabPoolingHelper<QuestItemUI> questItemVerbosePoolingHelper;
		private PrefabPoolingHelper<QuestItemAbilityUI> questItemAbilityPoolingHelper;
		/// <summary>
		/// Rebuilt by each layout in display order; the pools can hold more instances than this
		/// list.
		/// </summary>
		private readonly List<QuestItemUI> questUIs = new List<QuestItemUI>();

		public PlayerQuestSetSectionWrapper QuestSetSectionWrapper { get; private set; }
		public IEnumerable<QuestItemUI> QuestUIs { get { return questUIs; } }

		/// <summary>
		/// Set can be called again with another section; pools are reused and only grow.
		/// </summary>
		public void Set(EntityHandle setPlayerEntityHandle, PlayerQuestSetWrapper playerQuestSetWrapper, PlayerQuestSetSectionWrapper playerQuestCategoryWrapper, bool areQuestsUntracked, ClientAssetDB clientAssetDb, EventDB eventDb, IReadonly localizationRo) {
			// The serialized table reference is replaced with the shared quest-set table on every
			// call.
			this.questSetDataTableRef = LocalizationUtil.QuestSetDataStringTableRef;
			this.QuestSetSectionWrapper = playerQuestCategoryWrapper;
			this.playerEntityHandle = setPlayerEntityHandle;
			// ??= creates each pool on the first call only; hiding every instance means rows left
			// over from a longer earlier list stay hidden.
			this.questItemShortPoolingHelper ??= new PrefabPoolingHelper<QuestItemUI>(this.questItemShortPrefab);
			foreach (var questItem in this.questItemShortPoolingHelper.GetInstances()) {
				questItem.gameObject.SetActive(false);
			}
			this.questItemVerbosePoolingHelper ??= new PrefabPoolingHelper<QuestItemUI>(this.questItemVerbosePrefab);
			foreach (var questItem in this.questItemVerbosePoolingHelper.GetInstances()) {
				questItem.gameObject.SetActive(false);
			}
			this.questItemAbilityPoolingHelper ??= new PrefabPoolingHelper<QuestItemAbilityUI>(this.questItemAbilityPrefab);
			foreach (var questItem in this.questItemAbilityPoolingHelper.GetInstances()) {
				questItem.gameObject.SetActive(false);
			}

			var questSetSection = playerQuestCategoryWrapper.questSetSection;
			var isLocked = playerQuestCategoryWrapper.isLocked;

			var tempTitleString = new LocalizedString(this.questSetDataTableRef, questSetSection.TitleKey);
			// A locked section shows its locked string; the section's own description key is used
			// only when it is unlocked.
			var tempDescriptionString = playerQuestCategoryWrapper.sectionLockedLocString;

			if (!isLocked) {
				tempDescriptionString = new LocalizedString(this.questSetDataTableRef, questSetSection.DescriptionKey);
			}
			// Emptiness is judged on the resolved text, so a key that resolves to an empty string
			// hides its container just like a missing one.
			var hasTitleDescription = !string.IsNullOrEmpty(tempTitleString.GetLocalizedString()) || !string.IsNullOrEmpty(tempDescriptionString.GetLocalizedString());
			var hasDescription = !string.IsNullOrEmpty(tempDescriptionString.GetLocalizedString());

			this.titleLocEvent.StringReference = tempTitleString;
			this.descriptionLocEvent.StringReference = tempDescriptionString;
			LocalizationHelper.AddArgument(this.descriptionLocEvent, localizationRo, true);
			this.titleDescriptionContainer.SetActive(hasTitleDescription);
			this.descriptionContainer.SetActive(hasDescription);

			var questInfos = playerQuestCategoryWrapper.activeQuestInfos;
			// With a title and a description the rows start at -questsOffset (for example -120),
			// with a title only at -noDescrtiptionOffset, and with neither at 0.
			var currentYPosition = hasTitleDescription ? hasDescription ? -this.questsOffset : -this.noDescrtiptionOffset : 0;
			this.questsContainer.anchoredPosition = new Vector2(0f, currentYPosition);

			// CoreAbility sets use the paired ability rows; every other category lists one row per
			// quest.
			if (playerQuestSetWrapper.questSetData.Category == QuestSetCategory.CoreAbility) {
				this.DoAbilityLayout(questInfos, currentYPosition, clientAssetDb, eventDb, localizationRo);
			}
			else {
				this.DoDefaultLayout(questInfos, areQuestsUntracked, currentYPosition, clientAssetDb, eventDb, localizationRo);
			}
		}
		/// <summary>
		/// Scans rows in layout order, taking a row's tracking button before its rewards; the out
		/// flags tell which kind was found, and null means no selectable is active.
		/// </summary>
		public Selectable GetFirstGamepadSelectable(out bool isTrackingButton, out bool isReward) {
			isTrackingButton = false;
			isReward = false;
			foreach (var questUI in this.questUIs) {
				if (questUI.GetGameUIButton().SelectableIsActive()) {
					isTrackingButton = true;
					return questUI.GetGameUIButton().GetSelectable();
				}
				foreach (var item in questUI.GetRewardItems()) {
					if (item.GetGameUIButton().SelectableIsActive()) {
						isReward = true;
						return item.GetGameUIButton().GetSelectable();
					}
				}
			}
			return null;
		}
		public void UpdateNavigationData() {
			// Disposing the pooled list at method end returns it; it is cleared after each row so
			// every row gets its own horizontal navigation group.
			using var temp = GenericPools.GetList<GameUIButton>(out var currentGroup);
			// Pools are created here as well, so navigation can be set up even before Set has run.
			if (this.questItemShortPoolingHelper == null) {
				this.questItemShortPoolingHelper = new PrefabPoolingHelper<QuestItemUI>(this.questItemShortPrefab);
			}
			foreach (var questItem in this.questItemShortPoolingHelper.GetInstances()) {
				currentGroup.Add(questItem.GetGameUIButton());
				foreach (var item in questItem.GetRewardItems()) {
					currentGroup.Add(item.GetGameUIButton());
				}
				NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Horizontal, currentGroup, true);
				currentGroup.Clear();
			}

			if (this.questItemVerbosePoolingHelper == null) {
				this.questItemVerbosePoolingHelper = new PrefabPoolingHelper<QuestItemUI>(this.questItemVerbosePrefab);
			}
			foreach (var questItem in this.questItemVerbosePoolingHelper.GetInstances()) {
				currentGroup.Add(questItem.GetGameUIButton());
				foreach (var item in questItem.GetRewardItems()) {
					currentGroup.Add(item.GetGameUIButton());
				}
				NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Horizontal, currentGroup, true);
				currentGroup.Clear();
			}

			if (this.questItemAbilityPoolingHelper == null) {
				this.questItemAbilityPoolingHelper = new PrefabPoolingHelper<QuestItemAbilityUI>(this.questItemAbilityPrefab);
			}
			foreach (var questItem in this.questItemAbilityPoolingHelper.GetInstances()) {
				currentGroup.Add(questItem.GetGameUIButton());
				// Ability rows put their ascension icons between the tracking button and the
				// rewards in the navigation order.
				foreach (var item in questItem.AscensionAbilityIcons) {
					currentGroup.Add(item.GetGameUIButton());
				}
				foreach (var item in questItem.GetRewardItems()) {
					currentGroup.Add(item.GetGameUIButton());
				}
				NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Horizontal, currentGroup, true);
				currentGroup.Clear();
			}

		}
		/// <summary>
		/// Groups the quests by their associated ability and keeps only abilities that have both an
		/// ascension quest and an upgrade quest, then stacks one row per ability.
		/// </summary>
		private void DoAbilityLayout(List<ActiveQuestInfo> questInfos, float yPos, ClientAssetDB clientAssetDb, EventDB eventDb, IReadonly localizationRo) {
			if (this.questItemAbilityPoolingHelper == null) {
				return;
			}
			//Find each ActiveQuestInfo tied to an ability, a quest must have an ascension and upgrade Quest to be displayed.
			using var temp = GenericPools.GetList<QuestAbilityInfo>(out var abilityQuestInfos);
			this.questUIs.Clear();
			// Ability rows are given the stored player handle.
			var associatedEntityHandle = this.playerEntityHandle;
			for (var i = 0; i < questInfos.Count; i++) {
				var abilityQuestInfo = questInfos[i];
				var questData = abilityQuestInfo.QuestData;
				if (questData == null) {
					continue;
				}
				var ability = questData.AssociatedAbilityData;
				if (ability == null) {
					continue;
				}
				// Abilities are matched with ==; a later quest of the same ability type overwrites
				// the one stored earlier.
				var abilityEntryIndex = abilityQuestInfos.FindIndex(q => q.abilityData == ability);
				if (abilityEntryIndex == -1) {
					abilityEntryIndex = abilityQuestInfos.Count;
					var newEntry = new QuestAbilityInfo { abilityData = ability };
					abilityQuestInfos.Add(newEntry);
				}
				var abilityEntry = abilityQuestInfos[abilityEntryIndex];
				if (questData.QuestAbilityType == QuestAbilityType.Ascension) {
					abilityEntry.ascensionQuestInfo = abilityQuestInfo;
				}
				if (questData.QuestAbilityType == QuestAbilityType.Upgrade) {
					abilityEntry.upgradesQuestInfo = abilityQuestInfo;
				}
			}
			//Filter QuestAbiltyInfos that didn't have matching pair of quests.
			for (var i = abilityQuestInfos.Count - 1; i >= 0; i--) {
				var abilityQuestInfo = abilityQuestInfos[i];
				if (abilityQuestInfo.ascensionQuestInfo == null || abilityQuestInfo.upgradesQuestInfo == null) {
					abilityQuestInfos.RemoveAt(i);
				}
			}
			var currentYPosition = 0f;
			for (var i = 0; i < abilityQuestInfos.Count; i++) {
				// Grows the pool until index i exists, so GetAtIndex(i) below has an instance.
				this.InstantiateNewQuestItemsUpTo(i, this.questItemAbilityPoolingHelper, clientAssetDb, eventDb);
				var abilityQuestInfo = abilityQuestInfos[i];
				if (abilityQuestInfo.abilityData == null || abilityQuestInfo.ascensionQuestInfo == null || abilityQuestInfo.upgradesQuestInfo == null) {
					Log.Error(LogGroups.UI, $"Post-filter quest ability info has null fields. This shouldn't be possible: [DDI]{nameof(abilityQuestInfo.abilityData)}={abilityQuestInfo.abilityData} ascensionQuest={abilityQuestInfo.ascensionQuestInfo} upgradesQuest={abilityQuestInfo.upgradesQuestInfo}");
					// An early return leaves the remaining entries without rows and both rect
					// sizes unchanged.
					return;
				}
				var questItem = this.questItemAbilityPoolingHelper.GetAtIndex(i);
				if (questItem == null) {
					Log.Error(LogGroups.UI, $"Cannot get {nameof(QuestItemAbilityUI)} at index {i} (num UIs in pool: {this.questItemAbilityPoolingHelper.GetNumInstances()})");
					return;
				}
				this.questUIs.Add(questItem);
				questItem.SetAbilityQuests(associatedEntityHandle, abilityQuestInfo.abilityData, abilityQuestInfo.ascensionQuestInfo, abilityQuestInfo.upgradesQuestInfo, currentYPosition, localizationRo);
				//This is the absolute height
				currentYPosition += questItem.GetHeight();
				//Add padding needed for every element after the first one
				if (i + 1 < abilityQuestInfos.Count) {
					// Three rows of height 100 with padding 10 give 100 + 10 + 100 + 10 + 100 =
					// 320, with no padding after the last row.
					currentYPosition += (questItem.GetBottomPadding());
				}
			}
			this.questsContainer.sizeDelta = new Vector2(this.questsContainer.sizeDelta.x, currentYPosition);
			yPos -= currentYPosition;
			// Extra space to account for labels
			yPos -= this.bannerExtraSpace;
			// Starting at -120 with 320 of rows and 20 of banner space, yPos ends at -460 and the
			// rect height is 460.
			this.rt.sizeDelta = new Vector2(this.rt.sizeDelta.x, Mathf.Abs(yPos));
		}
		private void DoDefaultLayout(List<ActiveQuestInfo> activeQuestInfos, bool areQuestsUntracked, float yPos, ClientAssetDB clientAssetDb, EventDB eventDb, IReadonly localizationRo) {
			if (this.questItemShortPoolingHelper == null) {
				return;
			}
			if (this.questItemVerbosePoolingHelper == null) {
				return;
			}
			this.questUIs.Clear();
			var currentYPosition = 0f;
			// Both pools are grown to i + 1 so index i is valid in whichever pool the row uses;
			// instance i of the other pool stays hidden from Set.
			for (var i = 0; i < activeQuestInfos.Count; i++) {
				var activeQuestInfo = activeQuestInfos[i];
				var shouldUseVerboseView = QuestHelper.ShouldQuestUseVerboseViewInUI(activeQuestInfo.QuestData);
				// Instantiate quests with short view
				this.InstantiateNewQuestItemsUpTo(i, this.questItemShortPoolingHelper, clientAssetDb, eventDb);
				// Instantiate quests with verbose view
				this.InstantiateNewQuestItemsUpTo(i, this.questItemVerbosePoolingHelper, clientAssetDb, eventDb);
				var poolingHelper = shouldUseVerboseView ? this.questItemVerbosePoolingHelper : this.questItemShortPoolingHelper;
				var questItem = poolingHelper.GetAtIndex(i);
				if (questItem == null) {
					Log.Error(LogGroups.UI, $"Cannot get {nameof(QuestItemUI)} at index {i} (num UIs in pool: {poolingHelper.GetNumInstances()}) (verbose? {shouldUseVerboseView})");
					return;
				}
				this.questUIs.Add(questItem);
				questItem.SetQuest(this.playerEntityHandle, activeQuestInfo, currentYPosition, areQuestsUntracked, localizationRo);
				//This is the absolute height
				currentYPosition += questItem.GetHeight();
				//Add padding needed for every element after the first one
				if (i + 1 < activeQuestInfos.Count) {
					// different padding for verbose and non-verbose quests
					currentYPosition += (questItem.GetBottomPadding());
				}
			}
			// Same sizing as the ability layout: the container gets the summed row height, the
			// whole rect that plus the top offset and banner space.
			this.questsContainer.sizeDelta = new Vector2(this.questsContainer.sizeDelta.x, currentYPosition);
			yPos -= currentYPosition;
			// Extra space to account for labels
			yPos -= this.bannerExtraSpace;
			this.rt.sizeDelta = new Vector2(this.rt.sizeDelta.x, Mathf.Abs(yPos));
		}
		/// <summary>
		/// Returns false with rtPosition float.MinValue when this object is inactive; otherwise the
		/// position is this category's local y whenever any pooled row reports an incomplete quest.
		/// </summary>
		public bool AreAnyQuestsIncomplete(out float rtPosition) {
			rtPosition = float.MinValue;
			var anyIncomplete = false;
			if (this.gameObject.activeSelf) {
				var anyIncompleteNotVerbose = this.InnerAreAnyQuestsIncomplete(this.questItemShortPoolingHelper, out var notVerboseRTPosition);
				var anyIncompleteVerbose = this.InnerAreAnyQuestsIncomplete(this.questItemVerbosePoolingHelper, out var verboseRTPosition);
				var anyIncompleteAbility = this.InnerAreAnyQuestsIncomplete(this.questItemAbilityPoolingHelper, out var abilityRTPosition);
				anyIncomplete = anyIncompleteNotVerbose || anyIncompleteVerbose || anyIncompleteAbility;
				rtPosition = Mathf.Max(notVerboseRTPosition, verboseRTPosition, abilityRTPosition);
			}
			return anyIncomplete;
		}
		/// <summary>
		/// Every pooled instance is asked, and rtPosition is taken from this category's rect, not
		/// from the row's own transform.
		/// </summary>
		private bool InnerAreAnyQuestsIncomplete<T>(PrefabPoolingHelper<T> prefabPoolingHelper, out float rtPosition) where T : QuestItemUI {
			rtPosition = float.MinValue;
			var anyIncomplete = false;
			if (prefabPoolingHelper != null) {
				foreach (var questItem in prefabPoolingHelper.GetInstances()) {
					if (questItem.AreAnyQuestsIncomplete()) {
						anyIncomplete = true;
						rtPosition = Mathf.Max(rtPosition, this.rt.localPosition.y);
					}
				}
			}
			return anyIncomplete;
		}
		/// <summary>
		/// Same pattern as AreAnyQuestsIncomplete, but asks each row whether any of its quests is
		/// tracked.
		/// </summary>
		public bool AreAnyQuestsTracked(out float rtPosition) {
			rtPosition = float.MinValue;
			var anyTracked = false;
			if (this.gameObject.activeSelf) {
				var anyTrackedNotVerbose = this.InnerAreAnyQuestsTracked(this.questItemShortPoolingHelper, out var notVerboseRTPosition);
				var anyTrackedVerbose = this.InnerAreAnyQuestsTracked(this.questItemVerbosePoolingHelper, out var verboseRTPosition);
				var anyTrackedAbility = this.InnerAreAnyQuestsTracked(this.questItemAbilityPoolingHelper, out var abilityRTPosition);
				anyTracked = anyTrackedNotVerbose || anyTrackedVerbose || anyTrackedAbility;
				rtPosition = Mathf.Max(notVerboseRTPosition, verboseRTPosition, abilityRTPosition);
			}
			return anyTracked;
		}
		private bool InnerAreAnyQuestsTracked<T>(PrefabPoolingHelper<T> prefabPoolingHelper, out float rtPosition) where T : QuestItemUI {
			rtPosition = float.MinValue;
			var anyTracked = false;
			if (prefabPoolingHelper != null) {
				foreach (var questItem in prefabPoolingHelper.GetInstances()) {
					if (questItem.AreAnyQuestsTracked()) {
						anyTracked = true;
						rtPosition = Math.Max(rtPosition, this.rt.localPosition.y);
					}
				}
			}
			return anyTracked;
		}
		/// <summary>
		/// Loops until the pool holds index + 1 instances, wiring each new row's callbacks to this
		/// category's current delegates before initializing it.
		/// </summary>
		private void InstantiateNewQuestItemsUpTo<T>(int index, PrefabPoolingHelper<T> poolingHelper, ClientAssetDB clientAssetDb, EventDB eventDb) where T : QuestItemUI {
			while (index >= poolingHelper.GetNumInstances()) {
				var actualItem = poolingHelper.InstantiateNew(this.questsContainer);
				actualItem.OnQuestHovered = this.OnQuestHovered;
				actualItem.OnTrackQuestSelected = this.OnTrackQuestSelected;
				actualItem.OnItemRewardHovered = this.OnItemRewardHovered;
				actualItem.OnAbilityRewardHovered = this.OnAbilityRewardHovered;
				actualItem.OnCosmeticRewardHovered = this.OnCosmeticRewardHovered;
				actualItem.OnValueRewardHovered = this.OnValueRewardHovered;
				actualItem.OnRewardUnhovered = this.OnRewardUnhovered;
				actualItem.Initialize(clientAssetDb, eventDb);
			}
		}
		public RectTransform GetRectTransform() {
			return this.rt;
		}

		/// <summary>
		/// Offers the input to short, then verbose, then ability rows; the first row that uses it
		/// wins, and its RectTransform is returned when its transform is one.
		/// </summary>
		public bool ApplyScreenInput(InputSignal inputSignal, out RectTransform selectedRect) {
			selectedRect = null;
			if (this.questItemShortPoolingHelper != null) {
				foreach (var item in this.questItemShortPoolingHelper.GetInstances()) {
					if (item.ApplyScreenInput(inputSignal)) {
						if (item.transform is RectTransform tempRect) {
							selectedRect = tempRect;
						}
						return true;
					}
				}
			}
			if (this.questItemVerbosePoolingHelper != null) {
				foreach (var item in this.questItemVerbosePoolingHelper.GetInstances()) {
					if (item.ApplyScreenInput(inputSignal)) {
						if (item.transform is RectTransform tempRect) {
							selectedRect = tempRect;
						}
						return true;
					}
				}
			}
			if (this.questItemAbilityPoolingHelper != null) {
				foreach (var item in this.questItemAbilityPoolingHelper.GetInstances()) {
					if (item.ApplyScreenInput(inputSignal)) {
						if (item.transform is RectTransform tempRect) {
							selectedRect = tempRect;
						}
						return true;
					}
				}
			}
			selectedRect = null;
			return false;
		}
	}
}
