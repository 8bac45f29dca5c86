/*
 * Keeps an ordered registry of ECS systems, each wrapped in a SystemState that stores its
 * registration position. Each wrapper uses reflection to map GameState values to the system's
 * public overriding methods named OnEnterState_ followed by a state name. SystemsState initializes
 * every system once, with an assertion against a repeat, and deinitializes them once, guarded by a
 * flag. On each state entry it asks every wrapper to dispatch its matching method, and it stops
 * dispatching after deinitialization. The IReadonly interfaces expose only lookup by system and
 * index.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using LansaLix;

namespace LansaLix
{
    public sealed class SystemsState : SystemsState.IReadonly
    {
        public List<SystemState> systems = new List<SystemState>();

        public bool initialized, deinitialized;

        public bool TryGetSystemState(IEcsSystem system, out SystemState.IReadonly systemState)
        {
            // This is a linear search that returns the first matching entry, so if a system is
            // added twice only the earlier entry is found; the result is null when the system was
            // never added.
            SystemState result = systems.Find(s => s.GetSystem() == system);
            systemState = result;
            return result != null;
        }

        public int GetSystemIndex(IEcsSystem system)
        {
            // An unregistered system yields -1 rather than throwing.
            if (!TryGetSystemState(system, out SystemState.IReadonly systemState))
            {
                return -1;
            }
            return systemState.GetIndex();
        }

        public void AddSystem(IEcsSystem system)
        {
            // The index is the count before adding, so it matches the entry's position in systems
            // while the list is only appended to.
            systems.Add(new SystemState(system, systems.Count));
        }

        public void InitializeSystems(ClientApplicationState appState)
        {
            Log.Info(LogGroups.Engine, "InitializeSystems");
            // The flag is set only after every system has initialized, so a second call fails this
            // check.
            Log.Assert(LogGroups.Engine, !initialized, "");
            foreach (SystemState systemState in systems)
            {
                systemState.GetSystem().Initialize(appState);
            }
            initialized = true;
        }

        public void DeinitializeSystems(ClientApplicationState appState)
        {
            // Repeated calls are no-ops once the flag is set.
            if (!deinitialized)
            {
                Log.Info(LogGroups.Engine, "DeinitializeSystems");
                foreach (SystemState systemState in systems)
                {
                    systemState.GetSystem().Deinitialize(appState);
                }
                deinitialized = true;
            }
        }

        public void InvokeEnterStateMethods(GameState gameState, ClientApplicationState appState, bool didTransitionInFail)
        {
            // After deinitialization no system receives enter calls.
            if (!deinitialized)
            {
                Log.Info(LogGroups.Engine, $"Calling system Enter methods for {gameState}");
                foreach (SystemState systemState in systems)
                {
                    systemState.InvokeOnEnterState(gameState, appState, didTransitionInFail);
                }
            }
        }

        public interface IReadonly
        {
            bool TryGetSystemState(IEcsSystem system, out SystemState.IReadonly systemState);
            int GetSystemIndex(IEcsSystem system);
        }
    }

    public sealed class SystemState : SystemState.IReadonly
    {
        private IEcsSystem _system;
        private int _index;
        /// <summary>
        /// This map is filled once in the constructor and holds at most one method per state.
        /// </summary>
        private Dictionary<GameState, MethodInfo> _enterFns = new Dictionary<GameState, MethodInfo>();

        public SystemState(IEcsSystem system, int index)
        {
            _system = system;
            _index = index;
            SetEnterFns();
        }

        public IEcsSystem GetSystem() => _system;

        public int GetIndex() => _index;

        private void SetEnterFns()
        {
            string prefix = "OnEnterState_";
            MethodInfo[] systemMethods = _system.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            for (int i = 0; i < systemMethods.Length; ++i)
            {
                if (systemMethods[i].GetCustomAttributes(typeof(CompilerGeneratedAttribute), true).Length > 0)
                {
                    continue;
                }
                if (systemMethods[i].IsOverride())
                {
                    string methodName = systemMethods[i].Name;
                    if (methodName.StartsWith(prefix))
                    {
                        // For example, OnEnterState_MainMenu yields MainMenu, which parses to that
                        // GameState value if the enum defines it.
                        string stateString = methodName.Substring(prefix.Length);
                        if (Enum.TryParse(stateString, out GameState gameState))
                        {
                            // The indexer overwrites, so a later method mapping to the same state
                            // replaces an earlier one.
                            _enterFns[gameState] = systemMethods[i];
                        }
                        else
                        {
                            // A name that does not parse is only logged and never registered.
                            Log.Error(LogGroups.Engine, $"Unknown state {stateString} from {methodName} for system {_system.GetType().Name}");
                        }
                    }
                }
            }
        }
        
        public void InvokeOnEnterState(GameState gameState, ClientApplicationState appState, bool didTransitionInFail)
        {
            // States with no registered method are skipped silently.
            if (_enterFns.ContainsKey(gameState))
            {
                _system.OnEnterState(_enterFns[gameState], gameState, appState, didTransitionInFail);
            }
        }

        public interface IReadonly
        {
            IEcsSystem GetSystem();
            int GetIndex();
        }
    }
}
