/*
 * Lays out one stat category header. It sets its localized title, shows or hides the bottom decal
 * image, and resizes itself to fit the entries placed under childEntriesRt.
 */
using LansaLix.Ares;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix
{
	public sealed class StatCategoryUI : MonoBehaviour
	{
		[SerializeField]
		private RectTransform rt;

		[SerializeField]
		private LocalizeStringEvent categoryTitleLocEvent;

		[SerializeField]
		private RectTransform childEntriesRt;

		[SerializeField]
		private Image bottomDecal;

		[Range(0f, 100f)]
		[SerializeField]
		private float initialHeight = 24f;

		[SerializeField]
		[AssertNotNull]
		private Transform tooltipPos;

		public StatCategoryVisualData.StatCategoryEntryData StatCategoryEntryData { get; private set; }

		public Vector3 TooltipPos => tooltipPos.position;

		public void Initialize(StatCategoryVisualData.StatCategoryEntryData setStatCategoryEntryData, LocalizationSystem.State.IReadonly localizationRo)
		{
			StatCategoryEntryData = setStatCategoryEntryData;
			categoryTitleLocEvent.StringReference = StatCategoryEntryData.CategoryDisplayNameLocString;
		}

		/// <summary>
		/// The decal is hidden on the last visible entry and shown on every other one.
		/// </summary>
		public void SetShowBottomDecal(bool isLastVisibleEntry)
		{
			bottomDecal.gameObject.SetActive(!isLastVisibleEntry);
		}

		public RectTransform GetChildEntriesRectTransform()
		{
			return childEntriesRt;
		}

		/// <summary>
		/// Sets the child area to the absolute child height and the whole category to that height
		/// plus initialHeight, then returns the new total. Example: a childHeight of -120 with
		/// initialHeight 24 gives a child area of 120 and a category height of 144.
		/// </summary>
		public float SetChildHeightAndGetParentHeight(float childHeight)
		{
			childHeight = Mathf.Abs(childHeight);
			childEntriesRt.sizeDelta = new Vector2(childEntriesRt.sizeDelta.x, childHeight);
			rt.sizeDelta = new Vector2(rt.sizeDelta.x, childHeight + initialHeight);
			return rt.sizeDelta.y;
		}
	}
}
