/*
 * Adds custom systems to Unity's player loop before the first scene loads. ModifyUnityLoop reads
 * the current loop, passes its top-level subsystem array by ref to three InsertSystem calls, then
 * installs the result. Insert is the shared helper that places a new system next to the first
 * system of a given type anywhere in the tree.
 */
using System;
using System.Collections.Generic;
using UnityEngine.LowLevel;

namespace LansaLix
{
    public static class CustomUnityLoop
    {
        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void ModifyUnityLoop()
        {
            PlayerLoopSystem currentLoop = PlayerLoop.GetCurrentPlayerLoop();
            UnitySystemInitLog.InsertSystem(ref currentLoop.subSystemList);
            UnitySystemReplayCamera.InsertSystem(ref currentLoop.subSystemList);
            UnitySystemUpdatePlayableGraphs.InsertSystem(ref currentLoop.subSystemList);

            // The edited copy has no effect until SetPlayerLoop installs it.
            PlayerLoop.SetPlayerLoop(currentLoop);
        }
        
        /// <summary>
        /// Searches depth-first: each element's own subsystems are tried before the element's type
        /// is compared, and only the first match gets the new system. Example: inserting N after B
        /// in [A, B, C] gives [A, B, N, C]. The array is rebuilt even when nothing matches.
        /// </summary>
        public static bool Insert(bool insertBefore, Type systemTypeExisting, PlayerLoopSystem systemNew, ref PlayerLoopSystem[] systems)
        {
            if (systems == null)
                return false;

            bool wasInserted = false;
            List<PlayerLoopSystem> rebuiltSystems = new List<PlayerLoopSystem>();
            for (int i = 0; i < systems.Length; i++)
            {
                PlayerLoopSystem current = systems[i];
                if (!wasInserted)
                {
                    // current is a struct copy, so the rewritten subSystemList reaches the result
                    // only because current is added to rebuiltSystems below.
                    wasInserted = Insert(insertBefore, systemTypeExisting, systemNew, ref current.subSystemList);
                }

                bool checkAndInsert = !wasInserted && current.type == systemTypeExisting;

                if (checkAndInsert && insertBefore)
                {
                    rebuiltSystems.Add(systemNew);
                    wasInserted = true;
                }

                rebuiltSystems.Add(current);

                if (checkAndInsert && !insertBefore)
                {
                    rebuiltSystems.Add(systemNew);
                    wasInserted = true;
                }
            }

            systems = rebuiltSystems.ToArray();

            return wasInserted;
        }
    }
}
