/*
 * A Unity panel that shows one tooltip at a time. Each public Set overload fills some of its child
 * areas (title, main text, action tags, upgrades, helper and vestige-set areas) and appends what
 * they return to tooltipAreas in display order. It then calls ResizeTooltip, which stacks the
 * non-empty areas from the top with divider dashes between them, sizes the root rect, and calls
 * PositionInBounds to pivot, flip and clamp the panel on screen. The final position is stored and
 * reapplied by Update every frame. Initialize must run before any Set, because the Set overloads
 * read the localization and gamepad readers it stores.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace LansaLix
{

	/// <summary>
	/// Nothing here tracks which areas a Set call filled; tooltipAreas holds that, and
	/// ResizeTooltip empties it once the layout is done.
	/// </summary>
	public sealed class TooltipUI : MonoBehaviour
	{
		/// <summary>
		/// Helper cutoff thresholds: reaching either one (&gt;=, not &gt;) makes ResizeTooltip drop
		/// every stat helper from the layout.
		/// </summary>
		[SerializeField] [Range(0, 6)] private int maxNumNonStatHelpersBeforeCutoff = 4;
		[Range(0, 6)] [SerializeField] private int maxNumHelpersBeforeCutoff = 5;

		/// <summary>
		/// Chooses the background sprite in ResizeTooltip; Ascended is also passed to every dash
		/// when it sets its divider.
		/// </summary>
		private enum FrameType
		{
			Default,
			Ascended,
			Cosmetic,
		}

		// Constants
		public const float ReferenceScreenWidth = 1920f;
		/// <summary>
		/// Used both as the height that screen positions are scaled against and as the tallest the
		/// panel may be before PositionInBounds shrinks it.
		/// </summary>
		public const float ReferenceScreenHeight = 1080f;
		[SerializeField] private Image tooltipBg;
		[SerializeField] private VestigeSetVisualData vestigeSetVisualData;
		[SerializeField] private List<TooltipVestigeSetEntryArea> vestigeSetEntryAreas = new List<TooltipVestigeSetEntryArea>();
		[SerializeField] private List<TooltipHelperArea> helperAreas = new List<TooltipHelperArea>();
		[SerializeField] private Sprite bgSprite;
		[SerializeField] private Sprite bgSpriteGold;
		[SerializeField] private Sprite bgSpriteCosmetic;
		/// <summary>
		/// Rounded up to whole units wherever they are used. A tooltip made only of helper areas
		/// starts at bottomOffset instead of topOffset.
		/// </summary>
		[SerializeField] [Range(0f, 200f)] private float topOffset = 25;
		[SerializeField] [Range(0f, 200f)] private float bottomOffset = 50;
		[SerializeField] private InputIconContainerUI inputIconContainer;
		/// <summary>
		/// When set, PositionInBounds applies the anchor pivot and rounds the position but skips
		/// flipping, clamping and rescaling.
		/// </summary>
		[SerializeField] private bool unmovable;
		[SerializeField] [Header("Tooltip Areas")] private TooltipVestigeSetTitleArea vestigeSetTitleArea;
		[SerializeField] private TooltipTitleArea titleArea;
		[SerializeField] private TooltipMainArea mainArea;
		[SerializeField] private TooltipMainArea actionTagsArea;
		[SerializeField] private TooltipUpgradesArea upgradesArea;

		/// <summary>
		/// Each shown dash takes dashPadding + dashHeight + dashPadding of vertical space, 21 units
		/// with the defaults.
		/// </summary>
		[SerializeField] [Range(0f, 50f)] private float dashHeight = 17f;
		[SerializeField] [Range(0f, 50f)] private float dashPadding = 2f;
		[SerializeField] [Header("Dashes")] private List<TooltipDashUI> dashes = new List<TooltipDashUI>();

		[SerializeField] [Header("Sizing Fields")] private RectTransform rt;
		/// <summary>
		/// The width the root rect is reset to on every layout; its height is rebuilt from the
		/// areas.
		/// </summary>
		[SerializeField] [Range(0, 500)] private float defaultTooltipWidth;

		private LocalizationSystem.State.IReadonly localizationRo;
		private GamepadUIContextSystem.State.IReadonly gamepadUIContextSystemRo;

		/// <summary>
		/// Set through UpdateVisibilities and reset by Clear; Update reads it to decide whether to
		/// hide the panel.
		/// </summary>
		private bool isPlayerTargeting;
		/// <summary>
		/// Starts offscreen so that Update keeps the panel hidden until a Set call positions it.
		/// </summary>
		private Vector3 lastSetPosition = FixedPointyUnityExtensions.OffscreenVector;
		/// <summary>
		/// Filled by the Set overloads in the order the areas should appear, top to bottom.
		/// ResizeTooltip copies it before Clear empties it.
		/// </summary>
		private readonly List<ITooltipArea> tooltipAreas = new List<ITooltipArea>();
		/// <summary>
		/// Set by a Set overload before ResizeTooltip runs. ResizeTooltip reads it and Clear then
		/// resets it to Default, so it lasts for one layout only.
		/// </summary>
		private FrameType frameType;

		/// <summary>
		/// Stores the readers the Set overloads and Update need and initializes each child area
		/// that takes setup. The upgrades area and the vestige set entry areas are not initialized
		/// here.
		/// </summary>
		public void Initialize(ClientAssetDB setClientAssetDb, EventDB setEventDb, LocalizationSystem.State.IReadonly setLocalizationRo, GamepadUIContextSystem.State.IReadonly setGamepadUIContextSystemRo)
		{
			localizationRo = setLocalizationRo;
			gamepadUIContextSystemRo = setGamepadUIContextSystemRo;

			vestigeSetTitleArea.Initialize(setClientAssetDb, setEventDb);
			titleArea.Initialize();
			mainArea.Initialize(setLocalizationRo);
			actionTagsArea.Initialize(setLocalizationRo);
			foreach (var helperArea in helperAreas)
			{
				helperArea.Initialize(setClientAssetDb, setEventDb, setLocalizationRo);
			}

			// Starts with no pending areas, so the next Set call lays out only what it adds.
			tooltipAreas.Clear();
		}

		/// <summary>
		/// Reapplies the last computed position every frame, so anything else that moves the
		/// transform is overwritten on the next frame.
		/// </summary>
		public void Update()
		{
			if (isPlayerTargeting)
			{
				// With no gamepad reader the null-conditional gives null, the comparison is false,
				// and the stored position is used.
				if (gamepadUIContextSystemRo?.Mode == GamepadUIContextSystem.Mode.NoGamepad)
				{
					transform.position = FixedPointyUnityExtensions.OffscreenVector;
					return;
				}
			}
			transform.position = lastSetPosition;
		}

		/// <summary>
		/// Resets the panel to its hidden default: default frame and sprite, all areas and dashes
		/// inactive, no input icon, no pending areas and an offscreen position. ResizeTooltip also
		/// calls it first, so every layout starts from this state.
		/// </summary>
		public void Clear()
		{
			lastSetPosition = FixedPointyUnityExtensions.OffscreenVector;
			isPlayerTargeting = false;
			frameType = FrameType.Default;
			tooltipBg.sprite = bgSprite;
			vestigeSetTitleArea.SetActiveArea(false);
			titleArea.SetActiveArea(false);
			mainArea.SetActiveArea(false);
			actionTagsArea.SetActiveArea(false);
			upgradesArea.SetActiveArea(false);
			vestigeSetEntryAreas.ForEach(a => a.SetActiveArea(false));
			helperAreas.ForEach(h => h.SetActiveArea(false));
			dashes.ForEach(d => d.gameObject.SetActive(false));
			tooltipAreas.Clear();
			inputIconContainer.SetState(InputIconContainerUI.State.NONE);
			transform.position = FixedPointyUnityExtensions.OffscreenVector;
		}

		/// <summary>
		/// Only stores the flag; Update applies it on the next frame.
		/// </summary>
		public void UpdateVisibilities(bool setIsPlayerTargeting)
		{
			isPlayerTargeting = setIsPlayerTargeting;
		}

		/// <summary>
		/// Lays out the areas queued in tooltipAreas and then positions the panel. Only areas that
		/// are not empty are activated, because Clear deactivates them all first and the loop below
		/// reactivates just those.
		/// </summary>
		private void ResizeTooltip(Vector3 tooltipPosDefault, Vector3 tooltipPosFlipped, TooltipAnchor anchor, bool showXHide = false)
		{
			// The pooled list holds a copy of tooltipAreas, since Clear on the next lines empties
			// the field. The using returns the list to the pool when the method ends.
			using var list = GenericPools.GetList(out var localAreas, tooltipAreas);
			// Read before Clear, which resets frameType to Default.
			var setFrameType = frameType;
			Clear();

			if (showXHide)
			{
				inputIconContainer.SetState(InputIconContainerUI.State.Hide);
			}
			else
			{
				inputIconContainer.SetState(InputIconContainerUI.State.NONE);
			}

			// Hide helpers if we have too many for sizes.
			var numNonStatHelpersSet = 0;
			var numHelpersSet = 0;
			// Counts helper areas in total and those that are not stat helpers. The counts include
			// empty helpers.
			foreach (var localArea in localAreas)
			{
				if (localArea is TooltipHelperArea tooltipHelperArea)
				{
					numHelpersSet++;
					if (!tooltipHelperArea.IsStatHelper)
						numNonStatHelpersSet++;
				}
			}

			// Example with the defaults 4 and 5: three non-stat helpers and two stat helpers give
			// five helpers in total, so both stat helpers are removed and three helpers remain.
			if (numNonStatHelpersSet >= maxNumNonStatHelpersBeforeCutoff ||
				numHelpersSet >= maxNumHelpersBeforeCutoff)
			{
				// Walks backwards so that RemoveAt does not shift entries the loop has not reached
				// yet. Removed areas stay inactive, since Clear already turned them off.
				for (int i = localAreas.Count - 1; i >= 0; i--)
				{
					var localArea = localAreas[i];
					if (localArea is TooltipHelperArea helperArea)
					{
						if (helperArea.IsStatHelper)
							localAreas.RemoveAt(i);
					}
				}
			}

			// Frame type
			switch (setFrameType)
			{
				case FrameType.Ascended:
					tooltipBg.sprite = bgSpriteGold;
					break;
				case FrameType.Cosmetic:
					tooltipBg.sprite = bgSpriteCosmetic;
					break;
				default:
					tooltipBg.sprite = bgSprite;
					break;
			}

			float currentOffset = Mathf.CeilToInt(topOffset);
			var previousWasBlank = false;
			int numDashesShown = 0;
			// Stays true only when every non-empty area is a helper area, or when no area has
			// content at all.
			bool hasMostlyEmptyTooltip = true;
			for (int i = 0; i < localAreas.Count; i++)
			{
				var area = localAreas[i];
				if (!area.IsEmpty && area is not TooltipHelperArea)
				{
					hasMostlyEmptyTooltip = false;
					break;
				}
			}

			// Cosmetic tooltips keep the normal top offset and dash styles even when they contain
			// only helpers.
			hasMostlyEmptyTooltip = hasMostlyEmptyTooltip && setFrameType != FrameType.Cosmetic;

			if (hasMostlyEmptyTooltip)
				currentOffset = Mathf.CeilToInt(bottomOffset);

			// Move all areas into bounds.
			rt.sizeDelta = new Vector2(defaultTooltipWidth, 0f);

			// Logic for determining which dash type to use
			var lastHeaderType = TooltipDashUI.HeaderType.None;
			
			// Each non-empty area is placed at the running offset and stretched to its
			// PreferredHeight; the offset is then rounded up so that later areas start on whole
			// units.
			for (int i = 0; i < localAreas.Count; i++)
			{
				var area = localAreas[i];
				// Empty areas get no space and no dash; the flag records whether the most recent
				// area was empty.
				if (area.IsEmpty)
				{
					previousWasBlank = true;
					continue;
				}

				previousWasBlank = false;

				area.SetActiveArea(true);
				var areaRect = area.RectTransform;
				var areaAnchoredPos = (Vector3) areaRect.anchoredPosition;
				areaAnchoredPos.y = -currentOffset;
				areaRect.anchoredPosition = areaAnchoredPos;
				areaRect.sizeDelta = new Vector2(areaRect.sizeDelta.x, area.PreferredHeight);
				// Example: an offset of 25 and a preferred height of 100.4 give ceil(125.4) = 126
				// for whatever comes next.
				currentOffset = Mathf.CeilToInt(currentOffset + area.PreferredHeight);

				// Set Dash always after an area other than the last.
				if (i + 1 < localAreas.Count)
				{
					// The dashes are taken in order, one for each dash shown, so the last one
					// shown is the one hidden below.
					if (numDashesShown < dashes.Count)
					{
						var dash = dashes[numDashesShown];
						var dashRectTransform = dash.RectTransform;
						currentOffset += dashPadding;
						
						// A thick divider by default, thin when the next area's header type equals
						// the one given to the previous dash. lastHeaderType starts at None, so
						// the first dash is thin when the next area has no header. Example: two
						// following areas that both have the same header type get a thick dash and
						// then a thin one.
						var dividerTypeToSet = TooltipDashUI.DividerType.ThickLong;
						var nextHeaderType = localAreas[i + 1].HeaderType;
						if(nextHeaderType == lastHeaderType)
							dividerTypeToSet = TooltipDashUI.DividerType.ThinLong;
						
						dash.SetDivider(dividerTypeToSet, nextHeaderType, setFrameType == FrameType.Ascended);
						lastHeaderType = nextHeaderType;						
						
						var dashAnchoredPos = (Vector3) dashRectTransform.anchoredPosition;
						dashAnchoredPos.y = -currentOffset;
						dashRectTransform.anchoredPosition = dashAnchoredPos;
						// If the areas need more dashes than the list holds, later areas follow
						// each other with no dash and no padding.
						currentOffset += dashHeight + dashPadding;
						dashRectTransform.gameObject.SetActive(true);
						numDashesShown++;
					}
				}
			}

			// Hide last dash
			if (previousWasBlank && numDashesShown > 0)
			{
				// Reached only when the final area in the list was empty. In that case the dash
				// placed after the last visible area has nothing under it, so it is hidden and its
				// 2 × dashPadding + dashHeight of space is taken back.
				numDashesShown--;
				dashes[numDashesShown].gameObject.SetActive(false);
				currentOffset -= dashHeight + (dashPadding * 2);
			}

			// All dashes are styled here, including inactive ones, and this overrides the dividers
			// chosen in the loop.
			if (hasMostlyEmptyTooltip)
			{
				// Lock vestige preview cosmetic tooltips to thin dashes
				foreach (var dash in dashes)
				{
					dash.SetDivider(TooltipDashUI.DividerType.ThinShort, TooltipDashUI.HeaderType.None, setFrameType == FrameType.Ascended);
				}
			}

			// Example: top 25, one area of height 100 and no dash give 125, plus a bottom offset
			// of 50, so the rect is 175 high.
			currentOffset += Mathf.CeilToInt(bottomOffset);
			rt.sizeDelta = new Vector2(rt.sizeDelta.x, Mathf.CeilToInt(currentOffset));

			// The rect must be fully sized before this call, because the bounds checks use
			// sizeDelta.
			PositionInBounds(tooltipPosDefault, tooltipPosFlipped, anchor);
		}

		/// <summary>
		/// Places the panel at tooltipPosDefault using the anchor as pivot. If the panel would
		/// cross the left or right screen edge, it switches to the mirrored pivot and
		/// tooltipPosFlipped, then shifts the panel by any overflow that remains. Vertical overflow
		/// is shifted off as well. The result is rounded and stored for Update.
		/// </summary>
		private void PositionInBounds(Vector3 tooltipPosDefault, Vector3 tooltipPosFlipped, TooltipAnchor anchor)
		{
			rt.pivot = TooltipAnchorHelper.ToVector2(anchor);
			var tooltipPosAdjusted = tooltipPosDefault;
			// Rect sizes are in reference units, and this ratio converts them to screen pixels.
			// Example: a 720-pixel-high screen gives 0.667.
			var scaleRatio = Screen.height / ReferenceScreenHeight;

			// The panel's screen-space edges around the position. Example at 1920×1080 with a
			// width of 300, pivot.x of 0 and x of 1800: maxX = 2100, which is past 1920, so the
			// panel flips.
			var minX = tooltipPosAdjusted.x - (rt.sizeDelta.x * rt.pivot.x * scaleRatio);
			var maxX = tooltipPosAdjusted.x + (rt.sizeDelta.x * (1 - rt.pivot.x) * scaleRatio);
			var maxY = tooltipPosAdjusted.y + (rt.sizeDelta.y * (1 - rt.pivot.y) * scaleRatio);
			var minY = tooltipPosAdjusted.y - (rt.sizeDelta.y * rt.pivot.y * scaleRatio);

			if (!unmovable)
			{
				// Crossing either side flips the horizontal pivot. In the example the pivot
				// becomes 1 and the flipped position is used, so the panel extends to the left of
				// that point.
				if (minX < 0 || maxX > Screen.width)
				{
					// flip x pivot to other side
					rt.pivot = new Vector2(1f - rt.pivot.x, rt.pivot.y);
					tooltipPosAdjusted = tooltipPosFlipped;
				}

				// Recomputed after a possible flip. The vertical extents are not recomputed,
				// because the flip changes only pivot.x.
				minX = tooltipPosAdjusted.x - (rt.sizeDelta.x * rt.pivot.x * scaleRatio);
				maxX = tooltipPosAdjusted.x + (rt.sizeDelta.x * (1 - rt.pivot.x) * scaleRatio);

				// Moves the panel just far enough to put the offending edge on the screen border.
				// Example: minX = -40 moves x right by 40.
				if (minX < 0)
					tooltipPosAdjusted.x += Mathf.Abs(minX);
				else if (maxX > Screen.width)
					tooltipPosAdjusted.x -= Mathf.Abs(maxX - Screen.width);

				// A panel taller than 1080 units is shrunk uniformly. Example: a height of 1350
				// gives a scale of 0.8. Otherwise the scale is reset to 1.
				float yScale = 1f;
				if (rt.sizeDelta.y > ReferenceScreenHeight)
					yScale = ReferenceScreenHeight / rt.sizeDelta.y;

				rt.localScale = new Vector3(yScale, yScale, 1f);

				if (minY < 0)
					tooltipPosAdjusted.y += Mathf.Abs(minY);
				else if (maxY > Screen.height)
					tooltipPosAdjusted.y -= Mathf.Abs(maxY - Screen.height);
			}

			// Snaps to whole pixels.
			tooltipPosAdjusted.x = Mathf.RoundToInt(tooltipPosAdjusted.x);
			tooltipPosAdjusted.y = Mathf.RoundToInt(tooltipPosAdjusted.y);

			transform.position = tooltipPosAdjusted;
			lastSetPosition = tooltipPosAdjusted;
		}

		private void PrepareSet()
		{
			rt.sizeDelta = new Vector2(rt.sizeDelta.x, rt.sizeDelta.y);
		}
			
		public delegate bool TryGetOffsetDelegate(out float offset);

		/// <summary>
		/// Shows a text helper with an optional sprite, followed by an optional manual helper.
		/// </summary>
		public void Set(EntityHandle localPlayerUnitHandle, string title, string description, Sprite manualSprite, bool useCosmeticFrame, string manualHelperTitle, string manualHelperDescription, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
		{
			PrepareSet();

			// Helper slot 0 holds the main text and slot 1 the manual helper, so this overload
			// indexes two helper areas.
			TooltipAreaHelper.AppendToList(helperAreas[0].Set(localPlayerUnitHandle, title, description, manualSprite), tooltipAreas);

			if (useCosmeticFrame)
			{
				frameType = FrameType.Cosmetic;
			}

			if (!string.IsNullOrEmpty(manualHelperTitle) && !string.IsNullOrEmpty(manualHelperDescription))
			{
				// The manual helper is added only when both its title and its description are
				// non-empty.
				TooltipAreaHelper.AppendToList(helperAreas[1].Set(localPlayerUnitHandle, manualHelperTitle, manualHelperDescription), tooltipAreas);
			}

			ResizeTooltip(defaultPos, flippedPos, anchor, false);
		}

		public void Set(EntityHandle localPlayerUnitHandle, long value, HoverItemValueType valueType, string manualHelperTitle, string manualHelperDescription, ILocalizationParameterContext localizationContext, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
		{
			PrepareSet();

			TooltipAreaHelper.AppendToList(helperAreas[0].Set(localPlayerUnitHandle, value, valueType, localizationContext), tooltipAreas);

			if (!string.IsNullOrEmpty(manualHelperTitle) && !string.IsNullOrEmpty(manualHelperDescription))
			{
				TooltipAreaHelper.AppendToList(helperAreas[1].Set(localPlayerUnitHandle, manualHelperTitle, manualHelperDescription), tooltipAreas);
			}

			ResizeTooltip(defaultPos, flippedPos, anchor, false);
		}

		public void Set(EntityHandle localPlayerUnitHandle, AbilityDB.IReadonly abilityDbRo, UnitCombatDB.IReadonly unitCombatDbRo, PlainItemData plainItemData, bool useCosmeticFrame, string manualHelperTitle, string manualHelperDescription, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
		{
			PrepareSet();

			TooltipAreaHelper.AppendToList(titleArea.Set(plainItemData, localPlayerUnitHandle, false, false, abilityDbRo, unitCombatDbRo, localizationRo, null), tooltipAreas);
			TooltipAreaHelper.AppendToList(mainArea.SetDescription(plainItemData, false, null), tooltipAreas);

			if (useCosmeticFrame)
			{
				frameType = FrameType.Cosmetic;
			}

			if (!string.IsNullOrEmpty(manualHelperTitle) && !string.IsNullOrEmpty(manualHelperDescription))
			{
				TooltipAreaHelper.AppendToList(helperAreas[0].Set(localPlayerUnitHandle, manualHelperTitle, manualHelperDescription), tooltipAreas);
			}

			ResizeTooltip(defaultPos, flippedPos, anchor, false);
		}

		/// <summary>
		/// Builds an ability tooltip: title and description, action tags, upgrades when there are
		/// any, then one helper per entry in helperDatas, up to the number of helper areas.
		/// </summary>
		public void Set(EntityHandle localPlayerUnitHandle, AbilityData abilityData, IReadOnlyList<TooltipSocketEntry> upgradeEntries, IReadOnlyList<HelperData> helperDatas, bool setIsAscended, bool isInCombat, bool showXHide, AbilityDB.IReadonly abilityDbRo, UnitCombatDB.IReadonly unitCombatDbRo, StatusEffectDB.IReadonly statusEffectDbRo, ILocalizationParameterContext localizationContext, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
		{
			PrepareSet();

			// Assigned in both cases, so an earlier Cosmetic choice cannot carry over to an
			// ability tooltip.
			frameType = setIsAscended ? FrameType.Ascended : FrameType.Default;

			// Title and main
			if (AbilityDBHelper.TryGetAbilityVisualOverride(localPlayerUnitHandle, abilityData, statusEffectDbRo, out var visualOverride) && visualOverride != null)
			{
				// A visual override replaces the ability's own title and description. abilityData
				// is still passed to the title area in this case, while the plain path passes null
				// there.
				TooltipAreaHelper.AppendToList(titleArea.Set(visualOverride, localPlayerUnitHandle, setIsAscended, false, abilityDbRo, unitCombatDbRo, localizationRo, abilityData), tooltipAreas);
				TooltipAreaHelper.AppendToList(mainArea.SetDescription(visualOverride, isInCombat, localizationContext), tooltipAreas);
			}
			else
			{
				TooltipAreaHelper.AppendToList(titleArea.Set(abilityData, localPlayerUnitHandle, setIsAscended, false, abilityDbRo, unitCombatDbRo, localizationRo, null), tooltipAreas);
				TooltipAreaHelper.AppendToList(mainArea.SetDescription(abilityData, isInCombat, localizationContext), tooltipAreas);
			}

			// Action tags
			TooltipAreaHelper.AppendToList(actionTagsArea.SetActionTags(abilityData.GetActionTags()), tooltipAreas);

			// Upgrades
			if (upgradeEntries.Count > 0)
			{
				// showXHide is passed on to ResizeTooltip, which shows the Hide input icon after
				// its Clear.
				TooltipAreaHelper.AppendToList(upgradesArea.Set(localPlayerUnitHandle, upgradeEntries, setIsAscended, isInCombat, worldStateRo, localizationRo, assetLibrary), tooltipAreas);
			}

			// Helpers
			for (var i = 0; i < helperDatas.Count && i < helperAreas.Count; i++)
			{
				TooltipAreaHelper.AppendToList(helperAreas[i].Set(localPlayerUnitHandle, helperDatas[i], localizationContext), tooltipAreas);
			}

			ResizeTooltip(defaultPos, flippedPos, anchor, showXHide);
		}

		public void Set(EntityHandle localPlayerUnitHandle, AbilityDB.IReadonly abilityDbRo, UnitCombatDB.IReadonly unitCombatDbRo, QuestRewardLootPackData questRewardLootPackData, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
		{
			PrepareSet();

			TooltipAreaHelper.AppendToList(titleArea.Set(questRewardLootPackData, localPlayerUnitHandle, false, false, abilityDbRo, unitCombatDbRo, localizationRo, null), tooltipAreas);
			TooltipAreaHelper.AppendToList(mainArea.SetDescription(questRewardLootPackData, false, null), tooltipAreas);
			ResizeTooltip(defaultPos, flippedPos, anchor, false);
		}

		public void Set(EntityHandle localPlayerUnitHandle, AbilityDB.IReadonly abilityDbRo, UnitCombatDB.IReadonly unitCombatDbRo, PlayerRecordLootPackData playerRecordLootPackData, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
		{
			PrepareSet();

			TooltipAreaHelper.AppendToList(titleArea.Set(playerRecordLootPackData, localPlayerUnitHandle, false, false, abilityDbRo, unitCombatDbRo, localizationRo, null), tooltipAreas);
			TooltipAreaHelper.AppendToList(mainArea.SetDescription(playerRecordLootPackData, false, null), tooltipAreas);
			ResizeTooltip(defaultPos, flippedPos, anchor, false);
		}

		public void Set(EntityHandle attachedUnitHandle, EntityHandle localPlayerUnitHandle, StatusEffectData statusEffectData, List<(EntityHandle, string, int)> unitStackInfo, IReadOnlyList<HelperData> helperDatas, ClientUnitState.IReadOnly clientUnitStateRo, ILocalizationParameterContext localizationContext, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor, bool showXHide = false)
		{
			PrepareSet();

			// Counts as in combat only when the lookup succeeded and reported combat; a failed
			// lookup gives false whatever value the out parameter held.
			var exists = clientUnitStateRo.TryGetUnitIsInCombat(localPlayerUnitHandle, out var isInCombat);
			isInCombat &= exists;

			// Status effect always just goes first in helper binding
			TooltipAreaHelper.AppendToList(helperAreas[0].Set(attachedUnitHandle, localPlayerUnitHandle, statusEffectData, unitStackInfo, isInCombat, localizationContext), tooltipAreas);

			// binding the rest
			for (var i = 0; i < helperDatas.Count && i < helperAreas.Count - 1; i++)
			{
				// Helper data i goes into slot i + 1, and the loop stops at Count - 1 so that it
				// stays inside the list. Extra helper datas are dropped.
				TooltipAreaHelper.AppendToList(helperAreas[i + 1].Set(attachedUnitHandle, helperDatas[i], localizationContext), tooltipAreas);
			}

			ResizeTooltip(defaultPos, flippedPos, anchor, showXHide);
		}

		public void Set(EntityHandle localPlayerUnitHandle, AbilityDB.IReadonly abilityDbRo, UnitCombatDB.IReadonly unitCombatDbRo, CosmeticData cosmeticData, string manualHelperTitle, string manualHelperDescription, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
		{
			PrepareSet();

			// The cosmetic title area is passed true for its fourth argument, and the frame is
			// fixed to Cosmetic whatever the caller wants.
			TooltipAreaHelper.AppendToList(titleArea.Set(cosmeticData, localPlayerUnitHandle, false, true, abilityDbRo, unitCombatDbRo, localizationRo, null), tooltipAreas);
			frameType = FrameType.Cosmetic;

			if (!string.IsNullOrEmpty(manualHelperTitle) && !string.IsNullOrEmpty(manualHelperDescription))
			{
				TooltipAreaHelper.AppendToList(helperAreas[0].Set(localPlayerUnitHandle, manualHelperTitle, manualHelperDescription), tooltipAreas);
			}

			ResizeTooltip(defaultPos, flippedPos, anchor, false);
		}

		public void Set(EntityHandle localPlayerUnitHandle, TotemAuraData totemAuraData, ILocalizationParameterContext localizationContext, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
		{
			PrepareSet();

			TooltipAreaHelper.AppendToList(helperAreas[0].Set(localPlayerUnitHandle, totemAuraData, localizationContext), tooltipAreas);
			ResizeTooltip(defaultPos, flippedPos, anchor, false);
		}

		public void Set(EntityHandle localPlayerUnitHandle, EquipmentData equipmentData, IReadOnlyList<(StatData, int)> dynamicStats, bool allowRightClickHelper, bool allowQuestRewardHelper, bool useCosmeticFrame, string manualHelperTitle, string manualHelperDescription, ILocalizationParameterContext localizationContext, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
		{
			PrepareSet();
			
			TooltipAreaHelper.AppendToList(helperAreas[0].Set(localPlayerUnitHandle, equipmentData, dynamicStats, allowRightClickHelper, allowQuestRewardHelper, localizationContext, gamepadUIContextSystemRo), tooltipAreas);

			if (useCosmeticFrame)
			{
				frameType = FrameType.Cosmetic;
			}

			if (!string.IsNullOrEmpty(manualHelperTitle) && !string.IsNullOrEmpty(manualHelperDescription))
			{
				TooltipAreaHelper.AppendToList(helperAreas[1].Set(localPlayerUnitHandle, manualHelperTitle, manualHelperDescription), tooltipAreas);
			}

			ResizeTooltip(defaultPos, flippedPos, anchor, false);
			// Set after ResizeTooltip, which clears the icon state at its start.
			inputIconContainer.SetState(allowRightClickHelper ? InputIconContainerUI.State.Inspect : InputIconContainerUI.State.NONE);
		}

		// Use for anything status-mechanic such as stats or challenge mechanics w/ StatusEffectData + description
		public void Set(EntityHandle localPlayerUnitHandle, StatData statData, ILocalizationParameterContext localizationContext, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
		{
			PrepareSet();

			TooltipAreaHelper.AppendToList(helperAreas[0].Set(localPlayerUnitHandle, statData, localizationContext), tooltipAreas);
			ResizeTooltip(defaultPos, flippedPos, anchor, false);
		}

		public void Set(EntityHandle localPlayerUnitHandle, VillainData villainData, StatusEffectData challengeBuffData, DifficultyTierData difficultyTierData, ChallengeRunData challengeRunData, string manualHelperTitle, string manualHelperDescription, ILocalizationParameterContext localizationContext, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
		{
			PrepareSet();
			// index is the next free helper slot. Each optional part takes the next one, so later
			// parts move up when earlier ones are missing.
			var index = 0;
			if (villainData != null)
			{
				TooltipAreaHelper.AppendToList(helperAreas[index].Set(localPlayerUnitHandle, villainData, localizationContext), tooltipAreas);
				index++;
				// The challenge buff is shown only together with a villain; without one it is
				// skipped.
				if (challengeBuffData != null)
				{
					TooltipAreaHelper.AppendToList(helperAreas[index].Set(EntityHandle.InvalidEntity, localPlayerUnitHandle, challengeBuffData, null, false, localizationContext), tooltipAreas);
					index++;
				}
			}

			// Challenge run helpers take priority over difficulty tier helpers; with neither, the
			// loop below adds nothing.
			var helperDatas = challengeRunData?.HelperDatas ?? difficultyTierData?.HelperDatas ?? Array.Empty<HelperData>();

			for (var i = 0; i < helperDatas.Count && index < helperAreas.Count; i++, index++)
			{
				TooltipAreaHelper.AppendToList(helperAreas[index].Set(localPlayerUnitHandle, helperDatas[i], localizationContext), tooltipAreas);
			}
			
			// The manual helper goes last and is dropped if the earlier parts used every slot.
			if (!string.IsNullOrEmpty(manualHelperTitle) && !string.IsNullOrEmpty(manualHelperDescription) && (index < helperAreas.Count))
			{
				TooltipAreaHelper.AppendToList(helperAreas[index].Set(localPlayerUnitHandle, manualHelperTitle, manualHelperDescription), tooltipAreas);
			}

			ResizeTooltip(defaultPos, flippedPos, anchor, false);
		}

		public void Set(EntityHandle localPlayerUnitHandle, StageMutatorData stageMutatorData, ILocalizationParameterContext localizationContext, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
		{
			PrepareSet();

			TooltipAreaHelper.AppendToList(helperAreas[0].Set(localPlayerUnitHandle, stageMutatorData, localizationContext), tooltipAreas);
			ResizeTooltip(defaultPos, flippedPos, anchor, false);
		}

		public void Set(EntityHandle localPlayerUnitHandle, SeaBreachEventChoice seaBreachEventChoice, ILocalizationParameterContext localizationContext, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
		{
			PrepareSet();
			var index = 0;
			// Bless status effect tooltips show buff normally otherwise shows the bless name itself
			var statusEffectData = seaBreachEventChoice.ChoiceInteractableReference.GetStatusEffectEntryData().StatusEffectData;
			if (statusEffectData != null)
			{
				var additionalHelperDatas = statusEffectData.GetAdditionalHelperDatas();

				// Slot 0 shows the status effect's localized name and description, centered.
				TooltipAreaHelper.AppendToList(helperAreas[index].Set(localPlayerUnitHandle, LocalizationSystemHelper.LocalizeSafe(localizationRo, statusEffectData.NameKey, localizationContext), LocalizationSystemHelper.LocalizeSafe(localizationRo, statusEffectData.DescriptionKey, localizationContext), null, HorizontalAlignmentOptions.Center), tooltipAreas);
				index++;

				// This bound uses i rather than index, which comes to the same with the first
				// slot taken. The stat loop below stops at the last slot as well.
				for (var i = 0; i < additionalHelperDatas.Count && i < helperAreas.Count - 1; i++)
				{
					TooltipAreaHelper.AppendToList(helperAreas[index].Set(localPlayerUnitHandle, additionalHelperDatas[i], localizationContext), tooltipAreas);
					index++;
				}

				foreach (var stat in statusEffectData.StatEntries)
				{
					if (!string.IsNullOrEmpty(stat.StatData.DescriptionKey) && index < helperAreas.Count)
					{
						TooltipAreaHelper.AppendToList(helperAreas[index].Set(localPlayerUnitHandle, stat.StatData, localizationContext), tooltipAreas);
						index++;
					}
				}
			}

			ResizeTooltip(defaultPos, flippedPos, anchor, false);
		}

		public void Set(EntityHandle localPlayerUnitHandle, IReadOnlyList<HelperData> helperDatas, IReadOnlyList<StatData> statDatas, ILocalizationParameterContext localizationContext, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
		{
			PrepareSet();

			var numStatDatas = statDatas.Count;
			var numHelperDatas = helperDatas.Count;

			// Only a warning: the loop below still fills every slot it can and drops the rest.
			if ((numStatDatas + numHelperDatas) > (helperAreas.Count))
			{
				Log.Warning(LogGroups.UI, $"Ran out of helper areas. {nameof(numStatDatas)}={numStatDatas} {nameof(numHelperDatas)}={numHelperDatas} numHelperAreas={helperAreas.Count}", LogOptions.None);
			}

			var helperAreaLocalIndex = 0;
			var statDataLocalIndex = 0;
			var helperDataLocalIndex = 0;
			// Stat datas fill the slots first, then helper datas. Example with 6 areas, 3 stats
			// and 4 helpers: slots 0–2 get the stats, slots 3–5 get helpers 0–2, and helper 3 is
			// not shown.
			for (; helperAreaLocalIndex < helperAreas.Count; helperAreaLocalIndex++)
			{
				var helperArea = helperAreas[helperAreaLocalIndex];
				if (statDataLocalIndex < numStatDatas)
				{
					TooltipAreaHelper.AppendToList(helperArea.Set(localPlayerUnitHandle, statDatas[statDataLocalIndex], localizationContext), tooltipAreas);
					statDataLocalIndex++;
				}
				else if (helperDataLocalIndex < numHelperDatas)
				{
					TooltipAreaHelper.AppendToList(helperArea.Set(localPlayerUnitHandle, helperDatas[helperDataLocalIndex], localizationContext), tooltipAreas);
					helperDataLocalIndex++;
				}
			}

			ResizeTooltip(defaultPos, flippedPos, anchor, false);
		}

		public void Set(EntityHandle localPlayerUnitHandle, TotemData totemData, ILocalizationParameterContext localizationContext, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
		{
			PrepareSet();

			TooltipAreaHelper.AppendToList(helperAreas[0].Set(localPlayerUnitHandle, totemData, localizationContext), tooltipAreas);
			ResizeTooltip(defaultPos, flippedPos, anchor, false);
		}

		public void Set(EntityHandle localPlayerUnitHandle, PickupData pickupData, ILocalizationParameterContext localizationContext, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
		{
			PrepareSet();

			TooltipAreaHelper.AppendToList(helperAreas[0].Set(localPlayerUnitHandle, pickupData, localizationContext), tooltipAreas);
			ResizeTooltip(defaultPos, flippedPos, anchor, false);
		}

		public void Set(EntityHandle localPlayerHandle, VestigeSetState vestigeSetState, ILocalizationParameterContext localizationContext, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
		{
			PrepareSet();

			var setTierStatVisualDatas = vestigeSetState.vestigeSetData.SetTiers;
			var numStacks = vestigeSetState.statEntryState.StatValue;

			// The number of tiers reached is worked out from the set's current stat value.
			var (numActiveTiers, numTotalTiers) = vestigeSetVisualData.GetNumCompletedTiers(setTierStatVisualDatas, numStacks);

			// Add set title area
			TooltipAreaHelper.AppendToList(vestigeSetTitleArea.Set(vestigeSetState, localPlayerHandle, localizationRo), tooltipAreas);

			// Add set entry areas for each threshold
			for (int i = 0; i < numTotalTiers && i < vestigeSetEntryAreas.Count; i++)
			{
				var setEntryArea = vestigeSetEntryAreas[i];
				var setTierData = setTierStatVisualDatas[i];
				// Tiers are listed in data order, and the first numActiveTiers of them are marked
				// as achieved. Example: with 2 of 4 reached, entries 0 and 1 are achieved and 2
				// and 3 are not. Tiers beyond the number of entry areas are not shown.
				var isAchieved = i < numActiveTiers;

				TooltipAreaHelper.AppendToList(setEntryArea.Set(setTierData, isAchieved, localizationRo, localizationContext), tooltipAreas);
			}

			ResizeTooltip(defaultPos, flippedPos, anchor, false);
		}

		public void Set(EntityHandle localPlayerHandle, CharacterClassData characterClassData, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
		{
			PrepareSet();

			TooltipAreaHelper.AppendToList(helperAreas[0].Set(localPlayerHandle, characterClassData), tooltipAreas);
			ResizeTooltip(defaultPos, flippedPos, anchor, false);
		}

		public void Set(EntityHandle playerEntHandle, TrinketData trinketData, bool showTrinketHover, ILocalizationParameterContext localizationContext, Vector3 defaultPos, Vector3 flippedPos, TooltipAnchor anchor)
		{
			PrepareSet();

			// The trinket's own helper takes slot 0 only when showTrinketHover is set. Otherwise
			// its additional helpers start at slot 0, and any that do not fit are dropped.
			var index = 0;
			if (showTrinketHover)
			{
				TooltipAreaHelper.AppendToList(helperAreas[index].Set(playerEntHandle, trinketData, localizationContext), tooltipAreas);
				index++;
			}

			for (var i = 0; index < helperAreas.Count && i < trinketData.AdditionalHelperDatas.Count; i++, index++)
			{
				TooltipAreaHelper.AppendToList(helperAreas[index].Set(playerEntHandle, trinketData.AdditionalHelperDatas[i], localizationContext), tooltipAreas);
			}

			ResizeTooltip(defaultPos, flippedPos, anchor, false);
		}
	}
}
