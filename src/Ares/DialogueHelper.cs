/*
 * Decides, per player, which dialogue event each NPC interactable offers, and records when one is
 * seen. RollOrRestoreRolledDialogueEvents either rolls fresh picks or, in the hub when no further
 * runs have been completed since the last save, restores the saved picks.
 * RollDialogueEventsIfNecessary rolls only when the player record asks for a reroll. Rolling
 * filters the asset library's NpcDialogueEventData through IsDialogEventAvailableForInteractable,
 * orders the candidates by Priority, picks one, stores it in the player record and emits a
 * world-state change. MarkDialogueEventAsSeen later removes the pick, updates the seen record that
 * the counting helpers read, and applies record updates and loot.
 */
using FMODUnity;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using System.Collections.Generic;
namespace LansaLix.Ares
{
	public static class DialogueHelper
	{
		// ### ROLL or RESTORE ######
		// ======
		public static void RollOrRestoreRolledDialogueEvents( EntityHandle playerEntHandle, WorldEngine.IReadonly worldEngineRo, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges )
		{

			// The choice comes from ShouldRollNewDialogueEvents, and both branches end with the
			// reroll request cleared in the player record.
			if ( ShouldRollNewDialogueEvents( playerEntHandle, worldEngineRo, worldState, assetLibrary ) )
			{
				RollDialogueEvents( playerEntHandle, worldEngineRo, worldState, assetLibrary, worldStateChanges );
			}
			else
			{
				RestoreRolledDialogueEvents( playerEntHandle, worldEngineRo, worldState, assetLibrary, worldStateChanges );
			}
		}

		/// <summary>
		/// Returns true outside the hub, when no hub picks are saved, or when the count read from
		/// the "OX1yukVO" record exceeds the count stored with the saved picks. Example: picks
		/// saved at 3 with a current count of 4 roll again, while a current count of 3 restores. A
		/// value that is not an Integer counts as 0, so it never triggers a reroll when the stored
		/// count is 0 or more.
		/// </summary>
		static bool ShouldRollNewDialogueEvents( EntityHandle playerEntHandle, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary )
		{
			WorldGenerationDB.IReadonly worldGenerationDbRo = worldStateRo.GetWorldGenerationDBRo();
			PlayerRecordDBV2.IReadonly playerRecordDbRo = worldStateRo.GetPlayerRecordDBRo();

			// Not in hub? Roll fresh dialogue events.
			if ( !WorldGenerationHelper.IsCurrentWorldHub( worldGenerationDbRo ) )
			{
				return true;
			}

			// The pooled list goes back to the pool when the using block ends, on every return
			// path.
			using ( GenericPools.GetList<string>( out List<string> savedHubRolledDialogueEventGuids ) )
			{
				playerRecordDbRo.GetSavedHubRolledDialogueEventGuids( playerEntHandle, savedHubRolledDialogueEventGuids );

				// Empty list? needs a fresh roll
				if ( savedHubRolledDialogueEventGuids.Count == 0 )
				{
					return true;
				}

				int runsCompletedWhenDialogueSaved = playerRecordDbRo.GetRunsCompletedWhenDialogueEventsWereSaved( playerEntHandle );
				var runsCompletedRecord = PlayerRecordQuerySystem.GetPlayerRecordVariableValue( playerEntHandle, "OX1yukVO", worldEngineRo, worldStateRo, assetLibrary );
				int currentRunsCompleted = runsCompletedRecord.ActualDataType == PlayerRecordVariableDataType.Integer ? runsCompletedRecord.GetInt() : 0;

				// More runs have been completed than existing save? Re-roll.
				return currentRunsCompleted > runsCompletedWhenDialogueSaved;
			}
		}

		// ### ROLLING ######
		// ======
		#region ROLLING
		public static void RollDialogueEventsIfNecessary( EntityHandle playerEntHandle, WorldEngine.IReadonly worldEngineRo, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges )
		{
			var playerRecordDb = worldState.GetPlayerRecordDB();

			// Unlike RollOrRestoreRolledDialogueEvents, this never restores. It rolls only while
			// the reroll request is set, and RollDialogueEvents clears that request.
			if ( playerRecordDb.ShouldRerollDialogueEvents( playerEntHandle ) )
			{
				RollDialogueEvents( playerEntHandle, worldEngineRo, worldState, assetLibrary, worldStateChanges );
			}
		}

