using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class FilledStatIconDisplay : MonoBehaviour
{
    [SerializeField]
    private Image fillImage;
    [SerializeField]
    private TextMeshProUGUI text;
    [SerializeField]
    private bool shouldAnimateFill;
    private float fillGoal = 1f;

    private void Awake()
    {
        fillImage.fillAmount = 1f;
        if (text != null)
        {
            text.SetText(string.Empty);
        }
    }
    /// <summary>
    /// Moves at most 0.1 fill per frame, so a full 0-to-1 change takes ten frames at any frame
    /// rate.
    /// </summary>
    private void Update()
    {
        if (Mathf.Approximately(fillImage.fillAmount, fillGoal))
        {
            return;
        }
        fillImage.fillAmount = Mathf.MoveTowards(fillImage.fillAmount, fillGoal, 0.1f);
    }
    public void EndTween()
    {
        fillImage.fillAmount = fillGoal;
    }
    public void Set(int value, int maxValue)
    {
        // Example: 3 of 4 gives 0.75. A maxValue of 0 gives infinity for positive values and NaN
        // for zero.
        fillGoal = value / (float)maxValue;
        if (!shouldAnimateFill)
        {
            fillImage.fillAmount = value / (float)maxValue;
        }
        if (text != null)
        {
            text.SetText(value.ToString());
        }
    }
}
