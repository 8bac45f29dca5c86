/*
 * Base class for selectable widgets backed by a driver component, implementing
 * IGameUIDriverSelectable, on the same object and looked up on first use. Pointer, selection, drag
 * and submit callbacks become EventOnVirtualUIAction events sent through _appBinding. Each virtual
 * handler returns whether it acted, and subclasses override these handlers. The element under the
 * mouse is recorded in InputState.curHighlightedByMouse, so a stale hover highlight can be cleared
 * when focus moves elsewhere. A navigation cache lets a widget drop out of navigation by setting
 * Mode.None and later get its links back.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using FMODUnity;
using LansaLix;

namespace LansaLix
{
	public class GameUISelectable : GameUIBase, IExplicitNavElement
	{
		public override EventReference? GetButtonHighlightedAudioEvent()
		{
			return _onHighlightedAudio;
		}

		/// <summary>
		/// Navigation mode None also makes the widget unselectable, which is how widgets with their
		/// navigation switched off drop out.
		/// </summary>
		public override bool CanBeSelected()
		{
			if (!gameObject.activeInHierarchy)
				return false;

			if (!Driver.selectable.IsInteractable())
				return false;

			if (Driver.selectable.navigation.mode == Navigation.Mode.None)
				return false;

			return true;
		}

		[Header("At least one object in the child hierarchy must be raycastable")]
		[SerializeField]
		private EventReference _onHighlightedAudio;

		/// <summary>
		/// Serialized but hidden. A mode of None, the default, means nothing is cached.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		private Navigation _cachedNavigation;

		private IGameUIDriverSelectable Driver
		{
			get
			{
				SetDriver();
				return _selectable;
			}
		}

		protected IGameUIDriverSelectable _selectable;

		protected virtual Type GetDriverType()
		{
			return typeof(GameUIDriverSelectable);
		}

		public Selectable GetSelectable()
		{
			return Driver.selectable;
		}

		/// <summary>
		/// The direction is ignored; every direction yields this widget's own selectable.
		/// </summary>
		public Selectable GetNavigationTarget(NavigationGroup.Direction direction)
		{
			return Driver.selectable;
		}

		/// <summary>
		/// Mirrors CanBeSelected but reads the interactable flag directly, whereas IsInteractable
		/// also honours parent CanvasGroups.
		/// </summary>
		public bool CanBeNavigated()
		{
			if (gameObject != null &&
				gameObject.activeInHierarchy &&
				Driver.selectable.interactable &&
				Driver.selectable.navigation.mode != Navigation.Mode.None)
			{
				return true;
			}

			return false;
		}

		public virtual bool IsCurrentlyHighlighted()
		{
			return (Driver.currentSelectionStatePublic == GameUIDriverSelectable.SelectionStatePublic.Highlighted ||
			        Driver.currentSelectionStatePublic == GameUIDriverSelectable.SelectionStatePublic.Pressed);
		}

		/// <summary>
		/// Caches on the first call. For example, ToggleNavigation(false) caches the real links and
		/// then sets None; a later ToggleNavigation(true) gets those links back from the cache. If
		/// the live mode is already None, None is cached and the next call reads the live value
		/// again.
		/// </summary>
		public Navigation GetCachedNavigation()
		{
			if (_cachedNavigation.mode != Navigation.Mode.None)
				return _cachedNavigation;

			return _cachedNavigation = Driver.selectable.navigation;
		}

		public Navigation ClearCachedNavigation()
		{
			// Returns the cleared default, whose mode is None.
			return _cachedNavigation = default(Navigation);
		}

		public void SetNavigation(Navigation nav)
		{
			// Clearing first makes the next GetCachedNavigation read this new navigation rather
			// than an older cached one.
			_cachedNavigation = default(Navigation);
			Driver.selectable.navigation = nav;
		}

		protected void ClearHighlighting()
		{
			if (IsCurrentlyHighlighted() && Driver.selectable.enabled)
			{
				// Disabling and re-enabling the Selectable resets its visual state, dropping
				// Highlighted or Pressed.
				Driver.selectable.enabled = false;
				Driver.selectable.enabled = true;
				if (InputState.curHighlightedByMouse == this)
				{
					InputState.curHighlightedByMouse = null;
				}
			}
		}

		public void ToggleNavigation(bool navigatable)
		{
			var nav = GetCachedNavigation();

			if (navigatable)
			{
				Driver.selectable.navigation = nav;
			}
			else
			{
				Driver.selectable.navigation = new Navigation { mode = Navigation.Mode.None };
			}
		}

		private void SetDriver()
		{
			if (_selectable == null)
			{
				_selectable = GetComponent<IGameUIDriverSelectable>();
				Log.Assert(LogGroups.UI, _selectable != null, GameObjectUtil.GetPath(gameObject));
			}
		}

		public virtual bool OnPointerEnter(PointerEventData eventData)
		{
			// Hover is ignored outside mouse and keyboard mode, so gamepad play raises no
			// pointer-enter events.
			if (gameObject.activeInHierarchy && InputState.CurrentInputDeviceMode == InputDeviceType.MouseKeyboard)
			{
				OnPointerEnterCommon(eventData);
				return true;
			}

			return false;
		}

		public virtual bool OnPointerExit(PointerEventData eventData)
		{
			if (gameObject.activeInHierarchy)
			{
				OnPointerExitCommon(eventData);
				return true;
			}

			return false;
		}

		public virtual bool OnPointerUp(PointerEventData eventData)
		{
			InputState.DeselectedEventSystemGameObject();
			return true;
		}

		public virtual bool OnPointerDown(PointerEventData eventData)
		{
			return true;
		}

		public virtual bool OnSelect(BaseEventData eventData)
		{
			if (gameObject.activeInHierarchy)
			{
				OnSelectCommon(eventData);
				return true;
			}

			return false;
		}

		public virtual bool OnDeselect(BaseEventData eventData)
		{
			if (gameObject.activeInHierarchy)
			{
				OnDeselectCommon(eventData);
				return true;
			}

			return false;
		}

		/// <summary>
		/// The default returns true. OnPostDoStateTransition is the hook that subclasses use, such
		/// as a dropdown closing itself when no longer interactable.
		/// </summary>
		public virtual bool OnDoStateTransition(GameUIDriverSelectable.SelectionStatePublic state, bool instant)
		{
			return true;
		}

		public virtual void OnPostDoStateTransition(GameUIDriverSelectable.SelectionStatePublic state, bool instant)
		{
		}

		public virtual bool OnBeginDrag(PointerEventData eventData)
		{
			if (gameObject.activeInHierarchy)
			{
				OnBeginDragCommon(eventData);
				return true;
			}

			return false;
		}

		public virtual bool OnEndDrag(PointerEventData eventData)
		{
			if (gameObject.activeInHierarchy)
			{
				OnEndDragCommon(eventData);
				return true;
			}

			return false;
		}

		protected void OnPointerEnterCommon(PointerEventData eventData)
		{
			// The event and the mouse-highlight record are set only while the selectable is active
			// and interactable.
			if (Driver.selectable.IsActive() && Driver.selectable.IsInteractable())
			{
				_appBinding?.SendEvent(LansaLix.EcsEventSystem.EventOnVirtualUIAction.Create(GameInputName.PointerEnter, this, eventData));
				InputState.curHighlightedByMouse = this;
			}
		}

		protected void OnPointerExitCommon(PointerEventData eventData)
		{
			if (Driver.selectable.IsActive() && Driver.selectable.IsInteractable())
			{
				_appBinding?.SendEvent(LansaLix.EcsEventSystem.EventOnVirtualUIAction.Create(GameInputName.PointerExit, this, eventData));
			}

			// Input fields keep their highlight when the pointer leaves, while other widgets clear
			// it.
			if (this is not GameUIInputField)
			{
				ClearHighlighting();
			}

			// The record is cleared even when the selectable is inactive, so it never points at an
			// element the pointer has left.
			if (InputState.curHighlightedByMouse == this)
			{
				InputState.curHighlightedByMouse = null;
			}
		}

		protected void OnPointerClickCommon(PointerEventData eventData)
		{
			// Unlike the other helpers, this returns early without a binding instead of using a
			// null-conditional send.
			if (_appBinding == null)
			{
				return;
			}
				
			if (Driver.selectable.IsActive() && Driver.selectable.IsInteractable())
			{
				if (eventData.button == PointerEventData.InputButton.Left)
				{
					_appBinding.SendEvent(LansaLix.EcsEventSystem.EventOnVirtualUIAction.Create(GameInputName.Click, this, eventData));
				}
				else if (eventData.button == PointerEventData.InputButton.Right)
				{
					_appBinding.SendEvent(LansaLix.EcsEventSystem.EventOnVirtualUIAction.Create(GameInputName.RightClick, this, eventData));
				}
			}
		}

		protected void OnSelectCommon(BaseEventData eventData)
		{
			// NavEnter is raised only for non-pointer selection, so a mouse click that selects the
			// element does not count as navigation.
			if (eventData is PointerEventData == false && Driver.selectable.IsActive() && Driver.selectable.IsInteractable())
			{
				_appBinding?.SendEvent(LansaLix.EcsEventSystem.EventOnVirtualUIAction.Create(GameInputName.NavEnter, this, null));
			}
			
			// We need to handle a special case: when hovering over on a UI element we enable ButtonState Highlighted, 
			// and when leaving the UI element we remove it. However if from an hovered button we move the mouse to another UI element queued after
			// we could trigger a highlight for that element and forget to ClearHighlighting on the previous one.
			if (InputState.curHighlightedByMouse != null && InputState.curHighlightedByMouse != this)
			{
				// If the recorded element is not a GameUISelectable, the cast yields null and
				// nothing is cleared.
				var selectable = InputState.curHighlightedByMouse as GameUISelectable;
				selectable?.ClearHighlighting();
			}
		}

		protected void OnDeselectCommon(BaseEventData eventData)
		{
			if (eventData is PointerEventData == false && Driver.selectable.IsActive() && Driver.selectable.IsInteractable())
			{
				_appBinding?.SendEvent(LansaLix.EcsEventSystem.EventOnVirtualUIAction.Create(GameInputName.NavExit, this, null));
			}
			// The highlight is cleared on every deselect, whether or not it came from a pointer.
			ClearHighlighting();
		}

		protected void OnSubmitCommon(BaseEventData eventData)
		{
			_appBinding?.SendEvent(LansaLix.EcsEventSystem.EventOnVirtualUIAction.Create(GameInputName.Submit, this, null));
		}

		protected void OnBeginDragCommon(PointerEventData eventData)
		{
			_appBinding?.SendEvent(LansaLix.EcsEventSystem.EventOnVirtualUIAction.Create(GameInputName.DragBegin, this, eventData));
		}

		protected void OnEndDragCommon(PointerEventData eventData)
		{
			_appBinding?.SendEvent(LansaLix.EcsEventSystem.EventOnVirtualUIAction.Create(GameInputName.DragEnd, this, eventData));
		}
	}
}
