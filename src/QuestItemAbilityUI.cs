/*
 * Fills one quest card that pairs an ability's ascension quest with its upgrade quest, reusing the
 * base card's title label, checkmark, rewards panel and subobjective rows. Initialize wires hover
 * handling on the ability icon and each ascension icon. SetAbilityQuests then fills the ability
 * header, orders the ascension abilities to match the ascension quest's subobjectives, shows
 * combined rewards, and lays out the upgrade quest's subobjectives in two columns before resizing
 * and placing the card. ApplyScreenInput offers input to the rewards panel, then the ability icon,
 * then the ascension icons, and stops at the first that consumes it.
 */
using LansaLix.Ares;
using System.Collections.Generic;
using System.Text;
using LansaLix.Ares.SharedSOs;
using TMPro;
using UnityEngine;
using LansaLix.EcsEventSystem;

namespace LansaLix
{
	/*
	 * This serves as an override of QuestItemUI, for quests that are specifically for leveling up abilities.
	 */
	public sealed class QuestItemAbilityUI : QuestItemUI
	{
		[Header("Ability-Specific Areas")]
		[SerializeField] TextMeshProUGUI abilityTitle;
		[SerializeField] TextMeshProUGUI ascensionQuestTitle;
		[SerializeField] InventoryItemUI abilityIcon;
		[SerializeField] List<InventoryItemUI> ascensionAbilityIcons = new List<InventoryItemUI>();
		public IReadOnlyList<InventoryItemUI> AscensionAbilityIcons => ascensionAbilityIcons;
		/// <summary>
		/// Fixed height added on top of the scaling area's height to give the whole card's height
		/// in SetAbilityQuests.
		/// </summary>
		[SerializeField, Range(0, 1000)] float nonScalingHeight;
		[SerializeField] RectTransform scalingAreaRt;
		/// <summary>
		/// Completion mark for the upgrade quest; the base checkmarkIcon marks the ascension quest.
		/// </summary>
		[SerializeField] GameObject checkmarkIcon2;

		public override void Initialize(ClientAssetDB clientAssetDb, EventDB eventDb)
		{
			// The base copies the current hover Action values into the rewards panel, so those
			// fields must be assigned before this call; reassigning them later does not reach the
			// rewards panel.
			base.Initialize(clientAssetDb, eventDb);

			// Hover from the ability icons goes through InnerOnAbilityRewardsHovered, which reads
			// OnAbilityRewardHovered when the hover happens, so later reassignments of that field
			// do take effect here.
			abilityIcon.OnSelfHovered = InnerOnAbilityRewardsHovered;
			abilityIcon.OnSelfUnhovered = OnRewardUnhovered;
			abilityIcon.Initialize(InventoryLocation.None, clientAssetDb, eventDb);

			foreach (InventoryItemUI icon in ascensionAbilityIcons)
			{
				icon.OnSelfHovered = InnerOnAbilityRewardsHovered;
				icon.OnSelfUnhovered = OnRewardUnhovered;
				icon.Initialize(InventoryLocation.None, clientAssetDb, eventDb);
			}
		}

		/// <summary>
		/// Hovers from icons that hold no ability data are dropped without raising any event.
		/// </summary>
		void InnerOnAbilityRewardsHovered(InventoryItemUI ui)
		{
			AbilityData abilityData = ui.AbilityData;
			if (abilityData != null)
			{
				// Forward on as an AbilityData event with the original given ui
				OnAbilityRewardHovered?.Invoke(abilityData, ui);
			}
		}

