/*
 * Runs party voting ("channeling") on interactables. Each player's current choice is held per kind
 * in PlayerVotingDB, and the *IfChannelingComplete methods use DoPlayerVotesAgree to test whether
 * every player returned by PlayerRecordHelper.FindEntityHandlesForPlayersInRun holds the same
 * value. On agreement they record the agreed interactable as each player's previous agreed vote,
 * queue a WorldStateChangePartyVoteAgreedOnInteractable and apply the outcome: unlocking a chunk,
 * changing stage, picking a villain, starting a battle, or finishing a new-run vote.
 * CanPlayerVoteOnEntityHandle reads that stored vote to refuse repeat votes on the same or a
 * nearby choice, and the End/Clear/Cancel methods reset channeling, emitting change records for
 * the rest of the engine. Player lists come from pooled lists that are returned when each using
 * block ends.
 */
using System;
using System.Collections.Generic;
using FixedPointy;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    /// <summary>
    /// Stateless apart from one constant, so every method reads and writes only the WorldState and
    /// WorldStateChanges it is given.
    /// </summary>
    public static class PlayerVotingHelper
    {
        /// <summary>
        /// Carried in WorldStateChangeChannelingStopped so listeners can tell a finished vote from
        /// one broken off by the player; CancelPlayerVotingViaPlayerAction ignores
        /// CompletedSuccessfully.
        /// </summary>
        public enum EndVoteReason
        {
            CompletedSuccessfully,
            PlayerMoved,
            PlayerPartyChanged,
        }

        /// <summary>
        /// Distance at or below which a new voting choice counts as grouped with the previously
        /// accepted one. For example, positions (0,0) and (3,4) are exactly 5 apart, so the second
        /// is refused; (0,0) and (3,5) are about 5.83 apart, so it is allowed.
        /// </summary>
        static Fix MinVoteChoiceGroupDistance = new Fix( 5f ); 
        
        /// <summary>
        /// With a null partyId the log and player lookup are not narrowed to one party. Either way,
        /// the four ClearAll calls take no party argument and empty those channeling tables for
        /// every entry. Only the per-player loop uses partyId, where each found player loses its
        /// generic interactable and gets a CompletedSuccessfully stop event.
        /// </summary>
        public static void EndChannelingForAllPlayersInRun( WorldState worldState, WorldStateChanges worldStateChanges, string partyId = null )
        {
            if (partyId == null)
            {
                Log.Info(LogGroups.Voting, $"EndChannelingForAllPlayersInRun - Reset Channeling for all Players in PlayerVotingDB");
            }
            else
            {
                Log.Info(LogGroups.Voting, $"EndChannelingForAllPlayersInRun - Reset Channeling for all Players in (partyId: {partyId})");
            }
            
            var playerVotingDb = worldState.GetPlayerVotingDB();
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            playerVotingDb.ClearAllChannelingChunks();
            playerVotingDb.ClearAllChannelingStages();
            playerVotingDb.ClearAllChannelingVillains();
            playerVotingDb.ClearAllChannelingCombatZones();
            // The pooled list is handed back when the using block ends, so playerHandles must not
            // be kept beyond it.
            using (GenericPools.GetList( out List<EntityHandle> playerHandles ))
            {
                // Fills playerHandles in place; an empty result means no stop events are queued,
                // though the tables above are still cleared.
                PlayerRecordHelper.FindEntityHandlesForPlayersInRun(unitCombatDbRo, playerHandles, partyId);
                foreach (var playerHandle in playerHandles)
                {
                    playerVotingDb.ClearChannelingGenericInteractables(playerHandle);
                    worldStateChanges.Add( new WorldStateChangeChannelingStopped( playerHandle, EndVoteReason.CompletedSuccessfully ) );        
                }
            }
        }

        /// <summary>
        /// Clears the party's agreed votes before the per-player loop, so
        /// CanPlayerVoteOnEntityHandle lets these players vote again on any choice.
        /// partyIdIsInvalid is always passed as false here, since the party id being failed is the
        /// one the members were found by.
        /// </summary>
        public static void EndChannelingForEntirePartyForGamePlacementFailure( string partyId, bool partyMembersMissing, string failureReasonKey, WorldState worldState, WorldStateChanges worldStateChanges)
        {
            Log.Info(LogGroups.Voting, $"EndChannelingForEntirePartyForGamePlacementFailure - Clear Channeling and Agreed Vote for all Players in (partyId: {partyId})");
            
            ClearPreviousAgreedVoteHandleForParty(worldState, partyId);
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            using (GenericPools.GetList( out List<EntityHandle> playerHandles ))
            {
                PlayerRecordHelper.FindEntityHandlesForPlayersInRun(unitCombatDbRo, playerHandles, partyId);
                foreach (var playerHandle in playerHandles)
                {
                    EndChannelingForGamePlacementFailure( playerHandle, partyId, false, partyMembersMissing, failureReasonKey, worldState, worldStateChanges );
                }    
            }
        }

        /// <summary>
        /// Ends one player's channeling after placement failed. It returns silently for an invalid
        /// handle, a player absent from the voting DB, or a player whose current party id differs
        /// from partyId, so stale requests for players who changed party queue nothing.
        /// </summary>
        public static void EndChannelingForGamePlacementFailure( EntityHandle playerHandle, string partyId, bool partyIdIsInvalid, bool partyMembersMissing, string failureReasonKey, WorldState worldState, WorldStateChanges worldStateChanges)
        {
            var playerVotingDb = worldState.GetPlayerVotingDB();
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            if ( playerHandle.IsInvalid || !playerVotingDb.GetHasEntity( playerHandle ) )
            {
                return;
            }
            if (partyId != unitCombatDbRo.GetPartyId(playerHandle))
            {
                return;
            }
            
            // Both generic and new-run channeling are cleared, since a placement request comes
            // from a new-run vote.
            playerVotingDb.ClearChannelingGenericInteractables(playerHandle);
            playerVotingDb.ClearChannelingNewRunInteractable(playerHandle); 
            // The stop event is queued before the failure event, so consumers see channeling end
            // before the failure reason.
            worldStateChanges.Add( new WorldStateChangeChannelingStopped( playerHandle, EndVoteReason.CompletedSuccessfully ) ); 
            worldStateChanges.Add( new WorldStateChangeRunCreationFailed( playerHandle, partyIdIsInvalid, partyMembersMissing, failureReasonKey ) );
        }

        /// <summary>
        /// True only when the player has a voting record and its channeled generic interactable is
        /// valid and equal to interactableHandle. Passing an invalid interactableHandle therefore
        /// always gives false, even for a player who channels nothing.
        /// </summary>
        public static bool IsPlayerVotingOnInteractable( EntityHandle playerHandle, EntityHandle interactableHandle, WorldState.IReadonly worldStateRo )
        {
            var playerVotingDbRo = worldStateRo.GetPlayerVotingDBRo();
            if ( playerVotingDbRo.GetHasEntity( playerHandle ) )
            {
                var channeledInteractableHandle = playerVotingDbRo.GetChannelingGenericInteractable( playerHandle );
                if ( channeledInteractableHandle.IsValid && channeledInteractableHandle == interactableHandle )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Decides in order: the target must be a voting-choice interactable, or it is refused; a
        /// player without a voting record may vote; no previous agreed vote, or one now held by a
        /// non-interactable entity, allows the vote; voting again on the accepted choice is
        /// refused; and a choice within MinVoteChoiceGroupDistance of the accepted one on the world
        /// board is refused. Any other case is allowed.
        /// </summary>
        public static bool CanPlayerVoteOnEntityHandle( EntityHandle playerHandle, EntityHandle interactableHandle, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary )
        {
            var interactableDbRo = worldStateRo.GetInteractableDBRo();
            if ( InteractableHelper.IsVotingChoiceInteractable( interactableHandle, interactableDbRo, assetLibrary ) ) 
            {
                var playerVotingDbRo = worldStateRo.GetPlayerVotingDBRo();
                if ( playerVotingDbRo.GetHasEntity( playerHandle ) )
                {
                    var previousHandle = playerVotingDbRo.GetPreviousAgreedVoteHandle(playerHandle);
                    var entityDbRo = worldStateRo.GetEntityDBRo();
                    // && binds tighter than ||, so this reads as: previous handle invalid, OR (it
                    // still exists AND is no longer an Interactable). A previous handle that has
                    // disappeared from the entity DB matches neither and moves on to the checks
                    // below.
                    if(previousHandle.IsInvalid || entityDbRo.GetHasEntity(previousHandle) && entityDbRo.GetEntityType(previousHandle, true) != EntityType.Interactable)  //if entity replaced with a combat unit
                    {
                        return true;  
                    }
                    
                    if (previousHandle == interactableHandle)
                    {
                        Log.Info(LogGroups.Voting, $"CanPlayerVoteOnInteractable( FALSE ): Ignoring re-vote on {interactableHandle} because it has already been accepted");
                        return false; 
                    }
                    
                    var worldBoardDb = worldStateRo.GetWorldBoardDBRo();
                    // The distance test runs only when both entities have a world board position;
                    // if either is missing, the vote falls through to the true at the end.
                    if ( worldBoardDb.GetHasEntity( previousHandle ) && worldBoardDb.GetHasEntity( interactableHandle ) )
                    {
                        var previousHandlerPosition = worldBoardDb.GetEntityPosition( previousHandle );
						var currentHandlePosition = worldBoardDb.GetEntityPosition( interactableHandle );
						// GetMagnitude gives the straight-line length of the position difference
						// in Fix arithmetic, compared inclusively against the 5-unit threshold.
						var distance = (previousHandlerPosition - currentHandlePosition).GetMagnitude();
                        if(distance <= MinVoteChoiceGroupDistance)
                        {
                            Log.Info(LogGroups.Voting, $"CanPlayerVoteOnInteractable( FALSE ): Cannot vote on {interactableHandle} because its grouped near previously accepted vote {previousHandle}");
                            return false; 
						}
                    }
                }
                
                return true;
            }
            Log.Info(LogGroups.Voting, $"CanPlayerVoteOnInteractable( FALSE ): Cannot vote on {interactableHandle}, its either been removed or is not a voting choice Interactable" );
            return false;
        }

        /// <summary>
        /// Returns false if the requesting player has no party leader id. Otherwise every member id
        /// listed for that player's party must match, case-insensitively, some player unit whose
        /// own party id is not empty. One unmatched member makes the result false, and an empty
        /// member list gives true.
        /// </summary>
        public static bool IsFullPartyPresent(EntityHandle requestingPlayer, UnitCombatDB.IReadonly unitCombatDbRo)
        {
            if (string.IsNullOrEmpty(unitCombatDbRo.GetPartyLeaderId(requestingPlayer)))
            {
                return false;
            }

            foreach (var member in unitCombatDbRo.GetPartyMembers(requestingPlayer))
            {
                var found = false;
                // Scans every unit for each member, so the cost grows with members times units;
                // the scan does not stop early once a match is found.
                foreach (var combatHandle in unitCombatDbRo.GetUnits())
                {
                    if (UnitCombatDBHelper.GetUnitIsPlayer(unitCombatDbRo, combatHandle, out var playerId))
                    {
                        if (playerId.Equals(member, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(unitCombatDbRo.GetPartyId(combatHandle)))
                        {
                            found = true;
                        }
                    }
                }
                if (!found)
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// True only when the player has a voting record and its stored previous agreed vote is
        /// valid and equal to interactableHandle, which is the same exact-match test
        /// CanPlayerVoteOnEntityHandle uses to refuse a re-vote.
        /// </summary>
        public static bool DidPreviousPartyVoteAgreeOnInteractable( EntityHandle playerHandle, EntityHandle interactableHandle, WorldState.IReadonly worldStateRo )
        {
            var playerVotingDbRo = worldStateRo.GetPlayerVotingDBRo();
            if ( playerVotingDbRo.GetHasEntity( playerHandle ) )
            {
                var previousHandle = playerVotingDbRo.GetPreviousAgreedVoteHandle(playerHandle);
                if ( previousHandle.IsValid && previousHandle == interactableHandle )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Overwrites each found player's previous agreed vote with agreedVoteHandle, whatever it
        /// held. With a null partyId the lookup is not narrowed to one party.
        /// </summary>
        public static void SetPreviousAgreedVoteHandleForParty(EntityHandle agreedVoteHandle, WorldState worldState, string partyId = null )
        {
            var playerVotingDb = worldState.GetPlayerVotingDB();
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            using (GenericPools.GetList( out List<EntityHandle> playersInRun ))
            {
                PlayerRecordHelper.FindEntityHandlesForPlayersInRun(unitCombatDbRo, playersInRun, partyId);
                foreach (var playerHandle in playersInRun)
                {
                    playerVotingDb.SetPreviousAgreedVoteHandle(playerHandle, agreedVoteHandle);
                }
            }
        }

        /// <summary>
        /// Passing InvalidEntity as the entity to clear means clear unconditionally.
        /// </summary>
        public static void ClearPreviousAgreedVoteHandleForParty( WorldState worldState, string partyId = null )
        {
            ClearPreviousAgreedVoteHandleForParty( worldState, EntityHandle.InvalidEntity, partyId);
        }
        /// <summary>
        /// When entityToClear is valid, only players whose stored vote equals it are reset, so a
        /// party member who agreed on something else keeps their record.
        /// </summary>
        public static void ClearPreviousAgreedVoteHandleForParty( WorldState worldState, EntityHandle entityToClear, string partyId = null )
        {
            var playerVotingDb = worldState.GetPlayerVotingDB();
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            using (GenericPools.GetList( out List<EntityHandle> playersInRun ))
            {
                PlayerRecordHelper.FindEntityHandlesForPlayersInRun(unitCombatDbRo, playersInRun, partyId);
                foreach (var playerHandle in playersInRun)
                {
                    if ( entityToClear.IsInvalid || playerVotingDb.GetPreviousAgreedVoteHandle(playerHandle) == entityToClear)
                    {
                        // Logs the handle being removed: entityToClear when one was given,
                        // otherwise the player's current stored vote.
                        Log.Info(LogGroups.Voting, $"ClearPreviousAgreedVoteHandleForParty: Clearing {(entityToClear.IsValid ? entityToClear : playerVotingDb.GetPreviousAgreedVoteHandle(playerHandle))} for Player {playerHandle}");
                        playerVotingDb.SetPreviousAgreedVoteHandle(playerHandle, EntityHandle.InvalidEntity);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses which channeling field DoPlayerVotesAgree compares, so one agreement routine
        /// serves chunks, stages, villains, combat zones and interactables.
        /// </summary>
        delegate T PlayerVotingPropertyRetrievalDelegate<T>( EntityHandle playerInRun, PlayerVotingDB.IReadonly playerVotingDbRo );
        /// <summary>
        /// Returns false when no players are found. Otherwise it compares each player's value with
        /// the first player's using Equals and stops at the first mismatch. For example, chunk
        /// values "A", "A", "B" give false at the third player. On agreement it outputs the first
        /// player's value and, for every property type, that player's channeled generic
        /// interactable as interactableTarget.
        /// </summary>
        static bool DoPlayerVotesAgree<T>( PlayerVotingPropertyRetrievalDelegate<T> propertyRetriever, WorldEngine worldEngine, WorldState worldState, out T voteResult, out EntityHandle interactableTarget, string partyId = null)
        {
            var playerVotingDb = worldState.GetPlayerVotingDBRo();            
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            using (GenericPools.GetList( out List<EntityHandle> playerHandles ))
            {
                PlayerRecordHelper.FindEntityHandlesForPlayersInRun(unitCombatDbRo, playerHandles, partyId);
                // The outs are assigned before any early return, so callers always receive defined
                // values even when agreement fails.
                voteResult = default;
                interactableTarget = EntityHandle.InvalidEntity;
                if (playerHandles.Count == 0)
                {
                    return false;
                }
            
                foreach (var playerHandle in playerHandles)
                {
                    var voteResultOfOtherPlayer = propertyRetriever( playerHandle, playerVotingDb );
                    // The first player's value is fetched again on each pass, and the first pass
                    // compares that player with themself.
                    if ( !voteResultOfOtherPlayer.Equals( propertyRetriever( playerHandles[ 0 ], playerVotingDb ) ) )
                    {
                        return false;
                    }
                }
                voteResult = propertyRetriever( playerHandles[ 0 ], playerVotingDb );
                interactableTarget = playerVotingDb.GetChannelingGenericInteractable( playerHandles[ 0 ] );
                return true;
            }
        }

        /// <summary>
        /// Once all chunk votes agree, this removes the current chunk's combat zone and entities
        /// before anything else, so the unlock command at the end runs on a cleared chunk.
        /// </summary>
        public static void UnlockChunkIfChannelingComplete( WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges )
        {
            var playerVotingDbRo = worldState.GetPlayerVotingDBRo();
            if ( DoPlayerVotesAgree( ( player, playerVotingDbRo ) => {
                return playerVotingDbRo.GetChannelingChunk( player );
            }, worldEngine, worldState, out string agreedUponChunkGuid, out EntityHandle interactableHandle ) )
            {
                WorldEngineHelper.RemoveChunkCombatZoneAndEntities( worldEngine, worldState, assetLibrary, worldStateChanges );

                string gameplayTag = null;
                // The StageChoice analytics event is resolved and tracked only when both a queued
                // pending event and a pending chunk choice for the agreed chunk guid exist;
                // otherwise the unlock goes ahead without analytics.
                if (Analytics.TryGetQueuedPendingEventByType(AnalyticsTracking.AnalyticsEvent.TrackedEvent.StageChoice, worldEngine.AnalyticsIdentity, AnalyticsTracking.AnalyticsEvent.ProducerType.Server, out var pendingEvent))
                {
                    if (worldState.GetWorldGenerationDB().TryGetPendingChunkChoiceForChunkGuid(agreedUponChunkGuid, out var pendingChunkChoice))
                    {
                        gameplayTag = pendingChunkChoice.GetGameplayTag();
                        pendingEvent.Resolve(gameplayTag, "");
                        Analytics.Track(pendingEvent, worldEngine.AnalyticsIdentity, AnalyticsTracking.AnalyticsEvent.ProducerType.Server);
                    }
                }

                // The previous agreed vote is stored before the unlock command is resolved.
                SetPreviousAgreedVoteHandleForParty(interactableHandle, worldState );
                worldStateChanges.Add( new WorldStateChangePartyVoteAgreedOnInteractable( interactableHandle ) );
                var changeChunkState = new WorldCommandUnlockChunk( agreedUponChunkGuid );
                worldEngine.ResolveWorldCommand( changeChunkState, worldState, worldStateChanges );
            }
        }

        /// <summary>
        /// Once all stage votes agree, this applies rewards, draft restrictions and forced ability
        /// drafts from the agreed mutator and book. Only then does it resolve the stage change
        /// command, so those effects are in place before the new stage starts.
        /// </summary>
        public static void ChangeStageIfChannelingComplete( WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges )
        {
            var playerVotingDbRo = worldState.GetPlayerVotingDBRo();
            var interactableDbRo = worldState.GetInteractableDBRo();
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            if ( DoPlayerVotesAgree(  ( player, playerVotingDbRo ) => {
                return playerVotingDbRo.GetChannelingStage(player);
            }, worldEngine, worldState, out PlayerVotingDB.ChannelingStageResult agreedStageResult, out EntityHandle interactableHandle ) )
            {
                // An interactable with no currency type gives NONE, which matches no case in
                // GiveStageSelectionRewards and so grants no currency.
                var currencyType = interactableDbRo.TryGetCurrencyType(interactableHandle, out var cType) ? cType : CurrencyType.NONE;
                GiveStageSelectionRewards(agreedStageResult.mutatorGuid, agreedStageResult.bookGuid, currencyType, worldEngine, worldState, assetLibrary, worldStateChanges);
                AddAllowedAndBlockedDraftOptions(agreedStageResult.mutatorGuid, worldState, assetLibrary);
                GiveForcedAbilityDrafts(interactableHandle, agreedStageResult.mutatorGuid, worldEngine, worldState, assetLibrary, worldStateChanges );

                SetPreviousAgreedVoteHandleForParty(interactableHandle, worldState );
                worldStateChanges.Add( new WorldStateChangePartyVoteAgreedOnInteractable( interactableHandle ) );
                if (Analytics.TryGetQueuedPendingEventByType(AnalyticsTracking.AnalyticsEvent.TrackedEvent.BookChoiceTriggered, worldEngine.AnalyticsIdentity, AnalyticsTracking.AnalyticsEvent.ProducerType.Server, out var pendingEvent))
                {
                    // The mutator guid is sent to analytics only in ranked runs; otherwise an
                    // empty string is reported.
                    var trackedMutatorGuid = worldState.GetWorldGenerationDBRo().GetIsRankedRun() ? agreedStageResult.mutatorGuid : "";
                    pendingEvent.Resolve(agreedStageResult.stageGuid, trackedMutatorGuid);
                    Analytics.Track(pendingEvent, worldEngine.AnalyticsIdentity, AnalyticsTracking.AnalyticsEvent.ProducerType.Server);
                }

                var changeStageState = new WorldCommandChangeStage( agreedStageResult.stageGuid, agreedStageResult.mutatorGuid, true );
                worldEngine.ResolveWorldCommand( changeStageState, worldState, worldStateChanges );
            }
        }

        /// <summary>
        /// Grants rewards to all players found with no party filter. The currency paid follows the
        /// interactable's currency type rather than the mutator: Gold pays GlyphsGainedOnSelection
        /// and Run pays RunCurrencyGainedOnSelection. Zero or negative amounts grant nothing, and
        /// an empty or unknown mutator guid skips currency entirely.
        /// </summary>
        private static void GiveStageSelectionRewards( string mutatorGuid, string bookGuid, CurrencyType currencyRewardType, WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges )
        {
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            using (GenericPools.GetList( out List<EntityHandle> playersInRun ))
            {
                PlayerRecordHelper.FindEntityHandlesForPlayersInRun(unitCombatDbRo, playersInRun);
                if ( !string.IsNullOrEmpty( mutatorGuid ) && assetLibrary.TryGetData<StageMutatorData>( mutatorGuid, out var mutatorData, true ) )
                {
                    switch (currencyRewardType)
                    {
                        case CurrencyType.Gold:
                        {
                            if ( mutatorData.GlyphsGainedOnSelection > 0 )
                            {
                                foreach ( var playerHandle in playersInRun )
                                {
                                    InventoryDBHelper.ModifyInventoryCurrency( playerHandle, CurrencyType.Gold, mutatorData.GlyphsGainedOnSelection, false, worldEngine, worldState, assetLibrary, worldStateChanges );
                                }
                            }
                            break;
                        }
                        case CurrencyType.Run:
                        {
                            if ( mutatorData.RunCurrencyGainedOnSelection > 0 )
                            {
                                foreach ( var playerHandle in playersInRun )
                                {
                                    InventoryDBHelper.ModifyInventoryCurrency(playerHandle, CurrencyType.Run, mutatorData.RunCurrencyGainedOnSelection, false, worldEngine, worldState, assetLibrary, worldStateChanges );
                                }
                            }
                            break;
                        }
                    }
                }
                // The book is handled separately from the mutator, so a stage with only a book
                // still procs OnBookSelected.
                if ( !string.IsNullOrEmpty( bookGuid ) && assetLibrary.TryGetData<StageBookData>( bookGuid, out var bookData, true ) )
                {
                    foreach( var playerHandle in playersInRun )
                    {
                        // Each player is both source and target of the OnBookSelected proc, with
                        // zero amount, zero vectors and the book data as the context.
                        CombatEngineHelper.ProcAllStatusEffects(playerHandle, playerHandle, ProcType.OnBookSelected, 0, null, FixVec2.Zero, FixVec2.Zero, null, null, null, bookData, true, worldEngine, worldState, assetLibrary, worldStateChanges );
                    }
                }
            }
        }

        /// <summary>
        /// Applies the mutator's allowed and blocked option lists to ability drafts first, then to
        /// item drafts.
        /// </summary>
        static void AddAllowedAndBlockedDraftOptions( string mutatorGuid, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary )
        {
            AbilityDraftHelper.ApplyMutatorAllowedAndBlockedDraftOptions(mutatorGuid, worldState, assetLibrary );
            ItemDraftHelper.ApplyMutatorAllowedAndBlockedDraftOptions( mutatorGuid, worldState, assetLibrary );
        }

        /// <summary>
        /// Passes a null party id, so forced ability unlocks go to every player found for the run.
        /// </summary>
        static void GiveForcedAbilityDrafts( EntityHandle interactableHandle, string mutatorGuid, WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges )
        {
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            using (GenericPools.GetList( out List<EntityHandle> playersInRun ))
            {
                PlayerRecordHelper.FindEntityHandlesForPlayersInRun(unitCombatDbRo, playersInRun, null);
                foreach ( var playerUnitHandle in playersInRun )
                {
                    AbilityDraftHelper.ApplyMutatorForcedAbilityUnlocksToPlayerUnit( playerUnitHandle, interactableHandle, mutatorGuid, worldEngine, worldState, assetLibrary, worldStateChanges );
                }
            }
        }
        
        /// <summary>
        /// Unlike the chunk, stage and battle paths, a villain choice ends all channeling itself
        /// after setting the villain and advancing to the next chunk.
        /// </summary>
        public static void ChooseVillainIfChannelingComplete( WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges )
        {
            var playerVotingDbRo = worldState.GetPlayerVotingDBRo();            
            if ( DoPlayerVotesAgree( ( player, playerVotingDbRo ) => {
                return playerVotingDbRo.GetChannelingVillain(player);
            }, worldEngine, worldState, out string agreedVillain, out EntityHandle interactableHandle ) )
            {
                SetPreviousAgreedVoteHandleForParty(interactableHandle, worldState);
                worldStateChanges.Add( new WorldStateChangePartyVoteAgreedOnInteractable( interactableHandle ) );
                WorldGenerationHelper.SetVillainForRun( agreedVillain, worldEngine, worldState, assetLibrary, worldStateChanges );
                WorldGenerationHelper.AdvanceToNextChunkAutomatically( worldEngine, worldState, assetLibrary, worldStateChanges );
                EndChannelingForAllPlayersInRun( worldState, worldStateChanges );
            }
        }

        /// <summary>
        /// A combat zone vote starts the battle in the agreed zone; channeling is not cleared here.
        /// </summary>
        public static void StartBattleIfChannelingComplete( WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var playerVotingDbRo = worldState.GetPlayerVotingDBRo();            
            if ( DoPlayerVotesAgree( ( player, playerVotingDbRo ) => {
                return playerVotingDbRo.GetChannelingCombatZone(player);
            }, worldEngine, worldState, out EntityHandle combatZone, out EntityHandle interactableHandle ) )
            {
                SetPreviousAgreedVoteHandleForParty(interactableHandle, worldState );
                worldStateChanges.Add( new WorldStateChangePartyVoteAgreedOnInteractable( interactableHandle ) );
                WorldEngineHelper.BeginBattleInCombatZone( combatZone, worldEngine, worldState, assetLibrary, worldStateChanges );
            }
        }           

        /// <summary>
        /// The only completion check limited to one party, with partyId passed to every lookup. The
        /// data guid is read from the agreed new-run interactable, while the agreed-vote record and
        /// change use the first player's generic interactable. If that InteractableData cannot be
        /// loaded, nothing is queued and channeling stays as it is.
        /// </summary>
        public static void RequestGamePlacementIfChannelingComplete( string partyId, WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var playerVotingDbRo = worldState.GetPlayerVotingDBRo();        
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            var interactableDbRo = worldState.GetInteractableDBRo();
            
            // Logs each party member's new-run channeling before the agreement test, so the log
            // reflects the state the test sees.
            LogChannelingStatusOfPlayersInParty(partyId, worldState);

            if ( DoPlayerVotesAgree( ( player, playerVotingDbRo ) => {
                return playerVotingDbRo.GetChannelingNewRunInteractable( player );
            }, worldEngine, worldState, out EntityHandle agreedInteractableHandle, out EntityHandle interactableHandle, partyId ) )
            {
                var runInteractableDataGuid = interactableDbRo.GetInteractableDataGuid( agreedInteractableHandle );
                if ( assetLibrary.TryGetData<InteractableData>( runInteractableDataGuid, out var runInteractableData, true ) )
                {
                    using (GenericPools.GetList( out List<EntityHandle> playersInRun ))
                    {
                        PlayerRecordHelper.FindEntityHandlesForPlayersInRun(unitCombatDbRo, playersInRun, partyId);
                        foreach ( var playerHandle in playersInRun )
                        {
                            // One finished event per party member, each carrying the run type from
                            // the interactable data.
                            worldStateChanges.Add( new WorldStateChangeNewRunVoteFinished(playerHandle, partyId, runInteractableData.RunType ) );
                        }

                        SetPreviousAgreedVoteHandleForParty(interactableHandle, worldState, partyId );
                        worldStateChanges.Add( new WorldStateChangePartyVoteAgreedOnInteractable( interactableHandle, partyId ) );
                        // Channeling is ended only after the finished events and the agreed vote
                        // are recorded.
                        EndChannelingForAllPlayersInRun( worldState, worldStateChanges, partyId);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one multi-line log entry listing each found player's handle, player id and
        /// channeled new-run interactable, using a pooled StringBuilder.
        /// </summary>
        private static void LogChannelingStatusOfPlayersInParty(string partyId, WorldState.IReadonly worldStateRo)
        {
            var unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            var playerVotingDbRo = worldStateRo.GetPlayerVotingDBRo();
            
            using (GenericPools.GetList( out List<EntityHandle> playersInRun ))
            {
                PlayerRecordHelper.FindEntityHandlesForPlayersInRun(unitCombatDbRo, playersInRun, partyId);
                using (GenericPools.GetStringBuilder(out var stringBuilder))
                {
                    foreach ( var playerHandle in playersInRun )
                    {
                        var interactableHandle = playerVotingDbRo.GetChannelingNewRunInteractable(playerHandle);
                        var playerId = unitCombatDbRo.GetPlayerId(playerHandle);
                        stringBuilder.AppendLine($"Player {playerHandle} with player id {playerId} is currently channeling {interactableHandle}");
                    }
                    Log.Info(LogGroups.Gameplay, stringBuilder.ToString());   
                }
            }
        }
        
        /// <summary>
        /// The retriever reads the same field DoPlayerVotesAgree uses for its second output. On
        /// agreement, interactableHandle and previousAgreedHandle are therefore the same first
        /// player's generic interactable.
        /// </summary>
        public static void TransitionGenericInteractableIfChannelingComplete( WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges )
        {
            var playerVotingDbRo = worldState.GetPlayerVotingDBRo();
            if ( DoPlayerVotesAgree( ( player, playerVotingDbRo ) => {
                return playerVotingDbRo.GetChannelingGenericInteractable( player );
            }, worldEngine, worldState, out EntityHandle interactableHandle, out EntityHandle previousAgreedHandle  ) ) 
            {
                SetPreviousAgreedVoteHandleForParty(previousAgreedHandle, worldState);
                worldStateChanges.Add( new WorldStateChangePartyVoteAgreedOnInteractable( previousAgreedHandle ) );
                worldStateChanges.Add( new WorldStateChangeGenericInteractableChoiceFinished( interactableHandle ) );
                EndChannelingForAllPlayersInRun( worldState, worldStateChanges );
            }
        }

        /// <summary>
        /// Called when a player action ends their vote. Each channeling kind (chunk, stage, combat
        /// zone, villain, new run, generic) is checked on its own. A player channeling several
        /// kinds gets a separate stop event for each, all with the given reason.
        /// </summary>
        public static void CancelPlayerVotingViaPlayerAction( EntityHandle commandOwnerEntHandle, WorldState worldState, WorldStateChanges worldStateChanges, EndVoteReason reason )
        {
            // A successful completion is handled by the completion paths, so nothing is cleared
            // here.
            if ( reason == EndVoteReason.CompletedSuccessfully )
            {
                return;
            }
            var playerVotingDb = worldState.GetPlayerVotingDB();
            if ( !string.IsNullOrEmpty( playerVotingDb.GetChannelingChunk( commandOwnerEntHandle ) ) )
            {
                playerVotingDb.ClearChannelingGenericInteractables(commandOwnerEntHandle);
                playerVotingDb.ClearChannelingChunk( commandOwnerEntHandle );
                worldStateChanges.Add( new WorldStateChangeChannelingStopped ( commandOwnerEntHandle, reason ) );
            }
            // A stage choice counts as active when its stage guid is not empty; the mutator and
            // book guids are not checked.
            if( !string.IsNullOrEmpty( playerVotingDb.GetChannelingStage( commandOwnerEntHandle ).stageGuid ) )
            {
                playerVotingDb.ClearChannelingGenericInteractables(commandOwnerEntHandle);
                playerVotingDb.ClearChannelingStage( commandOwnerEntHandle );
                worldStateChanges.Add( new WorldStateChangeChannelingStopped( commandOwnerEntHandle, reason ) );
            }
            var combatZoneHandle = playerVotingDb.GetChannelingCombatZone( commandOwnerEntHandle );
            if ( !combatZoneHandle.IsInvalid ) {
                playerVotingDb.ClearChannelingGenericInteractables( commandOwnerEntHandle );
                playerVotingDb.ClearChannelingCombatZone( commandOwnerEntHandle );
                worldStateChanges.Add( new WorldStateChangeChannelingStopped( commandOwnerEntHandle, reason ) );
            }
            if ( !string.IsNullOrEmpty( playerVotingDb.GetChannelingVillain( commandOwnerEntHandle ) ) )
            {
                playerVotingDb.ClearChannelingGenericInteractables(commandOwnerEntHandle);
                playerVotingDb.ClearChannelingVillain( commandOwnerEntHandle );
                worldStateChanges.Add( new WorldStateChangeChannelingStopped( commandOwnerEntHandle, reason ) );
            }
            var interactableHandle = playerVotingDb.GetChannelingNewRunInteractable( commandOwnerEntHandle );
            if ( interactableHandle.IsValid )
            {
                playerVotingDb.ClearChannelingGenericInteractables(commandOwnerEntHandle);
                playerVotingDb.ClearChannelingNewRunInteractable( commandOwnerEntHandle ); 
                worldStateChanges.Add( new WorldStateChangeChannelingStopped( commandOwnerEntHandle, reason ) ); 
            }
            // Checked last, after the earlier branches may already have called
            // ClearChannelingGenericInteractables.
            if ( playerVotingDb.GetChannelingGenericInteractable( commandOwnerEntHandle ).IsValid )
            {
                playerVotingDb.ClearChannelingGenericInteractables(commandOwnerEntHandle);
                worldStateChanges.Add(new WorldStateChangeChannelingStopped(commandOwnerEntHandle, reason));
            }
        }
    }
}
