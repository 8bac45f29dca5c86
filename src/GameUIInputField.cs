/*
 * A selectable that wraps a TMP input field through a driver component looked up on first use. The
 * caret is hidden while the field is deselected by switching to a fully transparent custom caret
 * colour. On select, the original colour and custom-caret flag are restored. Caret visibility also
 * serves as IsConsumingInputs. The original caret settings are captured in Start only while
 * playing; until then, SetCaretVisible does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using LansaLix;
using TMPro;

namespace LansaLix
{
	public class GameUIInputField : GameUISelectable
	{
		public IGameUIDriverInputField InputFieldDriver
		{
			get
			{
				// The driver is resolved and cached on first access, so this property works even
				// before Start.
				SetDriver();
				return _inputField;
			}
		}

		public TMP_InputField InputField => InputFieldDriver.inputField;

		private bool _isInitialized;
		private bool _customCaretColor;
		private Color _caretColor;
		private Color _caretColorInvisible;
		private bool _caretVisible;

		protected IGameUIDriverInputField _inputField;

		protected override void Start()
		{
			base.Start();

			if (!Application.isPlaying)
			{
				return;
			}

			_customCaretColor = InputFieldDriver.inputField.customCaretColor;
			_caretColor = InputFieldDriver.inputField.caretColor;
			// Same colour with zero alpha. SetCaretVisible also forces customCaretColor on, so
			// this invisible colour is actually used.
			_caretColorInvisible = InputFieldDriver.inputField.caretColor.SetAlpha(0.0f);
			_isInitialized = true;
		}

		protected override Type GetDriverType()
		{
			return typeof(GameUIDriverInputField);
		}

		/// <summary>
		/// Unlike the base class, a Pressed state does not count as highlighted here.
		/// </summary>
		public override bool IsCurrentlyHighlighted()
		{
			return (InputFieldDriver.currentSelectionStatePublic == GameUIDriverSelectable.SelectionStatePublic.Highlighted);
		}

		public bool IsConsumingInputs()
		{
			// True from a select until the next deselect, once Start has captured the caret
			// settings.
			return _caretVisible;
		}

		public void Clear()
		{
			InputFieldDriver.inputField.text = string.Empty;
		}

		private void SetCaretVisible(bool visible)
		{
			if (!_isInitialized)
			{
				return;
			}

			if (visible)
			{
				InputFieldDriver.inputField.customCaretColor = _customCaretColor;
				InputFieldDriver.inputField.caretColor = _caretColor;
			}
			else
			{
				// customCaretColor must be true, or TMP ignores caretColor and draws its default
				// caret.
				InputFieldDriver.inputField.customCaretColor = true;
				InputFieldDriver.inputField.caretColor = _caretColorInvisible;
			}
			_caretVisible = visible;
		}

		private void SetDriver()
		{
			if (_inputField == null)
			{
				_inputField = GetComponent<IGameUIDriverInputField>();
				Log.Assert(LogGroups.UI, _inputField != null, GameObjectUtil.GetPath(gameObject));
			}
		}

		public override bool OnPointerEnter(PointerEventData eventData)
		{
			// Reacts only in mouse and keyboard mode, and unlike the base class it skips the
			// activeInHierarchy check.
			if (InputState.CurrentInputDeviceMode == InputDeviceType.MouseKeyboard)
			{
				OnPointerEnterCommon(eventData);
				return true;
			}

			return false;
		}

		public override bool OnPointerExit(PointerEventData eventData)
		{
			OnPointerExitCommon(eventData);
			return true;
		}

		/// <summary>
		/// Returns true without the base call to InputState.DeselectedEventSystemGameObject.
		/// </summary>
		public override bool OnPointerUp(PointerEventData eventData)
		{
			return true;
		}

		public override bool OnSelect(BaseEventData eventData)
		{
			OnSelectCommon(eventData);
			SetCaretVisible(true);
			return true;
		}

		public override bool OnDeselect(BaseEventData eventData)
		{
			OnDeselectCommon(eventData);
			SetCaretVisible(false);
			return true;
		}

		public virtual bool OnPointerClick(PointerEventData eventData)
		{
			OnPointerClickCommon(eventData);
			return true;
		}

		public  virtual bool OnSubmit(BaseEventData eventData)
		{
			OnSubmitCommon(eventData);
			return true;
		}
	}
}
