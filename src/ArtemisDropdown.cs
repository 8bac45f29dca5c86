using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
	/// <summary>
	/// Different and pretty much independent from the other dropdown we have in Core,
	/// since we want the dropdown in artemis to be permanently hidden by default,
	/// not partially visible.
	/// When open, the entire dropdown is expanded and shows the full list of options.
	/// When closed, it is collapsed completely so only the dropdown button is shown.
	/// </summary>
	public sealed class ArtemisDropdown : GameUIDropdown
	{
		// Pixels
		[Range(0, 100)]
		[SerializeField] private float elementHeight = 100;

		// Pixels
		[Range(0, 100)]
		[SerializeField] private float innerPadding = 10;

		[SerializeField] private ArtemisTextButton button;
		[SerializeField] private RectTransform outerRt;
		[SerializeField] private RectTransform dropdownListRt;

		private int lastHash = -1;

		/// <summary>
		/// The button state is pushed only when Open or State changes, which is detected through a
		/// hash of both.
		/// </summary>
		private void Update()
		{
			var hash = new VerifyHash(null);
			hash.Advance(Open);
			hash.Advance((int)State);
			if (lastHash != hash.hash)
			{
				lastHash = hash.hash;
				button.SetState(State);
			}

		}

		protected override void AfterSetOptions()
		{
			// The list grows to fit every entry plus padding at top and bottom. For example, 3
			// entries at 100 with padding 10 gives 3*100 + 20 = 320.
			float targetHight = NumEntries * elementHeight + innerPadding * 2;

			dropdownListRt.sizeDelta = new Vector2(outerRt.sizeDelta.x - innerPadding * 2, targetHight);
		}

		public override bool ApplyScreenInput(InputSignal inputSignal, Action<int> onSubmit = null)
		{
			if (button.TryTrigger(inputSignal))
			{
				// Pressing while open submits the highlighted option and then closes; pressing
				// while closed only opens.
				if (Open)
				{
					onSubmit?.Invoke(CurrentOptionIndex);
				}

				Toggle();
				return true;
			}

			// base.ApplyScreenInput will also call TryTrigger on the button, but that's ok.
			return base.ApplyScreenInput(inputSignal, onSubmit);
		}

		public override bool ApplyScreenInput<T>(InputSignal inputSignal, IReadOnlyList<T> list, Action<T> action)
		{
			if (button.TryTrigger(inputSignal))
			{
				// The index is checked against the list, so a list shorter than the options skips
				// the callback instead of throwing.
				if (Open && list != null && CurrentOptionIndex >= 0 && CurrentOptionIndex < list.Count && action != null)
				{
					action.Invoke(list[CurrentOptionIndex]);
				}

				Toggle();
				return true;
			}

			// base.ApplyScreenInput will also call TryTrigger on the button, but that's ok.
			return base.ApplyScreenInput(inputSignal, list, action);
		}
	}
}