		/// <summary>
		/// Walks the global NPC list once. An NPC that already holds a rolled event keeps it. An
		/// NPC rolled earlier this run, or one with a quest action pending, gets nothing new. The
		/// final list of kept and new guids is handed to the hub save.
		/// </summary>
		public static void RollDialogueEvents( EntityHandle playerEntHandle, WorldEngine.IReadonly worldEngineRo, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges )
		{
			var questDb = worldState.GetQuestDB();
			var interactableDb = worldState.GetInteractableDB();
			var playerRecordDb = worldState.GetPlayerRecordDB();
			var rng = worldState.GetRNG();
			var npcListData = assetLibrary.GetOrLoadGlobalGameData().GetNpcListData();

			using ( GenericPools.GetList( out List<string> highestPriorityRolledNpcEvents ) )
			using ( GenericPools.GetList( out List<QuestData> activeQuestDatas ) )
			using ( GenericPools.GetList( out List<InteractableData> activeInteractableDatas ) )
			{
				Log.Info( LogGroups.Gameplay, string.Format( "RollDialogueEvents for {0}", playerEntHandle ) );

				// Cleared up front, so the request is used up even when no NPC ends up with a new
				// event.
				playerRecordDb.ClearShouldRerollDialogueEvents( playerEntHandle );

				// The quest and interactable lists are built once here and reused by
				// AnyQuestActionAvailable for each NPC.
				QuestHelper.GetQuestDataForAllActiveQuests( playerEntHandle, questDb, worldEngineRo, worldState, assetLibrary, activeQuestDatas, null, false );
				QuestHelper.GetInteractableDataForActiveQuestsRequiringInteraction( playerEntHandle, activeQuestDatas, questDb, worldEngineRo, worldState, assetLibrary, activeInteractableDatas );

				// Go through all possible NPCs
				foreach ( var npcData in npcListData.NPCs )
				{
					// NPCs without an interactable asset, or whose interactable is not in the
					// current world, are skipped before anything is recorded for them.
					if ( npcData.Interactable == null ) continue;

					EntityHandle interactableHandle = interactableDb.FindInteractableWithSOGuid( npcData.Interactable.Guid );
					if ( interactableHandle.IsInvalid ) continue;

					// ---- If this interactable has already rolled a dialogue event, keep it by adding to highestPriority list ----
					if ( playerRecordDb.TryGetRolledDialogueEvent( playerEntHandle, interactableHandle, out string savedDialogueEventGuid ) )
					{
						// Kept events go into the list only so the hub save includes them; nothing
						// is rerolled for this NPC.
						highestPriorityRolledNpcEvents.Add( savedDialogueEventGuid );
						continue;
					}

					// Don't reroll an interactable's dialogue event more than once per run.
					if ( playerRecordDb.HasRolledDialogueEventEverThisRun( playerEntHandle, interactableHandle ) ) continue;

					// ---- Add to rolled list so it doesn't get rolled again this run! ----
					playerRecordDb.AddInteractableHasRolledDialogueEvent( playerEntHandle, interactableHandle );

					// Only ROLL for the remaining variable dialogue slot if there's not an active/available quest action
					// Otherwise, there will be nothing to restore in the future for this NPC
					if ( !QuestHelper.AnyQuestActionAvailable( playerEntHandle, interactableHandle, worldEngineRo, worldState, interactableDb, questDb, activeQuestDatas, activeInteractableDatas, assetLibrary ) )
					{
						// The NPC is already marked as rolled for this run before this point. An
						// empty candidate list, a null pick or a pending quest action therefore
						// still uses up its one roll this run.
						using ( GenericPools.GetList<NpcDialogueEventData>( out List<NpcDialogueEventData> availableDialogEvents ) )
						{
							AvailableDialogEventsForInteractable( playerEntHandle, npcData.Interactable.Guid, availableDialogEvents, worldEngineRo, worldState, assetLibrary );
							// Empty when every event for this NPC is filtered out by
							// IsDialogEventAvailableForInteractable.
							if ( availableDialogEvents.Count == 0 )
							{
								continue;
							}

							// Sort by priority descending
							PrioritizeDialogEventList( playerEntHandle, availableDialogEvents, playerRecordDb );

							// Pick the highest priority dialogue event and add it
							NpcDialogueEventData selectedDialogEvent = SelectDialogEventFromList( playerEntHandle, availableDialogEvents, playerRecordDb, rng );
							// Null only when the top candidate has Priority 0 and the no-dialogue
							// chance roll hits.
							if ( selectedDialogEvent == null )
							{
								continue;
							}

							// Stored per interactable, so TryGetRolledDialogueEvent keeps it on
							// later rolls until MarkDialogueEventAsSeen removes it.
							playerRecordDb.AddRolledDialogueEvent( playerEntHandle, interactableHandle, selectedDialogEvent.Guid );
							highestPriorityRolledNpcEvents.Add( selectedDialogEvent.Guid );
							worldStateChanges.Add( new WorldStateChangeInteractableQuestOrDialogueChanged( playerEntHandle, interactableHandle ) );
						}
					}
				}

				// Runs even when nothing new was rolled, so in the hub the list passed on still
				// holds the kept events.
				SaveRolledDialogueEventsIfInsideHub( playerEntHandle, highestPriorityRolledNpcEvents, worldEngineRo, worldState, assetLibrary );
			}
		}

