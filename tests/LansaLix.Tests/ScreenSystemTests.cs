using LansaLix.EcsEventSystem;
using Tayx.Graphy;
using UnityEngine;
using Xunit;

namespace LansaLix.Tests
{
    [Collection("EngineLoop")]
    public class ScreenSystemTests
    {
        /// <summary>
        /// One frame of the systems the screens need: the resource registry sends its registered
        /// events, the screen system handles them and updates the screens, then the engine frame.
        /// </summary>
        private static void Tick(ClientApplicationState appState, IEcsSystem resources, IEcsSystem screens)
        {
            resources.Update(appState);
            screens.Update(appState);
            EngineLoop.RunFrame();
        }

        private static ClientApplicationState StartScreenSystem(out IEcsSystem resources, out IEcsSystem screens)
        {
            EngineLoop.Reset();
            var appState = new ClientApplicationState();
            resources = new ResourceRegistrySystem();
            screens = new ScreenSystem();
            resources.Initialize(appState);
            screens.Initialize(appState);
            // Only the screen under test: drop the persistent screens ScreenSystem creates at start.
            appState.EventSystemState.GetEventDB().RemoveAllEvents();
            return appState;
        }

        /// <summary>
        /// The visual sits in a scene whose root carries the ApplicationBinding, and registers
        /// itself once the scene is bound to the application.
        /// </summary>
        private static GraphyScreenVisual LoadGraphyScene(ClientApplicationState appState, out GameObject root)
        {
            root = new GameObject("GraphyScene");
            var binding = root.AddComponent<ApplicationBinding>();
            root.AddComponent<GraphyManager>();
            var visual = root.AddComponent<GraphyScreenVisual>();
            binding.SetApplication(new ApplicationBinding.Components
            {
                resources = appState.ResourceRegistry,
                eventDB = appState.EventSystemState.GetEventDB(),
            });
            EngineLoop.RunFrame();
            return visual;
        }

        [Fact]
        public void OpensAndClosesAScreenWhoseVisualRegisteredThroughItsScene()
        {
            ClientApplicationState appState = StartScreenSystem(out IEcsSystem resources, out IEcsSystem screens);
            GraphyScreenVisual visual = LoadGraphyScene(appState, out GameObject root);
            Assert.True(appState.ResourceRegistry.HasResource(GraphyScreenVisual.ResourceName));

            appState.EventSystemState.AddEvent(EventScreenOpen.Create(ScreenName.Graphy));
            Tick(appState, resources, screens);

            Assert.True(appState.Screens.IsScreenOpen(ScreenName.Graphy));
            IScreen screen = appState.Screens.FindScreen(ScreenName.Graphy);
            Assert.IsType<GraphyScreen>(screen);
            Assert.Same(visual, screen.GetVisual());
            Assert.True(appState.Screens.IsScreenOpenAndVisible(ScreenName.Graphy, out _));

            appState.EventSystemState.AddEvent(EventScreenClose.Create(ScreenName.Graphy));
            Tick(appState, resources, screens);

            Assert.False(appState.Screens.IsScreenOpen(ScreenName.Graphy));
            Assert.False(visual.IsVisible());

            Object.Destroy(root);
            EngineLoop.RunFrame();
        }

        [Fact]
        public void AScreenOpenedBeforeItsSceneShowsTheVisualOnceItRegistersAndDropsItWithTheScene()
        {
            ClientApplicationState appState = StartScreenSystem(out IEcsSystem resources, out IEcsSystem screens);
            appState.EventSystemState.AddEvent(EventScreenOpen.Create(ScreenName.Graphy));
            Tick(appState, resources, screens);
            IScreen screen = appState.Screens.FindScreen(ScreenName.Graphy);
            Assert.True(screen.IsOpen());
            Assert.False(appState.Screens.IsScreenOpenAndVisible(ScreenName.Graphy, out _));

            // The scene loads later: its visual registers and the open screen shows it.
            GraphyScreenVisual visual = LoadGraphyScene(appState, out GameObject root);
            Tick(appState, resources, screens);
            Assert.Same(visual, screen.GetVisual());
            Assert.True(visual.IsVisible());
            Assert.True(appState.Screens.IsScreenOpenAndVisible(ScreenName.Graphy, out _));

            // The scene goes: the screen stays open, without a visual to show.
            Object.Destroy(root);
            EngineLoop.RunFrame();
            Tick(appState, resources, screens);
            Assert.True(screen.IsOpen());
            Assert.False(screen.HasVisual());
            Assert.False(appState.Screens.IsScreenOpenAndVisible(ScreenName.Graphy, out _));
        }
    }
}
