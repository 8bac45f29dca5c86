/*
 * Renders one quest card in a list. SetQuest picks background and stamp sprites from the quest's
 * state, fills rewards and the title, and in the verbose layout builds one entry per subobjective
 * or composite objective, spreads them over two columns and sizes the card from them. Hover and
 * tracking callbacks are public Action fields set by the owner; Initialize copies the reward ones
 * into the rewards panel, so they must be set first. ApplyScreenInput gives the rewards panel
 * first chance, then the tracking stamp button. Several queries read state back from the sprites
 * and active flags SetQuest left.
 */
using LansaLix.Ares;
using System;
using System.Collections.Generic;
using System.Text;
using LansaLix.Ares.SharedSOs;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using LansaLix.EcsEventSystem;

namespace LansaLix
{
	public class QuestItemUI : MonoBehaviour
	{
		public QuestData QuestData { get; private set; }
		/// <summary>
		/// Verbose layout is chosen just by having subobjective rows assigned; without them the
		/// card is compact and shows progress in the title instead.
		/// </summary>
		private bool IsVerboseView => questSubobjectiveUIs.Count > 0;

		[SerializeField] protected RectTransform rt;
		[SerializeField] protected TextMeshProUGUI titleLabel;
		/// <summary>
		/// Base card height and the floor for the final height; halved in verbose view when the
		/// title is hidden.
		/// </summary>
		[SerializeField, Range(0, 500)] protected float minHeight;
		/// <summary>
		/// Not used for sizing here; only handed to callers through GetBottomPadding.
		/// </summary>
		[SerializeField, Range(0, 100)] protected float bottomPadding = 20f;
		[SerializeField] protected List<QuestSubobjectiveUI> questSubobjectiveUIs = new List<QuestSubobjectiveUI>();

		[Header("Main Background")]
		[SerializeField] protected Image bgImage;
		[SerializeField] protected Sprite bgSpriteDefault;
		[SerializeField] protected Sprite bgSpriteTracked;
		[SerializeField] protected Sprite bgSpriteComplete;
		[SerializeField] protected Sprite bgSpriteLocked;

		[Header("Stamp Seal")]
		[SerializeField] protected GameObject stampGleam;
		[SerializeField] protected Image stampImage;
		[SerializeField] protected Sprite stampSpriteDefault;
		[SerializeField] protected Sprite stampSpriteTracked;
		[SerializeField] protected GameUIButton stampTrackingButton;
		[SerializeField] protected Sprite stampTrackingDefaultSprite;
		[SerializeField] protected SpriteState stampTrackingDefaultSpriteState;
		[SerializeField] protected Sprite stampTrackingActiveSprite;
		[SerializeField] protected SpriteState stampTrackingActiveSpriteState;

		[Header("Rewards")]
		[SerializeField] protected NpcDialogueRewardsUI rewardsUI;
		[SerializeField] protected GameObject checkmarkIcon;

		[SerializeField] protected LocalizedString questProgressTextLocString;
		[SerializeField] protected LocalizedString obfuscatedSubobjectiveLocString;

		[Header("Verbose Sizing")]
		[SerializeField] protected GameObject verboseTitleArea;
		[SerializeField] protected GameObject verboseSpacingArea;

		public Action<QuestData> OnQuestHovered;
		public Action<QuestData, bool> OnTrackQuestSelected;
		public Action<IItemable, InventoryItemUI> OnItemRewardHovered;
		public Action<AbilityData, InventoryItemUI> OnAbilityRewardHovered;
		public Action<CosmeticData, InventoryItemUI> OnCosmeticRewardHovered;
		public Action<long, HoverItemValueType, InventoryItemUI> OnValueRewardHovered;
		public Action OnRewardUnhovered;

		public GameUIButton GetGameUIButton()
		{
			return stampTrackingButton;
		}

		public IReadOnlyList<InventoryItemUI> GetRewardItems()
		{
			return rewardsUI.GetRewardItems();
		}

