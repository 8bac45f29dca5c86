/*
 * Holds an editable list of prefabs, each tagged with PlatformRestrictions flags, and decides per
 * entry whether it should be instantiated on the running build. ShouldInstantiatePrefab tests the
 * flags one at a time and rejects an entry at the first check that fails.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
    [CreateAssetMenu(menuName = "Artemis/AllGameData/CrossScenePrefabList")]
    public class CrossScenePrefabList : ScriptableObject
    {
        [System.Serializable]
        public class PrefabItem
        {
            /// <summary>
            /// Zero means None, so an untagged entry passes every check in ShouldInstantiatePrefab.
            /// </summary>
            public PlatformRestrictions restriction = 0;
            public GameObject prefab;
        }

        /// <summary>
        /// Each member is a separate bit, so one entry can carry several restrictions; for example,
        /// SteamEnabled | StandaloneDesktop is 5.
        /// </summary>
        [Flags]
        public enum PlatformRestrictions
        {
            None = 0,
            SteamEnabled = 1 << 0,
            iOS = 1 << 1,
            StandaloneDesktop = 1 << 2,
            DebugBuild = 1 << 3,
            DebugOrStagingBuild = 1 << 4,
        }
        
        [SerializeField]
        private List<PrefabItem> _crossScenePrefabList = null;
        public List<PrefabItem> toList => this._crossScenePrefabList;

        /// <summary>
        /// Since IsSteamEnabled and IsStandaloneDesktop both return true, only the DebugBuild and
        /// DebugOrStagingBuild bits can reject an entry, and either one alone does. The iOS bit is
        /// never tested. Example: restriction 5 passes, while 9 (SteamEnabled | DebugBuild) fails
        /// at the DebugBuild check.
        /// </summary>
        public bool ShouldInstantiatePrefab(PrefabItem entry)
        {
            bool isSpecialSteamBuildExclusiveItem = (entry.restriction & PlatformRestrictions.SteamEnabled) == PlatformRestrictions.SteamEnabled;
            bool isSteamEnabledPlatform = IsSteamEnabled();
            if (isSpecialSteamBuildExclusiveItem && !isSteamEnabledPlatform)
            {
                return false;
            }

            bool isStandaloneDesktopExclusiveItem = (entry.restriction & PlatformRestrictions.StandaloneDesktop) == PlatformRestrictions.StandaloneDesktop;
            bool isStandaloneDesktopPlatform = IsStandaloneDesktop();
            if (isStandaloneDesktopExclusiveItem && !isStandaloneDesktopPlatform)
            {
                return false;
            }

            bool isDebugBuildExclusiveItem = (entry.restriction & PlatformRestrictions.DebugBuild) == PlatformRestrictions.DebugBuild;
            if (isDebugBuildExclusiveItem)
            {
                return false;
            }

            bool isDebugOrStagingBuildExclusiveItem = (entry.restriction & PlatformRestrictions.DebugOrStagingBuild) == PlatformRestrictions.DebugOrStagingBuild;
            if (isDebugOrStagingBuildExclusiveItem)
            {
                return false;
            }

            return true;
        }

        private bool IsSteamEnabled()
        {
            return true;
        }

        private bool IsStandaloneDesktop()
        {
            return true;
        }
    }
}