		/// <summary>
		/// Scans every NpcDialogueEventData in the asset library, so the cost grows with the total
		/// number of events times the NPCs rolled. Results keep the library's order.
		/// </summary>
		static void AvailableDialogEventsForInteractable( EntityHandle playerEntHandle, string interactableGuid, List<NpcDialogueEventData> results, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary )
		{
			var allData = assetLibrary.GetDataList<NpcDialogueEventData>();
			foreach ( var dialogEvent in allData )
			{
				if ( IsDialogEventAvailableForInteractable( playerEntHandle, dialogEvent, interactableGuid, worldEngineRo, worldStateRo, assetLibrary ) )
				{
					results.Add( dialogEvent );
				}
			}
		}

		/// <summary>
		/// Two passes of List.Sort run here: first by seen count ascending, then by Priority
		/// descending. After the second pass, index 0 holds a highest-Priority event, which is what
		/// SelectDialogEventFromList relies on.
		/// </summary>
		static void PrioritizeDialogEventList( EntityHandle playerEntHandle, List<NpcDialogueEventData> dialogEvents, PlayerRecordDBV2.IReadonly playerRecordDbRo )
		{
			// Sort first by max NumTimesSeen
			dialogEvents.Sort( ( NpcDialogueEventData i, NpcDialogueEventData j ) =>
			{
				return NumTimesDialogEventHasBeenSeen( playerEntHandle, i, playerRecordDbRo ).CompareTo( NumTimesDialogEventHasBeenSeen( playerEntHandle, j, playerRecordDbRo ) );
			} );

			// Sort second by max Priority
			dialogEvents.Sort( ( NpcDialogueEventData i, NpcDialogueEventData j ) =>
			{
				// Comparing j to i reverses the order, so Priority 5 sorts ahead of Priority 2.
				return j.Priority.CompareTo( i.Priority );
			} );
		}

