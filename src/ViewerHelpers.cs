/*
 * Contracts for viewers that each show one world entity, identified by its EntityHandle, with a
 * debug name. Sub-interfaces cover decoration effect states, cinematics for units, NPC dialogue
 * and level start, channeled status effect markers, AI intent displays, and floating combat
 * notifications. Many calls take read-only world views, the viewer database and audio or effect
 * request objects as arguments.
 */
using System.Collections.Generic;
using UnityEngine;
using LansaLix;
using LansaLix.Ares;
using Cinemachine;
using FixedPointy;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using JetBrains.Annotations;
using LansaLix.Ares.SharedSOs;

namespace LansaLix
{
    #region Data Viewers

    /// <summary>
    /// Base of the five viewer interfaces below and of IDataViewerEntityEquipment, so every viewer
    /// can be mapped back to its entity.
    /// </summary>
    public interface IDataViewer : IHasUnityObjectNullCheck
    {
        EntityHandle EntityHandle { get; }
        string DebugName { get; } // editor helper to know what specific object this is
    }

    public interface IDataViewerDecoration : IDataViewer
    {
        DecorationControllerExtension DecorationControllerExtension { get; }
        WorldDecorationFxStateController DecorationFxStateController { get; }

        /// <summary>
        /// Callers that omit options get ExclusiveActivation; a PredictionId goes with each
        /// activation.
        /// </summary>
        bool ActivateFxState( FxState fxState, PredictionId predictionId, FxStateOption options = FxStateOption.ExclusiveActivation );
        void DeactivateFxState( FxState fxState );
        void DeactivateAllFxStates();
    } // IDataViewerDecoration

    /// <summary>
    /// Cinematic viewer. The Has queries check for a cinematic matching a state, unit type, unit,
    /// minion or dialogue asset. The TryBind calls attach minions to a cinematic that is already
    /// playing. The Play and Stop calls start and end playback against the world camera's
    /// CinemachineBrain.
    /// </summary>
    public interface IDataViewerCinematicDecoration : IDataViewer
    {
        FxCinematicType CinematicType { get; }
        UnitData CinematicActor { get; }
        List<UnitData> CinematicActorMinionList { get; }
        FxCinematicPlayerManagement PlayerManagement { get; }

        bool IsPlaying { get; }
        bool IsDonePlaying { get; }

        /// <summary>
        /// CanBeNull on the unit parameters below means callers may pass null for them.
        /// </summary>
        [NotNull] bool HasCinematic( FxState type );
        [NotNull] bool HasCinematicForUnitType( [CanBeNull] LansaLix.Ares.SharedSOs.UnitData unitData, FxState type );
        [NotNull] bool HasCinematicForUnit( [CanBeNull] WorldUnitController unitController, FxState type );
        /// <summary>
        /// Dialogue cinematics are looked up by the ink asset's GUID string rather than by FxState.
        /// </summary>
        [NotNull] bool HasCinematicForNpcDialogue(string inkAssetGuid);
        [NotNull] bool HasCinematicForMinionUnit( [CanBeNull] WorldUnitController unitControllerMinion, FxState type );

        [NotNull] bool TryBindMinionsToPlayingCinematic( FxState type, AppViewersDB viewersDb );
        [NotNull] bool TryBindMinionToPlayingCinematic( [CanBeNull] WorldUnitController unitControllerMinion, FxState type, AppViewersDB viewersDb );

        /// <summary>
        /// NPC cinematics have their own activate and deactivate pair; deactivation and
        /// StopCinematic take the same arguments, including audio and effect request objects.
        /// </summary>
        void ActivateNpcCinematic( [NotNull] WorldClient worldClient, EntityHandle npcHandle, LansaLix.EcsEventSystem.EventSystemState events, [NotNull] AppViewersDB viewersDb );

        void DeactivateNpcCinematic( [NotNull] WorldClient worldClient, EventSystemState events, [NotNull] AppViewersDB viewersDb,
            [NotNull] LansaLix.Ares.WorldBoardDB.IReadonly worldBoardDbRo, AudioSystem.State.IAudioRequest audioRequest, VisualEffectsSystem.State.IFxRequest vfxRequest );

        bool PlayCinematicForUnit( [CanBeNull] WorldUnitController unitController, FxState cineTrigger, CinemachineBrain worldCameraBrain, EventSystemState events, AudioSystem.State.IAudioRequest audioRequest );
        bool PlayCinematicForNpcDialogue( FxState type, EntityHandle localPlayer, CinemachineBrain worldCameraBrain );
        /// <summary>
        /// Level-start playback takes the local player's handle, read-only world engine and state
        /// views, and the asset library instead of a unit.
        /// </summary>
        bool PlayCinematicForLevelStart( CinemachineBrain worldCameraBrain, EntityHandle localPlayerHandle, LansaLix.Ares.WorldEngine.IReadonly worldEngineRo, LansaLix.Ares.WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary );

