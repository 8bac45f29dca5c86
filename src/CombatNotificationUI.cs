/*
 * Shows one floating combat popup for damage, heal, armor, currency, mana, status or raw text. It
 * sets a localized string and a colour, then runs a coroutine that animates scale, alpha and
 * offset from curves over a set duration. Each Set* call resets position and multipliers, picks a
 * colour and string, then calls FireNotification, which stops any running animation, so a new call
 * replaces the current popup. Motion is written into WorldTransform and TextLocalTransform rather
 * than this object's Transform; only the text colour is applied directly. Status and raw popups
 * can wait until a given time before showing.
 */
using System.Collections;
using System.Text;
using LansaLix.Ares;
using LansaLix.ReplaySystem;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using Random = UnityEngine.Random;

namespace LansaLix
{
    public sealed class CombatNotificationUI : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI text;
        [SerializeField] private LocalizeStringEvent textLocEvent;

        [Header("Timing"), Range(0, 2), SerializeField]
        private float hpAnimTime = 0.4f;
        [Range(0, 2), SerializeField] private float statusAnimTime = 0.8f;
        /// <summary>
        /// Only exposed through MinTimeBetweenFloatingNotifs; nothing in this class reads it for
        /// its own timing.
        /// </summary>
        [SerializeField, Range(0, 2)] private float minTimeBetweenFloatingNotifs = 0.95f;

        [Header("Colors")]
        [SerializeField] private Color damagePlayerColor = Color.red;
        [SerializeField] private Color criticalDamagePlayerColor = Color.magenta;
        [SerializeField] private Color dodgedPlayerColor = Color.blue;
        [SerializeField] private Color damageEnemyColor = Color.red;
        [SerializeField] private Color criticalDamageEnemyColor = Color.magenta;
        [SerializeField] private Color dodgedEnemyColor = Color.magenta;
        [SerializeField] private Color healColor = Color.green;
        [SerializeField] private Color armorColor = Color.blue;
        [SerializeField] private Color goldColor = Color.yellow;
        [SerializeField] private Color runCurrencyColor = Color.cyan;
        [SerializeField] private Color trinketCurrencyColor = Color.green;
        [SerializeField] private Color statusColor = Color.cyan;
        [SerializeField] private Color errorColor = Color.cyan;
        [SerializeField] private Color mpColor = Color.white;

        [Header("Keys")]
        [SerializeField] private LocalizedString defaultFormatLocString;
        [SerializeField] private LocalizedString criticalDamageFormatLocString;
        [SerializeField] private LocalizedString dodgedDamageFormatLocString;
        [SerializeField] private LocalizedString statusEffectFormatLocString;
        [SerializeField] private LocalizedString rawTextFormatLocString;

        [Header("Multipliers")]
        [SerializeField, Range(0, 5)] private float criticalDamageTimeMultiplier = 1.5f;
        [SerializeField, Range(0, 5)] private float criticalDamageScalingMultiplier = 1.5f;
        [SerializeField, Range(0, 5)] private float dodgedDamageTimeMultiplier = 1.5f;
        [SerializeField, Range(0, 5)] private float dodgedDamageScalingMultiplier = 1.5f;

        [Header("Curves - Impact")]
        [SerializeField] private AnimationCurve impactFloatCurve = new();
        [SerializeField] private AnimationCurve impactScalingCurve = new();
        [SerializeField] private AnimationCurve impactAlphaCurve = new();

        [Header("Curves - Floating")]
        [SerializeField] private AnimationCurve floatingFloatCurve = new();
        [SerializeField] private AnimationCurve floatingScalingCurve = new();
        [SerializeField] private AnimationCurve floatingAlphaCurve = new();

        /// <summary>
        /// Impact popups move from this radius to notifRadiusGoal along a random upward direction;
        /// floating popups ignore both radii.
        /// </summary>
        [SerializeField] [Range(0, 5)] private float notifRadiusStart;
        [SerializeField] [Range(0, 5)] private float notifRadiusGoal;

        private readonly StringBuilder sb = new();
        /// <summary>
        /// When false, popups still animate but their alpha is forced to 0.
        /// </summary>
        private bool isDebugVisible = true;
        private float timingMultiplier = 1f;
        private float scalingMultiplier = 1f;
        /// <summary>
        /// Duration in seconds of the running animation, used as the divisor for its progress each
        /// frame.
        /// </summary>
        private float lastAnimTime;
        /// <summary>
        /// The popup waits until game time reaches this. The default of -1 lets it pass at once.
        /// </summary>
        private float nextValidRunTime = 0f;
        private Color goalColor = Color.white;
        private Coroutine coroutine;

        public TrsTransform WorldTransform { get; } = new();
        public TrsTransform TextLocalTransform { get; } = new();

        public float MinTimeBetweenFloatingNotifs => minTimeBetweenFloatingNotifs;

        private void Awake()
        {
            text.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            KillCoroutine();
        }

