
using System;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
	public sealed class FullScreenBlockerScreenVisual : BaseScreenVisual
	{
		[Flags]
		public enum BlockerType
		{
			SemiTransparent = 1,
			Opaque = 2,
		}

		public const string ResourceName = "FullScreenBlockerScreenVisual";

		[SerializeField]
		private Color semiTransparentVisibleColor = Color.black;
		[SerializeField] 
		private Color opaqueVisibleColor = Color.black;
		[SerializeField] 
		private Color invisibleColor = Color.clear;
		[SerializeField] 
		private Image semiTransparentBlocker;
		[SerializeField] 
		private Image opaqueBlocker;

		private bool shouldShow;
		private bool instantlyToggleScreen;

		private BlockerType blockerType = 0;

		public override string GetResourceName() => ResourceName;

		public bool IsBlocking => blockerType != 0;

		public void Initialize()
		{
			blockerType = 0;
			semiTransparentBlocker.color = invisibleColor;
			semiTransparentBlocker.gameObject.SetActive(false);

			opaqueBlocker.color = invisibleColor;
			opaqueBlocker.gameObject.SetActive(false);
		}

		private void Update()
		{
			if (blockerType.HasFlag(BlockerType.Opaque))
			{
				UpdateForBlocker(opaqueBlocker, opaqueVisibleColor, BlockerType.Opaque);
			}

			if (blockerType.HasFlag(BlockerType.SemiTransparent))
			{
				UpdateForBlocker(semiTransparentBlocker, semiTransparentVisibleColor, BlockerType.SemiTransparent);
			}
		}

		private void UpdateForBlocker(Image blocker, Color visibleColor, BlockerType currentBlockerType)
		{
			Color targetColor = shouldShow ? visibleColor : invisibleColor;
			blocker.color = Color.Lerp(blocker.color, targetColor, 0.85f);

#if TOOLBENCH
			instantlyToggleScreen = true;
#endif
			if (instantlyToggleScreen)
			{
				blocker.color = targetColor;
				instantlyToggleScreen = false;
			}

			// Once close enough, snap and disable
			if (ColorExtensions.Approximately(targetColor, blocker.color))
			{
				if (ColorExtensions.Approximately(targetColor, invisibleColor))
				{
					blocker.gameObject.SetActive(false);
					blockerType &= ~currentBlockerType;
				}
			}
		}

		public void SetVisibility(bool setShouldShow, bool setInstantly, BlockerType setBlockerType)
		{
			shouldShow = setShouldShow;
			instantlyToggleScreen = setInstantly;
			blockerType = setBlockerType;

			semiTransparentBlocker.gameObject.SetActive(setBlockerType.HasFlag(BlockerType.SemiTransparent));
			opaqueBlocker.gameObject.SetActive(setBlockerType.HasFlag(BlockerType.Opaque));
		}
	}
}
