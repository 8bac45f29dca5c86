/*
 * Applies one shared set of application binding components to scenes and objects. Initialize binds
 * every scene already loaded. Update then binds each scene named by an EventSceneLoaded and the
 * ApplicationBinding found on the object carried by an EventNeedsAppBinding. The components are
 * taken from a pool in Init and returned in Deinit.
 */
using LansaLix;
using LansaLix.EcsEventSystem;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LansaLix
{
    // Binds the application's components onto ApplicationBinding instances in loaded scenes
    // and on game objects that request a binding
    public sealed class BindAppToSceneSystem : EcsSystem<BindAppToSceneSystem.Components>
    {
        public sealed class Components  : EcsComponents
        {
            public EventSystemState events;
            public ApplicationBinding.Components bindingComps;

            public ApplicationBinding.Components BindingComps => bindingComps;

            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                events = appState.EventSystemState;
                // This single pooled instance is handed to every scene and object binding; it
                // stays borrowed until Deinit releases it.
                bindingComps = ComponentsUtil.GetCompsFromPool<ApplicationBinding.Components>(appState);
            }

            public override void Deinit()
            {
                ComponentsUtil.ReleaseCompsToPool(ref bindingComps);
            }
        }

        public override void Initialize(Components comps)
        {
            comps.events.Subscribe<EventSceneLoaded>(SystemId.BindAppToScene);
            comps.events.Subscribe<EventNeedsAppBinding>(SystemId.BindAppToScene);
            
            // Scenes already loaded when the system starts are bound here; scenes loaded
            // afterwards reach the system as EventSceneLoaded.
            for (var i = 0; i < SceneManager.sceneCount; ++i)
            {
                var scene = SceneManager.GetSceneAt(i);
                scene.SetApplicationBindings(comps.BindingComps);
            }
        }

        public override void Deinitialize(Components comps)
        {
            comps.events.Unsubscribe<EventSceneLoaded>(SystemId.BindAppToScene);
            comps.events.Unsubscribe<EventNeedsAppBinding>(SystemId.BindAppToScene);
        }

        public override void Update(Components comps, GameState gameState)
        {
            var eventDB = comps.events.GetEventDB();

            foreach (var ev in eventDB.GetUnhandledEventsForSystem(SystemId.BindAppToScene, comps.events))
            {
                if (ev is EventSceneLoaded eventSceneLoaded)
                {
                    // The scene is found by name; if no loaded scene matches, IsValid is false and
                    // nothing is bound.
                    var scene = SceneManager.GetSceneByName(eventSceneLoaded.GetSceneName());
                    if (scene.IsValid())
                    {
                        scene.SetApplicationBindings(comps.BindingComps);
                    }
                    // Marked handled whether or not a scene was bound, so a missing scene is not
                    // looked up again on later updates.
                    ev.SetHandledBy(SystemId.BindAppToScene);
                }
                else if (ev is EventNeedsAppBinding eventNeedsAppBinding)
                {
                    var targetObject = eventNeedsAppBinding.GetGameObject();
                    // A null game object yields a null binding through the null-conditional call,
                    // and the object is skipped.
                    var appBinding = targetObject?.FindApplicationBinding(true);
                    if (appBinding != null)
                    {
                        appBinding.SetApplication(comps.BindingComps);
                    }
                    // Marked handled even when no ApplicationBinding was found, so the request is
                    // dropped rather than retried.
                    ev.SetHandledBy(SystemId.BindAppToScene);
                }
            }
        }
    }
}