        private void KillCoroutine()
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
                coroutine = null;
            }
        }

        private enum CurveType
        {
            None = 0, Impact = 1, Floating = 2
        }

        public void ToggleDebugVisibility(bool setIsDebugVisible)
        {
            isDebugVisible = setIsDebugVisible;
        }

        /// <summary>
        /// CurveType.Impact and any unknown value both yield the impact curves; an unknown value
        /// also logs an error.
        /// </summary>
        private void GetCurves(CurveType animationType, out AnimationCurve floatCurve, out AnimationCurve scalingCurve,
            out AnimationCurve alphaCurve)
        {
            switch (animationType)
            {
                case CurveType.Floating:
                    floatCurve = floatingFloatCurve;
                    scalingCurve = floatingScalingCurve;
                    alphaCurve = floatingAlphaCurve;
                    return;
                case CurveType.Impact:
                    break;
                default:
                    Log.Error(LogGroups.UI, $"Unknown animation type {animationType}, falling back to {CurveType.Impact}",
                        options: LogOptions.None);
                    break;
            }

            floatCurve = impactFloatCurve;
            scalingCurve = impactScalingCurve;
            alphaCurve = impactAlphaCurve;
        }

        private void FireNotification(float animTime, CurveType animType)
        {
            // Unity cannot start a coroutine on an inactive GameObject, so the object is activated
            // first. Stopping the old coroutine leaves only one animation writing the shared
            // state.
            gameObject.SetActive(true);
            KillCoroutine();
            lastAnimTime = animTime;
            coroutine = StartCoroutine(NotificationCoroutine(animType));
        }

        private IEnumerator NotificationCoroutine(CurveType animType)
        {
            // Impact picks a random angle in [0, π], so the offset direction is in the upper half
            // circle; for example, π/2 gives (0, 1). Floating uses a zero vector, so only the
            // float curve moves it.
            var popupAngle = animType == CurveType.Impact ? (Random.value * Mathf.PI) : (Mathf.PI * 0.5f);
            var normalized = animType == CurveType.Impact ? new Vector2(Mathf.Cos(popupAngle), Mathf.Sin(popupAngle)) : Vector2.zero;

            var start = normalized * notifRadiusStart;
            var goal = normalized * notifRadiusGoal;

            // Sets the start pose and colour before any delay, while the text is still hidden.
            EvaluateAtTime(0, start, goal, animType);

            yield return new WaitUntil(() => nextValidRunTime <= UnityTime.Time.time);

            text.gameObject.SetActive(true);
            gameObject.SetActive(true);

            var currentTime = 0f;

            while (currentTime < 1f)
            {
                yield return null;
                // Progress is elapsed time over lastAnimTime, clamped to 1. Example: 0.4 s with
                // 0.1 s frames advances 0.25 per frame and ends after four frames. A zero duration
                // with a positive deltaTime gives an infinite step, which the clamp turns into
                // completion after one frame.
                currentTime = Mathf.Clamp01(currentTime + UnityTime.Time.deltaTime / lastAnimTime);
                EvaluateAtTime(currentTime, start, goal, animType);
            }

            EvaluateAtTime(1, start, goal, animType);

            gameObject.SetActive(false);
            text.gameObject.SetActive(false);
        }

        /// <summary>
        /// Uniform scale comes from the scaling curve times scalingMultiplier, and alpha from the
        /// clamped alpha curve. The vertical offset adds the float curve to the lerped radius y and
        /// is written into WorldTransform's y; the lerped radius x goes into TextLocalTransform's
        /// x.
        /// </summary>
        private void EvaluateAtTime(float time, Vector2 start, Vector2 end, CurveType animType)
        {
            GetCurves(animType, out var floatCurve, out var scalingCurve, out var alphaCurve);

            time = Mathf.Clamp01(time); // just in case we use our time vars rather than editor curves

            var scaling = scalingCurve.Evaluate(time) * scalingMultiplier;
            var alpha = Mathf.Clamp01(alphaCurve.Evaluate(time));
            var yPos = floatCurve.Evaluate(time) + Mathf.Lerp(start.y, end.y, time);
            var xPos = Mathf.Lerp(start.x, end.x, time);

            WorldTransform.scale = new Vector3(scaling, scaling, scaling);

            var currentColor = goalColor;
            // Keeps goalColor's RGB and takes alpha only from the curve or the debug switch.
            currentColor.a = isDebugVisible ? alpha : 0;
            text.color = currentColor;

            WorldTransform.position.y = yPos;
            TextLocalTransform.position.x = xPos;
        }

        /// <summary>
        /// Resets both multipliers to 1 so a critical or dodged popup's settings do not carry into
        /// the next one. The default of -1 removes any start delay.
        /// </summary>
        private void ResetValues(Vector3 position, float setNextValidRunTime = -1)
        {
            WorldTransform.position = position;
            nextValidRunTime = setNextValidRunTime;
            timingMultiplier = 1f;
            scalingMultiplier = 1f;
        }

        /// <summary>
        /// The colour is first chosen by animation type. For player or enemy damage, critical and
        /// then dodged override the colour, string and multipliers, so dodged wins when both are
        /// set. Example: critical enemy damage with default values lasts 0.4 * 1.5 = 0.6 s at 1.5x
        /// scale.
        /// </summary>
        public void SetHp(Vector3 position, int hpDelta, bool isCritical, bool wasDodged, HpAnimationType hpAnimationType)
        {
            ResetValues(position);

            goalColor = hpAnimationType switch
            {
                HpAnimationType.DamagePlayer => damagePlayerColor,
                HpAnimationType.DamageEnemy => damageEnemyColor,
                HpAnimationType.Heal => healColor,
                HpAnimationType.AddArmor => armorColor,
                HpAnimationType.RemoveArmor => armorColor,
                _ => Color.white,
            };

            var locStr = defaultFormatLocString;
            if (isCritical && (hpAnimationType == HpAnimationType.DamageEnemy ||
                               hpAnimationType == HpAnimationType.DamagePlayer))
            {
                goalColor = hpAnimationType == HpAnimationType.DamageEnemy
                    ? criticalDamageEnemyColor
                    : criticalDamagePlayerColor;
                locStr = criticalDamageFormatLocString;
                timingMultiplier = criticalDamageTimeMultiplier;
                scalingMultiplier = criticalDamageScalingMultiplier;
            }

            if (wasDodged && (hpAnimationType == HpAnimationType.DamageEnemy ||
                              hpAnimationType == HpAnimationType.DamagePlayer))
            {
                goalColor = hpAnimationType == HpAnimationType.DamageEnemy
                    ? dodgedEnemyColor
                    : dodgedPlayerColor;
                locStr = dodgedDamageFormatLocString;
                timingMultiplier = dodgedDamageTimeMultiplier;
                scalingMultiplier = dodgedDamageScalingMultiplier;
            }

            textLocEvent.StringReference = locStr;
            LocalizationHelper.SetIntVariable(textLocEvent, "count", hpDelta);

            // IsImpact decides between impact and floating curves, so heal and armor popups can
            // animate differently from damage.
            FireNotification(hpAnimTime * timingMultiplier, hpAnimationType.IsImpact() ? CurveType.Impact : CurveType.Floating);
        }

        /// <summary>
        /// Non-positive amounts show nothing. The amount is cast to int for the count variable.
        /// </summary>
        public void SetCurrency(Vector3 position, CurrencyType currencyType, long amount)
        {
            if (amount <= 0)
            {
                return;
            }

            ResetValues(position);

            goalColor = currencyType switch
            {
                CurrencyType.Gold => goldColor,
                CurrencyType.Run => runCurrencyColor,
                CurrencyType.Trinket => trinketCurrencyColor,
                _ => Color.white,
            };

            textLocEvent.StringReference = defaultFormatLocString;
            LocalizationHelper.SetIntVariable(textLocEvent, "count", (int)amount);

            // timingMultiplier was just reset to 1, so the duration is exactly hpAnimTime.
            FireNotification(hpAnimTime * timingMultiplier, CurveType.Impact);
        }

        /// <summary>
        /// Shows nothing unless the value is positive and the resource is mana.
        /// </summary>
        public void SetMp(Vector3 position, ResourceType resourceType, int mp)
        {
            if (mp <= 0)
            {
                return;
            }

            if (resourceType != ResourceType.ManaPoints)
            {
                return;
            }

            ResetValues(position);

            goalColor = mpColor;

            textLocEvent.StringReference = defaultFormatLocString;
            LocalizationHelper.SetIntVariable(textLocEvent, "count", mp);

            FireNotification(hpAnimTime * timingMultiplier, CurveType.Floating);
        }

        /// <summary>
        /// delta only gates the popup and is not displayed; the text shows statusName. It uses
        /// statusAnimTime with no multiplier and waits until setNextValidRunTime.
        /// </summary>
        public void SetStatus(Vector3 position, float setNextValidRunTime, string statusName, int delta)
        {
            if (delta <= 0)
            {
                return;
            }
            ResetValues(position, setNextValidRunTime);

            goalColor = statusColor;

            textLocEvent.StringReference = statusEffectFormatLocString;
            LocalizationHelper.SetStringVariable(textLocEvent, "statusName", statusName);

            FireNotification(statusAnimTime, CurveType.Floating);
        }

        /// <summary>
        /// Empty or null text shows nothing. useErrorColor only switches between errorColor and
        /// statusColor; the timing matches SetStatus.
        /// </summary>
        public void SetRaw(Vector3 position, float setNextValidRunTime, string rawText, bool useErrorColor)
        {
            if (string.IsNullOrEmpty(rawText))
            {
                return;
            }

            ResetValues(position, setNextValidRunTime);

            goalColor = useErrorColor ? errorColor : statusColor;

            textLocEvent.StringReference = rawTextFormatLocString;
            LocalizationHelper.SetStringVariable(textLocEvent, "text", rawText);

            FireNotification(statusAnimTime, CurveType.Floating);
        }
    }
}
