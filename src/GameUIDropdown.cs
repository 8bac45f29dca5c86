/*
 * A selectable button that opens a list of text options, tracks which index is chosen and shows
 * that option's text in a value label. SetOptions rebuilds the list's labels and resets the
 * selection to the first entry. ApplyScreenInput drives all state changes: triggering the button
 * toggles the list, and while it is open, submit, cancel and navigate input confirm, close or move
 * the selection. Opening saves the button's navigation and replaces it with Mode.None, so
 * directional input moves through entries instead of leaving the control. Closing restores the
 * saved navigation. Each confirmed index goes first to the optional per-call callback, then to
 * OnDropdownSubmit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using LansaLix.Ares.SharedSOs;
using TMPro;

namespace LansaLix
{
	public class GameUIDropdown : GameUIButton
	{
		public bool Open
		{
			get { return _open; }
		}

		public int CurrentOptionIndex
		{
			get { return _currentOptionIndex; }
		}

		public int NumEntries => _entries.Count;

		[SerializeField]
		private GameObject _dropdownList;

		[SerializeField]
		private TMP_Text _valueLabel;

		/// <summary>
		/// Starts empty, so NumEntries and the index checks behave before any options are set.
		/// </summary>
		private List<SettableLabel> _entries = new List<SettableLabel>( 0);

		private bool _open;

		private int _currentOptionIndex;

		/// <summary>
		/// Receives the submitted index after the per-call onSubmit callback has run.
		/// </summary>
		public Action<int> OnDropdownSubmit;

		// Values below this are treated as controller drift and not intentional input
		private const float navigationDeadzone = 0.25f;

		/// <summary>
		/// Holds the button's navigation while the list is open. Until the first opening it is a
		/// default struct whose mode is None, which Close treats as nothing to restore.
		/// </summary>
		private Navigation cachedNavigation;

		protected override void Start()
		{
			base.Start();

			// _open is false here, so the list starts hidden until the first toggle.
			RefreshListVisibility();
		}

		protected override Type GetDriverType()
		{
			return typeof(GameUIDriverDropdown);
		}

		/// <summary>
		/// Any state transition that leaves the button non-interactable forces the list shut, so a
		/// disabled dropdown cannot stay open.
		/// </summary>
		public override void OnPostDoStateTransition(GameUIDriverSelectable.SelectionStatePublic state, bool instant)
		{
			if (_button != null && _button.button.IsInteractable() == false)
			{
				Close();
			}
		}

		public void SetOptions(IEnumerable<string> values)
		{
			// The returned labels become the entries that every index in this class refers to.
			_entries = GameObjectUtil.PopulateViewList<string, SettableLabel>(_dropdownList.transform, values);
			AfterSetOptions();
			// Selection always resets after a rebuild. With no values, this lands in
			// SetCurrentOption's error branch and shows TextInLanguage.None.
			SetCurrentOption(0);
		}

		public void SetOptions(List<string> names, List<Color> colors)
		{
			SetOptions(names);
			// Colours are applied pairwise up to the shorter list. Names beyond the colour count
			// keep their default colour, and surplus colours are ignored.
			for (int index = 0; index < _entries.Count && index < colors.Count; ++index)
			{
				_entries[index].SetColor(colors[index]);
			}
		}

		public void SetOptions(IEnumerable<TextInLanguage> values)
		{
			_entries = GameObjectUtil.PopulateViewList<TextInLanguage, SettableLabel>(_dropdownList.transform, values);
			AfterSetOptions();
			SetCurrentOption(0);
		}

		/// <summary>
		/// Runs after the entries are replaced and before the selection is reset to index 0.
		/// </summary>
		protected virtual void AfterSetOptions()
		{
		}

		private void SetValue(TextInLanguage content)
		{
			TextMeshProHelper.SetTextSafe(_valueLabel, content.text);
		}

		public string GetCurrentOptionText()
		{
			// Gives an empty string for any invalid index, including -1 after SetCurrentOption was
			// called with text that matches no entry.
			if (!IEnumerableUtility.HasIndex(_entries, _currentOptionIndex))
			{
				return string.Empty;
			}
			return _entries[_currentOptionIndex].content.text;
		}

		public void SetCurrentOption(int index)
		{
			// Negative input clamps to 0, so -3 selects the first entry.
			index = Mathf.Max(index, 0);

			if (IEnumerableUtility.HasIndex(_entries, index))
			{
				_currentOptionIndex = index;
				SetValue(_entries[index].content);
			}
			else
			{
				//Raise error but still see as much of UI as possible
				Log.Error(LogGroups.UI, $"GameUIDropdown: Failed to set current option {index}.  Dropdown has {_entries.Count} entries.  {GameObjectUtil.GetPath(this.gameObject)}");
				// An index past the end, such as 5 with 3 entries, logs an error and falls back to
				// index 0. It shows the first entry's text, or TextInLanguage.None when the list
				// is empty.
				_currentOptionIndex = 0;
				var content = IEnumerableUtility.HasIndex(_entries, 0) ? _entries[0].content : TextInLanguage.None;
				SetValue(content);
			}

			// Only the chosen entry is left active, which marks it inside the open list.
			for (int i = 0; i < _entries.Count; i++)
			{
				_entries[i].SetActive(i == _currentOptionIndex);
			}
		}

		public void SetCurrentOption(string valueText)
		{
			// Matches by exact display text, and the first matching entry wins.
			var index = IEnumerableUtility.IndexOf(_entries, entry => entry.content.text == valueText);
			if (index >= 0)
			{
				SetCurrentOption(index);
			}
			else
			{
				// Unmatched text is still shown in the value label. The index becomes -1, so later
				// up or down navigation clamps to entry 0 in both directions.
				SetValue(new TextInLanguage(valueText));
				// option doesn't exist in entries, so no entry is active
				_currentOptionIndex = -1;
				for (int i = 0; i < _entries.Count; i++)
				{
					_entries[i].SetActive(false);
				}
			}
		}

		public virtual bool ApplyScreenInput(InputSignal inputSignal, Action<int> onSubmit = null)
		{
			// When the dropdown button itself is triggered, an open list first submits the current
			// index and then toggles shut; a closed list simply opens. Either way the input counts
			// as handled.
			if (TryTrigger(inputSignal))
			{
				if (Open)
				{
					onSubmit?.Invoke(CurrentOptionIndex);
					OnDropdownSubmit?.Invoke(CurrentOptionIndex);
				}
				Toggle();
				return true;
			}
			else
			{
				switch (inputSignal.InputName)
				{
					case GameInputName.Submit:
					{
						if (inputSignal.GameUI != null && _open)
						{
							// A submit from one of the list's entry labels selects that entry by
							// its position in _entries.
							var entryList = inputSignal.GameUI.Component.GetComponent<SettableLabel>();
							if (entryList != null)
							{
								var index = _entries.IndexOf(entryList);
								SetCurrentOption(index);
								onSubmit?.Invoke(index);
								OnDropdownSubmit?.Invoke(index);
								Close();
								return true;
							}
						}

						// A submit from anywhere else while open confirms the option already
						// highlighted by navigation.
						if (_open)
						{
							onSubmit?.Invoke(CurrentOptionIndex);
							OnDropdownSubmit?.Invoke(CurrentOptionIndex);
							Close();
							return true;
						}
					}
					break;
					case GameInputName.Cancel:
					{
						if (_open)
						{
							Close();
							return true;
						}
					}
					break;
					case GameInputName.Navigate:
					{
						// WasPressedThisFrame gives one step per press rather than per frame.
						// Positive y moves up to a lower index, clamped at both ends. For example,
						// with 3 entries at index 2, down gives Min(3, 2) = 2 and the selection
						// stays put.
						if (_open && inputSignal.InputAction.WasPressedThisFrame())
						{
							if (inputSignal.ValueVector2.y > navigationDeadzone)
							{
								int nextIndex = System.Math.Max(_currentOptionIndex - 1, 0);
								SetCurrentOption(nextIndex);
								return true;
							}
							else if (inputSignal.ValueVector2.y < -navigationDeadzone)
							{
								int nextIndex = System.Math.Min(_currentOptionIndex + 1, _entries.Count - 1);
								SetCurrentOption(nextIndex);
								return true;
							}
						}
					}
					break;
				}
			}
			// A click that nothing above consumed closes an open list but still reports false, so
			// the click remains available to other handlers.
			if (inputSignal.InputName == GameInputName.Click && _open)
			{
				Close();
				return false;
			}
			return false;
		}

		public virtual bool ApplyScreenInput<T>(InputSignal inputSignal, IReadOnlyList<T> list, Action<T> action)
		{
			return ApplyScreenInput(inputSignal, (submittedIndex) =>
			{
				// The item is looked up by CurrentOptionIndex, which the entry-submit path has
				// already updated. Nothing runs when list is null or the index falls outside it,
				// such as -1.
				if (list != null)
				{
					// OnDropdownSubmit is already fired by ApplyScreenInput, so listeners get it
					// once per submit through this overload.
					if (CurrentOptionIndex >= 0 && CurrentOptionIndex < list.Count)
					{
						action?.Invoke(list[CurrentOptionIndex]);
					}
				}
			});
		}

		/// <summary>
		/// Closes an open list on cancel or BGeneric, or on a submit that came neither from this
		/// dropdown nor from any SettableLabel. Returns whether it closed.
		/// </summary>
		public bool TryClose(InputSignal inputSignal)
		{
			if (_open)
			{
				switch (inputSignal.InputName)
				{
					case GameInputName.Submit:
					{
						// Submits from this dropdown or its entries are left for ApplyScreenInput,
						// which must see the list still open to confirm the choice.
						if (!(inputSignal.GameUI != null &&
						      (inputSignal.GameUI.IsGameUIComponent(this) ||
						       inputSignal.GameUI.Component.GetComponent<SettableLabel>() != null)))
						{
							// if the submit came from something other than this dropdown, close the dropdown
							Close();
							return true;
						}
						break;
					}
					case GameInputName.Cancel:
					case GameInputName.BGeneric:
						Close();
						return true;
				}
			}

			return false;
		}

		public void Close()
		{
			if (_open)
			{
				// Navigation is restored only when the list was open and a real navigation was
				// saved. Calling Close on a closed list just re-hides it.
				if (cachedNavigation.mode != Navigation.Mode.None)
				{
					Button.navigation = cachedNavigation;
				}
			}
			_open = false;
			RefreshListVisibility();
		}

		protected void Toggle()
		{
			_open = !_open;
			if (_open)
			{
				// The navigation must be saved before it is overwritten below; reversing the order
				// would save Mode.None and lose the button's links.
				cachedNavigation = Button.navigation;
			}
			Button.navigation = _open ? new Navigation { mode = Navigation.Mode.None } : cachedNavigation;

			RefreshListVisibility();
		}

		private void RefreshListVisibility()
		{
			_dropdownList.SetActive(_open);
		}
	}
}