		/// <summary>
		/// Expects a non-empty list ordered by PrioritizeDialogEventList; the caller checks Count
		/// before calling.
		/// </summary>
		static NpcDialogueEventData SelectDialogEventFromList( EntityHandle playerEntHandle, List<NpcDialogueEventData> availableDialogEvents, PlayerRecordDBV2.IReadonly playerRecordDbRo, RNG rng )
		{
			NpcDialogueEventData highestPriorityEntry = availableDialogEvents[ 0 ];

			// Low priority chances to get nothing
			const int PriorityZero = 0;
			// Only a top Priority of 0 can yield no dialogue, and the percentage comes from that
			// top entry's activating NPC. Example: a ChanceForNoDialogueLowPriority of 25 returns
			// null whenever the roll is below 25.
			if ( highestPriorityEntry.Priority == PriorityZero )
			{
				int chanceForNoDialogueIfLowPriority = highestPriorityEntry.ActivatingNPC.ChanceForNoDialogueLowPriority;
				int roll = rng.Range( 0, 100 );
				if ( roll < chanceForNoDialogueIfLowPriority )
				{
					return null;
				}
			}

			using ( GenericPools.GetList( out List<NpcDialogueEventData> dialogsEventWithPriorityAndLeastSeen ) )
			{
				// Find any dialog events with the same max priority and least amount of times seen
				foreach ( var dialogEvent in availableDialogEvents )
				{
					// Candidates share index 0's Priority and have been seen no more often than
					// index 0. Index 0 always qualifies, so the list is never empty. Example:
					// Priority 3 events seen 2, 0 and 5 times, with index 0 seen 2 times, collect
					// the ones seen 2 and 0.
					if ( dialogEvent.Priority == highestPriorityEntry.Priority && NumTimesDialogEventHasBeenSeen( playerEntHandle, dialogEvent, playerRecordDbRo ) <= NumTimesDialogEventHasBeenSeen( playerEntHandle, highestPriorityEntry, playerRecordDbRo ) )
					{
						dialogsEventWithPriorityAndLeastSeen.Add( dialogEvent );
					}
				}

				return dialogsEventWithPriorityAndLeastSeen.RandomElement( rng, out _ );
			}
		}

		static void SaveRolledDialogueEventsIfInsideHub( EntityHandle playerEntHandle, List<string> rolledEvents, WorldEngine.IReadonly worldEngineRo, WorldState worldState, AssetLibrary assetLibrary )
		{
			WorldGenerationDB.IReadonly worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
			PlayerRecordDBV2 playerRecordDb = worldState.GetPlayerRecordDB();

			// Save rolled events for hub!
			if ( WorldGenerationHelper.IsCurrentWorldHub( worldGenerationDbRo ) )
			{
				var runsCompletedRecord = PlayerRecordQuerySystem.GetPlayerRecordVariableValue( playerEntHandle, "OX1yukVO", worldEngineRo, worldState, assetLibrary );
				int currentRunsCompleted = runsCompletedRecord.ActualDataType == PlayerRecordVariableDataType.Integer ? runsCompletedRecord.GetInt() : 0;
				// Passes the kept and new guids together with the count from the same record key
				// that ShouldRollNewDialogueEvents compares against.
				playerRecordDb.LoadSavedHubRolledDialogueEvents( playerEntHandle, currentRunsCompleted, rolledEvents );
			}
		}
		#endregion ROLLING
		#region RESTORE
		/// <summary>
		/// Re-applies saved hub picks without rolling. Each saved guid is resolved through the
		/// asset library, checked again for availability, and attached to its own activating NPC's
		/// interactable. Missing assets, events no longer available, absent interactables and
		/// interactables that already hold a rolled event are skipped.
		/// </summary>
		static void RestoreRolledDialogueEvents( EntityHandle playerEntHandle, WorldEngine.IReadonly worldEngineRo, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges )
		{
			var playerRecordDb = worldState.GetPlayerRecordDB(); // SECRLY non-RO!
			var interactableDbRo = worldState.GetInteractableDBRo(); // SECRLY RO

			Log.Info( LogGroups.Engine, string.Format( "RestoreRolledDialogueEvents for {0}", playerEntHandle ) );

			using ( GenericPools.GetList( out List<string> savedRolledDialogEvents ) )
			{
				playerRecordDb.GetSavedHubRolledDialogueEventGuids( playerEntHandle, savedRolledDialogEvents );
				foreach ( var savedDialogEventGuid in savedRolledDialogEvents )
				{
					// Find dialogue event
					if ( !assetLibrary.TryGetData( savedDialogEventGuid, out NpcDialogueEventData dialogueEventData, false ) ) continue;

					// Can it be added?
					if ( IsDialogEventAvailableForInteractable( playerEntHandle, dialogueEventData, dialogueEventData.ActivatingNPC.Interactable.Guid, worldEngineRo, worldState, assetLibrary ) )
					{
						// Add event back
						EntityHandle interactableHandle = interactableDbRo.FindInteractableWithSOGuid( dialogueEventData.ActivatingNPC.Interactable.Guid );
						if ( interactableHandle != EntityHandle.InvalidEntity && !playerRecordDb.HasRolledDialogueEvent( playerEntHandle, interactableHandle ) )
						{
							playerRecordDb.AddRolledDialogueEvent( playerEntHandle, interactableHandle, dialogueEventData.Guid );
							// Marking the interactable as rolled for this run stops
							// RollDialogueEvents from giving it another event later in the run.
							playerRecordDb.AddInteractableHasRolledDialogueEvent( playerEntHandle, interactableHandle );
							worldStateChanges.Add( new WorldStateChangeInteractableQuestOrDialogueChanged( playerEntHandle, interactableHandle ) );
						}
					}
				}

				// Cleared after restoring, so a later RollDialogueEventsIfNecessary does not roll
				// again for this request.
				playerRecordDb.ClearShouldRerollDialogueEvents( playerEntHandle );
			}
		}

