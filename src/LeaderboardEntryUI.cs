/*
 * Fills one row of a leaderboard with the rank, one or more player names, the score and the run
 * time, plus colors and a separating rule. Rank, score and time are passed as variables to
 * localized strings rather than formatted here. Initialize sets every colorable icon and text to
 * the default color, and Set then fills the row, recolors it and shows it.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix {
	public sealed class LeaderboardEntryUI : MonoBehaviour {
		[SerializeField]
		private LocalizeStringEvent rankLocEvent;

		[SerializeField]
		private TextMeshProUGUI playerNameLabel;

		[SerializeField]
		private Color defaultColor = Color.white;

		[SerializeField]
		private Color playerColor = Color.white;

		[SerializeField]
		private Color topRankColor = Color.white;

		[SerializeField]
		private Color topRankPlayerColor = Color.white;

		[SerializeField]
		private List<Image> colorableIcons = new();

		[SerializeField]
		private List<TextMeshProUGUI> colorableTexts = new();

		[SerializeField]
		private LocalizeStringEvent scoreLocEvent;

		[SerializeField]
		private LocalizeStringEvent timeLabel;
		
		[SerializeField]
		private Image horizontalRule;

		public void Initialize() {
			foreach (var image in colorableIcons) {
				image.color = defaultColor;
			}
			foreach (var text in colorableTexts) {
				text.color = defaultColor;
			}
		}

		public void Set(int rank, string[] playerNames, int score, long durationSeconds, bool isLastEntryInUI, bool isPlayerEntry) {
			using var _ = GenericPools.GetStringBuilder(out var sb);

			LocalizationHelper.SetIntVariable(rankLocEvent, "count", rank);

			// Names go one per line, and Trim drops the final line break, so two names become two
			// lines with no trailing break.
			for (var i = 0; i < playerNames.Count(); i++) {
				sb.AppendLine(playerNames[i]);
			}

			playerNameLabel.SetText(sb.ToString().Trim());

			LocalizationHelper.SetIntVariable(scoreLocEvent, "count", score);

			// Hours, Minutes and Seconds are TimeSpan components, not totals. For example, 90061
			// seconds is one day, one hour, one minute and one second, so the label gets 1, 1 and
			// 1.
			var timeDurationFromSeconds = System.TimeSpan.FromSeconds(durationSeconds);
			LocalizationHelper.SetIntVariable(timeLabel, "hours", timeDurationFromSeconds.Hours);
			LocalizationHelper.SetIntVariable(timeLabel, "minutes", timeDurationFromSeconds.Minutes);
			LocalizationHelper.SetIntVariable(timeLabel, "seconds", timeDurationFromSeconds.Seconds);

			var isTopRank = false;
			// The rule separates rows, so it is hidden under the last row in the list.
			var shouldDisableHorizontalRule = false | isLastEntryInUI;
			horizontalRule.gameObject.SetActive(!shouldDisableHorizontalRule);

			foreach (var image in colorableIcons) {
				// With isTopRank false, this picks playerColor for the player's own row and
				// defaultColor for every other row.
				image.color = isPlayerEntry ? isTopRank ? topRankPlayerColor : playerColor : isTopRank ? topRankColor : defaultColor;
			}

			foreach (var text in colorableTexts) {
				text.color = isPlayerEntry ? isTopRank ? topRankPlayerColor : playerColor : isTopRank ? topRankColor : defaultColor;
			}

			gameObject.SetActive(true);
		}
	}
}
