/*
 * Keeps every loaded navmesh of one world, keyed by entity handle, and answers navigation queries
 * against them: closest point, random point, path and raycast. Each query call builds a
 * short-lived NavigationQuery and disposes it before returning. Calls that take only a point
 * choose the navmesh by scanning the enabled navmeshes in handle order and taking the first whose
 * 2d bounds contain that point. Calls that take a handle look the navmesh up directly and do not
 * check whether it is enabled. Navmeshes come from binary tile files under StreamingAssets, in one
 * of two tile formats. Dynamic obstacles are added to and removed from loaded navmeshes.
 * Unregistering a navmesh invalidates any externally registered queries bound to it, and every
 * method that modifies state first asserts that the prediction debug mode is off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using FixedPointy;
using LansaLix.Ares.WorldHandle;
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace LansaLix.Ares.Navigation
{

    public partial class WorldStateNavigation: IDisposable, WorldStateNavigation.IReadonly
    {
        /// <summary>
        /// Compiled out unless LANSALIX_DEVELOPMENT is defined, so calls to it vanish entirely in
        /// other builds, including argument evaluation at the call site.
        /// </summary>
        [Conditional("LANSALIX_DEVELOPMENT")]
        public void ToggleDebugNavDisplay()
        {
            // Flips the flag and then passes the new value to listeners, so subscribers always
            // receive the state that is now in effect.
            debugDisplayActive = !debugDisplayActive;
            ListenerDebugNavDisplayActive?.Invoke(debugDisplayActive);
        }

        /// <summary>
        /// Like ToggleDebugNavDisplay, this is compiled out unless LANSALIX_DEVELOPMENT is defined,
        /// so gizmo listeners only fire in development builds.
        /// </summary>
        [Conditional("LANSALIX_DEVELOPMENT")]
        public void NotifyGizmoDraw()
        {
            ListenerDebugGizmoDraw?.Invoke();
        }

        /// <summary>
        /// Rebuilt on every access from Application.dataPath, which places navmesh assets in the
        /// StreamingAssets folder under the data path.
        /// </summary>
        public static string NavDataRootPath => Path.Combine(Application.dataPath, "StreamingAssets/Navigation");
        public int registeredNavmeshCount => RegisteredNavMeshInstances.Count;
        /// <summary>
        /// These events start with an empty handler, so raising one when nothing is subscribed does
        /// nothing.
        /// </summary>
        public event Action ListenerDebugGizmoDraw = () => { };
        public event Action<bool> ListenerDebugNavDisplayActive = (_) => { };
        /// <summary>
        /// Raised with the caller's own pathResult list rather than a copy, so a handler sees
        /// whatever the caller later does to that list.
        /// </summary>
        public event Action<List<FixVec2>> ListenerNavPathQuery = (_) => { };

        /// <summary>
        /// Identifies this instance in the static registry and is passed to every NavigationQuery
        /// created here.
        /// </summary>
        private Handle<WorldNav> worldStateNavigationHandle = Handle<WorldNav>.Invalid;

        /// <summary>
        /// A SortedList keeps iteration in handle order, so when bounds overlap, the point-based
        /// lookups resolve to the lowest-ordered enabled navmesh.
        /// </summary>
        private readonly SortedList<EntityHandle, NavMesh> RegisteredNavMeshInstances = new SortedList<EntityHandle, NavMesh>();
        /// <summary>
        /// Filled by RegisterQuery with queries created elsewhere and keyed by QueryId. Entries are
        /// invalidated and dropped when their navmesh is unregistered, and all of them are disposed
        /// by UnloadNavMeshAssetAll.
        /// </summary>
        private readonly Dictionary<int, NavigationQuery> RegisteredQueries = new Dictionary<int, NavigationQuery>();
        /// <summary>
        /// Scratch path buffers, one for each distinct MaxPathPoints value, reused by every
        /// TryFindPath call on this instance. No shown code removes entries, including Reset.
        /// </summary>
        private Dictionary<int, FixVec3[]> pathPointTempArrayCache = new Dictionary<int, FixVec3[]>();

        private bool debugDisplayActive = false;
        /// <summary>
        /// Written only by DebugNotifyWorldStateFrame in development builds.
        /// </summary>
        private int debugWorldStateFrame = 0;

        /// <summary>
        /// Only stores the handle. Adding the instance to the static registry is done by
        /// CreateClientInstance or CreateServerInstance.
        /// </summary>
        public WorldStateNavigation(Handle<WorldNav> setWorldStateNavigationHandle)
        {
            worldStateNavigationHandle = setWorldStateNavigationHandle;
        }

        /// <summary>
        /// Disposes all navmeshes and registered queries but leaves this instance in the static
        /// registry, so it can be reused for a new world.
        /// </summary>
        public void Reset()
        {
            UnloadNavMeshAssetAll();
        }

        /// <summary>
        /// Converts the engine's integer platform code to a name. Any code other than the two known
        /// platforms gives "Unknown".
        /// </summary>
        public static string GetPlatform()
        {
            switch ((NavMeshEnginePlatform) NavMeshEngine.GetPlatform())
            {
                case NavMeshEnginePlatform.Windows_x64:
                    return "Windows_x64";
                case NavMeshEnginePlatform.Linux_x64:
                    return "Linux_x64";
                default:
                    return "Unknown";
            }
        }

        public static int GetVersion() => NavMeshEngine.GetVersion();
        public static int GetVersionNavMeshSet() => NavMeshEngine.GetVersionNavMeshSet();
        public static int GetVersionTileCacheSet() => NavMeshEngine.GetVersionTileCacheSet();
        /// <summary>
        /// The engine reports this as an integer, and only the value 1 counts as fixed-point.
        /// </summary>
        public static bool GetIsUsingFixedPointMath() => NavMeshEngine.GetIsUsingFixedPointMath() == 1;



        #region Common


        public void OnServerGeneratingWorld()
        {
            // This string is used only in the log line below.
            var mathConfig = GetIsUsingFixedPointMath()
                ? mathConfigFixed
                : mathConfigFloat;
            Log.Info(LogGroups.AssetLoading, $"[Navigation] Resetting for new world (NavMeshEngine: {GetPlatform()}-v{GetVersion()}-{mathConfig})");
            Log.Assert(LogGroups.Prediction, !WorldEngine.IsDoingPredictionDebug, "Prediction system isn't allowed to modify the NavMesh");
            Reset();
        }

        /// <summary>
        /// Unloads everything and then removes this instance from the static registry.
        /// UnregisterWorldStateNavigation asserts that the handle is not the client's, so this path
        /// is meant for server instances.
        /// </summary>
        public void OnServerShutdown()
        {
            Log.Assert(LogGroups.Prediction, !WorldEngine.IsDoingPredictionDebug, "Prediction system isn't allowed to modify the NavMesh");
            UnloadNavMeshAssetAll();

            UnregisterWorldStateNavigation(worldStateNavigationHandle);
        }

        /// <summary>
        /// Returns false when the handle is unknown or maps to null. A disabled navmesh is skipped
        /// by the point, asset and obstacle lookups and by the random choice, but handle-based
        /// queries still use it.
        /// </summary>
        public bool EnableNavMeshInstance(EntityHandle navMeshHandle, bool isEnabled = true)
        {
            Log.Assert(LogGroups.Prediction, !WorldEngine.IsDoingPredictionDebug, "Prediction system isn't allowed to modify the NavMesh");
            if (RegisteredNavMeshInstances.TryGetValue(navMeshHandle, out NavMesh navMesh) && navMesh != null)
            {
                navMesh.IsEnabled = isEnabled;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Linear scan that returns the first enabled navmesh in handle order whose bounds contain
        /// the point, even when later navmeshes contain it too.
        /// </summary>
        public bool TryGetNavMeshWithPointInBounds(FixVec2 queryPoint, out NavMesh navMeshResult)
        {
            foreach (NavMesh navMesh in RegisteredNavMeshInstances.Values)
            {
                if (!navMesh.IsEnabled)
                {
                    continue;
                }

                if (navMesh.Bounds.ContainsPoint(queryPoint))
                {
                    navMeshResult = navMesh;
                    return true;
                }
            }

            navMeshResult = null;
            return false;
        }

        /// <summary>
        /// A null or empty id returns false without scanning. Otherwise the first enabled navmesh
        /// with a matching AssetGuid wins.
        /// </summary>
        public bool TryGetNavMesh(string assetId, out NavMesh navMeshResult)
        {
            if (!string.IsNullOrEmpty(assetId))
            {
                foreach (NavMesh navMesh in RegisteredNavMeshInstances.Values)
                {
                    if (!navMesh.IsEnabled)
                    {
                        continue;
                    }

                    if (navMesh.AssetGuid == assetId)
                    {
                        navMeshResult = navMesh;
                        return true;
                    }
                }
            }

            navMeshResult = null;
            return false;
        }

        /// <summary>
        /// RemoveEntityObstacle depends on this scan. An obstacle on a navmesh that is currently
        /// disabled is not found, so it cannot be removed until that navmesh is enabled again.
        /// </summary>
        public bool TryGetNavMeshWithObstacle(EntityHandle obstacleHandle, out NavMesh navMeshResult)
        {
            foreach (KeyValuePair<EntityHandle, NavMesh> kv in RegisteredNavMeshInstances)
            {
                NavMesh navMesh = kv.Value;
                if (!navMesh.IsEnabled)
                {
                    continue;
                }

                if (navMesh.HasObstacle(obstacleHandle))
                {
                    navMeshResult = navMesh;
                    return true;
                }
            }

            navMeshResult = null;
            return false;
        }

        /// <summary>
        /// A static engine call, so it is not tied to this instance's navmeshes.
        /// </summary>
        public void SetNavigationRandSeed(UInt32 seed)
        {
            Log.Assert(LogGroups.Prediction, !WorldEngine.IsDoingPredictionDebug, "Prediction system isn't allowed to modify the NavMesh");
            NavMeshEngine.SetRandSeed(seed);
        }

        /// <summary>
        /// Same as Reset, so disposing does not remove the instance from the static registry.
        /// </summary>
        public void Dispose()
        {
            Reset();
        }

        #endregion

        #region NavMesh.IReadonly implementation


        /// <summary>
        /// Try get navmesh instanceId containing point on its 2d xz-plane
        /// </summary>
        /// <param name="queryPoint">target query</param>
        /// <param name="navMeshHandle">out navMesh instance on success, invalid entity otherwise</param>
        /// <returns>true if explicitly registered point is within a navmesh 2d xz-plane bounds</returns>
        public bool TryGetNavMeshInstanceWithPointInBounds(FixVec2 queryPoint, out EntityHandle navMeshHandle)
        {
            // Returns the handle of the same navmesh that the bounds scan would pick, or
            // InvalidEntity when no enabled navmesh contains the point.
            if (TryGetNavMeshWithPointInBounds(queryPoint, out NavMesh navMesh))
            {
                navMeshHandle = navMesh.NavMeshHandle;
                return true;
            }
            navMeshHandle = EntityHandle.InvalidEntity;
            return false;
        }

        /// <summary>
        /// Get closest point to query params, if any NavMesh 2d xz-planes bounds contains the point
        /// </summary>
        /// <param name="queryPoint">target query</param>
        /// <param name="extent">extent to search within navmesh</param>
        /// <param name="resultPoint">query result</param>
        /// <returns>true if successful</returns>
        public bool GetClosestPointOnNavMesh(FixVec2 queryPoint, Fix extent, out FixVec2 resultPoint)
        {
            // If no enabled navmesh contains the point, this returns false with Zero and never
            // reaches the handle overload, whose fallback returns true.
            if (TryGetNavMeshWithPointInBounds(queryPoint, out NavMesh navMesh))
            {
                return GetClosestPointOnNavMesh(navMesh.NavMeshHandle, queryPoint, extent, out resultPoint);
            }

            resultPoint = FixVec2.Zero;
            return false;
        }

        /// <summary>
        /// Get closest point to query params
        /// </summary>
        /// <param name="navMeshHandle">target navMesh</param>
        /// <param name="queryPoint">target query</param>
        /// <param name="extent">extent to search within navmesh</param>
        /// <param name="resultPoint">query result</param>
        /// <returns>true if successful</returns>
        public bool GetClosestPointOnNavMesh(EntityHandle navMeshHandle, FixVec2 queryPoint, Fix extent, out FixVec2 resultPoint)
        {
            // Calls on the same path produce nested profiling samples, and each sample ends when
            // its using scope exits.
            using var sample = new ProfilingUtils.Sample("WorldStateNavigation.GetClosestPointOnNavMesh");

            // A navmesh found by the bounds scan overrides the handle passed in. For example, if
            // handle A was passed but enabled navmesh B contains the point, B is queried.
            if (TryGetNavMeshInstanceWithPointInBounds(queryPoint, out EntityHandle top))
            {
                navMeshHandle = top;
            }

            // get instance if exists
            if (RegisteredNavMeshInstances.TryGetValue(navMeshHandle, out NavMesh navMesh) && navMesh != null)
            {
                // The query is disposed at the end of this block on both the success and the
                // failure return.
                using var query = new NavigationQuery(navMesh, 10, worldStateNavigationHandle);
                // Searches within the given extent around the point. If nothing is found, the
                // result is Zero and false, not the input point.
                if (query.GetLocation(queryPoint.ToFixVec3(), extent, out FixVec3 result))
                {
                    resultPoint = result.ToFixVec2();
                    return true;
                }

                resultPoint = FixVec2.Zero;
                return false;
            }
            else
            {
                // When no registered navmesh matches, the input point is returned unchanged with
                // true, so callers cannot tell this case from a real snap.
                resultPoint = queryPoint;
                return true;
            }
        }

        /// <summary>
        /// Get random point on any available explicitly registered navmesh
        /// </summary>
        /// <param name="rng">random number generator from game/entity instance</param>
        /// <param name="resultPoint">query result</param>
        /// <returns>true if point could be found on any of the loaded navmeshes</returns>
        public bool GetRandomPointOnNavMesh(RNG rng, out FixVec2 resultPoint)
        {
            // Picks an index over the enabled navmeshes and counts only enabled navmeshes while
            // scanning.
            int enabledCount = 0;
            // The first pass counts the enabled navmeshes, so the random index is drawn only over
            // those. With three registered navmeshes of which one is disabled, the range covers
            // two.
            foreach (NavMesh enabledNavMesh in RegisteredNavMeshInstances.Values)
            {
                if (enabledNavMesh.IsEnabled)
                {
                    enabledCount++;
                }
            }
            if (enabledCount > 0)
            {
                // Draws one value from the caller's RNG, so this call moves that generator's state
                // forward once whenever any navmesh is enabled.
                int searchIdx = rng.Range(0, enabledCount);
                int counter = 0;
                foreach (NavMesh navMesh in RegisteredNavMeshInstances.Values)
                {
                    if (!navMesh.IsEnabled)
                    {
                        continue;
                    }

                    // Post-increment compares the count before the increment. With searchIdx 1,
                    // the second enabled navmesh in handle order is chosen. Only that one is
                    // queried: if it yields no position, the loop moves past the index and the
                    // method returns false.
                    if (counter++ == searchIdx)
                    {
                        using NavigationQuery navQuery = new NavigationQuery(navMesh, 10, worldStateNavigationHandle);
                        if (navQuery.GetRandomPosition(out FixVec3 point))
                        {
                            resultPoint = point.ToFixVec2();
                            return true;
                        }
                    }
                }
            }

            resultPoint = FixVec2.Zero;
            return false;
        }

        /// <summary>
        /// Get random point on navmesh
        /// </summary>
        /// <param name="navMeshHandle">target navMesh</param>
        /// <param name="resultPoint">query result</param>
        public bool GetRandomPointOnNavMesh(EntityHandle navMeshHandle, out FixVec2 resultPoint)
        {
            // Looks up the handle directly and ignores IsEnabled.
            if (RegisteredNavMeshInstances.TryGetValue(navMeshHandle, out NavMesh navMesh) && navMesh != null)
            {
                using NavigationQuery navQuery = new NavigationQuery(navMesh, 10, worldStateNavigationHandle);
                if (navQuery.GetRandomPosition(out FixVec3 point))
                {
                    resultPoint = point.ToFixVec2();
                    return true;
                }
            }

            resultPoint = FixVec2.Zero;
            return false;
        }

        /// <summary>
        /// Try to find optimal point path between two points using any available navmesh instance
        /// </summary>
        /// <param name="start">start point</param>
        /// <param name="end">end point</param>
        /// <param name="pathResult">path result points</param>
        /// <returns>true if a path with one or more points is found</returns>
        public bool TryFindPath(FixVec2 start, FixVec2 end, List<FixVec2> pathResult)
        {
            // Only the start point chooses the navmesh. The end point is passed on unchecked, even
            // if it lies inside a different navmesh's bounds.
            if (TryGetNavMeshWithPointInBounds(start, out NavMesh navMesh))
            {
                return TryFindPath(navMesh, NavQuerySettings.Default, start, end, pathResult);
            }
            return false;
        }

        public bool TryFindPath(EntityHandle navMeshHandle, FixVec2 start, FixVec2 end, List<FixVec2> pathResult)
        {
            return TryFindPath(navMeshHandle, NavQuerySettings.Default, start, end, pathResult);
        }

        public bool TryFindPath(EntityHandle navMeshHandle, NavQuerySettings querySettings, FixVec2 start, FixVec2 end, List<FixVec2> pathResult)
        {
            // get instance if exists
            if (RegisteredNavMeshInstances.TryGetValue(navMeshHandle, out NavMesh navMesh) && navMesh != null)
            {
                return TryFindPath(navMesh, querySettings, start, end, pathResult);
            }

            return false;
        }

        /// <summary>
        /// Clears pathResult first, so a failed search leaves it empty. Success is judged by
        /// pathResult.Count, so if a listener throws after the list is filled, the exception is
        /// logged and true is still returned with the points kept.
        /// </summary>
        private bool TryFindPath(NavMesh navMesh, NavQuerySettings querySettings, FixVec2 start, FixVec2 end, List<FixVec2> pathResult)
        {
            pathResult.Clear();
            try
            {
                using var query = new NavigationQuery(navMesh, 1024, worldStateNavigationHandle);

                // get existing tempPointArray buffer, or create new
                if (!pathPointTempArrayCache.TryGetValue(querySettings.MaxPathPoints, out FixVec3[] tempPointArray))
                {
                    tempPointArray = new FixVec3[querySettings.MaxPathPoints];
                    pathPointTempArrayCache.Add(querySettings.MaxPathPoints, tempPointArray);
                }

                // Only the first tempPointCount entries belong to this path. Later entries may
                // still hold points from earlier calls and are not copied.
                if (query.TryFindPath(querySettings, start.ToFixVec3(), end.ToFixVec3(), tempPointArray, out int tempPointCount))
                {
                    for (int i = 0; i < tempPointCount; i++)
                    {
                        FixVec3 point = tempPointArray[i];
                        // Each 3d point is reduced to 2d as it is appended, keeping the order the
                        // engine returned.
                        pathResult.Add(point.ToFixVec2());
                    }

                    // Raised only when the engine reports success.
                    ListenerNavPathQuery?.Invoke(pathResult);
                }
            }
            catch (Exception e)
            {
                Log.Error(LogGroups.Engine, $"[Navigation.TryFindPath] Path Query exception: {e}");
            }

            return pathResult.Count > 0;
        }

        /// <summary>
        /// Try to find intersect between 2 points using any available navmesh instance
        /// </summary>
        /// <param name="start">start of navmesh ray</param>
        /// <param name="end">end of navmesh ray</param>
        /// <param name="result">raycast result containing details or a miss</param>
        /// <returns>ray intersection result</returns>
        public bool Raycast(FixVec2 start, FixVec2 end, ref RaycastResult result)
        {
            if (TryGetNavMeshWithPointInBounds(start, out NavMesh navMesh))
            {
                return Raycast(navMesh, NavQuerySettings.Default, start, end, ref result);
            }
            return false;
        }

        public bool Raycast(EntityHandle navMeshHandle, FixVec2 start, FixVec2 end, ref RaycastResult result)
        {
            return Raycast(navMeshHandle, NavQuerySettings.Default, start, end, ref result);
        }

        public bool Raycast(EntityHandle navMeshHandle, NavQuerySettings querySettings, FixVec2 start, FixVec2 end, ref RaycastResult result)
        {
            // get instance if exists
            if (RegisteredNavMeshInstances.TryGetValue(navMeshHandle, out NavMesh navMesh) && navMesh != null)
            {
                return Raycast(navMesh, querySettings, start, end, ref result);
            }

            return false;
        }

        /// <summary>
        /// Hit is cleared first, so a miss or an exception reports false. On a miss, Position,
        /// Distance and Normal keep whatever values the caller's struct already held.
        /// </summary>
        private bool Raycast(NavMesh navMesh, NavQuerySettings querySettings, FixVec2 start, FixVec2 end, ref RaycastResult result)
        {
            try
            {
                result.Hit = false;
                using var navQuery = new NavigationQuery(navMesh, 10, worldStateNavigationHandle);

                // A fresh engine result for each call, so no hit data carries over from earlier
                // raycasts.
                DtRaycastResult navResult = new DtRaycastResult();
                navQuery.Raycast(querySettings, start.ToFixVec3(), end.ToFixVec3(), ref navResult);

                if (navResult.Hit)
                {
                    result.Hit = true;
                    result.Position = navResult.Position.ToFixVec2();
                    // Distance holds the squared 2d length from start to the hit point. For
                    // example, start (0,0) and a hit at (3,4) give 25, not 5.
                    result.Distance = (result.Position - start).GetSqrMagnitude();
                    result.Normal = navResult.Normal.ToFixVec2();
                }
            }
            catch (Exception e)
            {
                Log.Error(LogGroups.Engine, $"[Navigation.Raycast] Raycast Query exception: {e}");
            }

            return result.Hit;
        }


        #endregion

        #region Dynamic Obstacles

        /// <summary>
        /// Adds dynamic obstacle to existing navigation mesh instance (if any contains a 2d point within its 2d xz-plane bounds)
        /// </summary>
        /// <param name="worldEntityHandle">WorldEntity handle associated with the obstacle</param>
        /// <param name="pos">Position of the obstacle</param>
        /// <param name="scale">obstacle local scale</param>
        /// <returns>True if the obstacle was added</returns>
        public bool TryAddEntityObstacle(EntityHandle worldEntityHandle, FixVec2 pos, Fix rotation, FixVec3 scale, CollisionData collisionData)
        {
            // The navmesh is chosen by the entity position. The collider center is scaled
            // component by component and then added to that position: center (0,1,0) with scale
            // (2,2,2) moves the obstacle by (0,2,0).
            using var sample = new ProfilingUtils.Sample("WorldStateNavigation.AddEntityObstacle");

            Log.Assert(LogGroups.Prediction, !WorldEngine.IsDoingPredictionDebug, "Prediction system isn't allowed to modify the NavMesh");
            if (TryGetNavMeshWithPointInBounds(pos, out NavMesh navMesh))
            {
                bool success = false;
                var adjustmentVec3 = collisionData.Center.ToFixVec3();
                var adjustmentScaled = adjustmentVec3.ComponentMultiply(scale);
                var posFixed3 = pos.ToFixVec3() + adjustmentScaled;

                // Only static collision data with a capsule or box shape adds an obstacle. Any
                // other type or shape leaves success false, so the method returns false.
                switch (collisionData.Type)
                {
                    case CollisionType.Static:
                        switch (collisionData.Shape)
                        {
                            case CollisionShape.Capsule:
                                // this is based on CapsuleCollider component Size/Center values with non-zero scale
                                var capsuleSize3 = collisionData.Size.ToFixVec3();
                                var scaledSize3 = capsuleSize3.ComponentMultiply(scale);
                                // The scaled size's X is passed as the radius and Y as the height.
                                // Size (0.5,2,0.5) with scale (2,1,2) gives radius 1 and height 2.
                                // Rotation is not used for capsules.
                                success = AddCapsuleObstacle(navMesh, worldEntityHandle, posFixed3, scaledSize3.X, scaledSize3.Y);
                                break;

                            case CollisionShape.Box:
                                // this is based on BoxCollider component Size/Center values with non-zero scale
                                var extents3 = collisionData.Extents.ToFixVec3();
                                var scaledExtents = extents3.ComponentMultiply(scale);
                                // Box extents are scaled the same way, and the rotation, given in
                                // degrees, is converted to radians around the Y axis.
                                success = AddBoxObstacle(navMesh, worldEntityHandle, posFixed3, scaledExtents, FixMath.ToRadians(rotation));
                                break;
                        }

                        break;
                }
                return success;
            }

            return false;
        }

        bool AddCapsuleObstacle(NavMesh navmesh, EntityHandle entityHandle, FixVec3 pos, Fix radius, Fix height)
        {
            if (navmesh.AddCapsuleObstacle(entityHandle, pos, radius, height))
            {
                Log.Info(LogGroups.GameData, $"[Navigation] Spawned capsule obstacle at {pos}, radius {radius}");
                return true;
            }
            return false;
        }

        bool AddAabbObstacle(NavMesh navmesh, EntityHandle entHandle, FixVec3 bmin, FixVec3 bmax)
        {
            if (navmesh.AddAabbObstacle(entHandle, bmin, bmax))
            {
                // The logged center is the midpoint of the bounds. bmin (0,0,0) and bmax (2,4,2)
                // log center (1,2,1) and size (2,4,2).
                Log.Info(LogGroups.GameData, $"[Navigation] Spawned Box obstacle at {bmin + (bmax - bmin) / 2}, size {bmax - bmin}");
                return true;
            }
            return false;
        }

        bool AddBoxObstacle(NavMesh navmesh, EntityHandle entHandle, FixVec3 center, FixVec3 halfExtents, Fix yRadians)
        {
            if (navmesh.AddBoxObstacle(entHandle, center, halfExtents, yRadians))
            {
                // Logs the full size, twice the half extents.
                Log.Info(LogGroups.GameData, $"[Navigation] Spawned Box obstacle at {center}, size {2 * halfExtents}");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the obstacle from the first enabled navmesh that reports holding it. Returns
        /// false if none holds it or the navmesh refuses the removal.
        /// </summary>
        public bool RemoveEntityObstacle(EntityHandle entHandle)
        {
            Log.Assert(LogGroups.Prediction, !WorldEngine.IsDoingPredictionDebug, "Prediction system isn't allowed to modify the NavMesh");
            if (TryGetNavMeshWithObstacle(entHandle, out NavMesh navMesh) && navMesh != null)
            {
                if (navMesh.RemoveObstacle(entHandle))
                {
                    Log.Info(LogGroups.GameData, $"[Navigation] Removed obstacle for entity {entHandle}");
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region NavMesh asset loading

        /// <summary>
        /// Load explicit NavMesh asset if it exists
        /// </summary>
        /// <param name="assetGuid">file path to serialized NavMesh instanceId</param>
        /// <param name="navMeshHandle">NavMesh instance handle</param>
        /// <param name="originOffsetPos">shift entire NavMesh asset by vec3(originOffsetPos)</param>
        /// <param name="isEnabled">starting (enabled/disabled) state</param>
        /// <returns>True if a file was found and Navigation instance created</returns>
        public bool LoadNavMeshAsset(string assetGuid, EntityHandle navMeshHandle, FixVec3 originOffsetPos, bool isEnabled)
        {
            // The static TileSetTypeMode picks which file format is read, and an asset in the
            // other format fails its header check. Any exception during loading or building is
            // logged and turned into false.
            Log.Assert(LogGroups.Prediction, !WorldEngine.IsDoingPredictionDebug, "Prediction system isn't allowed to modify the NavMesh");
            if (string.IsNullOrEmpty(assetGuid))
            {
                Log.Error(LogGroups.AssetLoading, "[LoadNavMeshAsset] Invalid assetGuid requested, ignoring");
                return false;
            }

            try
            {
                bool isFixedPointMath = GetIsUsingFixedPointMath();
                int engineVersion = GetVersion();

                switch (TileSetTypeMode)
                {
                    case NavMeshTileSetType.DetourTileSet:
                    {
                        // Both branches follow the same steps: read the tiles from file, build a
                        // navmesh with default parameters shifted by the offset, then register it.
                        NavMeshTileSet tiles = new NavMeshTileSet(32);

                        if (LoadNavMeshTileSet(assetGuid, navMeshHandle, tiles))
                        {
                            DtNavMeshParams nmParams = DtNavMeshParams.Default();
                            NavMesh navMesh = CreateNavMesh(nmParams, tiles, originOffsetPos, assetGuid, navMeshHandle, isEnabled);
                            if (navMesh != null)
                            {
                                // RegisterNavMesh ignores invalid or already registered handles.
                                // This method still logs and returns true once the navmesh has
                                // been built.
                                RegisterNavMesh(navMesh);

                                Log.Info(LogGroups.AssetLoading, $"[LoadNavMeshAsset] Instantiated NavMesh for (chunk: {assetGuid}) (instanceId: {navMeshHandle})");
                                Log.Info(LogGroups.AssetLoading, $"[Navigation] Current instantiated NavMesh count:  {registeredNavmeshCount}");
                                return true;
                            }
                        }

                        break;
                    }

                    case NavMeshTileSetType.DetourCachedTileSet:
                    {
                        NavMeshCachedTileSet tiles = new NavMeshCachedTileSet(32);

                        if (LoadNavMeshCachedTileSet(assetGuid, navMeshHandle, tiles))
                        {
                            DtNavMeshParams nmParams = DtNavMeshParams.Default();
                            DtTileCacheParams tcParams = DtTileCacheParams.Default();
                            NavMesh navMesh = CreateNavMesh(nmParams, tcParams, tiles, originOffsetPos, assetGuid, navMeshHandle, isEnabled);
                            if (navMesh != null)
                            {
                                RegisterNavMesh(navMesh);

                                Log.Info(LogGroups.AssetLoading, $"[LoadNavMeshAsset] Instantiated NavMesh for (chunk: {assetGuid}) (instanceId: {navMeshHandle})");
                                Log.Info(LogGroups.AssetLoading, $"[Navigation] Current instantiated NavMesh count:  {registeredNavmeshCount}");
                                return true;
                            }
                        }

                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(LogGroups.AssetLoading, $"[LoadNavMeshAsset] Exception: {e} \n{e.Message}");
            }

            return false;
        }

        /// <summary>
        /// Returns false for handles that were never loaded.
        /// </summary>
        public bool UnloadNavMeshAsset(EntityHandle navMeshHandle)
        {
            Log.Assert(LogGroups.Prediction, !WorldEngine.IsDoingPredictionDebug, "Prediction system isn't allowed to modify the NavMesh");
            if (!RegisteredNavMeshInstances.TryGetValue(navMeshHandle, out NavMesh navMesh))
            {
                Log.Info(LogGroups.AssetLoading, $"[UnloadNavMeshAsset] NavMesh (instanceId: {navMeshHandle}) was not created, ignoring");
                return false;
            }

            // Unregistering first invalidates and drops the registered queries that point at this
            // navmesh, before its native data is disposed below.
            UnregisterNavMesh(navMeshHandle);

            Log.Info(LogGroups.AssetLoading, $"[UnloadNavMeshAsset] Disposing of NavMesh for (chunk: {navMesh.AssetGuid}) (instanceId: {navMeshHandle})");
            Log.Info(LogGroups.AssetLoading, $"[Navigation] Current instantiated NavMesh count:  {registeredNavmeshCount}");

            if (navMesh != null)
            {
                navMesh.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Disposes every navmesh and then every registered query. Both collections are cleared
        /// only after their loops finish, because removing entries during a foreach would throw.
        /// </summary>
        public void UnloadNavMeshAssetAll()
        {
            Log.Assert(LogGroups.Prediction, !WorldEngine.IsDoingPredictionDebug, "Prediction system isn't allowed to modify the NavMesh");
            foreach (KeyValuePair<EntityHandle, NavMesh> kv in RegisteredNavMeshInstances)
            {
                Log.Info(LogGroups.AssetLoading, $"[UnloadNavMeshAsset] Disposing of NavMesh for (chunk: {kv.Value.AssetGuid}) (instanceId: {kv.Key})");
                kv.Value.Dispose();
            }
            RegisteredNavMeshInstances.Clear();

            foreach (KeyValuePair<int, NavigationQuery> kv in RegisteredQueries)
            {
                kv.Value.Dispose();
            }
            RegisteredQueries.Clear();
        }

        /// <summary>
        /// Create NavMesh instance from loaded tile and transforms related data
        /// </summary>
        private NavMesh CreateNavMesh(DtNavMeshParams nmParams, NavMeshTileSet tileSet, FixVec3 originOffsetPos, string assetGuid, EntityHandle navMeshHandle, bool isEnabled)
        {
            // transform new instance if needed
            nmParams.Origin += originOffsetPos;
            // This changes the caller's tile set in place. The bounds here and each tile's BMin
            // and BMax below are shifted, so passing the same set twice shifts it twice.
            tileSet.geomBounds.Offset(originOffsetPos);

            // Built with the already shifted bounds, so lookups by point use world positions that
            // include the offset.
            NavMesh navMesh = new NavMesh(nmParams, tileSet.geomBounds, assetGuid, navMeshHandle, isEnabled);

            // load all serialized tiles
            foreach (NavMeshTile navMeshTile in tileSet.Values)
            {
                navMeshTile.BMin += originOffsetPos;
                navMeshTile.BMax += originOffsetPos;

                navMesh.AddOrReplaceTile(navMeshTile.Data);
            }

            return navMesh;
        }

        /// <summary>
        /// Create NavMesh instance from loaded cached tile and transforms related data
        /// </summary>
        private NavMesh CreateNavMesh(DtNavMeshParams nmParams, DtTileCacheParams tcParams, NavMeshCachedTileSet tileSet, FixVec3 originOffsetPos, string assetGuid, EntityHandle navMeshHandle, bool isEnabled)
        {
            // transform new instance if needed
            nmParams.Origin += originOffsetPos;
            // Both the navmesh and the tile cache origins are shifted by the same offset, keeping
            // the two aligned.
            tcParams.Origin += originOffsetPos;
            tileSet.geomBounds.Offset(originOffsetPos);

            NavMesh navMesh = new NavMesh(nmParams, tcParams, tileSet.geomBounds, assetGuid, navMeshHandle, isEnabled);

            // load all serialized tiles
            foreach (NavMeshCachedTile navMeshTile in tileSet.Values)
            {
                navMeshTile.BMin += originOffsetPos;
                navMeshTile.BMax += originOffsetPos;

                // Unlike the plain variant, the whole tile object is handed over, not just its
                // data.
                navMesh.AddOrReplaceCachedTile(navMeshTile);
            }

            return navMesh;
        }

        /// <summary>
        /// Lets editor tools build a navmesh without loading a file, reaching the same private
        /// builder. It asserts that the game is not playing.
        /// </summary>
        public NavMesh CreateNavMesh_Editor(DtNavMeshParams nmParams, DtTileCacheParams tcParams, NavMeshCachedTileSet tileSet, FixVec3 originOffsetPos, string assetGuid, EntityHandle navMeshHandle, bool isEnabled)
        {
            Log.Assert(LogGroups.Engine, !Application.isPlaying, "This should only be called from the Editor tools");
            return CreateNavMesh(nmParams, tcParams, tileSet, originOffsetPos, assetGuid, navMeshHandle, isEnabled);
        }



        /// <summary>
        /// "abc" maps to NavDataRootPath/abc_NavMeshTiles.bytes, and a null or empty id maps to an
        /// empty string. Both tile formats use the same file name, so only the header tells them
        /// apart.
        /// </summary>
        public static string GetNavMeshAssetFilePath(string assetGuid)
        {
            if (!string.IsNullOrEmpty(assetGuid))
            {
                string fileWithPath = $"{NavDataRootPath}/{assetGuid}_NavMeshTiles.bytes";
                return fileWithPath;
            }
            return String.Empty;
        }

        private static bool LoadNavMeshTileSet(string assetGuid, EntityHandle navMeshHandle, NavMeshTileSet tiles)
        {
            string fileWithPath = GetNavMeshAssetFilePath(assetGuid);

            // load from filecache
            if (!File.Exists(fileWithPath))
            {
                // A missing file is logged as info, not as an error, and the load returns false.
                Log.Info(LogGroups.AssetLoading, $"[LoadNavMeshAsset] No NavMesh asset for (chunk: {assetGuid}), ignoring request for NavMesh (instanceId: {navMeshHandle})");
                return false;
            }

            try
            {
                // Opens the file read-only and lets other readers share it. The using block closes
                // the file on every return and on exceptions.
                using (BinaryReader fs = new BinaryReader(File.Open(fileWithPath, FileMode.Open, FileAccess.Read, FileShare.Read)))
                {
                    NavMeshTileSetHeader tileSetHeader = new NavMeshTileSetHeader();

                    tileSetHeader.FromFile(fs);

                    // When the header is invalid, the check below tells whether the file is in the
                    // cached format, to give a more specific message.
                    if (!tileSetHeader.IsValidFormat())
                    {
                        if (tileSetHeader.IsFormat(NavMeshCachedTileSetHeader.FormatId))
                        {
                            Log.Error(LogGroups.AssetLoading, "[LoadNavMeshAsset] Invalid format for NavMesh asset: " + assetGuid + ", Navigation is configured for format:NavMeshTileSet, asset is format:NavMeshCachedTileSet");
                        }
                        else
                        {
                            Log.Error(LogGroups.AssetLoading, "[LoadNavMeshAsset] Invalid format for NavMesh asset: " + assetGuid + ", try re-exporting");
                        }

                        return false;
                    }

                    // load tiles from file
                    for (int i = 0; i < tileSetHeader.numTiles; i++)
                    {
                        NavMeshTile navMeshTile = new NavMeshTile();
                        navMeshTile.FromFile(fs);
                        // Tiles are keyed by location, so if two tiles share a location, the later
                        // one replaces the earlier.
                        tiles[navMeshTile.Location] = navMeshTile;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(LogGroups.AssetLoading, $"[LoadNavMeshAsset] {e}");
                return false;
            }
            return true;
        }

        public static bool SaveNavMeshTileSet(string assetGuid, NavMeshTileSet tiles)
        {
            // Editor-only by assertion. The file layout is the header followed by each tile in the
            // set's enumeration order, which the loader reads back in the same order.
            Log.Assert(LogGroups.Engine, !Application.isPlaying, "This should only be called from the Editor tools");
            string fileWithPath = GetNavMeshAssetFilePath(assetGuid);
            using (BinaryWriter fs = new BinaryWriter(File.Open(fileWithPath, FileMode.OpenOrCreate)))
            {
                tiles.GetSetHeader().ToFile(fs);

                foreach (NavMeshTile tile in tiles.Values)
                {
                    tile.ToFile(fs);
                }
            }

            Log.Info(LogGroups.GameData, "[Navigation] Created standard tile format asset:   StreamingAssets/Navigation/" + Path.GetFileName(fileWithPath));
            return true;
        }


        private static bool LoadNavMeshCachedTileSet(string assetGuid, EntityHandle navMeshHandle, NavMeshCachedTileSet tileSet)
        {
            string fileWithPath = GetNavMeshAssetFilePath(assetGuid);

            // load from filecache
            if (!File.Exists(fileWithPath))
            {
                Log.Info(LogGroups.AssetLoading, $"[LoadNavMeshAsset] No NavMesh asset for (chunk: {assetGuid}), ignoring request for NavMesh (instanceId: {navMeshHandle})");
                return false;
            }

            try
            {
                using (BinaryReader fs = new BinaryReader(File.Open(fileWithPath, FileMode.Open, FileAccess.Read, FileShare.Read)))
                {
                    NavMeshCachedTileSetHeader tileSetHeader = new NavMeshCachedTileSetHeader();

                    tileSetHeader.FromFile(fs);

                    if (!tileSetHeader.IsValidFormat())
                    {
                        if (tileSetHeader.IsFormat(NavMeshTileSetHeader.FormatId))
                        {
                            Log.Error(LogGroups.AssetLoading, "[LoadNavMeshAsset] Invalid format for NavMesh asset: " + assetGuid + ", Navigation is configured for format:NavMeshCachedTileSet, asset is format:NavMeshTileSet");
                        }
                        else
                        {
                            Log.Error(LogGroups.AssetLoading, "[LoadNavMeshAsset] Invalid format for NavMesh asset: " + assetGuid + ", try re-exporting");
                        }

                        return false;
                    }

                    // Bounds are taken from the header before the tiles are read, so CreateNavMesh
                    // can offset them later.
                    tileSet.geomBounds = tileSetHeader.geomBounds;

                    // load tiles from file
                    for (int i = 0; i < tileSetHeader.numTiles; i++)
                    {
                        NavMeshCachedTile navMeshTile = new NavMeshCachedTile();
                        navMeshTile.FromFile(fs);
                        tileSet[navMeshTile.Location] = navMeshTile;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(LogGroups.AssetLoading, $"[LoadNavMeshAsset] {e}");
                return false;
            }
            return true;
        }

        public static bool SaveNavMeshCachedTileSet(string assetGuid, NavMeshCachedTileSet tileSet)
        {
            // Writes the cached-format header and then each cached tile in order, matching what
            // LoadNavMeshCachedTileSet reads.
            Log.Assert(LogGroups.Engine, !Application.isPlaying, "This should only be called from the Editor tools");
            string fileWithPath = GetNavMeshAssetFilePath(assetGuid);
            using (BinaryWriter fs = new BinaryWriter(File.Open(fileWithPath, FileMode.OpenOrCreate)))
            {
                tileSet.GetTileSetHeader().ToFile(fs);

                foreach (NavMeshCachedTile tile in tileSet.Values)
                {
                    tile.ToFile(fs);
                }
            }

            Log.Info(LogGroups.GameData, "[Navigation] Created cached tile format asset:   StreamingAssets/Navigation/" + Path.GetFileName(fileWithPath));
            return true;
        }

        #endregion

        #region NavMesh instance register


        private void RegisterNavMesh(NavMesh navMesh)
        {
            // An invalid handle is rejected with an error and the navmesh is not stored.
            if (navMesh.NavMeshHandle.IsInvalid)
            {
                Log.Error(LogGroups.AssetLoading, "[RegisterNavMesh] NavMesh instanceId is invalid (chunk: " + navMesh.AssetGuid + "), ignoring");
                return;
            }

            // The first registration for a handle wins, and later ones are ignored with an info
            // log.
            if (RegisteredNavMeshInstances.ContainsKey(navMesh.NavMeshHandle))
            {
                Log.Info(LogGroups.AssetLoading, $"[RegisterNavMesh] NavMesh already registered: {navMesh.NavMeshHandle}, ignoring");
                return;
            }

            RegisteredNavMeshInstances.Add(navMesh.NavMeshHandle, navMesh);
        }

        private void UnregisterNavMesh(EntityHandle navMeshHandle)
        {
            if (navMeshHandle.IsInvalid)
            {
                Log.Error(LogGroups.AssetLoading, $"[UnregisterNavMesh] InstanceId is invalid, ignoring");
                return;
            }

            if (!RegisteredNavMeshInstances.TryGetValue(navMeshHandle, out NavMesh _))
            {
                Log.Info(LogGroups.AssetLoading, $"[UnregisterNavMesh] NavMesh instanceId not registered: {navMeshHandle}, ignoring");
                return;
            }

            // Matching ids are collected first and removed afterwards, because removing from a
            // Dictionary during its own foreach throws.
            List<int> invalidatedQueryIds = new List<int>();
            foreach (KeyValuePair<int, NavigationQuery> kv in RegisteredQueries)
            {
                NavigationQuery query = kv.Value;
                // A query is matched to a navmesh by comparing its NavMeshId with the raw handle
                // value.
                if (query.NavMeshId == navMeshHandle.Handle)
                {
                    query.Invalidate();
                    invalidatedQueryIds.Add(kv.Key);
                }
            }

            foreach (int queryId in invalidatedQueryIds)
            {
                RegisteredQueries.Remove(queryId);
            }

            RegisteredNavMeshInstances.Remove(navMeshHandle);
        }

        public void RegisterQuery(NavigationQuery query)
        {
            // Ids of zero or below are rejected. A positive id that is already present replaces
            // the old entry without disposing or invalidating it.
            if (query.QueryId <= 0)
            {
                Log.Error(LogGroups.Engine, $"NavMesh invalid id: {query.QueryId}");
                return;
            }

            RegisteredQueries[query.QueryId] = query;
        }

        /// <summary>
        /// Removes only the registry entry, without disposing or invalidating the query. Unknown
        /// ids are ignored.
        /// </summary>
        public void UnregisterQuery(int id)
        {
            if (RegisteredQueries.ContainsKey(id))
            {
                RegisteredQueries.Remove(id);
            }
        }

        #endregion

        #region Debug Utils

        [Conditional("LANSALIX_DEVELOPMENT")]
        public void DebugNotifyWorldStateFrame(int frame)
        {
            debugWorldStateFrame = frame;
        }

        /// <summary>
        /// Compiled out unless VERBOSE_LOG_QUERIES is defined, and call-site arguments are then not
        /// evaluated either.
        /// </summary>
        [Conditional("VERBOSE_LOG_QUERIES")]
        public static void NavQueryVerboseLog(string message)
        {
            Log.Warning(LogGroups.Engine, message);
        }

        [Conditional("VERBOSE_LOG_QUERIES")]
        public static void NavQueryVerboseLogFormat(string format, params object[] args)
        {
            // The string is formatted only when arguments are given, so a message with literal
            // braces and no arguments is logged as is.
            if (args != null && args.Length > 0)
            {
                format = string.Format(format, args);
            }
            Log.Warning(LogGroups.Engine, format);
        }

        #endregion
    }
}
