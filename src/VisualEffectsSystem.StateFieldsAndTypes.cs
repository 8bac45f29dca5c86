/*
 * Holds the data of the visual effects system's State: mode and voting enums, per-range targeting
 * toggles, timers and tuning values for environment FX, loaded prefab handles keyed by string, FX
 * pools keyed by asset guid, and the list of live FX controllers. IFxRequest is the surface other
 * systems call to spawn, find, bind and stop FX and to query cinematics, while IReadonly exposes
 * only the turn phase. Live controllers are walked through pooled, index-based enumerators that
 * skip destroyed entries and tolerate list changes mid-loop. AbilityPlayedInfo records an ability
 * or status effect's caster, FX guids and targets, and is refilled, walked with a shared target
 * cursor, then cleared for reuse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using FixedPointy;
using Ink.Runtime;
using UnityEngine;
using LansaLix;
using LansaLix.Ares;
using LansaLix.SharedDataLoader;
using LansaLix.EcsEventSystem;
using LansaLix.ReplaySystem;
using LansaLix.Ares.SharedSOs;
using CosmeticData = LansaLix.Ares.SharedSOs.CosmeticData;

namespace LansaLix
{
    public partial class VisualEffectsSystem : EcsSystem<VisualEffectsSystem.Components>
    {
        //----------------------------------------------------------------------------
        public partial class State : State.IReadonly, State.IFxRequest
        {
            /// <summary>
            /// Phases of a vote, from idle or failed, through started and agreed (first waiting for
            /// the server, then finishing), to finished.
            /// </summary>
            public enum VotingSequence
            {
                NotVoting,
                VotingFailed,
                VotingStarted,
                VotingAgreedWaitingForServer,
                VotingAgreedFinishing,
                VotingFinished
            }

            /// <summary>
            /// Per-RangeMode on/off switches for player targeting FX; the capacity of 12 only
            /// presizes the table, and a RangeMode with no entry is absent rather than false.
            /// </summary>
            public Dictionary<RangeMode, bool > isEnabledPlayerTargeting = new Dictionary<RangeMode, bool>( 12 );
            /// <summary>
            /// Same kind of per-RangeMode switch table, kept separately for AI targeting FX so the
            /// two can be toggled independently.
            /// </summary>
            public Dictionary<RangeMode, bool > isFxEnabledAiTargeting = new Dictionary<RangeMode, bool>( 12 );
            /// <summary>
            /// Starts as EntityHandle.InvalidEntity, meaning no vote target is set; the agreed
            /// target and the local player's own pick are tracked in separate fields.
            /// </summary>
            public EntityHandle agreedInteractableVotingTarget = EntityHandle.InvalidEntity;

            public EntityHandle localPlayerVotingTargetEntity = EntityHandle.InvalidEntity;

            public ExpirationTimer partyVoteBeamTimer = new ExpirationTimer( false, -1f );
            public ExpirationTimer gameStateChangeOutroTimer = new ExpirationTimer( false, -1f );

            /// <summary>
            /// Maps a unit to the set of RequestContext values currently asking for its weapon to
            /// be hidden; a HashSet holds each context at most once per unit, so repeated requests
            /// from the same context do not stack.
            /// </summary>
            public Dictionary< EntityHandle /*unit that should be hidden*/, HashSet< RequestContext > > UnitWeaponHiddenContextMap = new Dictionary< EntityHandle , HashSet<RequestContext> >( 16 );
            /// <summary>
            /// Created once with the property and get-only, so the DeferredCallbacks instance can
            /// be filled but never replaced.
            /// </summary>
            public DeferredCallbacks<Components> DeferredCallbacks { get; } = new DeferredCallbacks<Components>();


            /// <summary>
            /// Coarse phase of the system; the three WaitingFor...Outro values tell which
            /// transition (world, stage or end of run) is being waited on.
            /// </summary>
            public enum UpdateMode
            {
                Initializing,
                Loading,
                Gameplay,
                WaitingForWorldChangeOutro,
                WaitingForStageChangeOutro,
                WaitingForEndRunOutro,
                Idle
            }

            /// <summary>
            /// Event handler table tagged with SystemId.VisualEffects, LogGroups.Engine and the
            /// system's name string.
            /// </summary>
            public EcsEventSystem.EventHandlers<Components> eventHandlers = new EcsEventSystem.EventHandlers<Components>( SystemId.VisualEffects, true, LogGroups.Engine, "VisualEffectsSystem" );

            //Track all ability played which are processed next turn
            public List<AbilityPlayedInfo> abilityPlayedTrackingList = new List<AbilityPlayedInfo>( 16 );
            /// <summary>
            /// Units targeted by an ability, held as a set of handles (no duplicates) beside a list
            /// of their controllers; nothing here keeps the two collections in step.
            /// </summary>
            public HashSet<EntityHandle> abilityTargetUnitHandles { get; set; } = new HashSet<EntityHandle> ();
            public List<WorldUnitController > abilityTargetUnitControllers { get; set; } = new List<WorldUnitController >();

            /// <summary>
            /// Private list, presized for 32 helpers.
            /// </summary>
            private List<FxConstraintHelper> constraintHelperList     = new List<FxConstraintHelper>(32);

            public FixedPointy.Fix          envSpawnOffsetTriggerDist = new FixedPointy.Fix( 6f );  // anything closer to any player than this will update the last spawn position
            public ExpirationTimer          envFxSpawnDelayTimer      = new ExpirationTimer( false, -1f );

            public RNG rng                  = new RNG( RNG.GetRandomSeed() );       //use for cheap environment fx distribution around the player
            /// <summary>
            /// maxEnvFxRadius and maxEnvFxFixRadius both start at 8, but they are separate float
            /// and fixed-point fields, so changing one does not change the other.
            /// </summary>
            public float maxEnvFxRadius     = 8f;
            public FixedPointy.Fix maxEnvFxFixRadius = new FixedPointy.Fix( 8f );
            /// <summary>
            /// Paired min/max bounds: 2 to 4 seconds, and 2 to 5 spawned environment FX.
            /// </summary>
            public float minCheckEnvFxSecs  = 2f;
            public float maxCheckEnvFxSecs  = 4f;
            public int minEnvFxSpawned      = 2;
            public int maxEnvFxSpawned      = 5;

            // FX Pools
            public readonly Guid128Handle PlaceholderAssetGuid               = new Guid128Handle( 1, 0,0,0 );

            /// <summary>
            /// Loaded prefab handles keyed by string, kept apart for persistent and ordinary FX;
            /// each dictionary starts sized for 64 entries.
            /// </summary>
            public Dictionary<string, ReplayAsyncOperationHandle < GameObject > > loadedPersistentFxPrefabs = new Dictionary<string, ReplayAsyncOperationHandle < GameObject >>(64);
            public Dictionary<string, ReplayAsyncOperationHandle < GameObject > > loadedFxPrefabs    = new Dictionary<string, ReplayAsyncOperationHandle < GameObject > >(64);

            /// <summary>
            /// Controller pools keyed by asset guid, one dictionary per lifetime kind: persistent,
            /// temporary and environment.
            /// </summary>
            public Dictionary<Guid128Handle , ObjectPoolPrefabs< FxController > > persistentFxPools = new Dictionary<Guid128Handle , ObjectPoolPrefabs< FxController > >(64);
            public Dictionary<Guid128Handle , ObjectPoolPrefabs< FxController > > tempFxPools      = new Dictionary<Guid128Handle , ObjectPoolPrefabs< FxController > >(32);
            public Dictionary<Guid128Handle , ObjectPoolPrefabs< FxController > > enviroFxPools     = new Dictionary<Guid128Handle , ObjectPoolPrefabs< FxController > >(4);

            /// <summary>
            /// Pools typed to FxAbility, FxStatusEffect and FxStatResourceChange, so callers get
            /// the subclass back without a cast.
            /// </summary>
            public Dictionary<Guid128Handle , ObjectPoolPrefabs< FxAbility > > abilityFxPools   = new Dictionary<Guid128Handle , ObjectPoolPrefabs< FxAbility > >(64);
            public Dictionary<Guid128Handle , ObjectPoolPrefabs< FxStatusEffect > > statusEffectFxPools = new Dictionary<Guid128Handle , ObjectPoolPrefabs< FxStatusEffect > >(64);
            public Dictionary<Guid128Handle, ObjectPoolPrefabs<FxStatResourceChange> > statChangeFxPools = new Dictionary<Guid128Handle, ObjectPoolPrefabs<FxStatResourceChange> >(64);

            public object prefabRequestLock = new object();

            /// <summary>
            /// Parked controllers versus live ones; the live ones sit inside ActiveFxControllerList
            /// so they can be walked with the pooled enumerator below.
            /// </summary>
            public List< FxController > inactiveFxControlInstances = new List< FxController >(128);
            public ActiveFxControllerList activeFxInstances = new ActiveFxControllerList();

            //HOT PATH:  LISTEN UP!!!  Avoid allocations  using enumerator that avoids List allocation & try/catch iteration modification exception in loops where
            //  fx could destroy or spawn anything.  Trading done loop time to avoid seldom side effect lists modification timing.
            //  Collect and process some Fx changes in listeners
            //  Avoid re-entrant issues possible in Unity Update() callbacks/lazy listeners generating unexpected changes
            // Fx may remove themselves from the enumerated collection
            public class ActiveFxControllerList : IEnumerable<FxController>
            {
                /// <summary>
                /// Exposes the backing list itself, not a copy, so adds and removes made through it
                /// are seen by every enumerator that holds it.
                /// </summary>
                public List< FxController > List => m_list;

                /// <summary>
                /// Takes an enumerator from the shared pool for this T and points it at the backing
                /// list; assigning List calls Reset, so a recycled enumerator starts again at index
                /// 0.
                /// </summary>
                public FxControllerEnumerator<T> GetEnumerator<T>() where T : FxController
                {
                    FxControllerEnumerator<T> enumerator = GenericPools.GetPool<FxControllerEnumerator<T>>( CreateEnumeratorPool<T> ).Get();
                    enumerator.List = m_list;
                    return enumerator;
                }

                /// <summary>
                /// Both non-generic entry points route to the FxController version, so a plain
                /// foreach visits every live, non-destroyed controller.
                /// </summary>
                public IEnumerator< FxController > GetEnumerator() => GetEnumerator<FxController>();
                System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

                /// <summary>
                /// Factory handed to GenericPools.GetPool for the enumerator type of this T.
                /// </summary>
                private GenericPool<FxControllerEnumerator<T>> CreateEnumeratorPool<T>() where T : FxController => new GenericPool<FxControllerEnumerator<T>>( null, null, 0 );

                private List<FxController> m_list = new List< FxController >(128);
            }

            /// <summary>
            /// Index-based cursor over the list rather than List's own enumerator, so entries added
            /// or removed during a loop raise no modification exception; it yields only entries
            /// that are not destroyed and are of type T.
            /// </summary>
            public struct FxControllerEnumerator<T> : IEnumerator<T> where T : FxController
            {
                public IList<FxController> List
                {
                    get => m_list;
                    // Reset runs before the list is swapped, so the index and current value never
                    // refer to the old list.
                    set
                    {
                        Reset();
                        m_list = value;
                    }
                }

                public FxControllerEnumerator( IList<FxController> list )
                {
                    index = 0;
                    current = default;
                    m_list = list;
                }

                public T Current => current;

                object System.Collections.IEnumerator.Current => current;

                /// <summary>
                /// foreach calls Dispose when the loop ends or breaks; this clears the cursor,
                /// drops the list reference and hands the enumerator back to GenericPools.
                /// </summary>
                public void Dispose()
                {
                    Reset();
                    m_list = null;
                    GenericPools.Release( this );
                }

                /// <summary>
                /// Advances past entries that are destroyed or not a T. Example: list [A (T), B
                /// (destroyed), C (other type), D (T)] yields A, then D, then false. A null list
                /// goes straight to the end case.
                /// </summary>
                public bool MoveNext()
                {
                    if( m_list != null )
                    {
                        while( (index >= 0) && (index < m_list.Count) )
                        {
                            // index is bumped before the test, so after a match it already points
                            // at the next entry; the local name shadows the field, which is set
                            // only on a match.
                            FxController current = m_list[index++];
                            if( !current.IsNullOrDestroyed() && (current is T rtn) )
                            {
                                this.current = rtn;
                                return true;
                            }
                        }
                    }

                    // At the end the cursor goes back to 0 and Current to default, so a further
                    // MoveNext starts again from the first entry.
                    Reset();
                    return false;

                }

                /// <summary>
                /// Scans forward from the current position for the controller whose SpawnId equals
                /// the handle's spawnId; an invalid handle skips the scan and resets. Calling it
                /// again continues after the last match.
                /// </summary>
                public bool MoveNext( FxHandle handle )
                {
                    if( handle.IsValid() )
                    {
                        while( MoveNext() )
                        {
                            if( current.SpawnId == handle.spawnId )
                            {
                                return true;
                            }
                        }
                    }

                    Reset();
                    return false;
                }

                /// <summary>
                /// Same forward scan, matched on BoundViewerEntityHandle; an invalid entity handle
                /// resets and returns false at once.
                /// </summary>
                public bool MoveNext( EntityHandle boundToEntity )
                {
                    if( boundToEntity.IsValid )
                    {
                        while( MoveNext() )
                        {
                            if( current.BoundViewerEntityHandle == boundToEntity )
                            {
                                return true;
                            }
                        }
                    }

                    Reset();
                    return false;
                }

                /// <summary>
                /// Matches on BoundUnitController with ==, without checking the argument first, so
                /// the scan runs for any value passed.
                /// </summary>
                public bool MoveNext( WorldUnitController boundToEntity )
                {
                    while( MoveNext() )
                    {
                        if( current.BoundUnitController == boundToEntity )
                        {
                            return true;
                        }
                    }

                    Reset();
                    return false;
                }

                /// <summary>
                /// Leaves m_list in place; only Dispose and the List setter change it.
                /// </summary>
                public void Reset()
                {
                    index = 0;
                    current = default;
                }

                private int index;
                private T current;

                private IList<FxController> m_list;
            }

            /// <summary>
            /// Request surface other systems get from State. Spawn and lookup methods report
            /// success with a bool and hand back an FxHandle through out; DespawnFx, KillFx and
            /// KillCosmeticFx take the handle by ref, so the callee can overwrite the caller's
            /// copy.
            /// </summary>
            public interface IFxRequest
            {
                bool IsVfxSystemInitializing();
                bool IsVfxSystemLoading();
                bool IsVfxSystemInitialized();
                bool IsActiveVotingSequence();
                bool IsCinematicPlaying( AppViewersDB viewersDb );
                bool TryGetCinematicPlaying( AppViewersDB viewersDb, out IDataViewerCinematicDecoration cinematic );
                void CancelPlayingCinematic( LansaLix.Ares.WorldClient worldClient, EventSystemState events, AppViewersDB viewersDb, LansaLix.Ares.WorldBoardDB.IReadonly worldBoardDbRo, AudioSystem.State.IAudioRequest audioRequest );
                bool IsWaitingForVillainCinematicToFinish(FxState type);
                bool HasRegisteredCinematicForVillain( WorldUnitController unitController, FxState type );
                bool HasRegisteredCinematicForVillain( EntityHandle unitHandle, FxState type, LansaLix.Ares.ScriptableObjectDB.IReadonly scriptableObjectDbRo, AssetLibrary assetLibrary );
                bool HasCinematicForNpcDialogue( Story inkStory, NpcDialogueSystem.State.IReadonly npcDialogueSystemRo, AppViewersDB viewersDb );
                bool TryGetCinematicForNpcDialogue( Story inkStory, NpcDialogueSystem.State.IReadonly npcDialogueSystemRo, AppViewersDB viewersDb, out IDataViewerCinematicDecoration cinematic );
                void DeactivateAllNpcCinematics( LansaLix.Ares.WorldClient worldClient, EventSystemState events, AppViewersDB viewersDb, LansaLix.Ares.WorldBoardDB.IReadonly worldBoardDbRo, AudioSystem.State.IAudioRequest audioRequest, IFxRequest vfxRequest );
                bool TryGetVillainCinematicPlayerMarkerTransform(int index, out Transform marker);
                void NotifyLevelStartCinematicLoaded( IDataViewerCinematicDecoration cinematicController, CinemachineBrain worldCameraBrain, EntityHandle localPlayerHandle, LansaLix.Ares.WorldEngine.IReadonly worldEngineRo, LansaLix.Ares.WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary );
                void SetTrackedAbilityStartedFxPlaying( int trackerHandle );
                void ClearTrackedAbility( int trackerHandle );
                bool TryPlayFx( FxAssetCategory type, FxAssetTag tag, Vector3 position, Quaternion rotation, PredictionId predictionId );
                bool TryPlayFx( WorldUnitController unitController, FxAssetCategory type, Guid128Handle assetGuidHandle, FxDespawnMode mode, PredictionId predictionId, out FxHandle handle );

                bool TrySpawnFx( FxAssetCategory type, FxAssetTag tag, FxDespawnMode mode, PredictionId predictionId, out FxHandle handle );
                /// <summary>
                /// The generic overloads also return the spawned instance typed as T; isVisible
                /// defaults to true.
                /// </summary>
                bool TrySpawnFx<T>( FxAssetCategory type, FxAssetTag tag, FxDespawnMode mode, PredictionId predictionId, out FxHandle handle, out T instance, bool isVisible = true ) where T : FxController;
                bool TrySpawnFx( FxAssetCategory type, Guid128Handle assetGuidHandle, FxDespawnMode mode, PredictionId predictionId, out FxHandle handle );
                bool TrySpawnFx<T>( FxAssetCategory type, Guid128Handle assetGuidHandle, FxDespawnMode mode, PredictionId predictionId, out FxHandle handle, out T typedInstance, bool isVisible = true ) where T : FxController;
                bool TrySpawnAbilityFx<T>( Guid128Handle assetGuidHandle, PredictionId predictionId, out FxHandle handle, out T typedInstance ) where T : FxAbility;
                bool TrySpawnTargetingFx( WorldUnitController unitController, PredictionId predictionId, out FxHandle handle );
                bool TrySpawnTargetingFx( WorldTotemController totemController, PredictionId predictionId, out FxHandle handle );
                bool TrySpawnMovementIndicatorFx( WorldUnitController unitController, out FxHandle handle, out FxIndicatorMovement instanceFxMoveIndicator );
                bool TrySpawnCosmeticFx( WorldUnitController unitController, CosmeticData cosmeticData, PredictionId predictionId, out FxHandle handle, out FxStateCosmetic fxCosmeticInstance );
                void KillCosmeticFx( CosmeticData cosmeticData, ref LansaLix.Ares.FxHandle handle );
                void KillAllCosmeticFx( WorldUnitController unitController );
                void KillAllCosmeticEmoteFx( WorldUnitController unitController );
                void DespawnFx( ref LansaLix.Ares.FxHandle handle );
                void KillFx( ref LansaLix.Ares.FxHandle handle );
                void BindFxToUnit( LansaLix.Ares.FxHandle handle, WorldUnitController unitController );
                bool PlayFx( FxHandle handle, Vector3 position, Quaternion rotation );
                bool StopFx( FxHandle handle );
                /// <summary>
                /// Two lookups: by FxHandle, or by the entity the FX is bound to together with its
                /// category and tag.
                /// </summary>
                bool TryGetSpawnedFxInstance<T>( Ares.FxHandle handle, out T instance ) where T : FxController;
                bool TryGetSpawnedFxInstance<T>( EntityHandle boundToEntityHandle, FxAssetCategory type, FxAssetTag tag, out T instance ) where T : FxController;
                void SetDespawnMode(FxHandle handle, FxDespawnMode mode);
                void BindFxConstraintHelpers(GameObject gobjTarget, GameObject gobjToBind);
                void UnbindFxConstraintHelpers(GameObject gobjToUnbind);
                void SetUnitWeaponVisible( RequestContext context, EntityHandle unitEntity, bool isVisible );
                bool TryGetTrackedAbilityScheduledWaitDuration( EntityHandle unitHandle, AbilityData abilityData, float animImpactTime, out float waitTime );
                bool TryGetUnitThematicColors(WorldUnitController unitController, out Color primary, out Color secondary, out Color tertiary);
                bool IsUnitMovementFxEnabled { get; set; }
                bool IsEnvironmentalFxEnabled { get; set; }
                void SetAllPlayerTargetingFxEnabled( bool isEnabled = true );
                void SetPlayerTargetingFxEnabled( RangeMode rangeMode, bool isEnabled);
                bool IsPlayerTargetingFxEnabled( RangeMode rangeMode );
                void SetAllAiTargetingFxEnabled( bool isEnabled );
                void SetAiDirectAttackTargetingEnabled( bool isEnabled );
                bool IsAiUnitTargetingFxEnabled( AIActionTimingType actionTiming, RangeMode rangeMode );
                /// <summary>
                /// Returns the struct enumerator above rather than a collection, so callers iterate
                /// in place without copying the list.
                /// </summary>
                FxControllerEnumerator<T> GetActiveFxInstancesEnumerator<T>() where T : FxController;
                int GetKwillLoadBalancingFrameCounter();
                bool InNarrativeStageMode { get; set; }
            }

            // Readonly
            public interface IReadonly
            {
                /// <summary>
                /// Only read access to the current turn phase is offered through this view.
                /// </summary>
                TurnPhase CurrentTurnPhase { get; }
            }

            /// <summary>
            /// Who asked for a unit's weapon to be hidden; these are the set members stored in
            /// UnitWeaponHiddenContextMap.
            /// </summary>
            public enum RequestContext
            {
                Animation,
                Ability,
                ClassBehavior
            }
        }

        //----------------------------------------------------------------------------
        public class AbilityPlayedInfo
        {
            /// <summary>
            /// Identifies this record; the constructors leave it 0, Reset sets it to -1, and Clear
            /// leaves it unchanged.
            /// </summary>
            public int trackerHandle;
            public Status status;
            public EntityHandle caster;
            public AbilityData abilityData;
            public StatusEffectData statusEffectData;
            public Guid128Handle assetGuidDamageFx;
            public Guid128Handle assetGuidStatusEffectFx;
            public Vector3 targetPosition;
            public FxAbilityCast.FxVictimTriggerOptions damageVictimFxTrigger;
            public bool wasPlayedFromActionNode;        // this means don't wait for target fight actions or use the server maps for resolving targets, just play on caster action and look up targets via hitmap immediately
            public FxHandle fxHandle;

            /// <summary>
            /// Targets in the order added; TryGetFirstTarget and TryGetNextTarget walk it using the
            /// private currentTargetIndex cursor.
            /// </summary>
            public List<TargetUnitInfo> targets;

            /// <summary>
            /// ANY is a wildcard for Matches, not a state the code here puts a record into.
            /// </summary>
            public enum Status
            {
                Unused,
                StartedPrep,
                ReadyToPlay,
                Played,
                ANY
            }

            /// <summary>
            /// Context codes stored in TargetUnitInfo.context; INVALID marks an empty target entry,
            /// and the other four name what the entry is for.
            /// </summary>
            public const int INVALID         = -1;
            public const int DAMAGE          = 0;
            public const int STATUS_EFFECT   = 1;
            public const int SPAWN           = 2;
            public const int HEAL            = 3;

            /// <summary>
            /// Fresh, unused record with an empty target list presized for 12; trackerHandle stays
            /// 0 here.
            /// </summary>
            public AbilityPlayedInfo()
            {
                status = Status.Unused;
                abilityData = null;
                statusEffectData = null;
                currentTargetIndex = 0;
                targets = new List<TargetUnitInfo>(12);
            }

            /// <summary>
            /// Starts a record already in StartedPrep for the given ability; caster, FX guids and
            /// targets are filled in later by the Set and Add methods.
            /// </summary>
            public AbilityPlayedInfo( AbilityData ability, bool wasPlayedFromActionNode )
            {
                status = Status.StartedPrep;
                abilityData = ability;
                this.wasPlayedFromActionNode = wasPlayedFromActionNode;
                statusEffectData = null;
                currentTargetIndex = 0;
                targets = new List<TargetUnitInfo>(12);
            }

            public bool HasValidAbilityData => (abilityData != null);

            public bool HasValidStatusEffectData => (statusEffectData != null);

            public bool HasTargets => targets.Count > 0;
            //----------------------------------------------------------------------------
            public bool HasTarget( WorldUnitController targetUnitController )
            {
                // Only entries whose context is not INVALID count, so a cleared or Null entry
                // never matches.
                foreach (TargetUnitInfo targetViewInfo in targets )
                {
                    if (targetViewInfo.IsValid && (targetViewInfo.controller == targetUnitController) )
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Same check against the stored unit handle, which also matches targets added by
            /// handle without a controller.
            /// </summary>
            public bool HasTarget( EntityHandle handle )
            {
                foreach (TargetUnitInfo targetViewInfo in targets )
                {
                    if (targetViewInfo.IsValid && (targetViewInfo.unitHandle == handle) )
                    {
                        return true;
                    }
                }

                return false;
            }

            public void SetStatus(Status setStatus )
            {
                status = setStatus;
            }

            /// <summary>
            /// Sets caster, ability, action-node flag and target position but leaves status alone;
            /// callers move the status with SetStatus.
            /// </summary>
            public void SetAbilityInfo( LansaLix.Ares.EntityHandle unitHandle, AbilityData ability, bool wasPlayedFromActionNode, Vector3 targetPosition )
            {
                caster = unitHandle;
                abilityData = ability;
                this.wasPlayedFromActionNode = wasPlayedFromActionNode;
                this.targetPosition = targetPosition;
            }

            /// <summary>
            /// Records the caster and status effect only; abilityData is kept, so one record may
            /// carry both.
            /// </summary>
            public void SetStatusEffectInfo( LansaLix.Ares.EntityHandle unitHandle, StatusEffectData statusEffect )
            {
                caster = unitHandle;
                statusEffectData = statusEffect;
            }

            public void SetDamageFx( Guid128Handle assetGuidDamageFx, FxAbilityCast.FxVictimTriggerOptions damageVictimFxTrigger )
            {
                this.assetGuidDamageFx      = assetGuidDamageFx;
                this.damageVictimFxTrigger  = damageVictimFxTrigger;
            }

            public void SetFxHandle( FxHandle handle )
            {
                fxHandle = handle;
            }

            /// <summary>
            /// Copies every field except the private target cursor into an existing record; the
            /// target list is cleared and refilled with struct copies, so the two records do not
            /// share list entries.
            /// </summary>
            public void CopyTo( AbilityPlayedInfo copyTo )
            {
                copyTo.trackerHandle = trackerHandle;
                copyTo.status = status;
                copyTo.caster = caster;
                copyTo.abilityData = abilityData;
                copyTo.statusEffectData = statusEffectData;
                copyTo.assetGuidDamageFx = assetGuidDamageFx;
                copyTo.assetGuidStatusEffectFx = assetGuidStatusEffectFx;
                copyTo.targetPosition = targetPosition;
                copyTo.damageVictimFxTrigger = damageVictimFxTrigger;
                copyTo.wasPlayedFromActionNode = wasPlayedFromActionNode;
                copyTo.fxHandle = fxHandle;

                copyTo.targets.Clear();
                foreach( TargetUnitInfo targetViewInfo in targets )
                {
                    copyTo.targets.Add( targetViewInfo );
                }
            }

            /// <summary>
            /// Returns the record to its unused defaults and empties targets while keeping the list
            /// instance and trackerHandle, so it can be reused without allocating.
            /// </summary>
            public void Clear()
            {
                status = Status.Unused;
                caster = EntityHandle.InvalidEntity;
                abilityData = null;
                statusEffectData = null;
                assetGuidDamageFx = Guid128Handle.Invalid;
                assetGuidStatusEffectFx = Guid128Handle.Invalid;
                targetPosition = Vector3.zero;
                damageVictimFxTrigger = FxAbilityCast.FxVictimTriggerOptions.OnDamagedEvent;
                wasPlayedFromActionNode = false;
                fxHandle = FxHandle.Invalid;
                currentTargetIndex = 0;
                targets.Clear();
            }

            /// <summary>
            /// Like Clear, but also marks the tracker handle as unset with -1.
            /// </summary>
            public void Reset()
            {
                trackerHandle = -1;
                Clear();
            }

            /// <summary>
            /// victim must be non-null, because its entity handle and current position are read at
            /// once. Always returns true.
            /// </summary>
            public bool AddTargetUnit(WorldUnitController victim, int context)
            {
                targets.Add( new TargetUnitInfo( victim, context ) );
                return true;
            }

            /// <summary>
            /// Adds a target known only by handle and a 2D fixed-point position, with no
            /// controller.
            /// </summary>
            public bool AddTargetUnit(LansaLix.Ares.EntityHandle handle, FixVec2 pos, int context)
            {
                targets.Add( new TargetUnitInfo( handle, pos, context ) );
                return true;
            }

            /// <summary>
            /// Example: a record in ReadyToPlay matches ReadyToPlay and ANY, but not Played.
            /// </summary>
            public bool Matches(Status statusQuery)
            {
                if( statusQuery == Status.ANY || status == statusQuery )
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Compares ability guid strings; false whenever either side is null.
            /// </summary>
            public bool Matches( string abilityDataQueryGuid )
            {
                if( abilityData != null && abilityDataQueryGuid != null && (abilityData.Guid == abilityDataQueryGuid) )
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Two status effects match when their Guid values are equal, so distinct data objects
            /// with the same Guid count as a match.
            /// </summary>
            public bool Matches( StatusEffectData statusEffectDataQuery )
            {
                if( statusEffectData != null && statusEffectDataQuery != null && (statusEffectData.Guid == statusEffectDataQuery.Guid) )
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Resets the cursor to 0 and accepts the first entry if it has a controller or a valid
            /// unit handle; on failure victim is TargetUnitInfo.Null.
            /// </summary>
            public bool TryGetFirstTarget( out TargetUnitInfo victim )
            {
                currentTargetIndex = 0;
                if( (targets.Count > 0) && ((targets[ currentTargetIndex].controller != null) || (targets[ currentTargetIndex].unitHandle.IsValid) ))
                {
                    victim = targets[ currentTargetIndex];
                    return true;
                }

                victim = TargetUnitInfo.Null;
                return false;
            }

            /// <summary>
            /// Steps from currentTargetIndex + 1 and, unlike TryGetFirstTarget, accepts only an
            /// entry with a controller. Example: targets [A with controller, B by handle, C with
            /// controller] give A, then false at B; C is not reached and the cursor stays on A.
            /// </summary>
            public bool TryGetNextTarget( out TargetUnitInfo victim )
            {
                int nextIndex = currentTargetIndex + 1;
                if( nextIndex < targets.Count && targets[ nextIndex].controller != null)
                {
                    currentTargetIndex = nextIndex;
                    victim = targets[ currentTargetIndex];
                    return true;
                }

                victim = TargetUnitInfo.Null;
                return false;
            }

            /// <summary>
            /// Debug text; a record with neither an ability nor a status effect prints as unused,
            /// with its tracker handle.
            /// </summary>
            public override string ToString()
            {
                if( abilityData != null || statusEffectData != null )
                {
                    return $"[{trackerHandle}] [ability: {abilityData?.DebugName ?? "(none)"}]  [status effect: {statusEffectData?.DebugName ?? "(none)"}]";
                }
                return $"[{trackerHandle}] Unused-AbilityPlayedInfo";
            }

            public struct TargetUnitInfo
            {

                /// <summary>
                /// Builds an empty entry with the given context; Null below uses it with INVALID.
                /// </summary>
                public TargetUnitInfo(int context)
                {
                    controller                  = null;
                    unitHandle                  = EntityHandle.InvalidEntity;
                    worldPosition               = FixVec2.Zero;
                    this.context                = context;
                    targetingDestination        = null;
                }

                /// <summary>
                /// Snapshots the handle and the transform position, flattened to FixVec2, at the
                /// moment the target is added.
                /// </summary>
                public TargetUnitInfo(WorldUnitController controller, int context)
                {
                    this.controller             = controller;
                    unitHandle                  = controller.EntityHandle;
                    worldPosition               = controller.transform.position.ToFixVec2();
                    this.context                = context;
                    targetingDestination        = null;
                }

                public TargetUnitInfo(LansaLix.Ares.EntityHandle handle, FixVec2 pos, int context )
                {
                    controller                  = null;
                    unitHandle                  = handle;
                    worldPosition               = pos;
                    this.context                = context;
                    targetingDestination        = null;
                }

                /// <summary>
                /// Empties the entry and sets context to INVALID, so IsValid turns false.
                /// </summary>
                public void Clear()
                {
                    controller                  = null;
                    unitHandle                  = EntityHandle.InvalidEntity;
                    worldPosition               = FixVec2.Zero;
                    context                     = INVALID;
                    targetingDestination        = null;
                }

                /// <summary>
                /// Clears any earlier destination first, so with no controller or an Unset location
                /// the result is null rather than stale.
                /// </summary>
                public void SetTargetingDestination( FxConstraintLocationOption location )
                {
                    this.targetingDestination   = null;

                    if( controller != null && location != FxConstraintLocationOption.Unset )
                    {
                       controller.TryGetFxConstraintLocation(location, out this.targetingDestination);
                    }
                }

                /// <summary>
                /// Prefers the controller's live transform; for handle-only entries it falls back
                /// to the stored 2D position converted back to Vector3.
                /// </summary>
                public bool TryGetTargetWorldPosition(out Vector3 position)
                {
                    if( controller != null )
                    {
                        position = controller.transform.position;
                        return true;
                    }

                    if( unitHandle.IsValid )
                    {
                        position = worldPosition.FixVec2ToVector3();
                        return true;
                    }

                    position = Vector3.zero;
                    return false;
                }

                /// <summary>
                /// A default-constructed value has context 0, which equals DAMAGE, so it counts as
                /// valid; only INVALID marks an entry as empty.
                /// </summary>
                public bool IsValid => context != INVALID;

                public LansaLix.Ares.EntityHandle unitHandle;
                public WorldUnitController controller;
                public FixVec2 worldPosition;
                public Transform targetingDestination;
                public int context;

                /// <summary>
                /// Shared empty entry returned by the target getters when nothing is found.
                /// </summary>
                public static readonly TargetUnitInfo Null   = new TargetUnitInfo(INVALID);
            }

            /// <summary>
            /// Cursor shared by TryGetFirstTarget and TryGetNextTarget; set to 0 by the
            /// constructors, Clear and TryGetFirstTarget.
            /// </summary>
            private int currentTargetIndex;
        }
    }
}
