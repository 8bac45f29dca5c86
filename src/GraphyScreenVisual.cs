/*
 * Maps the base visual's visibility calls onto a GraphyManager component that StartInternal
 * fetches from the same GameObject; until then, or if the component is absent, it reports hidden.
 */
using Tayx.Graphy;

namespace LansaLix
{
	public sealed class GraphyScreenVisual : BaseScreenVisual
	{
		public const string ResourceName = "GraphyScreenVisual";

		private GraphyManager _graphy = null;

		protected override void StartInternal()
		{
			_graphy = GetComponent<GraphyManager>();
			Log.Assert(LogGroups.UI, _graphy != null, $"");
		}

		public override string GetResourceName() => ResourceName;

		public override bool IsVisible()
		{
			return _graphy != null && _graphy.IsActive();
		}

		public override void SetVisible(bool visible)
		{
			// ToggleActive flips the state, so it is called only when the current state differs
			// from the request.
			if ((_graphy != null) && (visible != _graphy.IsActive()))
			{
				_graphy.ToggleActive();
			}
		}


	}
}
