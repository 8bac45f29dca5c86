/*
 * Helpers that compare connection descriptor lists and gameplay tags, and that look up connection
 * descriptors by guid across every ConnectionDescriptorSet in an AssetLibrary. GameplayTagsMatch
 * expands each tag into its aliases through GetAliasesForGameplayTag, which resolves the tag's
 * descriptor with ConnectionDescriptorWithGuid. The alias lists are taken from GenericPools inside
 * using blocks. A small data holder for a combat wave sits alongside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares.WorldGenRuntime
{
    /// <summary>
    /// The entities list is created with the object, so callers can add to it without a null check.
    /// </summary>
    public class GeneratedCombatEncounterEnemyWaveData
    {
        public int enemyValueOfWave;
        public int enemyValueToSpawnWave;
        public List<WorldEntity> entities = new List<WorldEntity>();
    }

    public static class StageGeneratorConnectionDescriptorHelper
    {
        /// <summary>
        /// True as soon as any string in list1 appears in list2. An empty list1 gives false; for
        /// example, {"a","b"} against {"b"} gives true.
        /// </summary>
        public static bool AnyConnectionDescriptorsMatch(string[] list1, string[] list2)
        {
            foreach (string descriptor in list1)
            {
                if (Array.IndexOf(list2, descriptor) != -1)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks equal length, then that each entry of list1 is present in list2. Only presence is
        /// checked, not counts, so {"a","a"} against {"a","b"} returns true. Two empty arrays also
        /// return true.
        /// </summary>
        public static bool AllConnectionDescriptorsMatch(string[] list1, string[] list2)
        {
            if (list1.Length != list2.Length)
            {
                return false;
            }

            foreach (string descriptor in list1)
            {
                if (Array.IndexOf(list2, descriptor) == -1)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Each node tag needs at least one alias, its own guid included, that equals an alias of
        /// some chunk tag. For example, node tag "x" aliased to "y" matches chunk tag "y". Equal
        /// counts are required first.
        /// </summary>
        public static bool GameplayTagsMatch(List<string> nodeTagList, string[] chunkTagList, AssetLibrary assetLibrary)
        {
            // On an array, Count() yields the same value as Length.
            if (nodeTagList.Count != chunkTagList.Count())
            {
                return false;
            }

            foreach (string nodeTag in nodeTagList)
            {
                // check if nodeTag matches any chunkTags
                using (GenericPools.GetList(out List<string> nodeTagAliases))
                {
                    // The list starts with nodeTag itself, so identical tags match even without
                    // alias data.
                    GetAliasesForGameplayTag(nodeTag, assetLibrary, nodeTagAliases);

                    bool matchFound = false;
                    foreach (string nodeTagAlias in nodeTagAliases)
                    {   
                        foreach (string chunktag in chunkTagList)
                        {                          
                            using (GenericPools.GetList(out List<string> chunkTagAliases))
                            {
                                // The chunk tag's aliases are rebuilt for every node alias being
                                // compared.
                                GetAliasesForGameplayTag(chunktag, assetLibrary, chunkTagAliases);
                                foreach (string chunkTagAlias in chunkTagAliases)
                                {
                                    if (nodeTagAlias == chunkTagAlias)
                                    {
                                        matchFound = true;
                                    }                                
                                }
                            }
                        }
                    }
                
                    // A single node tag with no matching chunk tag rejects the whole pairing.
                    if (!matchFound)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Appends rather than clears, so the caller should pass an empty list. If no descriptor or
        /// no tag data is found, only descId is added.
        /// </summary>
        public static void GetAliasesForGameplayTag(string descId, AssetLibrary assetLibrary, List<string> results)
        {
            results.Add(descId);
            ConnectionDescriptor foundDescriptor = ConnectionDescriptorWithGuid(descId, assetLibrary);
            if (foundDescriptor == null) return;

            StageGameplayTagData gameplayTagData = foundDescriptor.StageGameplayTagData;
            if (gameplayTagData == null) return;

            results.AddRange(gameplayTagData.TagAliases);
        }

        /// <summary>
        /// Reverse lookup that collects the guids of descriptors whose TagAliases contain descId.
        /// Only sets of the GameplayTag type are scanned, and results are appended.
        /// </summary>
        public static void GetGameplayTagsThatAlias(string descId, AssetLibrary assetLibrary, List<string> results)
        {
            foreach (ConnectionDescriptorSet connectionDescriptorSet in assetLibrary.GetDataList<ConnectionDescriptorSet>())
            {
                if (connectionDescriptorSet.DescriptorType != ConnectionDescriptorType.GameplayTag)
                {
                    continue;
                }
                
                foreach (ConnectionDescriptor connectionDescriptor in connectionDescriptorSet.ConnectionDescriptors)
                {
                    if (connectionDescriptor.StageGameplayTagData == null)
                    {
                        continue;
                    }

                    if (connectionDescriptor.StageGameplayTagData.TagAliases.Contains(descId))
                    {
                        results.Add(connectionDescriptor.Guid);
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns the first set, in GetDataList order, that resolves the guid, or null if none
        /// does.
        /// </summary>
        public static ConnectionDescriptorSet GetConnectionDescriptorSetContainingNode(string descriptorGuid, AssetLibrary assetLibrary)
        {
            foreach (ConnectionDescriptorSet connectionDescriptorSet in assetLibrary.GetDataList<ConnectionDescriptorSet>())
            {
                if (connectionDescriptorSet.ConnectionDescriptorWithGuid(descriptorGuid) != null)
                {
                    return connectionDescriptorSet;
                }
            }
            
            return null;
        }

        /// <summary>
        /// When a guid exists in several sets, the first set scanned wins. Returns null when no set
        /// has it.
        /// </summary>
        public static ConnectionDescriptor ConnectionDescriptorWithGuid(string descriptorGuid, AssetLibrary assetLibrary)
        {
            foreach (ConnectionDescriptorSet connectionDescriptorSet in assetLibrary.GetDataList<ConnectionDescriptorSet>())
            {
                ConnectionDescriptor foundDescriptor = connectionDescriptorSet.ConnectionDescriptorWithGuid(descriptorGuid);
                if (foundDescriptor != null)
                {
                    return foundDescriptor;
                }
            }

            return null;
        }

        /// <summary>
        /// Exact membership test on the socket's descriptor array, with no alias expansion.
        /// </summary>
        public static bool CanSocketContentFitSocket(string socketContentConnectionDescriptor, Socket socket)
        {
            return Array.IndexOf(socket.connectionDescriptors, socketContentConnectionDescriptor) != -1;
        }
    }
}