		/// <summary>
		/// Card stays hidden until SetQuest runs. The Action fields are copied by value into the
		/// rewards panel, so later reassignments are not seen there.
		/// </summary>
		public virtual void Initialize(ClientAssetDB clientAssetDb, EventDB eventDb)
		{
			gameObject.SetActive(false);

			rewardsUI.OnItemHovered = OnItemRewardHovered;
			rewardsUI.OnAbilityHovered = OnAbilityRewardHovered;
			rewardsUI.OnCosmeticHovered = OnCosmeticRewardHovered;
			rewardsUI.OnValueHovered = OnValueRewardHovered;
			rewardsUI.OnUnhovered = OnRewardUnhovered;
			rewardsUI.Initialize(clientAssetDb, eventDb);
		}

		/// <summary>
		/// Background priority is complete, then locked, then tracked, then default; only the
		/// tracked branch switches the stamp and button sprites, so a completed quest keeps the
		/// default stamp even if tracked.
		/// </summary>
		public void SetQuest(EntityHandle playerHandle, ActiveQuestInfo questInfo, float yPos, bool areQuestsUntracked, LocalizationSystem.State.IReadonly localizationRo)
		{
			gameObject.SetActive(true);
			QuestData = questInfo.QuestData;

			stampGleam.SetActive(areQuestsUntracked);

			Sprite bg = bgSpriteDefault;
			Sprite stamp = stampSpriteDefault;
			Sprite stampSprite = stampTrackingDefaultSprite;
			SpriteState stampSpriteState = stampTrackingDefaultSpriteState;
			if (questInfo.IsComplete)
			{
				bg = bgSpriteComplete;
			}
			else if (!questInfo.IsUnlocked)
			{
				bg = bgSpriteLocked;
			}
			else if (questInfo.IsTracked)
			{
				bg = bgSpriteTracked;
				stamp = stampSpriteTracked;
				stampSprite = stampTrackingActiveSprite;
				stampSpriteState = stampTrackingActiveSpriteState;
			}

			bgImage.sprite = bg;
			stampImage.sprite = stamp;
			stampTrackingButton.Button.image.sprite = stampSprite;
			stampTrackingButton.Button.spriteState = stampSpriteState;
			// Stamp appears only for trackable, unlocked, incomplete quests.
			stampImage.gameObject.SetActive(!QuestData.Untrackable && questInfo.IsUnlocked && !questInfo.IsComplete);

			// Rewards
			rewardsUI.SetRewards(playerHandle, QuestData);

			checkmarkIcon.SetActive(questInfo.IsComplete);

			using (GenericPools.GetStringBuilder(out StringBuilder sb))
			{
				AppendQuestTitle(questInfo, sb, localizationRo);

				// Compact view appends a count for a single counted subobjective, or else for the
				// current composite objective unless its count is hidden; AppendProgress adds
				// nothing once progress reaches the requirement.
				if (!IsVerboseView)
				{
					if (QuestItemUI.TryGetProgressIfOnlyOneSubObjective(questInfo, out int currentProgress, out int requiredProgress))
					{
						AppendProgress(sb, currentProgress, requiredProgress);
					}
					else if (questInfo.CurrentObjective != null && questInfo.CurrentObjective.IsCompositeObjective && !questInfo.CurrentObjective.HideCompositveObjectiveCount)
					{
						AppendProgress(sb, questInfo.GetProgressForCompositeObjective(questInfo.CurrentObjective), questInfo.GetRequiredProgressForCompositeObjective(questInfo.CurrentObjective));
					}
				}

				titleLabel.SetText(StringHelper.StripColorCodes(sb.ToString()));

				foreach (QuestSubobjectiveUI uiElement in questSubobjectiveUIs)
				{
					uiElement.gameObject.SetActive(false);
				}

				// With minHeight 120 and a hidden title, baseHeight becomes 60 and the spacing
				// area replaces the title area.
				float baseHeight = minHeight;
				float height = baseHeight;

				if (IsVerboseView)
				{
					// Spacing area is for sizing without elements for title.
					if (verboseTitleArea != null && verboseSpacingArea != null)
					{
						// When the verbose display has no main title, remove that element from the sizing and halve the base height.
						bool hideTitle = QuestData.HideDisplayName;
						verboseTitleArea.SetActive(!hideTitle);
						verboseSpacingArea.SetActive(hideTitle);

						if (hideTitle)
						{
							baseHeight /= 2;
						}
					}

					string pretext = localizationRo.Localize(QuestData.PreObjectiveText);
					string turnOff = localizationRo.Localize(QuestData.TurnInObjectiveText);

					using (GenericPools.GetList(out List<QuestSubobjectiveUI.Entry> entries))
					{
						// The pre-objective line counts as done once the quest has started or
						// completed.
						if (!string.IsNullOrEmpty(pretext))
						{	
							entries.Add(new QuestSubobjectiveUI.Entry(pretext, questInfo.IsStarted || questInfo.IsComplete));
						}

						using (GenericPools.GetStringBuilder(out StringBuilder innerSb))
                        using (GenericPools.GetHashSet(out HashSet<QuestObjectiveData> encounteredCompositeObjectives))
                        {
							for (int i = 0; i < questInfo.SubObjectiveProgress.Count; i++)
							{
								SubObjectiveProgressInfo subObjProgress = questInfo.SubObjectiveProgress[i];
								QuestSubObjectiveData subObjData = subObjProgress.SubObjectiveData;
								QuestObjectiveData objData = subObjProgress.ObjectiveData;
								innerSb.Clear();
								// A composite objective becomes one row the first time any of its
								// subobjectives appears, with progress clamped to the requirement;
								// later subobjectives of it are skipped.
								if (objData.IsCompositeObjective)
								{
									if (!encounteredCompositeObjectives.Contains(objData))
									{
										innerSb.Append(localizationRo.Localize(objData.CompositeObjectiveDescription));
										int progress = questInfo.GetProgressForCompositeObjective(objData);
										int requiredProgress = questInfo.GetRequiredProgressForCompositeObjective(objData);
										int trueProgress = Mathf.Min(progress, requiredProgress);
										if (!objData.HideCompositveObjectiveCount)
										{
											AppendProgress(innerSb, trueProgress, requiredProgress);
										}
										entries.Add(new QuestSubobjectiveUI.Entry(innerSb.ToString(), trueProgress >= requiredProgress));
										encounteredCompositeObjectives.Add(objData);
									}
								}
								else
								{
									if (subObjData.ObfuscateSubobjectiveUntilCompleted && !subObjProgress.IsFinished())
									{
										innerSb.Append(obfuscatedSubobjectiveLocString.GetLocalizedString());
									}
									else
									{
										innerSb.Append(localizationRo.Localize(subObjData.Description));
										if (subObjData.ShowCount)
										{
											int progress = subObjProgress.Progress;
											int requiredProgress = subObjProgress.RequiredProgressToComplete;
											AppendProgress(innerSb, progress, requiredProgress);
										}
									}
									entries.Add(new QuestSubobjectiveUI.Entry(innerSb.ToString(), subObjProgress.Progress >= subObjProgress.RequiredProgressToComplete));
								}
							}

							// The turn-in line is only added for quests that are not
							// auto-complete, once a started quest has no current objective left or
							// the quest is complete.
							if (!string.IsNullOrEmpty(turnOff) && !QuestData.AutoComplete)
							{
								if ((questInfo.CurrentObjective == null && questInfo.IsStarted) || questInfo.IsComplete)
								{
									entries.Add(new QuestSubobjectiveUI.Entry(turnOff, questInfo.IsComplete));
								}
							}

							float leftHeight = 0f;
							float lesserHeight = 0f;
							int entryCount = entries.Count;
							// Left column takes the first ceil(n/2) entries from row 0, the rest
							// start at half the row count; 3 entries with 6 rows go to rows 0, 1
							// and 3.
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
							height = Mathf.Max(leftHeight, lesserHeight) + baseHeight;
						}
					}
				}

				// The card is never shorter than baseHeight, whether or not any entries were laid
				// out.
				height = Mathf.Max(height, baseHeight);
				rt.sizeDelta = new Vector2(rt.sizeDelta.x, height);
				// Negated so a larger yPos places the card further down.
				rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, -yPos);
			}
		}

