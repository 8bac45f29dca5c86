/*
 * Shows a rank emblem, frame and name, either for a difficulty tier with an optional challenge or
 * for the daily challenge. Set looks up the tier's art in difficultyTierVisualData and swaps in
 * the shared challenge art for any challenge except the hard-coded guid. It then chooses details
 * art or start art according to useRunDetailsIcons. SetDailyChallenge uses only the art assigned
 * on this component.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace LansaLix
{
	public sealed class RunRankUI : MonoBehaviour
	{
		[SerializeField]
		private DifficultyTierVisualData difficultyTierVisualData;
		[SerializeField]
		private bool useRunDetailsIcons;
		/// <summary>
		/// Vertical emblem offset for tiers not marked unranked or legendary. The other offset
		/// applies to those tiers and to the daily challenge.
		/// </summary>
		[SerializeField]
		[Range(-50f, 50f)]
		private float rankedEmblemNonUnrankedNonLegendaryOffset;
		[SerializeField]
		[Range(-50f, 50f)]
		private float rankedEmblemDefaultOffset = -1f;

		[SerializeField]
		private Image rankFrame;
		[SerializeField]
		private RectTransform rankIconRt;
		[SerializeField]
		private Image rankIcon;
		[SerializeField]
		private TextMeshProUGUI rankLabel;
		[SerializeField]
		private LocalizeStringEvent rankLocEvent;

		[Header("Daily Challenge - Run Start only")]
		[SerializeField]
		private LocalizedString dailyChallengeLocString;
		[SerializeField]
		private Sprite dailyChallengeEmblem;
		[SerializeField]
		private Sprite dailyChallengeFrame;
		[SerializeField]
		private Color dailyChallengeLabelColor = Color.white;

		public void Set(DifficultyTierData difficultyTierData, ChallengeRunData optionalChallengeRunData)
		{
			// When the tier has no visual entry nothing changes, not even the active state.
			if (difficultyTierVisualData.TryGetEntryForDifficultyTier(difficultyTierData.Guid, out var visualEntry))
			{
				gameObject.SetActive(true);

				var defaultEmblem = visualEntry.runDetailsEmblem;
				var defaultStartEmblem = visualEntry.runStartEmblem;
				var defaultFrame = visualEntry.runDetailsFrame;
				var defaultStartFrame = visualEntry.runStartFrame;
				if (optionalChallengeRunData != null && optionalChallengeRunData.Guid != "K7Lj5nIH")
				{
					defaultEmblem = difficultyTierVisualData.GetChallengeRunDetailsEmblem();
					defaultStartEmblem = difficultyTierVisualData.GetChallengeRunStartEmblem();
					defaultFrame = difficultyTierVisualData.GetChallengeRunDetailsFrame();
					defaultStartFrame = difficultyTierVisualData.GetChallengeRunStartFrame();

				}

				// useRunDetailsIcons chooses between the details art and the start art, after any
				// challenge override.
				rankIcon.sprite = useRunDetailsIcons ? defaultEmblem : defaultStartEmblem;
				rankFrame.sprite = useRunDetailsIcons ? defaultFrame : defaultStartFrame;

				rankLabel.color = visualEntry.rankLabelColor;

				rankIconRt.anchoredPosition = new Vector2(rankIconRt.anchoredPosition.x, visualEntry.isUnrankedOrLegendary ? rankedEmblemDefaultOffset : rankedEmblemNonUnrankedNonLegendaryOffset);

				// Any challenge, the hard-coded guid included, supplies the rank name. Only the
				// other challenges also take the challenge label color.
				if (optionalChallengeRunData != null)
				{
					if (optionalChallengeRunData.Guid != "K7Lj5nIH")
					{
						rankLabel.color = difficultyTierVisualData.GetChallengeRankLabelColor();
					}

					rankLocEvent.StringReference = new LocalizedString(
						optionalChallengeRunData.GetLocTableName(),
						optionalChallengeRunData.NameKey
					);
				}
				else
				{
					rankLocEvent.StringReference = new LocalizedString(
						difficultyTierData.GetLocTableName(),
						difficultyTierData.NameKey
					);
				}
			}
		}

		public void SetDailyChallenge()
		{
			gameObject.SetActive(true);
			rankIcon.sprite = dailyChallengeEmblem;
			rankFrame.sprite = dailyChallengeFrame;
			rankLabel.color = dailyChallengeLabelColor;
			rankIconRt.anchoredPosition = new Vector2(rankIconRt.anchoredPosition.x, rankedEmblemDefaultOffset);
			rankLocEvent.StringReference = dailyChallengeLocString;
		}
	}
}
