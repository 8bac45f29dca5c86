/*
 * Previews the player's incoming hp change in combat. It shows a main damage or healing number
 * that pops in size when it changes, a separate ability number that pulses and blinks while
 * nonzero, and a skull that animates when death is predicted. Set takes the latest values and
 * restarts coroutines only when something changes, and Update drives the ability pulse. Clear and
 * OnDestroy stop the coroutines and reset the main label.
 */
using System;
using System.Collections;

using TMPro;

using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class OverheadPlayerDamageDisplay : OverheadComponent
    {
        [Range(0f, 100f)]
        [SerializeField]
        private float height = 40f;
        [SerializeField]
        [Range(0f, 5f)]
        private float abilityBlinkDeltaMultiplier = 0.5f;
        [Range(0, 1f)]
        [SerializeField]
        private float abilityAlphaMultiplier = 0.5f;
        [SerializeField]
        private Color damageColor = Color.red;
        [SerializeField]
        private Color abilityDamageColor = Color.red;
        [SerializeField]
        private Color healingColor = Color.green;

        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private TextMeshProUGUI damagePreviewLabel;
        [SerializeField]
        private LocalizeStringEvent damagePreviewLabelLocEvent;
        [SerializeField]
        private TextMeshProUGUI abilityDamagePreviewLabel;
        [SerializeField]
        private LocalizeStringEvent abilityDamagePreviewLabelLocEvent;
        [SerializeField]
        [Range(0f, 1f)]
        private float animTime = 1f;
        [SerializeField]
        private AnimationCurve fontSizeAnimCurve = new AnimationCurve();
        [SerializeField]
        private GameObject deathIcon;
        [SerializeField]
        private AnimationCurve deathIconAnimCurve = new AnimationCurve();
        [SerializeField]
        private AnimationCurve abilityDamageSizeAnimCurve = new AnimationCurve();
        [SerializeField]
        [Range(0f, 1f)]
        private float abilityDamageAnimTime = 1f;

        private Coroutine damageLabelCoroutine;
        private Coroutine deathIconCoroutine;

        private int lastDamageVal;
        private int lastAbilityDamageVal;
        private bool isDead;
        private bool abilityDamageIsVisible;
        /// <summary>
        /// Seconds since the ability value last changed, used to loop the size curve.
        /// </summary>
        private float abilityAnimationTimer;

        public override float ComponentHeight
        {
            get
            {
                return this.height;
            }
        }

        private void OnDestroy()
        {
            // Stops any running coroutines and resets the label state when the object is
            // destroyed.
            this.Clear();
        }

        private void Update()
        {
            if (this.abilityDamageIsVisible)
            {
                this.abilityAnimationTimer += Time.deltaTime;
                // The alpha is one minus the scaled glow value, so a smaller
                // abilityAlphaMultiplier gives a shallower blink.
                float alpha = GlowHelper.GetAlpha(0f, 1f, this.abilityBlinkDeltaMultiplier) * this.abilityAlphaMultiplier;
                this.abilityDamagePreviewLabel.color = this.abilityDamagePreviewLabel.color.SetAlpha(1 - alpha);
                // The modulo loops the curve. With abilityDamageAnimTime 1 and a timer of 2.3, the
                // curve is read at 0.3.
                this.abilityDamagePreviewLabel.fontSize = this.abilityDamageSizeAnimCurve.Evaluate((this.abilityAnimationTimer % this.abilityDamageAnimTime) / this.abilityDamageAnimTime);
            }
        }

        public override void Clear()
        {
            this.KillDamageCoroutine();
            this.KillDeathIconCoroutine();
            this.abilityDamageIsVisible = false;
            this.abilityAnimationTimer = 0f;
        }

        public void Set(bool inCombat, int incomingHpDamage, int incomingAbilityHpDamage, bool setIsDead)
        {
            // Outside combat the preview is made transparent rather than disabled, so its state
            // keeps updating.
            this.canvasGroup.alpha = inCombat ? 1f : 0f;

            if (this.isDead != setIsDead)
            {
                this.isDead = setIsDead;
                this.deathIcon.SetActive(this.isDead);
                // Unity starts coroutines only on active objects, so an inactive display shows the
                // icon without animating it. Turning alive again just hides the icon.
                if (this.isDead && gameObject.activeInHierarchy)
                {
                    KillDeathIconCoroutine();
                    this.deathIconCoroutine = StartCoroutine(AnimateDeathIcon(this.deathIcon.transform));
                }
            }

            // A repeated value neither restarts the pop nor rewrites the text.
            if (this.lastDamageVal != incomingHpDamage)
            {
                if (gameObject.activeInHierarchy)
                {
                    KillDamageCoroutine();
                    this.damageLabelCoroutine = StartCoroutine(this.AnimateLabel(this.damagePreviewLabel));
                }

                this.lastDamageVal = incomingHpDamage;

                // Positive values are healing: +5 sets hasPlus and healingColor, while -7 gives
                // amount 7 with hasPlus false and damageColor.
                LocalizationHelper.SetBoolVariable(this.damagePreviewLabelLocEvent, "hasPlus", incomingHpDamage > 0);

                LocalizationHelper.SetIntVariable(this.damagePreviewLabelLocEvent, "amount", Mathf.Abs(incomingHpDamage));

                this.damagePreviewLabel.color = incomingHpDamage > 0 ? this.healingColor : this.damageColor;
            }

            // Any nonzero ability value shows the label on every call, but its text and color
            // change only when the value does.
            this.abilityDamageIsVisible = incomingAbilityHpDamage != 0;
            this.abilityDamagePreviewLabel.gameObject.SetActive(this.abilityDamageIsVisible);

            if (this.abilityDamageIsVisible && this.lastAbilityDamageVal != incomingAbilityHpDamage)
            {
                // Resetting the timer restarts the size pulse from the start of the curve for the
                // new value.
                this.abilityAnimationTimer = 0f;
                this.lastAbilityDamageVal = incomingAbilityHpDamage;

                LocalizationHelper.SetBoolVariable(this.abilityDamagePreviewLabelLocEvent, "hasPlus", incomingAbilityHpDamage > 0);

                LocalizationHelper.SetIntVariable(this.abilityDamagePreviewLabelLocEvent, "amount", Mathf.Abs(incomingAbilityHpDamage));

                this.abilityDamagePreviewLabel.color = incomingAbilityHpDamage > 0 ? this.healingColor : this.abilityDamageColor;
            }
        }

        private void KillDamageCoroutine()
        {
            if (this.damageLabelCoroutine != null)
            {
                StopCoroutine(this.damageLabelCoroutine);
            }

            // Besides stopping the coroutine, resets the label to the curve's start size and a
            // zero amount. Setting lastDamageVal back to 0 makes the next nonzero Set count as a
            // change and animate.
            this.damageLabelCoroutine = null;
            this.damagePreviewLabel.fontSize = this.fontSizeAnimCurve.Evaluate(0f);
            this.lastDamageVal = 0;
            LocalizationHelper.SetBoolVariable(this.damagePreviewLabelLocEvent, "hasPlus", false);
            LocalizationHelper.SetIntVariable(this.damagePreviewLabelLocEvent, "amount", 0);
            this.damagePreviewLabel.color = this.damageColor;
        }

        private void KillDeathIconCoroutine()
        {
            if (this.deathIconCoroutine != null)
            {
                StopCoroutine(this.deathIconCoroutine);
            }

            this.deathIconCoroutine = null;
            // Restores full scale in case the animation was stopped partway through.
            this.deathIcon.transform.localScale = Vector3.one;
        }

        private IEnumerator AnimateLabel(TextMeshProUGUI label)
        {
            // Evaluates the curve with the t value the helper passes to the callback during
            // animTime seconds.
            yield return CoroutineHelper.WaitForSeconds(this.animTime, (float t) =>
            {
                label.fontSize = this.fontSizeAnimCurve.Evaluate(t);
            });
        }

        private IEnumerator AnimateDeathIcon(Transform skullTransform)
        {
            yield return CoroutineHelper.WaitForSeconds(this.animTime, (float t) =>
            {
                float scale = this.deathIconAnimCurve.Evaluate(t);
                skullTransform.localScale = new Vector3(scale, scale, 1f);
            });
        }
    }
}