		public void SetAbilityQuests(EntityHandle entityHandle, AbilityData abilityData, ActiveQuestInfo ascensionQuestInfo, ActiveQuestInfo upgradeQuestInfo, float yPos, LocalizationSystem.State.IReadonly localizationRo)
		{
			// Needed because base Initialize leaves the card inactive.
			gameObject.SetActive(true);

			using (GenericPools.GetStringBuilder(out StringBuilder sb))
			{
				// Ability Display
				abilityTitle.SetText(localizationRo.Localize(abilityData.NameKey));
				checkmarkIcon.SetActive(ascensionQuestInfo.IsComplete);
				checkmarkIcon2.SetActive(upgradeQuestInfo.IsComplete);
				abilityIcon.SetUnlockedAbility(entityHandle, abilityData);

				// Ascension Quest Display
				AppendQuestTitle(ascensionQuestInfo, sb, localizationRo);
				ascensionQuestTitle.SetText(sb.ToString());

				// The sort below reorders this pooled list; the sort and pairing only run on what
				// it holds.
				using (GenericPools.GetList(out List<AbilityData> sortedAscensions, ascensionQuestInfo.QuestData.AssociatedAbilityData?.Ascensions))
				{
					IReadOnlyList<SubObjectiveProgressInfo> ascensionSubObjectiveProgress = ascensionQuestInfo.SubObjectiveProgress;
					if (ascensionSubObjectiveProgress.Count > 0 && sortedAscensions.Count > 0)
					{
						// Sort key is the index of the ascension subobjective whose English
						// description ends with the ability's Guid, square brackets stripped; a
						// description ending in "[abc]" matches Guid "abc". Each comparison
						// localizes every subobjective twice, so the cost grows with both list
						// sizes.
						sortedAscensions.Sort((a, b) =>
						{
							string aGuid = a.Guid;
							string bGuid = b.Guid;
							int indexSubObservationComparatorA = IEnumerableUtility.IndexOf(ascensionSubObjectiveProgress, e =>
							{
								// The last word of the English description is expected to be the ability guid
								string[] ary = localizationRo.Localize(e.SubObjectiveData.Description, null, null, false, "en-US").Split(" ");
								return ary[ary.Length - 1].Replace("[", "").Replace("]", "") == aGuid;
							});
							int indexSubObservationComparatorB = IEnumerableUtility.IndexOf(ascensionSubObjectiveProgress, e =>
							{
								// The last word of the English description is expected to be the ability guid
								string[] ary = localizationRo.Localize(e.SubObjectiveData.Description, null, null, false, "en-US").Split(" ");
								return ary[ary.Length - 1].Replace("[", "").Replace("]", "") == bGuid;
							});
							return indexSubObservationComparatorA.CompareTo(indexSubObservationComparatorB);
						});
					}

					// Pairs the i-th sorted ascension with the i-th subobjective and the i-th
					// icon, stopping at the shortest of the three lists; icons past that point
					// keep whatever they showed before.
					for (int i = 0; i < sortedAscensions.Count && i < ascensionSubObjectiveProgress.Count && i < ascensionAbilityIcons.Count; i++)
					{
						AbilityData guidAbilityData = sortedAscensions[i];
						SubObjectiveProgressInfo subobjProgress = ascensionSubObjectiveProgress[i];
						InventoryItemUI uiIcon = ascensionAbilityIcons[i];
						if (subobjProgress.IsFinished())
						{
							uiIcon.SetUnlockedAbility(entityHandle, guidAbilityData);
						}
						else
						{
							uiIcon.ResetItem();
						}
					}

					// Rewards
					rewardsUI.SetRewards(entityHandle, new[] { ascensionQuestInfo.QuestData, upgradeQuestInfo.QuestData });

					// This card never shows the tracking stamp or its gleam.
					stampGleam.SetActive(false);
					stampImage.gameObject.SetActive(false);

					foreach (QuestSubobjectiveUI uiElement in questSubobjectiveUIs)
					{
						uiElement.gameObject.SetActive(false);
					}
					float leftHeight = 0f;
					float lesserHeight = 0f;

					// Upgrade Quest Display
					sb.Clear();
					AppendQuestTitle(upgradeQuestInfo, sb, localizationRo);
					titleLabel.SetText(sb.ToString());

					using (GenericPools.GetList(out List<QuestSubobjectiveUI.Entry> entries))
					using (GenericPools.GetHashSet(out HashSet<QuestObjectiveData> encounteredCompositeObjectives))
					{
						for (int i = 0; i < upgradeQuestInfo.SubObjectiveProgress.Count; i++)
						{
							SubObjectiveProgressInfo subObjProgress = upgradeQuestInfo.SubObjectiveProgress[i];
							QuestSubObjectiveData subObjData = subObjProgress.SubObjectiveData;
							QuestObjectiveData objData = subObjProgress.ObjectiveData;
							sb.Clear();
							// Several subobjectives can share one composite objective; the set
							// keeps it to a single row, with progress clamped so 7 of 5 shows as 5
							// of 5 and counts as complete.
							if (objData.IsCompositeObjective)
							{
								if (!encounteredCompositeObjectives.Contains(objData))
								{
									sb.Append(localizationRo.Localize(objData.CompositeObjectiveDescription));
									int progress = upgradeQuestInfo.GetProgressForCompositeObjective(objData);
									int requiredProgress = upgradeQuestInfo.GetRequiredProgressForCompositeObjective(objData);
									int trueProgress = Mathf.Min(progress, requiredProgress);
									if (!objData.HideCompositveObjectiveCount)
									{
										AppendProgress(sb, trueProgress, requiredProgress);
									}
									entries.Add(new QuestSubobjectiveUI.Entry(sb.ToString(), trueProgress >= requiredProgress));
									encounteredCompositeObjectives.Add(objData);
								}
							}
							else
							{
								if (subObjData.ObfuscateSubobjectiveUntilCompleted && !subObjProgress.IsFinished())
								{
									sb.Append(obfuscatedSubobjectiveLocString.GetLocalizedString());
								}
								else
								{
									sb.Append(localizationRo.Localize(subObjData.Description));
									if (subObjData.ShowCount)
									{
										int progress = subObjProgress.Progress;
										int requiredProgress = subObjProgress.RequiredProgressToComplete;
										AppendProgress(sb, progress, requiredProgress);
									}
								}
								entries.Add(new QuestSubobjectiveUI.Entry(sb.ToString(), subObjProgress.Progress >= subObjProgress.RequiredProgressToComplete));
							}
						}

						// The first ceil(n/2) entries fill the left column from row 0; the rest
						// start at row questSubobjectiveUIs.Count / 2. With 5 entries and 8 rows,
						// mid is 3: entries 0–2 go to rows 0–2, entries 3–4 to rows 4–5. Each Set
						// adds to its column's running height.
						int entryCount = entries.Count;
						for (int i = 0; i < entryCount; i++)
						{
							QuestSubobjectiveUI.Entry entry = entries[i];
							int mid = Mathf.CeilToInt(entryCount / 2f);
							bool isLeftOver = i < mid;
							int uiIndex = i < mid ? i : i - mid + questSubobjectiveUIs.Count / 2;
							QuestSubobjectiveUI uiElement = questSubobjectiveUIs[uiIndex];
							if (isLeftOver)
							{
								uiElement.Set(entry, ref leftHeight);
							}
							else
							{
								uiElement.Set(entry, ref lesserHeight);
							}
						}

						// Calculate height of the rt, as well as its position
						float height = Mathf.Max(leftHeight, lesserHeight) + minHeight;
						scalingAreaRt.sizeDelta = new Vector2(scalingAreaRt.sizeDelta.x, height);
						height += nonScalingHeight;
						rt.sizeDelta = new Vector2(rt.sizeDelta.x, height);
						rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, -yPos);
					}
				}
			}
		}

		/// <summary>
		/// Returns true at the first element that consumes the signal, so the rewards panel takes
		/// precedence over every icon.
		/// </summary>
		public bool ApplyScreenInput(InputSignal inputSignal)
		{
			if (rewardsUI.ApplyScreenInput(inputSignal))
			{
				return true;
			}

			if (abilityIcon.ApplyScreenInput(inputSignal))
			{
				return true;
			}

			foreach (InventoryItemUI icon in ascensionAbilityIcons)
			{
				if (icon.ApplyScreenInput(inputSignal))
				{
					return true;
				}
			}

			return false;
		}
	}
}
