/*
 * Chooses stage mutators so that their summed difficulty lands near a target, and looks up which
 * interactables or enemy units the active mutators swap out. PickMutators keeps every fixed
 * mutator, then splits the random pool by the sign of each mutator's difficulty and shuffles each
 * part. It then walks good, bad and good-or-bad combinations, stopping at the first one within
 * tolerance or else keeping the closest. The two TrySwap lookups read mutator GUIDs from the world
 * generation DB and search stage mutators before daily challenge mutators, so a stage mutator's
 * swap wins when both match.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares.WorldGenRuntime
{
    public static class StageMutatorHelper
    {
        public const string NoPreviewMutatorGuid = "3h18v2kY";

        /// <summary>
        /// Clears results and fills it with the fixed mutators plus one set of random mutators. The
        /// set has NumGoodMutators positive ones, NumBadMutators non-positive ones and
        /// NumGoodOrBadMutators from the whole random list, never repeating a mutator. Example:
        /// target 10, fixed difficulty 3, random picks 4 and 1 give total 8 and difference 2. With
        /// a tolerance of 3 that set is accepted at once; with a tolerance of 2 it is only kept as
        /// the best so far.
        /// </summary>
        public static void PickMutators(StageMutatorConfiguration mutatorConfiguration,
            AssetLibrary assetLibrary,
            RNG rng,
            List<StageMutatorData> results
        )
        {
            results.Clear();

            // The target is compared against fixed plus random difficulty, so fixed mutators use
            // up part of it before any random one is chosen.
            int encounterDifficulty = mutatorConfiguration.TargetDifficultyMultiplier;
            int fixedMutatorDifficulty = 0;

            // Add any fixed mutators and tally their difficulty
            if (mutatorConfiguration.FixedMutatorList != null)
            {
                // Fixed mutators are always added, even when the method returns before any random
                // picking.
                foreach (var stageMutator in mutatorConfiguration.FixedMutatorList.StageMutators)
                {
                    results.Add(stageMutator);
                    fixedMutatorDifficulty += stageMutator.DifficultyAdjustment;
                }
            }

            // We want to pick a group of random mutators that bring our total difficulty within tolerance of the target.

            if (mutatorConfiguration.RandomMutatorList == null)
                return;

            // No need to generate random mutators if we can't use them
            if (mutatorConfiguration.NumBadMutators == 0
                && mutatorConfiguration.NumGoodMutators == 0
                && mutatorConfiguration.NumGoodOrBadMutators == 0)
            {
                // With all three counts at zero, results holds only the fixed mutators.
                return;
            }

            // These lists are borrowed from GenericPools and disposed by the using declarations
            // when the method exits, including on the early returns inside the search.
            using var _1 = GenericPools.GetList(out List<StageMutatorData> badMutators);
            using var _2 = GenericPools.GetList(out List<StageMutatorData> goodMutators);
            using var _3 = GenericPools.GetList(out List<StageMutatorData> goodOrBadMutators);

            // A difficulty of zero counts as sign -1, so zero-difficulty mutators land in the bad
            // pool. The good-or-bad pool below takes every random mutator whatever its sign.
            GetMutatorsWithMatchingSign(mutatorConfiguration.RandomMutatorList.StageMutators, -1, badMutators);
            GetMutatorsWithMatchingSign(mutatorConfiguration.RandomMutatorList.StageMutators, 1, goodMutators);
            goodOrBadMutators.AddRange(mutatorConfiguration.RandomMutatorList.StageMutators);

            // Remove mutators that we've already added to the results list
            badMutators.RemoveAll(i => results.Contains(i));
            // Dropping mutators that are already fixed keeps a fixed mutator from also being
            // picked as a random one.
            goodMutators.RemoveAll(i => results.Contains(i));
            goodOrBadMutators.RemoveAll(i => results.Contains(i));

            // Shuffling gives the randomness. The search below takes the first combination in
            // enumeration order that fits, so shuffle order decides which valid set is chosen.
            ShuffleMutatorList(badMutators, rng);
            ShuffleMutatorList(goodMutators, rng);
            ShuffleMutatorList(goodOrBadMutators, rng);

            using var _4 = GenericPools.GetList(out List<StageMutatorData> bestRandomResults);
            // bestTotal starts at int.MaxValue. If no combination is ever enumerated, for example
            // when a count exceeds its pool size, the warning reports that value and results gains
            // no random mutators.
            var bestDifference = int.MaxValue;
            var bestTotal = int.MaxValue;

            // The nesting tries every good combination against every bad combination, then every
            // good-or-bad combination drawn from the rest. The work grows with the product of the
            // binomial counts of the three pools.
            foreach (var goodMutatorCombination in MutatorListCombinations(goodMutators, mutatorConfiguration.NumGoodMutators, null))
            {
                foreach (var badMutatorCombination in MutatorListCombinations(badMutators, mutatorConfiguration.NumBadMutators, null))
                {
                    // restrictedList holds the current good and bad picks, so the good-or-bad
                    // combination cannot reuse a mutator already chosen in this pass.
                    using var _5 = GenericPools.GetList(out List<StageMutatorData> restrictedList);
                    restrictedList.AddRange(goodMutatorCombination);
                    restrictedList.AddRange(badMutatorCombination);
                    foreach (var goodOrBadMutatorCombination in MutatorListCombinations(goodOrBadMutators, mutatorConfiguration.NumGoodOrBadMutators, restrictedList))
                    {
                        // Each yielded combination is a shared list that the iterator keeps
                        // changing. The sums and the AddRange copies below take their values
                        // before the enumeration moves on.
                        var newDifficulty = DifficultyOfMutatorList(goodMutatorCombination)
                            + DifficultyOfMutatorList(badMutatorCombination)
                            + DifficultyOfMutatorList(goodOrBadMutatorCombination);
                        var newTotal = fixedMutatorDifficulty + newDifficulty;

                        var difference = encounterDifficulty - newTotal;
                        // Taking the absolute value makes overshoot and undershoot count the same.
                        // A total of 12 against a target of 10 scores 2, just as a total of 8
                        // does.
                        if (difference < 0) // Ensure difference is positive and doesn't underflow from negative values
                        {
                            difference *= -1;
                        }

                        var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
                        // The test is strictly less than the tolerance, so a difference equal to
                        // the tolerance is not accepted here.
                        if (difference < globalGameData.GetStageDifficultyMutatorTolerance())
                        {
                            // We've got a valid combination so we're done.
                            results.AddRange(goodMutatorCombination);
                            results.AddRange(badMutatorCombination);
                            results.AddRange(goodOrBadMutatorCombination);
                            return;
                        }

                        // If we haven't found a combination of mutators that gets us within our threshold,
                        // we'll save the best group of mutators we find in order to apply it below.
                        if (difference < bestDifference)
                        {
                            bestDifference = difference;
                            bestTotal = newTotal;
                            bestRandomResults.Clear();
                            bestRandomResults.AddRange(goodMutatorCombination);
                            bestRandomResults.AddRange(badMutatorCombination);
                            bestRandomResults.AddRange(goodOrBadMutatorCombination);
                        }
                    }
                }
            }

            // If we can't find any solution that completes our entire goal, we take the best option that lands closest.
            Log.Warning(
                LogGroups.Gameplay,
                $"Could not pick random mutators that satisfy our target difficulty. Picking the ones that came closest. Target: {encounterDifficulty}, Actual: {bestTotal}, Difference: {bestDifference}, Fixed Mutator Difficulty: {fixedMutatorDifficulty}"
            );
            // These are copies taken when each best was found, so later changes to the iterators'
            // shared lists do not alter them.
            results.AddRange(bestRandomResults);
        }

        /// <summary>
        /// Maps the encounter's scaling model onto its flag in the filter, so one filter can enable
        /// several models at once. A model not named in the switch throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static bool ShouldApplyToEnemyScale(CombatEncounterEnemyScalingModel enemyScalingModel, StageMutatorEnemyScalingModelFilter stageMutatorEnemyScalingModelFilter)
        {
            return enemyScalingModel switch
            {
                CombatEncounterEnemyScalingModel.Boss => stageMutatorEnemyScalingModelFilter.HasFlag(StageMutatorEnemyScalingModelFilter.Boss),
                CombatEncounterEnemyScalingModel.GeneralEnemy => stageMutatorEnemyScalingModelFilter.HasFlag(StageMutatorEnemyScalingModelFilter.GeneralEnemy),
                CombatEncounterEnemyScalingModel.Support => stageMutatorEnemyScalingModelFilter.HasFlag(StageMutatorEnemyScalingModelFilter.Support),
                _ => throw new ArgumentOutOfRangeException(nameof(CombatEncounterEnemyScalingModel),
                    $"Unknown CombatEncounterEnemyScalingModel value {enemyScalingModel}")
            };
        }

        /// <summary>
        /// Sums DifficultyAdjustment over the list; an empty list gives 0.
        /// </summary>
        private static int DifficultyOfMutatorList(List<StageMutatorData> mutators)
        {
            int difficulty = 0;
            foreach (var mutator in mutators)
            {
                difficulty += mutator.DifficultyAdjustment;
            }
            return difficulty;
        }

        /// <summary>
        /// Returns the GUID of the first valid swap whose original interactable GUID matches. On a
        /// miss it returns false with swappedInteractableGuid set to string.Empty. Mutator GUIDs
        /// the asset library cannot resolve, null elements, invalid swaps and swaps with no
        /// replacement interactable are skipped.
        /// </summary>
        public static bool TrySwapMutatorInteractable(string interactableGuid, out string swappedInteractableGuid, WorldState.IReadonly worldState, AssetLibrary assetLibrary)
        {
            WorldGenerationDB.IReadonly wgDbRo = worldState.GetWorldGenerationDBRo();

            swappedInteractableGuid = string.Empty;

            foreach (string mutatorGuid in wgDbRo.GetStageMutatorsGuids())
            {
                if (assetLibrary.TryGetData(mutatorGuid, out StageMutatorData stageMutatorData))
                {
                    foreach (StageMutatorDataElement mutatorElement in stageMutatorData.MutatorElements)
                    {
                        if (mutatorElement != null)
                        {
                            foreach (StageMutatorInteractableSwapData swapData in mutatorElement.InteractableSwapData)
                            {
                                if (swapData.IsValid)
                                {
                                    // The null-conditional makes a swap with no original
                                    // interactable compare as null, so it never matches a non-null
                                    // GUID.
                                    if (swapData.OriginalInteractableData?.Guid == interactableGuid)
                                    {
                                        if (swapData.SwappedInteractableData != null)
                                        {
                                            swappedInteractableGuid = swapData.SwappedInteractableData.Guid;
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Daily challenge mutators are searched only after no stage mutator matched.
            foreach (string mutatorGuid in wgDbRo.GetDailyChallengeMutatorGuids())
            {
                if (assetLibrary.TryGetData(mutatorGuid, out StageMutatorData stageMutatorData))
                {
                    foreach (StageMutatorDataElement mutatorElement in stageMutatorData.MutatorElements)
                    {
                        if (mutatorElement != null)
                        {
                            foreach (StageMutatorInteractableSwapData swapData in mutatorElement.InteractableSwapData)
                            {
                                if (swapData.IsValid)
                                {
                                    if (swapData.OriginalInteractableData?.Guid == interactableGuid)
                                    {
                                        if (swapData.SwappedInteractableData != null)
                                        {
                                            swappedInteractableGuid = swapData.SwappedInteractableData.Guid;
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the replacement list of the first valid unit swap whose EnemyToReplaceDataId
        /// equals unitGuid, searching stage mutators first and then daily challenge mutators. The
        /// list from the swap data is passed out as is, and on a miss swappedUnits is an empty
        /// array and the result is false.
        /// </summary>
        public static bool TrySwapMutatorUnit(string unitGuid, out IReadOnlyList<StageMutatorUnitSwapData> swappedUnits, WorldState.IReadonly worldState, AssetLibrary assetLibrary)
        {
            WorldGenerationDB.IReadonly wgDbRo = worldState.GetWorldGenerationDBRo();

            swappedUnits = Array.Empty<StageMutatorUnitSwapData>();

            foreach (string mutatorGuid in wgDbRo.GetStageMutatorsGuids())
            {
                if (assetLibrary.TryGetData(mutatorGuid, out StageMutatorData stageMutatorData))
                {
                    foreach (StageMutatorDataElement mutatorElement in stageMutatorData.MutatorElements)
                    {
                        if (mutatorElement != null)
                        {
                            foreach (StageMutatorUnitSwapDataPair swapData in mutatorElement.UnitSwapData)
                            {
                                if (swapData.IsValid)
                                {
                                    if (swapData.EnemyToReplaceDataId == unitGuid)
                                    {
                                        swappedUnits = swapData.ReplacementEnemies;
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            foreach (string mutatorGuid in wgDbRo.GetDailyChallengeMutatorGuids())
            {
                if (assetLibrary.TryGetData(mutatorGuid, out StageMutatorData stageMutatorData))
                {
                    foreach (StageMutatorDataElement mutatorElement in stageMutatorData.MutatorElements)
                    {
                        if (mutatorElement != null)
                        {
                            foreach (StageMutatorUnitSwapDataPair swapData in mutatorElement.UnitSwapData)
                            {
                                if (swapData.IsValid)
                                {
                                    if (swapData.EnemyToReplaceDataId == unitGuid)
                                    {
                                        swappedUnits = swapData.ReplacementEnemies;
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Wraps the recursive generator with a single pooled working list that lives as long as
        /// the enumeration. Every yielded combination is that same list, so a caller must copy it
        /// before asking for the next one.
        /// </summary>
        private static IEnumerable<List<StageMutatorData>> MutatorListCombinations(List<StageMutatorData> mutators, int count, List<StageMutatorData> restrictedList = null)
        {
            using var _ = GenericPools.GetList(out List<StageMutatorData> activeList);
            foreach (var combination in MutatorListCombinationsInternal(mutators, count, 0, activeList, restrictedList))
            {
                yield return combination;
            }
        }

        /// <summary>
        /// Builds combinations in index order, starting each recursion at i + 1, so every subset of
        /// size count is produced once and never in a second ordering. Items already in activeList
        /// or in restrictedList are skipped. Example: with mutators A, B, C and count 2, it yields
        /// AB, then AC, then BC.
        /// </summary>
        private static IEnumerable<List<StageMutatorData>> MutatorListCombinationsInternal(List<StageMutatorData> mutators, int count, int startIndex, List<StageMutatorData> activeList, List<StageMutatorData> restrictedList = null)
        {
            // When count is zero the current activeList is a complete combination. A request for
            // zero items therefore yields one empty list, which lets the caller's nested loops
            // still run when a category count is zero.
            if (count == 0)
            {
                yield return activeList;
            }
            for (int i = startIndex; i < mutators.Count; i++)
            {
                if (activeList.Contains(mutators[i])
                    || (restrictedList != null && restrictedList.Contains(mutators[i])))
                {
                    continue;
                }

                activeList.Add(mutators[i]);
                foreach (var combination in MutatorListCombinationsInternal(mutators, count - 1, i + 1, activeList, restrictedList))
                {
                    yield return combination;
                }
                // Removing the item after its branch restores activeList for the next candidate at
                // this level.
                activeList.Remove(mutators[i]);
            }
        }

        /// <summary>
        /// Swaps each position in turn with a position drawn from the RNG over the whole list. An
        /// empty list is left unchanged.
        /// </summary>
        private static void ShuffleMutatorList(List<StageMutatorData> list, RNG rng)
        {
            for (int p1 = 0; p1 < list.Count; p1++)
            {
                var currentPoint = list[p1];
                var selection = rng.Next(0, list.Count);
                var randomPoint = list[selection];
                list[p1] = randomPoint;
                list[selection] = currentPoint;
            }
        }

        /// <summary>
        /// Clears results first and then keeps mutators whose sign matches, where any
        /// DifficultyAdjustment above zero is 1 and everything else, zero included, is -1.
        /// </summary>
        private static void GetMutatorsWithMatchingSign(List<StageMutatorData> mutators, int sign, List<StageMutatorData> results)
        {
            results.Clear();
            foreach (var mutator in mutators)
            {
                var mutatorSign = mutator.DifficultyAdjustment > 0 ? 1 : -1;
                if (sign == mutatorSign)
                {
                    results.Add(mutator);
                }
            }
        }
    }
}
