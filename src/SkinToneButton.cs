/*
 * Exposes a skin tone swatch's button and lets callers read or set the color shown by its image.
 */
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
	public sealed class SkinToneButton : MonoBehaviour
	{
		[SerializeField] private GameUIButton button;
		[SerializeField] private Image image;

		public GameUIButton GetButton()
		{
			return button;
		}

		public Color GetColor()
		{
			return image.color;
		}

		public void SetColor(Color c)
		{
			image.color = c;
		}
	}
}