        void StopCinematic( [NotNull] WorldClient worldClient, EventSystemState events, [NotNull] AppViewersDB viewersDb,
            [NotNull] LansaLix.Ares.WorldBoardDB.IReadonly worldBoardDbRo, AudioSystem.State.IAudioRequest audioRequest, VisualEffectsSystem.State.IFxRequest vfxRequest );

        bool TryGetPlayerMarkerTransform( int index, out Transform marker );
    } // IDataViewerCinematicDecoration

    /// <summary>
    /// Channeled status effect markers are keyed by the status effect stack instance handle. They
    /// can be turned off one at a time, for every effect targeting a given unit, or all at once.
    /// </summary>
    public interface IDataViewerChanneledStatusEffectUI : IDataViewer
    {
        void SetChanneledStatusEffectUIActive(LansaLix.Ares.WorldHandle.Handle<LansaLix.Ares.WorldHandle.StatusEffect> statusEffectStackInstanceHandle, IDataViewerEntityTransform targetEntityTransformViewer );
        void SetChanneledStatusEffectUIInactive(LansaLix.Ares.WorldHandle.Handle<LansaLix.Ares.WorldHandle.StatusEffect> statusEffectStackInstanceHandle );
        void SetChanneledStatusEffectUIsTargetingUnitInactive(EntityHandle targetUnitHandle );
        void SetAllChanneledStatusEffectUIsInactive();

    } // IDataViewerChanneledStatusEffectUI

    /// <summary>
    /// Two separate intent displays, general intent and direct attack, each with its own activate
    /// and deactivate call.
    /// </summary>
    public interface IDataViewerAIIntentUI : IDataViewer
    {
        /// <summary>
        /// The target comes both as TargetInfo and as a fixed-point world position, along with an
        /// immobility flag.
        /// </summary>
        void SetAIIntentUIActive(string abilityId, AIActionTimingType actionTiming, AIActionIntentType actionIntent, LansaLix.Ares.SharedSOs.TargetInfo.IReadonly targetInfo, FixVec2 targetWorldPos, bool isImmobile);
        /// <summary>
        /// The direct attack display uses a fixed-point maximum ability distance instead of target
        /// information.
        /// </summary>
        void SetAIDirectAttackIntentUIActive( string abilityId, AIActionIntentType actionIntent, Fix maxAbilityDistance );
        void SetAIIntentUIInactive();
        void SetAIDirectAttackIntentUIInactive();
    }

    /// <summary>
    /// Floating combat notifications at a world position for an entity; ToggleDebugVisibility
    /// switches one WorldScreen visual toggle type on or off.
    /// </summary>
    public interface IDataViewerCombatNotification : IDataViewer
    {
        void ToggleDebugVisibility( WorldScreen.VisualToggleType setToggleType, bool setIsEnabled );

        /// <summary>
        /// An HP change carries the integer delta together with the HpEnergyShield values before
        /// and after, plus critical-hit and dodge flags and an animation type.
        /// </summary>
        void TriggerHpChange( EntityHandle entHandle, FixVec3 position
            , int hpDelta, HpEnergyShield previousHpEnergyShield, HpEnergyShield hpEnergyShield
            , bool isCriticalHit, bool wasDodged, HpAnimationType hpAnimationType );

        /// <summary>
        /// Currency amounts are long, unlike the int amounts of the other triggers.
        /// </summary>
        void TriggerCurrencyAdded( EntityHandle entHandle, FixVec3 position, CurrencyType currencyType, long amount );
        void TriggerStatusChange( EntityHandle entHandle, FixVec3 position, string statusName, int delta );
        /// <summary>
        /// Resource gains name the ResourceType and come with a GameplayChangeContext.
        /// </summary>
        void TriggerMpAdded( EntityHandle entHandle, FixVec3 position, ResourceType resourceType, int mpAdded, GameplayChangeContext resourceChangeContext );
        /// <summary>
        /// Raw text is shown as given, and useErrorColor selects the error colour.
        /// </summary>
        void TriggerRawNotification( EntityHandle entHandle, FixVec3 position, string rawText, bool useErrorColor );
    } // IDataViewerCombatNotification

    #endregion Data Viewers
} // namespace LansaLix
