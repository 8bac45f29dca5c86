// Stand-in for Unity's frame loop (the engine can't be had here). Unity runs it itself; here the host program and
// the tests call EngineLoop.RunFrame() once per frame. It walks the player loop (PlayerLoop.GetCurrentPlayerLoop,
// with the systems that CustomUnityLoop inserts), and at Unity's built-in steps calls the MonoBehaviour messages
// (Start, FixedUpdate, Update, LateUpdate), resumes coroutines and Invokes, and ends the objects that Destroy queued.
// As Unity does, it puts a synchronization context on the thread that runs the frames, so that an await on that
// thread continues there, in a later frame's Update.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.LowLevel;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static int s_DestroyedGameObjects;
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<ScriptableObject> s_ScriptableObjects = new List<ScriptableObject>();
        private static readonly List<(Object obj, float time)> s_PendingDestroys = new List<(Object, float)>();
        private static readonly Dictionary<MonoBehaviour, System.Threading.CancellationTokenSource> s_DestroyTokens = new Dictionary<MonoBehaviour, System.Threading.CancellationTokenSource>();
        private static long s_Sequence;
        private static bool s_BehavioursDirty;
        private static float s_FixedAccumulator;
        private static bool s_InFrame;
        private static bool s_QuitRequested;
        private static bool s_QuitDone;

        internal static readonly CoroutineRunner Coroutines = new CoroutineRunner();
        internal static readonly InvokeRunner Invokes = new InvokeRunner();

        private static int s_MainThreadId = Environment.CurrentManagedThreadId;

        /// <summary>The main thread is the one that runs the frames (before the first frame: the one that first used the engine).</summary>
        internal static bool IsMainThread => Environment.CurrentManagedThreadId == s_MainThreadId;

        /// <summary>True once Application.Quit went through (wantsToQuit allowed it): the host stops calling RunFrame.</summary>
        public static bool QuitRequested => s_QuitRequested;

        /// <summary>The number of frames run so far.</summary>
        public static int FrameCount => Time.frameCount;

        /// <summary>
        /// Runs one frame, with the real time since the last frame as its delta time, paced as Unity paces its player:
        /// with QualitySettings.vSyncCount set, one frame every vSyncCount refreshes of the screen; else at
        /// Application.targetFrameRate when one is set; else as fast as the frames run.
        /// </summary>
        public static void RunFrame()
        {
            WaitForNextFrame();
            RunFrame(-1f);
        }

        private static readonly System.Diagnostics.Stopwatch s_PaceClock = System.Diagnostics.Stopwatch.StartNew();
        private static double s_NextFrameAt;

        private static void WaitForNextFrame()
        {
            double interval = 0.0;
            if (QualitySettings.vSyncCount > 0) interval = QualitySettings.vSyncCount / Screen.currentResolution.refreshRateRatio.value;
            else if (Application.targetFrameRate > 0) interval = 1.0 / Application.targetFrameRate;
            double now = s_PaceClock.Elapsed.TotalSeconds;
            if (now < s_NextFrameAt)
            {
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(s_NextFrameAt - now));
                now = s_PaceClock.Elapsed.TotalSeconds;
            }
            s_NextFrameAt += interval;
            // A frame that starts late counts the next interval from its own start.
            if (s_NextFrameAt <= now) s_NextFrameAt = now + interval;
        }

        /// <summary>
        /// Runs one frame. A deltaTime of zero or more is used as the frame's unscaled delta time (the tests drive
        /// time this way); a negative one takes the real time elapsed since the last frame.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            if (s_InFrame) throw new InvalidOperationException("EngineLoop.RunFrame is already running.");
            s_InFrame = true;
            s_MainThreadId = Environment.CurrentManagedThreadId;
            if (System.Threading.SynchronizationContext.Current == null)
                System.Threading.SynchronizationContext.SetSynchronizationContext(s_SyncContext);
            try
            {
                Time.BeginFrame(deltaTime);
                PlayerLoopSystem loop = UnityEngine.LowLevel.PlayerLoop.CurrentLoopForRun;
                if (loop.subSystemList != null)
                {
                    foreach (PlayerLoopSystem phase in loop.subSystemList)
                    {
                        if (phase.type == typeof(UnityEngine.PlayerLoop.FixedUpdate))
                        {
                            int steps = FixedSteps();
                            for (int i = 0; i < steps; i++)
                            {
                                Time.BeginFixedStep();
                                RunSystem(phase);
                            }
                            Time.EndFixedSteps();
                        }
                        else
                        {
                            RunSystem(phase);
                        }
                    }
                }
                ProcessDestroys(true);
            }
            finally
            {
                s_InFrame = false;
            }
            if (s_QuitRequested && !s_QuitDone) DoQuit();
        }

        private static int FixedSteps()
        {
            float fixedDelta = Time.fixedDeltaTime;
            if (fixedDelta <= 0f) return 0;
            s_FixedAccumulator += Time.deltaTime;
            int steps = 0;
            float maxSteps = Time.maximumDeltaTime / fixedDelta;
            while (s_FixedAccumulator >= fixedDelta && steps < maxSteps)
            {
                s_FixedAccumulator -= fixedDelta;
                steps++;
            }
            if (steps >= maxSteps) s_FixedAccumulator = 0f;
            return steps;
        }

        private static void RunSystem(PlayerLoopSystem system)
        {
            if (system.updateDelegate != null)
            {
                try { system.updateDelegate(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            RunBuiltIn(system.type);
            if (system.subSystemList != null)
            {
                foreach (PlayerLoopSystem sub in system.subSystemList)
                    RunSystem(sub);
            }
        }

        private static void RunBuiltIn(Type type)
        {
            if (type == null) return;
            if (type == typeof(UnityEngine.PlayerLoop.EarlyUpdate.UpdatePreloading)) SceneManager.UpdatePendingOperations();
            else if (type == typeof(UnityEngine.PlayerLoop.EarlyUpdate.ExecuteMainThreadJobs)) RunMainThreadJobs();
            else if (type == typeof(UnityEngine.PlayerLoop.FixedUpdate.ScriptRunBehaviourFixedUpdate)) { RunStarts(); CallOnBehaviours(MessageCache.FixedUpdate, false); }
            else if (type == typeof(UnityEngine.PlayerLoop.FixedUpdate.ScriptRunDelayedFixedFrameRate)) Coroutines.Resume(CoroutineRunner.Phase.FixedUpdate);
            else if (type == typeof(UnityEngine.PlayerLoop.Update.ScriptRunBehaviourUpdate)) { RunStarts(); CallOnBehaviours(MessageCache.Update, false); }
            else if (type == typeof(UnityEngine.PlayerLoop.Update.ScriptRunDelayedDynamicFrameRate)) { Invokes.Run(); Coroutines.Resume(CoroutineRunner.Phase.Update); }
            else if (type == typeof(UnityEngine.PlayerLoop.Update.ScriptRunDelayedTasks)) s_SyncContext.Execute();
            else if (type == typeof(UnityEngine.PlayerLoop.PreLateUpdate.ScriptRunBehaviourLateUpdate)) CallOnBehaviours(MessageCache.LateUpdate, false);
            else if (type == typeof(UnityEngine.PlayerLoop.PostLateUpdate.PlayerSendFrameComplete)) Coroutines.Resume(CoroutineRunner.Phase.EndOfFrame);
        }

        private static readonly MainThreadSynchronizationContext s_SyncContext = new MainThreadSynchronizationContext();

        /// <summary>Unity's synchronization context of the main thread: what is posted runs in Update.</summary>
        private sealed class MainThreadSynchronizationContext : System.Threading.SynchronizationContext
        {
            private readonly System.Collections.Concurrent.ConcurrentQueue<(System.Threading.SendOrPostCallback callback, object state, System.Threading.ManualResetEventSlim done)> m_Queue =
                new System.Collections.Concurrent.ConcurrentQueue<(System.Threading.SendOrPostCallback, object, System.Threading.ManualResetEventSlim)>();

            public override System.Threading.SynchronizationContext CreateCopy() => this;

            public override void Post(System.Threading.SendOrPostCallback d, object state) => m_Queue.Enqueue((d, state, null));

            public override void Send(System.Threading.SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (System.Threading.ManualResetEventSlim done = new System.Threading.ManualResetEventSlim(false))
                {
                    m_Queue.Enqueue((d, state, done));
                    done.Wait();
                }
            }

            internal void Execute()
            {
                int count = m_Queue.Count;
                for (int i = 0; i < count && m_Queue.TryDequeue(out var item); i++)
                {
                    try { item.callback(item.state); }
                    catch (Exception e) { Debug.LogException(e); }
                    finally { item.done?.Set(); }
                }
            }
        }

        private static readonly System.Collections.Concurrent.ConcurrentQueue<Action> s_MainThreadJobs = new System.Collections.Concurrent.ConcurrentQueue<Action>();

        /// <summary>Runs an action on the frame loop's thread, early in the next frame (any thread may call it).</summary>
        internal static void PostToMainThread(Action job) => s_MainThreadJobs.Enqueue(job);

        private static void RunMainThreadJobs()
        {
            int count = s_MainThreadJobs.Count;
            for (int i = 0; i < count && s_MainThreadJobs.TryDequeue(out Action job); i++)
            {
                try { job(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // ---- registry ----

        internal static void Register(GameObject go) => s_GameObjects.Add(go);

        internal static void RegisterScriptableObject(ScriptableObject so) => s_ScriptableObjects.Add(so);

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
                if (!go.m_Destroyed) yield return go;
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (typeof(GameObject).IsAssignableFrom(type))
            {
                foreach (GameObject go in AllGameObjects())
                    if (includeInactive || go.activeInHierarchy) yield return go;
                yield break;
            }
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object))
            {
                foreach (GameObject go in AllGameObjects())
                {
                    if (!includeInactive && !go.activeInHierarchy) continue;
                    foreach (Component c in go.m_Components.ToArray())
                    {
                        if (c.m_Destroyed || !type.IsInstanceOfType(c)) continue;
                        yield return c;
                    }
                }
            }
            if (!typeof(Component).IsAssignableFrom(type))
            {
                foreach (ScriptableObject so in s_ScriptableObjects.ToArray())
                    if (!so.m_Destroyed && type.IsInstanceOfType(so)) yield return so;
            }
        }

        internal static Type FindType(string className)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = assembly.GetType(className, false);
                if (t != null) return t;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types)
                    if (t.Name == className) return t;
            }
            return null;
        }

        // ---- components and activation ----

        internal static Component AddComponent(GameObject go, Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType);
                return null;
            }
            if (go.m_Destroyed) return null;

            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                Transform existing = go.transform;
                if (existing != null && existing.GetType() == componentType) return null;
                return ReplaceTransform(go, componentType);
            }

            if (componentType.GetCustomAttributes(typeof(DisallowMultipleComponent), true).Length > 0 && go.FindComponent(componentType) != null)
            {
                Debug.LogWarning("Can't add component '" + componentType.Name + "' to " + go.name + " because such a component is already added.");
                return null;
            }

            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && go.FindComponent(t) == null && !t.IsAbstract) AddComponent(go, t);
            }

            Component c = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(go, c);
            if (c is MonoBehaviour mb && go.activeInHierarchy)
                AwakeAndEnable(mb);
            return c;
        }

        internal static void AttachComponent(GameObject go, Component c)
        {
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (c is MonoBehaviour mb) RegisterBehaviour(mb);
        }

        internal static void RegisterBehaviour(MonoBehaviour mb)
        {
            object[] orders = mb.GetType().GetCustomAttributes(typeof(DefaultExecutionOrder), true);
            mb.m_ExecutionOrder = orders.Length > 0 ? ((DefaultExecutionOrder)orders[0]).order : 0;
            mb.m_Sequence = ++s_Sequence;
            s_Behaviours.Add(mb);
            s_BehavioursDirty = true;
        }

        private static Component ReplaceTransform(GameObject go, Type transformType)
        {
            Transform old = go.transform;
            Transform t = (Transform)Activator.CreateInstance(transformType, true);
            t.m_GameObject = go;
            if (old != null)
            {
                t.m_LocalPosition = old.m_LocalPosition;
                t.m_LocalRotation = old.m_LocalRotation;
                t.m_LocalScale = old.m_LocalScale;
                t.m_Parent = old.m_Parent;
                if (old.m_Parent != null)
                {
                    int i = old.m_Parent.m_Children.IndexOf(old);
                    old.m_Parent.m_Children[i] = t;
                }
                foreach (Transform child in old.m_Children)
                {
                    child.m_Parent = t;
                    t.m_Children.Add(child);
                }
                old.m_Children.Clear();
                old.m_Destroyed = true;
                go.m_Components[0] = t;
            }
            else
            {
                go.m_Components.Insert(0, t);
            }
            return t;
        }

        internal static void OnActiveInHierarchyChanged(GameObject go, bool active)
        {
            if (active) Activate(go);
            else Deactivate(go);
        }

        private static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed && ReferenceEquals(mb.m_GameObject, go) && go.activeInHierarchy)
                    AwakeAndEnable(mb);
            foreach (Transform child in go.transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf) Activate(child.gameObject);
        }

        private static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed)
                {
                    Disable(mb);
                    Coroutines.StopAll(mb);
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf) Deactivate(child.gameObject);
        }

        internal static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                MessageCache.Call(mb, MessageCache.Awake);
            }
            if (mb.m_Enabled && !mb.m_OnEnableCalled && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
            {
                mb.m_OnEnableCalled = true;
                MessageCache.Call(mb, MessageCache.OnEnable);
            }
        }

        private static void Disable(MonoBehaviour mb)
        {
            if (mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                MessageCache.Call(mb, MessageCache.OnDisable);
            }
        }

        internal static void OnEnabledChanged(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour mb) || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy) return;
            if (mb.m_Enabled) AwakeAndEnable(mb);
            else Disable(mb);
        }

        internal static void AwakeScriptableObject(ScriptableObject so)
        {
            MessageCache.Call(so, MessageCache.Awake);
            MessageCache.Call(so, MessageCache.OnEnable);
        }

        private static IEnumerable<MonoBehaviour> BehavioursInOrder()
        {
            if (s_BehavioursDirty)
            {
                s_Behaviours.RemoveAll(b => b.m_Destroyed);
                MonoBehaviour[] sorted = s_Behaviours.OrderBy(b => b.m_ExecutionOrder).ThenBy(b => b.m_Sequence).ToArray();
                s_Behaviours.Clear();
                s_Behaviours.AddRange(sorted);
                s_BehavioursDirty = false;
            }
            return s_Behaviours.ToArray();
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour mb in BehavioursInOrder())
            {
                if (mb.m_Destroyed || mb.m_Started || !mb.m_OnEnableCalled) continue;
                mb.m_Started = true;
                object result = MessageCache.Call(mb, MessageCache.Start);
                if (result is System.Collections.IEnumerator routine && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
                    Coroutines.Start(mb, routine, "Start");
            }
        }

        private static void CallOnBehaviours(string message, bool includeNotStarted)
        {
            foreach (MonoBehaviour mb in BehavioursInOrder())
            {
                if (mb.m_Destroyed || !mb.m_OnEnableCalled) continue;
                if (!includeNotStarted && !mb.m_Started) continue;
                MessageCache.Call(mb, message);
            }
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (obj.m_DestroyQueued) return;
            if (delay <= 0f) obj.m_DestroyQueued = true;
            s_PendingDestroys.Add((obj, Time.time + Mathf.Max(0f, delay)));
        }

        private static void ProcessDestroys(bool endOfFrame)
        {
            if (s_PendingDestroys.Count == 0) return;
            float now = Time.time;
            List<(Object obj, float time)> due = s_PendingDestroys.FindAll(p => p.time <= now || p.obj.m_DestroyQueued);
            s_PendingDestroys.RemoveAll(p => p.time <= now || p.obj.m_DestroyQueued);
            foreach ((Object obj, float _) in due)
                DestroyNow(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsNativeObjectAlive(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go, true);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    obj.m_DestroyQueued = false;
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                case ScriptableObject so:
                    MessageCache.Call(so, MessageCache.OnDisable);
                    MessageCache.Call(so, MessageCache.OnDestroy);
                    so.m_Destroyed = true;
                    s_ScriptableObjects.Remove(so);
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go, bool detach)
        {
            if (go.m_Destroyed) return;
            if (go.activeInHierarchy) Deactivate(go);
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) MessageCache.Call(mb, MessageCache.OnDestroy);
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
                DestroyGameObject(child.gameObject, false);
            // As in Unity, an object's parts still count as alive in its children's OnDestroy (a scene's objects
            // unregister from its root's ApplicationBinding there).
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb) EndBehaviour(mb);
            }
            Transform tr = go.transform;
            if (detach && tr.m_Parent != null)
            {
                Transform parent = tr.m_Parent;
                parent.m_Children.Remove(tr);
                if (!parent.m_Destroyed) MessageCache.SendToBehaviours(parent.gameObject, "OnTransformChildrenChanged");
            }
            foreach (Component c in go.m_Components)
                c.m_Destroyed = true;
            go.m_Destroyed = true;
            // As in Unity, destroying costs the same however many objects there are: the destroyed ones leave the
            // list in one pass once they are half of it, not each in a scan of the list.
            if (++s_DestroyedGameObjects > s_GameObjects.Count / 2)
            {
                s_GameObjects.RemoveAll(g => g.m_Destroyed);
                s_DestroyedGameObjects = 0;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy) Disable(mb);
                if (mb.m_Awoken) MessageCache.Call(mb, MessageCache.OnDestroy);
                EndBehaviour(mb);
            }
            c.m_GameObject?.m_Components.Remove(c);
            c.m_Destroyed = true;
        }

        private static void EndBehaviour(MonoBehaviour mb)
        {
            Coroutines.StopAll(mb);
            Invokes.Cancel(mb, null);
            mb.m_Destroyed = true;
            s_BehavioursDirty = true;
            if (s_DestroyTokens.TryGetValue(mb, out System.Threading.CancellationTokenSource cts))
            {
                s_DestroyTokens.Remove(mb);
                cts.Cancel();
            }
        }

        internal static System.Threading.CancellationToken DestroyToken(MonoBehaviour mb)
        {
            if (!s_DestroyTokens.TryGetValue(mb, out System.Threading.CancellationTokenSource cts))
            {
                cts = new System.Threading.CancellationTokenSource();
                if (mb.m_Destroyed) cts.Cancel();
                else s_DestroyTokens[mb] = cts;
            }
            return cts.Token;
        }

        /// <summary>Destroys every object of the given scene (a scene load in Single mode).</summary>
        internal static void DestroySceneObjects(int sceneHandle)
        {
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (go.m_Destroyed || go.transform.m_Parent != null) continue;
                if (go.m_SceneHandle == sceneHandle) DestroyGameObject(go, true);
            }
        }

        // ---- application ----

        internal static void SendToAll(string message, object arg)
        {
            foreach (MonoBehaviour mb in BehavioursInOrder())
            {
                if (mb.m_Destroyed || !mb.m_OnEnableCalled) continue;
                MessageCache.SendMessage(mb, message, arg);
            }
        }

        internal static void RequestQuit()
        {
            if (s_QuitRequested) return;
            s_QuitRequested = true;
            if (!s_InFrame) DoQuit();
        }

        private static void DoQuit()
        {
            s_QuitDone = true;
            foreach (MonoBehaviour mb in BehavioursInOrder())
            {
                if (mb.m_Destroyed || !mb.m_Awoken) continue;
                MessageCache.SendMessage(mb, "OnApplicationQuit", null);
            }
            Application.RaiseQuitting();
            // Unity writes the player's preferences to disk at quit.
            PlayerPrefs.Save();
            // Then, as when Unity's player closes, every object is disabled and destroyed.
            foreach (GameObject go in s_GameObjects.ToArray())
                if (!go.m_Destroyed && go.transform.m_Parent == null) DestroyGameObject(go, true);
        }

        /// <summary>
        /// Forgets every object, behaviour, coroutine, pending call and added input device (tests start each case from an
        /// empty world). The forgotten objects count as destroyed, so that a reference kept to one (a singleton) compares
        /// equal to null.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in s_GameObjects)
            {
                foreach (Component c in go.m_Components)
                    c.m_Destroyed = true;
                go.m_Destroyed = true;
            }
            foreach (ScriptableObject so in s_ScriptableObjects)
                so.m_Destroyed = true;
            s_GameObjects.Clear();
            s_DestroyedGameObjects = 0;
            s_Behaviours.Clear();
            s_ScriptableObjects.Clear();
            s_PendingDestroys.Clear();
            s_DestroyTokens.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            s_QuitRequested = false;
            s_QuitDone = false;
            Application.ResetQuitHandlers();
            s_FixedAccumulator = 0f;
            Time.Reset();
            SceneManager.Reset();
            UnityEngine.InputSystem.InputSystem.Reset();
            PlayerPrefs.Reload();
            // Unity's context goes on the thread that starts the engine, even one that holds another (a test runner's).
            System.Threading.SynchronizationContext.SetSynchronizationContext(s_SyncContext);
        }
    }
}
