using System;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix
{
	public sealed class ArtemisTextButton : GameUIButton
	{
		[Header("Artemis Text Button Properties")]
		[SerializeField] private TMP_FontAsset defaultFont;
		[SerializeField] private TMP_FontAsset activeFont;
		[SerializeField] private TMP_FontAsset disabledFont;

		[SerializeField] private Color defaultColor = Color.white;
		[SerializeField] private Color hoveredColor = Color.white;
		[SerializeField] private Color activeColor = Color.white;
		[SerializeField] private Color disabledColor = Color.white;
		[SerializeField] private Color pressedColor = Color.white;

		[SerializeField] private Sprite defaultSprite;
		[SerializeField] private SpriteState defaultSpriteState;
		[SerializeField] private Sprite activeSprite;
		[SerializeField] private SpriteState activeSpriteState;

		[SerializeField, Range(0, 1)] private float pressedScale;

		// Caches.
		private bool hasCachedOriginalVisuals = false;
		private Sprite originalDefaultSprite;
		private SpriteState originalDefaultSpriteState;
		private Sprite originalActiveSprite;
		private SpriteState originalActiveSpriteState;

		private Color originalDefaultColor = Color.white;
		private Color originalHoveredColor = Color.white;
		private Color originalActiveColor = Color.white;
		private Color originalDisabledColor = Color.white;
		private Color originalPressedColor = Color.white;

		// This is somewhat redundant with base SetState, but we need to resolve colors in
		// advance of the state transition for springs, which have their own start positions.
		public override void SetState(StateType setState, bool forceRefresh = false)
		{
			base.SetState(setState, forceRefresh);

			this.Button.interactable = setState != StateType.Disabled;
			// Activated uses the active sprite set; every other state uses the default set.
			this.Button.image.sprite = setState == StateType.Activated ? activeSprite : defaultSprite;
			this.Button.spriteState = setState == StateType.Activated ? activeSpriteState : defaultSpriteState;

			// Highlight decides the label colour only for states that are neither disabled nor
			// activated.
			bool isHighlighted = this.IsCurrentlyHighlighted();
			LocalizeStringEvent labelLocalizeText;
			if (this.TryGetLabel(out TextMeshProUGUI label, out labelLocalizeText))
			{
				label.color = setState switch
				{
					StateType.Disabled => disabledColor,
					StateType.Activated => activeColor,
					_ => isHighlighted ? hoveredColor : defaultColor,
				};

				TMP_FontAsset labelLanguageFont = setState switch
				{
					StateType.Disabled => this.disabledFont,
					StateType.Activated => this.activeFont,
					_ => this.defaultFont,
				};
				// labelLocalizeText comes from the same TryGetLabel call as label and is used
				// without its own null check.
				labelLocalizeText.SetLocalizedFont(labelLanguageFont);
			}
		}

		// This is somewhat redundant with base SetState, but we need to resolve colors in
		// advance of the state transition for springs, which have their own start positions.
		public override void OnPostDoStateTransition(GameUIDriverSelectable.SelectionStatePublic state, bool instant)
		{
			bool isPressed = state == GameUIDriverSelectable.SelectionStatePublic.Pressed;
			float scale = isPressed ? pressedScale : 1f;
			// Only X and Y are scaled; Z stays 1.
			this.transform.localScale = new Vector3(scale, scale, 1f);

			LocalizeStringEvent labelLocalizeText;
			if (this.TryGetLabel(out TextMeshProUGUI label, out labelLocalizeText))
			{
				bool isHighlighted = this.IsCurrentlyHighlighted();
				// The order of precedence is pressed, then hovered, then disabled, then default.
				// Activated is not checked here, so an activated label takes the hovered or
				// default colour after a transition.
				label.color = isPressed
					? this.pressedColor
					: isHighlighted ? this.hoveredColor :
					  this.State == StateType.Disabled ? this.disabledColor : this.defaultColor;
			}
		}

		/// <summary>
		/// Captures once, before the first override or reset, so later overrides never replace the
		/// authored values.
		/// </summary>
		private void CacheOriginalVisuals()
		{
			if (hasCachedOriginalVisuals)
			{
				return;
			}

			hasCachedOriginalVisuals = true;
			originalDefaultColor = this.defaultColor;
			originalHoveredColor = this.hoveredColor;
			originalActiveColor = this.activeColor;
			originalDisabledColor = this.disabledColor;
			originalPressedColor = this.pressedColor;
			originalDefaultSprite = this.defaultSprite;
			originalDefaultSpriteState = this.defaultSpriteState;
			originalActiveSprite = this.activeSprite;
			originalActiveSpriteState = this.activeSpriteState;
		}

		/// <summary>
		/// Resets the button visuals back to their original authored values captured on first override/reset.
		/// </summary>
		public void ResetVisuals()
		{
			// Caching here too means a reset before any override simply reapplies the authored
			// values.
			CacheOriginalVisuals();

			this.defaultColor = originalDefaultColor;
			this.hoveredColor = this.originalHoveredColor;
			this.activeColor = this.originalActiveColor;
			this.disabledColor = this.originalDisabledColor;
			this.pressedColor = this.originalPressedColor;

			this.defaultSprite = originalDefaultSprite;
			this.defaultSpriteState = originalDefaultSpriteState;
			this.activeSprite = originalActiveSprite;
			this.activeSpriteState = originalActiveSpriteState;

			// We don't know what state mutation had previously been done from the override call, but we can assume it's the current state.
			SetState(State, true);
		}

		/// <summary>
		/// Overrides the button visuals, then applies the new settings.
		/// You must pass every argument in.
		/// Sprites may be null, but states are expected.
		/// </summary>
		public void OverrideVisuals(Color newDefaultColor, Color newHoveredColor, Color newActiveColor, Color newDisabledColor, Color newPressedColor,
			Sprite newDefaultSprite, SpriteState newDefaultSpriteState,
			Sprite newActiveSprite, SpriteState newActiveSpriteState)
		{
			// Grab original visuals the first time this button's visuals are overridden so we can reset back to them later.
			CacheOriginalVisuals();

			this.defaultColor = newDefaultColor;
			this.hoveredColor = newHoveredColor;
			this.activeColor = newActiveColor;
			this.disabledColor = newDisabledColor;
			this.pressedColor = newPressedColor;

			this.defaultSprite = newDefaultSprite;
			this.defaultSpriteState = newDefaultSpriteState;
			this.activeSprite = newActiveSprite;
			this.activeSpriteState = newActiveSpriteState;

			// We don't know what state mutation had previously been done from the override call, but we can assume it's the current state.
			SetState(State, true);
		}
	}
}
