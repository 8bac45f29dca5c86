/*
 * Two stacked fill images show a ratio of a value to a maximum. The main fill eases toward the
 * newest, possibly predicted, value, and the back fill trails the current value to show a drop.
 * Each image has its own start, goal and timer. Update advances any timer still below lerpTime,
 * interpolates the fill, and lands exactly on the goal once the time runs out. The Set methods
 * turn raw integers into a ratio with minFill as its floor.
 */
using LansaLix.ReplaySystem;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix {

public sealed class ComparisonFilledImageDisplayUI : MonoBehaviour
{
    [SerializeField]
    private Image backFillImage;

    [SerializeField]
    private Image mainFillImage;

    [SerializeField]
    private float lerpTime = 0.5f;

    private bool hasInitialSet;

    private float backGoal = 1;
    private float backInitial = 1;
    private float backLerpTimer;

    private float mainGoal = 1;
    private float mainInitial = 1;
    private float mainLerpTimer;

    /// <summary>
    /// Runs only once; later calls return early, so they cannot reset the fills mid-display.
    /// </summary>
    public void Initialize()
    {
        if ( hasInitialSet )
            return;

        mainFillImage.fillAmount = 1;
        backFillImage.fillAmount = 0;

        hasInitialSet = true;
    }

    public void SetNonPredictedValues( int maxValue, int currentValue, float minFill = 0 )
    {
        SetMainValues( maxValue, currentValue, minFill );

        // The divisor is at least 1; for example, max 120, current 30 and minFill 0.3 give
        // max(0.25, 0.3) = 0.3.
        float goalFloat = Mathf.Max( currentValue / Mathf.Max( maxValue, 1f ), minFill );

        if ( !Mathf.Approximately( goalFloat, backGoal ) )
        {
            // A rise snaps the back fill at once, and a timer of float.MaxValue makes Update leave
            // it alone; a fall lerps from the fill now shown.
            if ( goalFloat > backFillImage.fillAmount )
            {
                backFillImage.fillAmount = goalFloat;
                backInitial = goalFloat;
                backGoal = goalFloat;
                backLerpTimer = float.MaxValue;
            }
            else
            {
                backInitial = backFillImage.fillAmount;
                backGoal = goalFloat;
                backLerpTimer = 0;
            }
        }
    }

    /// <summary>
    /// The main fill tracks predictedValue while the back fill follows currentValue, so the gap
    /// between them shows the predicted change.
    /// </summary>
    public void SetPredictedValues( int maxValue, int predictedValue, int currentValue, float minFill = 0 )
    {
        SetMainValues( maxValue, predictedValue, minFill );

        float goalFloat = Mathf.Max( currentValue / Mathf.Max( (float)maxValue, 1 ), minFill );

        if ( !Mathf.Approximately( goalFloat, backGoal ) )
        {
            if ( goalFloat > backFillImage.fillAmount )
            {
                backFillImage.fillAmount = goalFloat;
                backInitial = goalFloat;
                backGoal = goalFloat;
                backLerpTimer = float.MaxValue;
            }
            else
            {
                backInitial = backFillImage.fillAmount;
                backGoal = goalFloat;
                backLerpTimer = 0;
            }
        }
    }

    private void SetMainValues( int maxValue, int predictedValue, float minFill )
    {
        float goalFloat = Mathf.Max( predictedValue / (float)Mathf.Max( maxValue, 1 ), minFill );

        // The animation restarts only when the goal changes, so repeated identical calls do not
        // keep resetting it.
        if ( !Mathf.Approximately( goalFloat, mainGoal ) )
        {
            mainInitial = mainFillImage.fillAmount;
            mainGoal = goalFloat;
            mainLerpTimer = 0;
        }
    }

    private void Update()
    {
        if ( mainLerpTimer < lerpTime )
        {
            mainLerpTimer += UnityTime.Time.deltaTime;
            float currentValue = Mathf.Lerp( mainInitial, mainGoal, mainLerpTimer / lerpTime );
            mainFillImage.fillAmount = mainLerpTimer < lerpTime ? currentValue : mainGoal;
        }

        if ( backLerpTimer < lerpTime )
        {
            backLerpTimer += UnityTime.Time.deltaTime;
            backFillImage.fillAmount = backLerpTimer < lerpTime ? Mathf.Lerp( backInitial, backGoal, backLerpTimer / lerpTime ) : backGoal;
        }
    }
}

}
