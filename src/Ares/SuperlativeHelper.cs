/*
 * Keeps per-player superlative counters and mirrors them into player records. Managed superlatives
 * whose update reason matches are filtered against the update context. Highest superlatives add
 * the amount to a counter and raise the player record when the counter passes it. RunningCount
 * superlatives add straight to the record. In a daily challenge, counters still change but records
 * are never written. Counters for one time window can be cleared for a single player or for every
 * player found in the run, and GetSuperlativeValue reads either the counter or the stored record.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares {
	public static class SuperlativeHelper {
		public static void ClearSuperlativeCountersWithTimeWindowAllPlayers(SuperlativeTimeWindowType timeWindow, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
			using(GenericPools.GetList<EntityHandle>(out List<EntityHandle> allPlayersFromAllTeamsInRun)) {
                // The list is filled from the unit combat DB, so only entities that lookup reports
                // as players are cleared.
                PlayerRecordHelper.FindEntityHandlesForPlayersInRun(worldState.GetUnitCombatDB(), allPlayersFromAllTeamsInRun);
                
                foreach(EntityHandle playerEntityHandle in allPlayersFromAllTeamsInRun) {
                    ClearSuperlativeCountersWithTimeWindow(playerEntityHandle, timeWindow, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }
        
        /// <summary>
        /// Only superlatives that already have progress are examined; a guid with no
        /// SuperlativeData in the asset library is left uncleared, as is any whose window differs.
        /// </summary>
        public static void ClearSuperlativeCountersWithTimeWindow(EntityHandle entityHandle, SuperlativeTimeWindowType timeWindow, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
            SuperlativeDB superlativeDB = worldState.GetSuperlativeDB();
            using(GenericPools.GetList<string>(out List<string> superlativeGuidsWithProgress)) {
                superlativeDB.GetSuperlativesWithProgress(entityHandle, superlativeGuidsWithProgress);

                foreach(string superlativeGuid in superlativeGuidsWithProgress) {
                    if(assetLibrary.TryGetData<SuperlativeData>(superlativeGuid, out var superlativeData)) {
                        if(superlativeData.TimeWindow == timeWindow) {
                            superlativeDB.ClearSuperlativeState(entityHandle, superlativeGuid);
                        }
                    }
                }
            }
        }

		public static void UpdateManagedSuperlativeTracking(EntityHandle entityHandle, FilteredPlayerRecordUpdateReason reason, PlayerRecordUpdateContext playerRecordUpdateContext, int amount, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
			var worldGenerationDBRo = worldState.GetWorldGenerationDBRo();

            // Read once before the loop, since the same flag gates record writes for every matched
            // superlative.
            bool isDailyChallenge = worldGenerationDBRo.GetIsDailyChallenge();
			var superlativeDBRo = worldState.GetSuperlativeDB();

			using(GenericPools.GetList<SuperlativeData>(out List<SuperlativeData> superlativesForPlayerRecordUpdateReason)) {
				TryGetManagedSuperlativesForPlayerRecordUpdateReason(reason, playerRecordUpdateContext, assetLibrary, superlativesForPlayerRecordUpdateReason);

				foreach (var superlative in superlativesForPlayerRecordUpdateReason) {
					if (superlative.SuperlativeType == SuperlativeType.Highest) {
						// The increment happens before the read, so the comparison uses the new
						// total: counter 3, amount 2 gives 5; a record of 4 is raised to 5, a
						// record of 6 is left alone.
						superlativeDBRo.IncrementSuperlativeCounter(entityHandle, superlative.Guid, amount);

						int superlativeValue = superlativeDBRo.GetSuperlativeCounter(entityHandle, superlative.Guid);
                        int currentSuperlativeValue = PlayerRecordQuerySystem.GetPlayerRecordVariableValue(entityHandle, superlative.PlayerRecord, worldEngine, worldState, assetLibrary).GetInt();
						if(!isDailyChallenge && superlativeValue > currentSuperlativeValue) {
							PlayerRecordHelper.SetPlayerRecord(entityHandle, superlative.PlayerRecord.Guid, superlativeValue, worldEngine, worldState, assetLibrary, worldStateChanges);
						}
					} else if (superlative.SuperlativeType == SuperlativeType.RunningCount) {
						if(!isDailyChallenge) {
							PlayerRecordHelper.IncrementPlayerRecord(entityHandle, superlative.PlayerRecord.Guid, amount, worldEngine, worldState, assetLibrary, worldStateChanges);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns nothing despite its name; results is cleared first so only this call's matches
		/// remain. For each list filter, an empty list means no restriction.
		/// </summary>
		private static void TryGetManagedSuperlativesForPlayerRecordUpdateReason(FilteredPlayerRecordUpdateReason reason, PlayerRecordUpdateContext context, AssetLibrary assetLibrary, List<SuperlativeData> results) {
			var datas = assetLibrary.GetDataList<SuperlativeData>();

			results.Clear();

			foreach (var superlative in datas) {
				if (superlative.UpdateReason == reason && superlative.IsManaged) {
					// filter checks
					bool hasPassedFilterChecks = true;

					// status effect filter
					if(reason == FilteredPlayerRecordUpdateReason.ApplyStatusEffect || reason == FilteredPlayerRecordUpdateReason.ApplyStatusEffect_Amount) {
						// For status-effect reasons, a null effect in the context always passes. A
						// non-null effect must appear in the list, so an empty list rejects it
						// here.
						if(context.StatusEffectData != null && !superlative.FilterParameters.StatusEffects.Contains(context.StatusEffectData)) {
							hasPassedFilterChecks = false;
						}
					} else if (reason == FilteredPlayerRecordUpdateReason.DealDamage ||
							reason == FilteredPlayerRecordUpdateReason.DealDamage_Amount ||
							reason == FilteredPlayerRecordUpdateReason.ReceiveDamage ||
							reason == FilteredPlayerRecordUpdateReason.ReceiveDamage_Amount ||
							reason == FilteredPlayerRecordUpdateReason.ReceiveUnblockedDamage ||
							reason == FilteredPlayerRecordUpdateReason.ReceiveUnblockedDamage_Amount) {
						// For damage reasons, an empty list accepts any effect. A non-empty list
						// that lacks the context's effect drops the superlative at once via
						// continue, skipping the remaining filters.
						if(superlative.FilterParameters.StatusEffects.Count > 0 && !superlative.FilterParameters.StatusEffects.Contains(context.StatusEffectData)) {
							continue;
						}
					}

					// unit filter
					if(superlative.FilterParameters.ValidUnits.Count > 0 && !superlative.FilterParameters.ValidUnits.Contains(context.TargetUnitData)) {
						hasPassedFilterChecks = false;
					}

					// character class filter
					if(superlative.FilterParameters.ValidCharacterClasses.Count > 0 && !superlative.FilterParameters.ValidCharacterClasses.Contains(context.InstigatorCharacterClassData)) {
						hasPassedFilterChecks = false;
					}

					// run type filter
					if(superlative.FilterParameters.ValidRunTypes.Count > 0 && !superlative.FilterParameters.ValidRunTypes.Contains(context.RunType)) {
						hasPassedFilterChecks = false;
					}

					// ranked filter
					if(superlative.FilterParameters.UnrankedOnly && context.TeamRank > 0) {
						hasPassedFilterChecks = false;
					}
					// A TeamRank above zero counts as ranked: rank 0 passes UnrankedOnly but fails
					// RankedOnly, and rank 2 does the reverse.
					if(superlative.FilterParameters.RankedOnly && context.TeamRank <= 0) {
						hasPassedFilterChecks = false;
					}

					// multiplayer filter
					if(superlative.FilterParameters.MultiplayerOnly && context.NumPlayersInRun <= 1) {
						// A run with zero or one player counts as non-multiplayer here, while
						// SoloPlayerOnly rejects only counts above one.
						hasPassedFilterChecks = false;
					}
					
					// solo player filter
					if(superlative.FilterParameters.SoloPlayerOnly && context.NumPlayersInRun > 1) {
						hasPassedFilterChecks = false;
					}


					// Apart from the damage status-effect check, every filter runs even after one
					// has failed; the single flag decides inclusion.
					if(hasPassedFilterChecks) {
						results.Add(superlative);
					}
				}
			}
		}

        public static int GetSuperlativeValue(EntityHandle playerHandle, SuperlativeData superlativeData, bool forTeamBestEvaluation, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary) {
            // True returns the raw superlative counter, used when comparing players within a team.
            // False returns the stored player-record value, which may come from an earlier counter
            // or from record increments.
            if(forTeamBestEvaluation) {
                // get superlative counter
                return worldStateRo.GetSuperlativeDBRo().GetSuperlativeCounter(playerHandle, superlativeData.Guid);
            } else {
                return PlayerRecordQuerySystem.GetPlayerRecordVariableValue(playerHandle, superlativeData.PlayerRecord, worldEngineRo, worldStateRo, assetLibrary).GetInt();
            }
        }
	}
}
