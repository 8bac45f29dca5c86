/*
 * Carries one input event as a pooled, reusable object: game input name, Unity action and control,
 * optional 2D value, mouse position, pointer button, target UI component and hold-polling timings.
 * Instances come from GenericPools through GetFromPool, are filled by one of the Init overloads,
 * each of which calls Clear before setting fields, and go back through ReleaseToPool, which clears
 * them again. The GetDid* queries combine InputName with the polling fields to detect press,
 * hold-trigger, release and abandoned-hold edges within a frame.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace LansaLix
{
	public sealed class InputSignal : IGenericPoolObjectOnGet, IGenericPoolObjectOnRelease, IGenericPoolObjectMaxExpectedSize
	{
		public enum PolledActionType
		{
			None,
			HoldTriggered,
			IsPressed,
			Released
		}

		public GameInputName InputName { get; private set; }

		public InputAction InputAction { get; private set; } = InputActionNone.None;

		public InputControl InputControl { get; private set; }

		public Vector2 ValueVector2 { get; private set; } = Vector2.zero;

		public Vector2 MousePos { get; private set; } = Vector2.zero;

		public PointerEventData.InputButton? WhichButton { get; private set; }

		public bool WasPressedThisFrame
		{
			get
			{
				return InputAction.WasPressedThisFrame();
			}
		}

		public bool HasHitMinHoldThreshold(float minHoldThreshold)
		{
			return PolledDuration >= minHoldThreshold;
		}

		/// <summary>
		/// Both bounds are inclusive. With min 0.2 and hold 1.0, a duration of 1.0 passes and 1.01
		/// fails.
		/// </summary>
		public bool IsWithinThreshold(float minHoldThreshold, float holdThreshold)
		{
			return PolledDuration >= (double)minHoldThreshold && PolledDuration <= (double)holdThreshold;
		}

		public double PolledDuration { get; private set; }

		public double PreviousPolledDuration { get; private set; }

		public PolledActionType PolledInputActionType { get; private set; }

		public bool GetDidPressThisFrame(GameInputName inputName)
		{
			return InputName == inputName && WasPressedThisFrame;
		}

		/// <summary>
		/// True only on the poll where the duration crosses holdDuration. With holdDuration 0.5, a
		/// previous value of 0.45 and a current value of 0.52 give true; on the next poll the
		/// previous value is 0.52, so the result is false.
		/// </summary>
		public bool GetDidTriggerHoldActionThisFrame(GameInputName inputName, double holdDuration)
		{
			return InputName == inputName && PolledDuration >= holdDuration && PreviousPolledDuration < holdDuration;
		}

		public bool GetDidReleaseThisFrame(GameInputName inputName)
		{
			return InputName == inputName && PolledInputActionType == PolledActionType.Released;
		}

		/// <summary>
		/// A release between the minimum and full hold time. With min 0.2 and hold 1.0, a release
		/// at 0.6 gives true, while releases at 0.1 and 1.2 give false.
		/// </summary>
		public bool GetDidAbandonHoldThisFrame(GameInputName inputName, float minHoldDuration, float holdDuration)
		{
			return InputName == inputName && PolledInputActionType == PolledActionType.Released && PolledDuration < holdDuration && PolledDuration >= minHoldDuration;
		}

		/// <summary>
		/// True whenever this input was released this frame, which also covers the abandoned-hold
		/// window.
		/// </summary>
		public bool GetDidHoldActionResetValueForUI(GameInputName inputName, float minHoldDuration, float holdDuration)
		{
			return GetDidReleaseThisFrame(inputName) || GetDidAbandonHoldThisFrame(inputName, minHoldDuration, holdDuration);
		}

		public IGameUIComponent GameUI { get; private set; }

		/// <summary>
		/// MousePos is not reset here. Each Init overload sets it explicitly instead.
		/// </summary>
		private void Clear()
		{
			InputName = GameInputName.None;
			InputAction = InputActionNone.None;
			InputControl = null;
			ValueVector2 = Vector2.zero;
			WhichButton = null;
			GameUI = null;
			PolledDuration = 0.0;
			PreviousPolledDuration = 0.0;
			PolledInputActionType = PolledActionType.None;
		}

		/// <summary>
		/// ValueVector2 is read from the action only when valueType is exactly typeof(Vector2);
		/// otherwise it stays zero. WhichButton stays null in this overload.
		/// </summary>
		public InputSignal Init(GameInputName inputName, InputAction inputAction, InputControl inputControl, Vector2 mousePos, 
			System.Type valueType = null, IGameUIComponent gameUI = null, double setPolledDuration = 0.0, double setPreviousPolledDuration = 0.0, PolledActionType polledInputActionType = PolledActionType.None)
		{
			Clear();
			InputName = inputName;
			InputAction = inputAction;
			InputControl = inputControl;
			MousePos = mousePos;
			GameUI = gameUI;
			PolledDuration = setPolledDuration;
			PreviousPolledDuration = setPreviousPolledDuration;
			PolledInputActionType = polledInputActionType;

			if (valueType == typeof(Vector2))
			{
				ValueVector2 = inputAction.ReadValue<Vector2>();
			}
			return this;
		}

		/// <summary>
		/// UI pointer overload. InputControl stays null, and the polling fields stay at zero and
		/// None.
		/// </summary>
		public InputSignal Init(GameInputName inputName, InputAction inputAction, IGameUIComponent gameUI, Vector2 valueVector2, Vector2 mousePos, PointerEventData.InputButton? whichButton)
		{
			Clear();
			InputName = inputName;
			InputAction = inputAction;
			GameUI = gameUI;
			ValueVector2 = valueVector2;
			MousePos = mousePos;
			WhichButton = whichButton;
			return this;
		}

		/// <summary>
		/// Overload for an axis value that has already been read. Control, UI target, button and
		/// polling fields keep their cleared defaults.
		/// </summary>
		public InputSignal Init(GameInputName inputName, InputAction inputAction, Vector2 valueVector2, Vector2 mousePos)
		{
			Clear();
			InputName = inputName;
			InputAction = inputAction;
			ValueVector2 = valueVector2;
			MousePos = mousePos;
			return this;
		}

		/// <summary>
		/// Copies every input field but not the pool flags, so the target keeps its own pool state.
		/// The target is returned for chaining.
		/// </summary>
		public InputSignal CopyTo(InputSignal copyTo)
		{
			copyTo.InputName = InputName;
			copyTo.InputAction = InputAction;
			copyTo.InputControl = InputControl;
			copyTo.ValueVector2 = ValueVector2;
			copyTo.MousePos = MousePos;
			copyTo.WhichButton = WhichButton;
			copyTo.GameUI = GameUI;
			copyTo.PolledDuration = PolledDuration;
			copyTo.PreviousPolledDuration = PreviousPolledDuration;
			copyTo.PolledInputActionType = PolledInputActionType;
			return copyTo;
		}

		/// <summary>
		/// Overwrites only these four fields. Mouse position, button, control and polling timings
		/// of this signal are kept.
		/// </summary>
		public void Merge(GameInputName inputName, InputAction inputAction, IGameUIComponent gameUI, Vector2 valueVector2)
		{
			InputName = inputName;
			InputAction = inputAction;
			GameUI = gameUI;
			ValueVector2 = valueVector2;
		}

		public void ClearAxisValue()
		{
			ValueVector2 = Vector2.zero;
		}

		public bool IsWhichButton(PointerEventData.InputButton whichButton)
		{
			return WhichButton.HasValue && WhichButton.Value == whichButton;
		}

		public static InputSignal GetFromPool()
		{
			return GenericPools.Get<InputSignal>();
		}

		public static UsingGenericPoolObject<InputSignal> GetFromPool(out InputSignal inputSignal)
		{
			return GenericPools.Get(out inputSignal);
		}

		public void ReleaseToPool()
		{
			GenericPools.Release(this);
		}

		/// <summary>
		/// Set by OnGetGenericPoolObject. Stays false for an instance created with new, which the
		/// release assert reports.
		/// </summary>
		private bool _isPooled;

		/// <summary>
		/// True while the instance sits released in the pool. Release clears the instance only when
		/// this is false, so a second release leaves it untouched.
		/// </summary>
		private bool _isInPool;

		public void OnGetGenericPoolObject()
		{
			_isPooled = true;
			_isInPool = false;
		}

		public void OnReleaseGenericPoolObject()
		{
			Log.Assert(LogGroups.Engine, _isPooled, $"Releasing non-pooled InputSignal {this}", LogOptions.None);
			Log.Assert(LogGroups.Engine, (!_isPooled || !_isInPool), $"Releasing already released InputSignal {this}", LogOptions.None);

			if (_isPooled && !_isInPool)
			{
				_isInPool = true;
				Clear();
			}
		}

		public override string ToString()
		{
			return $"{"InputSignal"}-{InputAction.name}-{InputName}-{GameUI}";
		}

		public int GetGenericPoolMaxExpectedSize()
		{
			return 150;
		}
	}
}
