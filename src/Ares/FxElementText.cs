/*
 * Wraps a TextMeshPro label on a canvas as an effect element. It exposes color, text and font
 * size, and falls back to white, an empty string and 12 when the label is missing. Binding a
 * camera points the canvas at the camera brain's output camera, and unbinding clears it.
 */
using Cinemachine;
using DG.Tweening;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix.Ares {
	[AddComponentMenu("FxElement Text")]
	public class FxElementText : FxElement
	{
		[SerializeField]
		[AssertNotNull]
		private Canvas canvasElement;

		[SerializeField]
		[AssertNotNull]
		private TextMeshProUGUI textElement;
		

		private Camera worldCamera;

		public virtual Color color
		{
			get
			{
				if ( textElement != null )
				{
					return textElement.color;
				}
				return Color.white;
			}
			set
			{
				if ( textElement != null )
				{
					textElement.color = value;
				}
			}
		}

		public virtual string text
		{
			get
			{
				if ( textElement != null )
				{
					return textElement.text;
				}
				return string.Empty;
			}
			set
			{
				if ( textElement != null )
				{
					textElement.SetText(value, true);
				}
			}
		}

		public float fontSize
		{
			get
			{
				if ( textElement != null )
				{
					return textElement.fontSize;
				}
				return 12f;
			}
			set
			{
				if ( textElement != null )
				{
					textElement.fontSize = value;
				}
			}
		}

		public void SetText(string setText) {
			if (textElement != null) {
				textElement.SetText(setText, true);
			}
		}

		/// <summary>
		/// Only the brain's output camera is used. The virtual camera argument is ignored, and
		/// nothing changes when no brain is passed.
		/// </summary>
		public override void BindCamera(CinemachineVirtualCamera camera, CinemachineBrain worldCameraBrain = null) {
			if (worldCameraBrain != null) {
				worldCamera = worldCameraBrain.OutputCamera;
				if (canvasElement != null) {
					canvasElement.worldCamera = worldCameraBrain.OutputCamera;
				}
			}
		}


		public override void UnbindCamera() {
			worldCamera = null;
			if (canvasElement != null) {
				canvasElement.worldCamera = null;
			}
		}

		public override void VfxSystemInitController(FxController parent = null) {
			base.VfxSystemInitController(parent);
		}


		/// <summary>
		/// canvasElement is cleared before the base deinit, so any later UnbindCamera call leaves
		/// the canvas itself untouched.
		/// </summary>
		public override void VfxSystemDeinitController() {
			canvasElement = null;
			base.VfxSystemDeinitController();
		}

		private void LateUpdate() {
		}
	}
}
