using UnityEngine;
using System;
using LansaLix.ReplaySystem;
using LansaLix;

// This is a very simple timer based interpolater that handles a single tween at a time.   
// This is repetitive boiler plate code repeated throughout the codebase for simple value tweens.
// Previous common method implementation: 
//  -Has a var for all: begin value, end value, duration, elapsedSecs
//  -Has an onUpdate method with a lambda: a = elapsedSecs/durationSecs ; value = Mathf.Lerp(begValue, endValue, a) ; set value 
// This reduces that redundant stuff into a single object you call.
//  -Ex1: iShockDamageTween.Start(initialHealth, remainingHealth, combatEntityView.HealthDuration, value => BarSetValueNormalized(value / maxHp), onComplete);
//  -Ex2 creating your own: tween = new SimpleTween(); tween.Start(...);

public sealed class SimpleTween
{
    public void Start(float setBegValue, float setEndValue, float setDurationSecs, Action<float> setOnUpdate, Action setOnComplete)
    {
        // The asserts only log; Start still runs when either check fails.
        Log.Assert(LogGroups.Engine, setDurationSecs > 0);
        // Starting while active replaces the callbacks, so the old tween's onComplete is never
        // called unless Stop(true) ran first.
        Log.Assert(LogGroups.Engine, active == false);

        begValue = setBegValue;
        endValue = setEndValue;
        durationSecs = Mathf.Max(Mathf.Epsilon, setDurationSecs); //set to min epsilon so we can always divide
        onUpdate = setOnUpdate;
        onComplete = setOnComplete;
        active = true;
        curDuration = 0;


        onUpdate?.Invoke(begValue); //call once beginning of start

        //handle case if playing for "tween steps" with 0 duration
        if (setDurationSecs <= 0)
        {
            // This is the only place where a duration that is zero or less reaches onComplete,
            // because Update stops at once when inactive.
            Stop(true); //call onComplete()
        }
    }

    /// <summary>
    /// onComplete runs while active is still true; active is cleared only after it returns.
    /// </summary>
    public void Stop(bool complete = false)
    {
        if (complete)
        {
            onComplete?.Invoke();
        }
        active = false;
    }

    public void Update() //call this in your monobehavior Update()
    {
        Update(LansaLix.ReplaySystem.UnityTime.Time.deltaTime);
    }

    /// <summary>
    /// Does nothing while inactive. A negative delta moves the tween backwards.
    /// </summary>
    public void Update(float deltaSecs)
    {
        if (active)
        {
            //calc ratio
            curDuration += deltaSecs;
            // Example: 0.5s elapsed over 2s gives 0.25. An overshoot to 2.1s clamps to 1, so the
            // last value is exactly endValue.
            float ratio = curDuration / durationSecs;
            ratio = Mathf.Clamp(ratio, 0, 1);

            //check if last update call
            bool lastFrame = ratio == 1;

            //interp set value (note: if not active (because done) then this will not be called with an interped value) (important so we don't get a double onComplete() call)
            float value = Mathf.Lerp(begValue, endValue, ratio);
            onUpdate?.Invoke(value);

            //stop if we're done
            if (lastFrame)
            {
                Stop(true); //as onComplete() 
            }
        }
    }

    private float begValue;
    private float endValue;
    private float durationSecs;
    private Action<float> onUpdate;
    private Action onComplete;
    private bool active;

    /// <summary>
    /// Elapsed seconds. Start resets it to 0.
    /// </summary>
    private float curDuration;
}
