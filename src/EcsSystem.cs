/*
 * Base class for a system that works on a pooled component bundle of type T. Each entry point
 * rents a T initialized with the current game state and passes it to a virtual overload that
 * subclasses override. It returns the bundle to the pool when the using block ends, so the bundle
 * is valid only during that call. Exceptions thrown by a subclass are caught and handed to
 * ErrorTracking rather than reaching the caller. OnEnterState calls a state hook given as a
 * MethodInfo and builds its argument list in shared static arrays.
 */
using System;
using System.Reflection;
using LansaLix.ReplaySystem;
using UnityEngine.Profiling;

namespace LansaLix
{
    public abstract class EcsSystem<T> : IEcsSystem where T : EcsComponents, new()
    {
        /// <summary>
        /// Reused argument arrays for reflective calls; each OnEnterState overwrites their
        /// contents, so an array returned by GetInvokeParams holds only the latest arguments.
        /// </summary>
        private static object[] _invokeOneParam = new object[1];
        private static object[] _invokeTwoParams = new object[2];

        public void Initialize(ClientApplicationState appState)
        {
            try
            {
                // The handle is disposed at the end of the block, returning comps to the pool even
                // when Initialize throws; the catch below then reports the exception.
                using (ComponentsUtil.GetCompsFromPool<T>(appState, out T comps))
                {
                    Log.Info(LogGroups.Engine, "Debug taking long to start: EcsSystem.Initialize before "+GetType().Name);   
                    Initialize(comps);
                    Log.Info(LogGroups.Engine, "Debug taking long to start: EcsSystem.Initialize after "+GetType().Name);
                }
            }
            catch (Exception e)
            {
                appState.ErrorTracking.HandleExceptionTracking(e);
            }
        } 
        public virtual void Initialize(T comps)
        {
        }

        public void Deinitialize(ClientApplicationState appState)
        {
            try
            {
                using (ComponentsUtil.GetCompsFromPool<T>(appState, out T comps))
                {
                    Deinitialize(comps);
                }
            }
            catch (Exception e)
            {
                appState.ErrorTracking.HandleExceptionTracking(e);
            }
        }
        public virtual void Deinitialize(T comps)
        {
        }

        public void Update(ClientApplicationState appState)
        {
            try
            {
                using (ComponentsUtil.GetCompsFromPool<T>(appState, out T comps))
                {
                    // The game state is read again here and passed alongside comps, which were
                    // initialized from their own call to GetGameState.
                    Update(comps, appState.GameFsm.GetGameState());
                }
            }
            catch (Exception e)
            {
                appState.ErrorTracking.HandleExceptionTracking(e);
            }
        }
        public virtual void Update(T comps, GameState gameState)
        {
        }

        public void OnEnterState(MethodInfo onEnterStateFn, GameState gameState, ClientApplicationState appState, bool didTransitionInFail)
        {
            try
            {
                using (ComponentsUtil.GetCompsFromPool<T>(appState, out T comps))
                {
                    // Transition-out states get two arguments, comps and didTransitionInFail, to
                    // match the extra bool on the TransitionOut hooks; every other state gets
                    // comps alone, and a wrong argument count would make Invoke throw.
                    object[] invokeParams = (gameState.IsTransitionOut()) ? 
                        GetInvokeParams(comps, didTransitionInFail) :
                        GetInvokeParams(comps);

                    // MethodInfo.Invoke wraps an exception thrown inside the hook in a
                    // TargetInvocationException, which is what reaches the catch below.
                    onEnterStateFn.Invoke(this, invokeParams);
                }
            }
            catch (Exception e)
            {
                appState.ErrorTracking.HandleExceptionTracking(e);
            }
        }

        private static object[] GetInvokeParams(object param1)
        {
            _invokeOneParam[0] = param1;
            return _invokeOneParam;
        }

        private static object[] GetInvokeParams(object param1, object param2)
        {
            _invokeTwoParams[0] = param1;
            _invokeTwoParams[1] = param2;
            return _invokeTwoParams;
        }

        /// <summary>
        /// The state hooks come in the two shapes that OnEnterState supplies: TransitionOut hooks
        /// take comps plus whether the transition in failed, and all others take only comps. The
        /// defaults do nothing, so a subclass overrides just the states it reacts to.
        /// </summary>
        public virtual void OnEnterState_InitTransitionOut(T comps, bool transitionInFailed)
        {
        }

        public virtual void OnEnterState_MainMenuTransitionIn(T comps)
        {
        } 

        public virtual void OnEnterState_MainMenu(T comps)
        {        
    
        }

        public virtual void OnEnterState_MainMenuTransitionOut(T comps, bool transitionInFailed)
        {
        }

        public virtual void OnEnterState_CreditsTransitionIn(T comps)
        {
        } 

        public virtual void OnEnterState_Credits(T comps)
        {        
    
        }

        public virtual void OnEnterState_CreditsTransitionOut(T comps, bool transitionInFailed)
        {
        }

        public virtual void OnEnterState_LoginQueueTransitionIn(T comps)
        {
        } 

        public virtual void OnEnterState_LoginQueue(T comps)
        {        
    
        }

        public virtual void OnEnterState_LoginQueueTransitionOut(T comps, bool transitionInFailed)
        {
        }

        public virtual void OnEnterState_WorldTransitionIn(T comps)
        {
        } 

        public virtual void OnEnterState_World(T comps)
        {        
    
        }

        public virtual void OnEnterState_WorldTransitionOut(T comps, bool transitionInFailed)
        {
        }

        public virtual void OnEnterState_EndRunTransitionIn(T comps)
        {
        } 

        public virtual void OnEnterState_EndRun(T comps)
        {        
    
        }

        public virtual void OnEnterState_EndRunTransitionOut(T comps, bool transitionInFailed)
        {
        }

        public virtual void OnEnterState_ErrorTransitionIn(T comps)
        {
        } 

        public virtual void OnEnterState_Error(T comps)
        {        
    
        }

        public virtual void OnEnterState_ErrorTransitionOut(T comps, bool transitionInFailed)
        {
        }

        public virtual void OnEnterState_ShutDownTransitionIn(T comps)
        {
        }

        public virtual void OnEnterState_ShutDown(T comps)
        {
        }
    }
}