		/// <summary>
		/// Only incomplete progress is shown: 3 and 5 appends the localized "3/5" style text, 5 and
		/// 5 appends nothing. The variables are set on the shared LocalizedString just before it is
		/// read.
		/// </summary>
		protected void AppendProgress(StringBuilder sb, int currentProgress, int requiredProgress)
		{
			if (currentProgress < requiredProgress)
			{
				LocalizationHelper.SetIntVariable(questProgressTextLocString, "numerator", currentProgress);
				LocalizationHelper.SetIntVariable(questProgressTextLocString, "denominator", requiredProgress);
				sb.Append(questProgressTextLocString.GetLocalizedString());
			}
		}

		/// <summary>
		/// Passive quests flagged to use objective text show the current composite objective's
		/// description, or else the description of the last entry in SubObjectiveProgress, which is
		/// only picked while there is a current objective. If neither is found, an error is logged
		/// and the whole builder is cleared, including text the caller appended before.
		/// </summary>
		public void AppendQuestTitle(ActiveQuestInfo questInfo, StringBuilder sb, LocalizationSystem.State.IReadonly localizationRo)
		{
			if (questInfo.QuestData.UseObjectiveTextIfPassive && questInfo.QuestData.Passive)
			{
				SubObjectiveProgressInfo selectedSubObjective = null;
				if (questInfo.CurrentObjective != null)
				{
					foreach (var possibleProgress in questInfo.SubObjectiveProgress)
					{
						selectedSubObjective = possibleProgress;
					}
				}

				if (questInfo.CurrentObjective != null && questInfo.CurrentObjective.IsCompositeObjective)
				{
					sb.Append(localizationRo.Localize(questInfo.CurrentObjective.CompositeObjectiveDescription));
				}
				else if (selectedSubObjective != null)
				{
					sb.Append(localizationRo.Localize(selectedSubObjective.SubObjectiveData.Description));
				}
				else
				{
					Log.Error(LogGroups.Gameplay, $"Cannot find a valid subObjective for {questInfo.QuestData.GetGuid()}");
					sb.Clear();
				}
			}
			else
			{
				sb.Append(localizationRo.Localize(questInfo.QuestData.NameKey));
			}
		}