		/// <summary>
		/// The checks run cheapest first. The player-record condition queries run only after the
		/// guid, repeat and auto-trigger checks pass.
		/// </summary>
		static bool IsDialogEventAvailableForInteractable( EntityHandle playerEntHandle, NpcDialogueEventData dialogEvent, string interactableGuid, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary )
		{
			PlayerRecordDBV2.IReadonly playerRecordDbRo = worldStateRo.GetPlayerRecordDBRo();

			if ( !dialogEvent.IsValid )
			{
				return false;
			}

			if ( dialogEvent.ActivatingNPC == null || dialogEvent.ActivatingNPC.Interactable == null )
			{
				return false;
			}

			if ( dialogEvent.ActivatingNPC.Interactable.Guid != interactableGuid )
			{
				return false;
			}

			// A non-repeatable event drops out once its seen count is above zero.
			if ( !dialogEvent.CanRepeat && DialogEventHasBeenSeen( playerEntHandle, dialogEvent, playerRecordDbRo ) )
			{
				return false;
			}

			// Auto-trigger events are never offered through rolling or restoring.
			if ( dialogEvent.AutoTrigger )
			{
				return false;
			}

			if ( !ArePlayerRecordConditionsMetForDialogEvent( playerEntHandle, dialogEvent, worldEngineRo, worldStateRo, assetLibrary ) )
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns false if any prohibition query is true, if every listed previous-dialog
		/// prohibition has been seen, if any record condition fails, or if any listed previous
		/// dialog is unseen. The Count check on PreviousDialogProhibitions matters because
		/// AllDialogEventsHaveBeenSeen returns true for an empty list. Without it, an event with no
		/// previous-dialog prohibitions would always be blocked, while an empty
		/// PreviousDialogConditions list passes.
		/// </summary>
		public static bool ArePlayerRecordConditionsMetForDialogEvent( EntityHandle playerEntHandle, NpcDialogueEventData dialogEvent, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary )
		{
			PlayerRecordDBV2.IReadonly playerRecordDbRo = worldStateRo.GetPlayerRecordDBRo();

			// Are any prohibitions TRUE?
			for ( int i = 0; i < dialogEvent.PlayerRecordProhibitions.Count; i++ )
			{
				if ( PlayerRecordQuerySystem.MakeConditionQuery( playerEntHandle, dialogEvent.PlayerRecordProhibitions[i], worldEngineRo, worldStateRo, assetLibrary ) )
				{
					return false;
				}
			}

			// Have all previous dialog prohibitions been seen?
			if ( dialogEvent.PreviousDialogProhibitions.Count > 0 && AllDialogEventsHaveBeenSeen( playerEntHandle, dialogEvent.PreviousDialogProhibitions, playerRecordDbRo ) )
			{
				return false;
			}

			// Are all flags TRUE?
			if ( !PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrue( playerEntHandle, dialogEvent.PlayerRecordConditions, worldEngineRo, worldStateRo, assetLibrary ) )
			{
				return false;
			}

			// Have all previous dialog events been seen?
			if ( !AllDialogEventsHaveBeenSeen( playerEntHandle, dialogEvent.PreviousDialogConditions, playerRecordDbRo ) )
			{
				return false;
			}

			return true;
		}

		#endregion RESTORE
		// ### READ/WRITE ######
		// ======
		#region READ / WRITE
		static bool AllDialogEventsHaveBeenSeen( EntityHandle playerEntHandle, List<NpcDialogueEventData> dialogEvents, PlayerRecordDBV2.IReadonly playerRecordDbRo )
		{
			// Returns true for an empty list and stops at the first unseen event.
			foreach ( var dialogEvent in dialogEvents )
			{
				if ( !DialogEventHasBeenSeen( playerEntHandle, dialogEvent, playerRecordDbRo ) )
				{
					return false;
				}
			}
			return true;
		}

		public static bool DialogEventHasBeenSeen( EntityHandle playerEntHandle, NpcDialogueEventData dialogEvent, PlayerRecordDBV2.IReadonly playerRecordDbRo )
		{
			return NumTimesDialogEventHasBeenSeen( playerEntHandle, dialogEvent, playerRecordDbRo ) > 0;
		}

		/// <summary>
		/// Reads the event's EventSeenPlayerRecord. A Bool counts as 1 or 0, Integer and Byte
		/// return their value, and any other type counts as unseen.
		/// </summary>
		public static int NumTimesDialogEventHasBeenSeen( EntityHandle playerEntHandle, NpcDialogueEventData dialogEvent, PlayerRecordDBV2.IReadonly playerRecordDbRo )
		{
			PlayerRecordFlexVariable variable = playerRecordDbRo.GetPlayerRecordValue( playerEntHandle, dialogEvent.EventSeenPlayerRecord );
			switch ( variable.ActualDataType )
			{
				case PlayerRecordVariableDataType.Bool:
					return variable.GetBool() ? 1 : 0;
				case PlayerRecordVariableDataType.Integer:
					return variable.GetInt();
				case PlayerRecordVariableDataType.Byte:
					return variable.GetByte();
				default:
					return 0;
			}
		}

		// **NOT IN PREDICTION**
		public static void MarkDialogueEventAsSeen( EntityHandle playerHandle, EntityHandle interactableHandle, string npcDialogueEventDataId, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges )
		{
			var playerRecordDb = worldState.GetPlayerRecordDB(); // SECRLY NON-RO!!! We write in player this so be careful!!!!!
			var worldBoardDbRo = worldState.GetWorldBoardDBRo(); // SECRLY RO

			// An unknown event id returns before anything is written. Otherwise the interactable's
			// rolled event is removed first, so TryGetRolledDialogueEvent no longer finds it.
			if ( !assetLibrary.TryGetData( npcDialogueEventDataId, out NpcDialogueEventData npcDialogueEventData, true ) )
			{
				return;
			}

			// Remove rolled dialog event from the Interactable
			playerRecordDb.RemoveRolledDialogueEvent( playerHandle, interactableHandle );

			// NumTimesDialogEventHasBeenSeen reads this record, which feeds CanRepeat filtering
			// and previous-dialog conditions and prohibitions.
			PlayerRecordHelper.UpdatePlayerRecord( playerHandle, npcDialogueEventData.EventSeenPlayerRecord.Guid, worldEngine, worldState, assetLibrary, worldStateChanges );

			foreach( PlayerRecordVariableData playerRecordUpdate in npcDialogueEventData.PlayerRecordUpdates )
			{
				PlayerRecordHelper.UpdatePlayerRecord( playerHandle, playerRecordUpdate.Guid, worldEngine, worldState, assetLibrary, worldStateChanges );
			}

			// Loot is generated only when the event has a reward table, and it drops at the
			// player's current board position.
			if( npcDialogueEventData.CompletionLootTableDropReward != null )
			{
				GenerateLootHelper.GeneratePlayerSpecificLoot( worldBoardDbRo.GetEntityPosition( playerHandle ), npcDialogueEventData.CompletionLootTableDropReward.Guid, playerHandle, worldEngine, worldState, assetLibrary, worldStateChanges );
			}

			// Added last, after the record updates and any loot changes in worldStateChanges.
			worldStateChanges.Add( new WorldStateChangeNpcDialogueSeen( playerHandle, interactableHandle, npcDialogueEventData ) );
		}
		#endregion READ / WRITE
	}
}
