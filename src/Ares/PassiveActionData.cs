/*
 * Holds an action to run passively, the radius around it (Fix.Ratio(5, 1), which is five, by
 * default) and a display color for that radius, which defaults to opaque white because Color
 * components run from 0 to 1.
 */
using FixedPointy;
using UnityEngine;

namespace LansaLix.Ares
{
	[System.Serializable]
	public class PassiveActionData
	{
		[SerializeField]
		private ActionDataWrapper actionData;

		[SerializeField]
		private FixWrapper radius = new FixWrapper(Fix.Ratio(5, 1));

		[SerializeField]
		private Color radiusColor = new Color(1, 1, 1, 1);

		public Fix GetRadius()
		{
			return radius.ToFix();
		}

		public Color GetRadiusColor()
		{
			return radiusColor;
		}

		public ActionDataWrapper GetActionData()
		{
			return actionData;
		}
	}
}
