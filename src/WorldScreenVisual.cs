/*
 * Drives the root world HUD visual. Initialize must run first: it stores the hold-to-skip timings
 * and collects the child screen canvases that get scaled. Each frame, Update shows the
 * hold-to-skip progress and rescales those canvases when the window size changes. ApplyScreenInput
 * tracks how long skip is held, raises the chat and cinematic-skip events, and reports whether a
 * skip consumed the input.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using static UnityEngine.RectTransform;

namespace LansaLix
{
	/// Root Quick Look Visual. Use WorldScreen to interact using this visual data.
	public sealed class WorldScreenVisual : BaseScreenVisual
	{
		public const string SceneName = "World";
		public const string ResourceName = "WorldScreenVisual";
		
		[SerializeField] private Canvas selfCanvas;
		
		[SerializeField] private InputIconContainerUI holdToSkipContainer;
		[SerializeField, Range(0, 1)] private float lowAspectRatioScaler;
		
		private readonly List<RectTransform> scalableChildCanvasRectTransforms = new();

		private float holdToPressButtonDuration = 1.0f;
		private float holdToPressMinimumButtonDuration = 0.2f;
		/// <summary>
		/// Holds the current skip-hold time shown by the indicator. A value of zero hides it.
		/// </summary>
		private double pressedInspectDuration;
		/// <summary>
		/// Starts at zero, so the first Update after canvases are collected always applies a scale.
		/// </summary>
		private Vector2 lastScreenDimensions = Vector2.zero;

		[SerializeField] private List<Canvas> bottomHudCanvases = new();
		[SerializeField] private List<Canvas> subCanvases = new();

		public System.Action OnChatKeyPressed;
		public System.Action OnCinematicSkipped;

		public override string GetResourceName()
		{
			return ResourceName;
		}

		private void Update()
		{
			holdToSkipContainer.SetHoldDuration(pressedInspectDuration, holdToPressButtonDuration,
				holdToPressMinimumButtonDuration);
			holdToSkipContainer.gameObject.SetActive(pressedInspectDuration > 0);

			// Scaling runs only when the window dimensions differ from the last ones seen. For
			// example, with lowAspectRatioScaler 0.8, every collected canvas gets scale 0.8 while
			// the helper reports dimensions below its 4:3 size, and 1 otherwise.
			if (scalableChildCanvasRectTransforms.Count > 0)
			{
				Vector2 currentDimensions = WindowDimensionHelper.CurrentDimensions;
				if (lastScreenDimensions != currentDimensions)
				{
					lastScreenDimensions = currentDimensions;
					float scale = WindowDimensionHelper.AreCurrentDimensionsLessThan(WindowDimensionHelper.Dimensions4_3)
						? lowAspectRatioScaler
						: 1;
					
					foreach (RectTransform scalableChildCanvasRectTransform in scalableChildCanvasRectTransforms)
					{
						scalableChildCanvasRectTransform.localScale = new Vector3(scale, scale, scale);
					}
				}
			}
		}

		/// Call this right when the visual is registered with its WorldScreen to set correct input
		public void Initialize(float setHoldToPressButtonDuration, float setHoldToPressMinimumButtonDuration)
		{
			holdToPressButtonDuration = setHoldToPressButtonDuration;
			holdToPressMinimumButtonDuration = setHoldToPressMinimumButtonDuration;
			holdToSkipContainer.SetState(InputIconContainerUI.State.HoldToSkip);

			// Canvases are collected only once. GetComponentsInChildren without true skips
			// inactive canvases, and the root canvas and full-screen blockers are never scaled.
			if (scalableChildCanvasRectTransforms.Count <= 0)
			{
				Canvas[] canvases = GetComponentsInChildren<Canvas>();
				foreach (Canvas c in canvases)
				{
					if (c != selfCanvas &&
					    c.TryGetComponent(out BaseScreenVisual visual) &&
					    visual is not FullScreenBlockerScreenVisual &&
					    visual.TryGetComponent(out RectTransform rectTransform))
					{
						scalableChildCanvasRectTransforms.Add(rectTransform);
					}
				}
			}
		}

		/// Toggle child canvas visibility to hide different elements of the UI
		public void ToggleDebugVisibility(WorldScreen.VisualToggleType setToggleType, bool setIsEnabled)
		{
			using var _ = GenericPools.GetList<Canvas>(out List<Canvas> canvases);
			
			// Any toggle type other than All or Hud leaves the list empty, so nothing changes.
			switch (setToggleType)
			{
				case WorldScreen.VisualToggleType.All:
					canvases.AddRange(subCanvases);
					break;
				case WorldScreen.VisualToggleType.Hud:
					canvases.AddRange(bottomHudCanvases);
					break;
			}


			foreach (Canvas c in canvases)
			{
				// Only canvases with a CanvasGroup are affected. The canvas stays enabled and just
				// becomes transparent.
				if (c.TryGetComponent(out CanvasGroup cg))
				{
					cg.alpha = setIsEnabled ? 1.0f : 0.0f;
				}
			}
		}

		public void ResetCinematicValue()
		{
			pressedInspectDuration = 0;
		}

		/// This is where you should apply Input changes to your unique UI
		public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
		{
			// Chat raises the event but does not consume the input, so the method can still return
			// false.
			if(inputSignal.InputName == GameInputName.Chat)
			{
				OnChatKeyPressed?.Invoke();
			}
			
			if (inputSignal.InputName == GameInputName.SkipCutscene)
			{
				// A reset hold clears the indicator. Otherwise the polled duration is shown only
				// inside the minimum-to-full window.
				if (inputSignal.GetDidHoldActionResetValueForUI(GameInputName.SkipCutscene, holdToPressMinimumButtonDuration,
					    holdToPressButtonDuration))
				{
					pressedInspectDuration = 0;
				}
				else if (inputSignal.IsWithinThreshold(holdToPressMinimumButtonDuration, holdToPressButtonDuration))
				{
					pressedInspectDuration = inputSignal.PolledDuration;
				}
			}

			// A skip happens on a completed full-duration hold, or on Escape during a skippable
			// cutscene. If comps is not WorldScreen.Components, the cast gives null and Escape
			// never skips.
			if (inputSignal.GetDidTriggerHoldActionThisFrame(GameInputName.SkipCutscene, holdToPressButtonDuration) ||
			    (inputSignal.InputName == GameInputName.EscapeScreen && (comps as WorldScreen.Components)?.input.IsInSkippableCutscene == true))
			{
				OnCinematicSkipped?.Invoke();
				pressedInspectDuration = 0;
				
				return true;
			}
			
			return false;
		}
	}
}
