/*
 * Extension helpers for Unity's Input System: one sorts a control into a coarse device category,
 * and two return a binding's display text, falling back to the raw binding's ToString when display
 * formatting throws NotImplementedException.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace LansaLix
{
	public static class InputActionExtensions
	{
		/// <summary>
		/// Any Pointer device, such as a mouse, counts as MouseKeyboard; a null control or any
		/// other device maps to None.
		/// </summary>
		public static InputDeviceType GetDeviceType(this InputControl inputControl) =>
			(inputControl?.device) switch
			{
				Pointer => InputDeviceType.MouseKeyboard,
				Keyboard => InputDeviceType.MouseKeyboard,
				Gamepad => InputDeviceType.Gamepad,
				null => InputDeviceType.None,
				_ => InputDeviceType.None
			};

		public static string GetBindingDisplayStringSafe(this InputAction action, int bindingIndex,
			InputBinding.DisplayStringOptions options = default)
		{
			var bindingDisplayString = "???";
			try
			{
				bindingDisplayString = action.GetBindingDisplayString(bindingIndex, options);
			}
			catch (System.NotImplementedException)
			{
				// Only NotImplementedException is caught; other exceptions propagate.
				bindingDisplayString = action.bindings[bindingIndex].ToString();
			}

			return bindingDisplayString;
		}

		public static string GetBindingGamepadDisplayStringSafe(this InputAction action, int bindingIndex,
			InputBinding.DisplayStringOptions options = default)
		{
			string bindingDisplayString = "???";
			try
			{
				var bind = action.bindings[bindingIndex];
				// The body and fallback match GetBindingDisplayStringSafe.
				bindingDisplayString = action.GetBindingDisplayString(bindingIndex, options);
			}
			catch (System.NotImplementedException)
			{
				bindingDisplayString = action.bindings[bindingIndex].ToString();
			}

			return bindingDisplayString;
		}
	}
}
