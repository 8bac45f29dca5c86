/*
 * Registers the Graphy screen. The screen does no per-update work, so showing and hiding go
 * entirely through its visual's overrides.
 */
using LansaLix.EcsEventSystem;
using LansaLix.Logging;

namespace LansaLix
{
	[ScreenName(ScreenName.Graphy)]
	public sealed class GraphyScreen : BaseScreen<GraphyScreenVisual, GraphyScreen.Components>
	{
		public sealed class Components : BaseScreen<GraphyScreenVisual, Components>.Components
		{
			public override void InitInternal(ClientApplicationState appState, GameState gameState) { }
		};

		public override ScreenName GetScreenName() => ScreenName.Graphy;
		public override string GetVisualResourceName() => GraphyScreenVisual.ResourceName;

		protected override void UpdateInternal(Components comps)
		{
		}
	}
}
