/*
 * Holds the static side of the navigation class: a read-only query interface, fixed configuration,
 * and a registry that maps world handles to instances. Handle 1 is reserved for the single client
 * instance, which is also cached in a static field. Server instances get handles 2, 3 and so on,
 * each one newer than the last. Instances enter the registry only through the two Create methods,
 * and a server instance leaves it in OnServerShutdown.
 */
using System.Collections.Generic;
using LansaLix.Ares.WorldHandle;
using UnityEngine;

namespace LansaLix.Ares.Navigation
{
    public partial class WorldStateNavigation
    {
        /// <summary>
        /// Exposes only the query methods, so code holding this interface cannot load, unload or
        /// change navmeshes.
        /// </summary>
        public interface IReadonly
        {
            bool TryGetNavMeshInstanceWithPointInBounds(FixedPointy.FixVec2 queryPoint, out EntityHandle navMeshHandle);
            bool GetClosestPointOnNavMesh(FixedPointy.FixVec2 queryPoint, FixedPointy.Fix extent, out FixedPointy.FixVec2 resultPoint);
            bool GetClosestPointOnNavMesh(EntityHandle navMeshHandle, FixedPointy.FixVec2 queryPoint, FixedPointy.Fix extent, out FixedPointy.FixVec2 resultPoint);
            bool GetRandomPointOnNavMesh(RNG rng, out FixedPointy.FixVec2 resultPoint);
            bool GetRandomPointOnNavMesh(EntityHandle navMeshHandle, out FixedPointy.FixVec2 resultPoint);
            bool TryFindPath(FixedPointy.FixVec2 start, FixedPointy.FixVec2 end, List<FixedPointy.FixVec2> pathResult);
            bool TryFindPath(EntityHandle navMeshHandle, FixedPointy.FixVec2 start, FixedPointy.FixVec2 end, List<FixedPointy.FixVec2> pathResult);
            bool TryFindPath(EntityHandle navMeshHandle, NavQuerySettings querySettings, FixedPointy.FixVec2 start, FixedPointy.FixVec2 end, List<FixedPointy.FixVec2> pathResult);
            bool Raycast(FixedPointy.FixVec2 start, FixedPointy.FixVec2 end, ref RaycastResult result);
            bool Raycast(EntityHandle navMeshHandle, FixedPointy.FixVec2 start, FixedPointy.FixVec2 end, ref RaycastResult result);
            bool Raycast(EntityHandle navMeshHandle, NavQuerySettings querySettings, FixedPointy.FixVec2 start, FixedPointy.FixVec2 end, ref RaycastResult result);
        }

        /// <summary>
        /// Used only to label the math mode in the world-reset log line.
        /// </summary>
        private static readonly string mathConfigFixed = "FixedPoint";
        private static readonly string mathConfigFloat = "FloatingPoint";

        public static readonly string NavigationDataDirName = "Navigation";

        /// <summary>
        /// Chosen at compile time here. LoadNavMeshAsset reads only the cached tile format, so
        /// plain tile-set assets fail with a format error.
        /// </summary>
        public static readonly NavMeshTileSetType TileSetTypeMode = NavMeshTileSetType.DetourCachedTileSet;

        #region Singleton

        /// <summary>
        /// Set by RegisterWorldStateNavigation when it sees the client handle.
        /// </summary>
        private static WorldStateNavigation client = null;

        private static Dictionary<Handle<WorldNav>, WorldStateNavigation> worldStateNavigations = new Dictionary<Handle<WorldNav>, WorldStateNavigation>();

        private static readonly Handle<WorldNav> clientHandle = new Handle<WorldNav>(1);
        /// <summary>
        /// Incremented on each server creation and never reset or reused, so a server handle is
        /// never given out twice.
        /// </summary>
        private static int nextServerHandle = 2;

        /// <summary>
        /// Returns null until CreateClientInstance has run, because the editor hook it calls has an
        /// empty body.
        /// </summary>
        public static WorldStateNavigation Client
        {
            get
            {
                CreateClientForEditor();
                return client;
            }
            private set => client = value;
        }

        public static WorldStateNavigation CreateClientInstance()
        {
            // Asserts that no client exists yet, because the client handle is fixed at 1.
            Log.Assert(LogGroups.Engine, GetInst(clientHandle) == null);
            return RegisterWorldStateNavigation(new WorldStateNavigation(clientHandle));
        }

        public static WorldStateNavigation CreateServerInstance()
        {
            Handle<WorldNav> serverHandle = new Handle<WorldNav>(nextServerHandle);
            nextServerHandle++;

            return RegisterWorldStateNavigation(new WorldStateNavigation(serverHandle));
        }

        /// <summary>
        /// Returns null for unknown handles, including server handles removed at shutdown.
        /// </summary>
        public static WorldStateNavigation GetInst(Handle<WorldNav> navHandle)
        {
            if (worldStateNavigations.TryGetValue(navHandle, out WorldStateNavigation instance) == false)
            {
                return null;
            }
            return instance;
        }

        private static WorldStateNavigation RegisterWorldStateNavigation(WorldStateNavigation navigation)
        {
            // Asserts that the handle is not taken. The indexer would still overwrite an existing
            // entry if it were.
            Log.Assert(LogGroups.Engine, !worldStateNavigations.ContainsKey(navigation.worldStateNavigationHandle));
            worldStateNavigations[navigation.worldStateNavigationHandle] = navigation;

            if (navigation.worldStateNavigationHandle == clientHandle)
            {
                client = navigation;
            }

            return navigation;
        }

        private static void UnregisterWorldStateNavigation(Handle<WorldNav> navHandle)
        {
            // The client instance is never meant to be removed, which this assertion checks.
            Log.Assert(LogGroups.Engine, navHandle != clientHandle);
            Log.Assert(LogGroups.Engine, worldStateNavigations.ContainsKey(navHandle));
            worldStateNavigations.Remove(navHandle);
        }
        #endregion

        private static void CreateClientForEditor()
        {
        }
    }
}
