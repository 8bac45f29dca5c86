/*
 * Plays the stage intro video and sets the localized stage name label. Initialize must run before
 * Set so the video helper has its player and canvas, and the helper is deinitialized when the
 * object is destroyed.
 */
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Video;

namespace LansaLix
{
	public sealed class StageNameScreenVisual : BaseScreenVisual
	{
		public const string ResourceName = "StageNameScreenVisual";

		[SerializeField]
		private VideoPlayer videoPlayer;

		[SerializeField]
		private CanvasGroup tweenableCanvas;

		[SerializeField]
		private VideoClip videoClip;

		[SerializeField]
		private Animation videoAnimation;

		[SerializeField]
		private LocalizeStringEvent labelLocEvent;

		private readonly VideoPlayerHelper videoPlayerHelper = new VideoPlayerHelper();

		public override string GetResourceName()
		{
			return "StageNameScreenVisual";
		}

		public void Initialize()
		{
			videoPlayerHelper.Initialize(videoPlayer, tweenableCanvas);
		}

		protected override void OnDestroyInternal()
		{
			videoPlayerHelper.Deinitialize();
		}

		public void Set(string stageNameKey)
		{
			// Plays the clip together with the named animation, then points the label at the stage
			// name key, passing the Stage type along with it.
			videoPlayerHelper.PlayVideo(videoClip, videoAnimation, "StageNameScreen_Intro");
			LocalizationHelper.SetLocalization(labelLocEvent, stageNameKey, typeof(LansaLix.Ares.SharedSOs.WorldGen.Stage));
		}
	}
}
