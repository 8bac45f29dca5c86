/*
 * Keeps a name-to-object registry of resources and reports each change as an event. Registering or
 * unregistering queues a callback in the registry state. The system's Update later runs those
 * callbacks, and each adds an EventResourceRegistered event to the event system state. Components
 * takes both the registry and the event state from the application state during Init.
 */
using System.Collections.Generic;

namespace LansaLix
{
	public sealed class ResourceRegistrySystem : EcsSystem<ResourceRegistrySystem.Components>
	{
		public class State : State.IReadonly
		{
			public interface IReadonly
			{
				bool HasResource(string resourceName);

				T GetResource<T>(string resourceName) where T : class;
			}

			private readonly Dictionary<string, object> _resources = new Dictionary<string, object>();

			public readonly DeferredCallbacks<Components> deferredCallbacks = new DeferredCallbacks<Components>();

			public bool HasResource(string resourceName)
			{
				return _resources.ContainsKey(resourceName);
			}

			public T GetResource<T>(string resourceName) where T : class
			{
				if (_resources.TryGetValue(resourceName, out object value))
				{
					// A stored value of another type gives null, just as a missing name does.
					return value as T;
				}
				return default(T);
			}

			public void RegisterResource(string resourceName, object resource)
			{
				Log.Assert(LogGroups.Engine, !HasResource(resourceName), "Resource with given name was registered twice: " + resourceName);
				Log.Assert(LogGroups.Engine, resource != null, "Expected resource not to be null: " + resourceName);
				if (resource != null)
				{
					// Indexer assignment replaces any entry already stored under this name.
					_resources[resourceName] = resource;
					deferredCallbacks.AddCallback(delegate(Components comps)
					{
						comps.events.AddEvent(LansaLix.EcsEventSystem.EventResourceRegistered.Create(resourceName, register: true));
					});
				}
			}

			public void UnRegisterResource(string resourceName, object resource)
			{
				// The object comparison is by reference, so removal needs the same instance that
				// is stored under that name.
				if (_resources.TryGetValue(resourceName, out object value) && value == resource)
				{
					_resources.Remove(resourceName);
					deferredCallbacks.AddCallback(delegate(Components comps)
					{
						comps.events.AddEvent(LansaLix.EcsEventSystem.EventResourceRegistered.Create(resourceName, register: false));
					});
				}
			}
		}

		public sealed class Components : EcsComponents
		{
			public LansaLix.EcsEventSystem.EventSystemState events;

			public State resources;

			public override void Init(ClientApplicationState appState, GameState gameState)
			{
				events = appState.EventSystemState;
				resources = appState.ResourceRegistry;
			}
		}

		public override void Update(Components comps, GameState gameState)
		{
			// Queued registry changes become events here, during the update, rather than when the
			// change happens.
			comps.resources.deferredCallbacks.InvokeAll(comps);
		}
	}
}
