/*
 * Shows one segment of the season XP track. A fill bar shows progress toward a reward level. The
 * diamond sprite and label color switch once that level is reached.
 */
namespace LansaLix
{
  using TMPro;
  using UnityEngine;
  using UnityEngine.Localization.Components;
  using UnityEngine.UI;

  public sealed class SeasonXpSegmentUI : MonoBehaviour
  {
    [SerializeField] private Image xpBar;
    [SerializeField] private Image xpDiamond;
    [SerializeField] private Sprite unfilledDiamondSprite;
    [SerializeField] private Sprite filledDiamondSprite;
    [SerializeField] private TextMeshProUGUI levelLabel;
    [SerializeField] private LocalizeStringEvent levelLocEvent;
    [SerializeField] private Color unfilledLabelColor = Color.white;
    [SerializeField] private Color filledLabelColor = Color.white;

    public void Set(int rewardLevel, int currentXpProgress, int neededXpProgress)
    {
      // The level counts as reached once current XP is at least the XP needed.
      var rewardLevelReached = currentXpProgress >= neededXpProgress;
      // The cast makes this a float division, so 30/120 gives 0.25 rather than 0. An overshoot
      // such as 150/120 = 1.25 is clamped to 1.
      this.xpBar.fillAmount = Mathf.Clamp01((float)currentXpProgress / neededXpProgress);
      this.xpDiamond.sprite = rewardLevelReached ? this.filledDiamondSprite : this.unfilledDiamondSprite;
      LocalizationHelper.SetIntVariable(this.levelLocEvent, "count", rewardLevel);
      this.levelLabel.color = rewardLevelReached ? this.filledLabelColor : this.unfilledLabelColor;
    }
  }
}