		/// <summary>
		/// All four conditions must hold; otherwise both outputs stay 0 and false is returned.
		/// </summary>
		public static bool TryGetProgressIfOnlyOneSubObjective(ActiveQuestInfo questInfo, out int currentProgress, out int requiredProgress)
		{
			currentProgress = 0;
			requiredProgress = 0;
			if (questInfo.QuestData.Objectives.Count == 1 &&
				questInfo.QuestData.Objectives[0].SubObjectives.Count == 1 &&
				questInfo.SubObjectiveProgress.Count == 1 &&
				questInfo.QuestData.Objectives[0].SubObjectives[0].ShowCount)
			{
				requiredProgress = questInfo.SubObjectiveProgress[0].RequiredProgressToComplete;
				currentProgress = questInfo.SubObjectiveProgress[0].Progress;
				return true;
			}

			return false;
		}

		public float GetHeight()
		{
			return rt.sizeDelta.y;
		}

		public float GetBottomPadding()
		{
			return bottomPadding;
		}

		/// <summary>
		/// Completion is read back from the background sprite SetQuest chose; an inactive card
		/// reports false.
		/// </summary>
		public bool AreAnyQuestsIncomplete()
		{
			return gameObject.activeSelf && bgImage.sprite != bgSpriteComplete;
		}

		/// <summary>
		/// Tracking is read back from the stamp sprite, which SetQuest sets to the tracked sprite
		/// only for tracked, unlocked, incomplete quests.
		/// </summary>
		public bool AreAnyQuestsTracked()
		{
			return gameObject.activeSelf && stampTrackingButton.gameObject.activeSelf && stampImage.sprite == stampSpriteTracked;
		}

		public bool ApplyScreenInput(InputSignal inputSignal)
		{
			// A card that has never been given a quest consumes no input.
			QuestData questData = QuestData;
			if (questData == null)
			{
				return false;
			}

			if (rewardsUI.ApplyScreenInput(inputSignal))
			{
				return true;
			}

			// NavEnter on the stamp button is consumed here without reaching TryTrigger below.
			if (stampTrackingButton.IsGameUIComponent(inputSignal.GameUI) && inputSignal.InputName == GameInputName.NavEnter)
			{
				return true;
			}

			if (stampTrackingButton.TryTrigger(inputSignal))
			{
				// The flag passed is whether the stamp currently shows the tracked sprite.
				OnTrackQuestSelected?.Invoke(questData, stampImage.sprite == stampSpriteTracked);
				return true;
			}

			return false;
		}
	}
}
