/*
 * Defines the interfaces the client codes against: entity controllers, ECS systems, player account
 * and platform state, unit visuals and appearance, screens, save storage, tooltips, localization,
 * generic pools and UI navigation. Several contracts come as a read-only interface plus a wider
 * one that extends it, so code given only the read-only type can query state but cannot call the
 * setters. No type here carries an implementation. Lifecycle contracts such as the ECS system and
 * the screen take the ClientApplicationState as an argument on each call instead of keeping it as
 * a member.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FixedPointy;
using FMODUnity;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.UI;
using SharedSOs = LansaLix.Ares.SharedSOs;

namespace LansaLix {

    /// <summary>
    /// Contract for a controller bound to one entity, reachable through a reassignable EntityHandle
    /// and a Unity GameObject. Every parameter of SetControllerFullyInitialized defaults to null,
    /// so a call with no arguments compiles, and implementations have to cope with any of the
    /// read-only views being absent.
    /// </summary>
    public interface IEntityController : IHasUnityObjectNullCheck {
        string DebugName { get; }
        EntityHandle EntityHandle { get; set; }
        GameObject GetGameObject { get; }
        EntityType EntityType { get; }
        bool GetIsControllerFullyInitialized();
        void SetControllerFullyInitialized(
            NetworkSystem.State.IReadonly networkSystemRo = null,
            WorldEngine.IReadonly worldEngineRo = null,
            WorldState.IReadonly worldStateRo = null,
            AssetLibrary assetLibrary = null
        );
        void SetEntityVisible(bool setVisible);
        bool GetEntityVisible();
        /// <summary>
        /// RegisterDataViewers and UnregisterDataViewers are a matched pair. Callers keep them
        /// balanced around the controller's lifetime, before DeinitializeController.
        /// </summary>
        void RegisterDataViewers();
        void UnregisterDataViewers();
        void DeinitializeController();
    }
    
    /// <summary>
    /// Each lifecycle call receives the application state as an argument. OnEnterState also gets
    /// the reflected method for the state being entered and a flag telling whether the transition
    /// into it failed.
    /// </summary>
    public interface IEcsSystem {
        void Initialize( ClientApplicationState appState);
        void Deinitialize( ClientApplicationState appState);
        void Update(ClientApplicationState appState);
        void OnEnterState( System.Reflection.MethodInfo onEnterStateFn, GameState gameState, ClientApplicationState appState, bool didTransitionInFail);
    }
    
    public enum InputDeviceType {
        /// <summary>
        /// None is declared first, so it has the value 0, which is also what an unassigned
        /// InputDeviceType field holds.
        /// </summary>
        None,
        MouseKeyboard,
        Gamepad,
        Virtual,
    }

    /// <summary>
    /// Read-only half of the account state: identity getters only. IPlayerAccountSystemState below
    /// extends it with the matching setters.
    /// </summary>
    public interface IPlayerAccountSystemStateReadonly {
        string PlayerId { get; }
        string PlayerDisplayName { get; }
        string CurrentCharacterDisplayName { get; }
        string CurrentCharacterId { get;}
    }
    
    public interface IPlayerAccountSystemState : IPlayerAccountSystemStateReadonly {
        /// <summary>
        /// This flag is the one read-write property on the account state. The other values change
        /// only through the Set methods.
        /// </summary>
        bool IsPlayerAccountIdentificationLogged { get; set; }
        
        void SetPlayerId(string playerId);
        void SetPlayerDisplayName( string displayName );
        
        /// <summary>
        /// The character id and its display name are set by separate calls, so a caller updating
        /// the current character sets both.
        /// </summary>
        void SetCurrentCharacter(string setCharacterId);
        void SetCurrentCharacterDisplayName(string setDisplayName);
    }

    /// <summary>
    /// Read-only platform queries: features, identity, language and country codes, friends, online
    /// status and achievement state.
    /// </summary>
    public interface IPlatformSystemStateReadonly {
        bool SupportsFeature(PlatformFeature feature);
        bool ShouldSendAnalytics();
        string GetPlatformName();
        uint GetPlatformAppId();
        string GetNamespacedPlayerId( string playerId);
        string GetSessionTicket();
        List<PlatformFriend> GetFriends();
        string GetPlatformGameLanguageCode();
        string GetPlatformCountryCode();
        bool IsIapAllowed();
        bool IsFixedResolution();
        bool IsForcedFullscreen();
        OnlineStatus GetOnlineStatus();
        /// <summary>
        /// IsInitialized and InitializationFailed are two separate flags. While both are false, the
        /// platform's state has not yet been determined.
        /// </summary>
        bool IsInitialized { get; }
        bool InitializationFailed { get; }
        bool IsAchievementFinished( Ares.SharedSOs.QuestAchievementData achievementData);
        void MarkAchievementFinished( Ares.SharedSOs.QuestAchievementData achievementData);
        void ResetAchievements();
        bool IsRunningOnSteamDeck();
    }
    
    public interface IPlatformSystemStateGameUIAccess {
        /// <summary>
        /// The bool return only says whether the keyboard could be shown. The entered text comes
        /// back later through the onResult callback, and maxLength bounds its length.
        /// </summary>
        bool TryShowVirtualKeyboard(string title, string initialText, int maxLength, OnVirtualKeyboardResult onResult );
    }
    
    /// <summary>
    /// Full platform contract. It joins the read-only queries and the keyboard access, and adds the
    /// session-ticket pair (populate, dispose) and the app-id setter.
    /// </summary>
    public interface IPlatformSystemState : IPlatformSystemStateReadonly, IPlatformSystemStateGameUIAccess{
        void PopulateSessionTicket();
        void DisposeSessionTicket();
        void SetPlatformAppId(uint platformAppId);
    }
    
    /// <summary>
    /// Visual content of a world unit: animation driving, tinting, face decals and FX anchor
    /// lookup. The Is...Started and Is...Complete queries return bools, so callers poll them rather
    /// than receiving callbacks.
    /// </summary>
    public interface IWorldUnitContent : IHasUnityObjectNullCheck {
        string DebugName { get; }
        AnimatorUpdater AnimatorUpdater { get; }
        AnimationEventDispatcher AnimEventDispatcher { get; }
        WorldUnitFxStateController UnitFxStateController { get; }
        EquipmentVisualController UnitEquipmentVisualController { get; }
        void SetUnitHandle(EntityHandle unitHandle);
        float GetStatsDisplayHeight();
        bool GetCanShowOverheadUI();
        bool GetCanTriggerUnitAnimations();
        bool GetUsePersistentAIIntent();
        bool GetCanTriggerDeathAnimations();
        bool GetCanShowTargetingVisuals();
        void SetIsTargeted( bool isTargeted );
        void SetUnitClassForAnimation( CharacterClassType classType );
        void SetUnitBodyTint(FixColor3 setUnitBodyTint);
        void SetUnitHairTints(IReadOnlyList<FixColor3> setUnitHairTints);
        void SetUnitFaceDecals(Texture2D setLoadedFaceDecals);
        void SetUnitIdleAnimationOffset(float offset);
        void SetUnitMovementAnimationSpeed(float speed);
        bool TrySetUnitSpawnAnimation();
        void SetUnitAnimationState(string newAnimationState);
        void SetUnitIntentAnimationState(string newIntentAnimationState);
        void SetUnitInCombatAnimation();
        void SetUnitOutOfCombatAnimation();
        /// <summary>
        /// Follows the Try pattern: the bool says whether a move type exists for the tag, and value
        /// is only meaningful when it returns true.
        /// </summary>
        bool TryGetAbilityAnimationMoveTypeFromViewer(AbilityAnimationTypeTag animationTypeTag, out AbilityMoveAnimationType value);
        bool SetUnitAbilityAnimation(AbilityAnimationTypeTag animationTypeTag);
        void SetUnitHitAnimation();
        /// <summary>
        /// The duration is given in seconds as a float, while the attack direction is a fixed-point
        /// vector.
        /// </summary>
        void SetUnitDeadAnimation(float animationDurationInSeconds, FixVec3 attackDirection );
        bool IsSpawnAnimationStarted();
        bool IsSpawnAnimationComplete();
        bool IsAbilityAnimationComplete();
        bool IsAbilityMainAnimationStarted();
        bool IsAbilityMainAnimationComplete();
        bool IsHitReactAnimationComplete();
        Renderer GetVisualsRenderer();
        /// <summary>
        /// On a false return the out Transform should not be used. C# still forces every
        /// implementation to assign it.
        /// </summary>
        bool TryGetFxConstraintLocation( FxConstraintLocationOption option, out Transform location );
    }

    /// <summary>
    /// Plain value type, so assignment copies all four fields. It pairs an asset name and an
    /// optional second asset name with a decal type and a placement.
    /// </summary>
    public struct LoadedFaceDecal {
        public string AssetName;
        public string SecondaryAssetName;
        public SharedSOs.CharacterFaceDecalType DecalType;
        public CharacterFaceDecalPlacement DecalPlacement;
    }
    
    /// <summary>
    /// Appearance of a player character. Every database it needs is passed in per call as a
    /// read-only view instead of being stored, so results reflect whichever views the caller
    /// supplies.
    /// </summary>
    public interface IPlayerAppearance {
        PlayerAppearanceId Id { get; }
        EntityHandle PlayerEntHandle { get; }
        bool IsLocalPlayer { get; }
        IClientAssetOwnerId ClientAssetOwnerId { get; }
        bool IsInWorld( InventoryDB.IReadonly inventoryDbRo );
        CharacterClassType GetCharacterClassType(CharacterClassDB.IReadonly characterClassDbRo, AssetLibrary assetLibrary);
        /// <summary>
        /// Returns nothing directly. Results are written into the two lists the caller supplies and
        /// owns.
        /// </summary>
        void CollectActiveEquipment(WorldState.IReadonly worldStateRo, List<SharedSOs.IEquipmentVisual> activeEquipmentVisuals, List<SharedSOs.EquipmentData> innateEquipmentDatas, AssetLibrary assetLibrary );
        /// <summary>
        /// Both overloads take a caller list and return a list. The first receives the character
        /// class directly, while the second takes the class database so the class can be looked up.
        /// </summary>
        List<SharedSOs.CosmeticData> GetAttachedCosmetics( List<SharedSOs.CosmeticData> inList, CharacterClassType characterClassType, InventoryDB.IReadonly inventoryDbRo, AssetLibrary assetLibrary );
        List<SharedSOs.CosmeticData> GetAttachedCosmetics( List<SharedSOs.CosmeticData> inList, InventoryDB.IReadonly inventoryDbRo, CharacterClassDB.IReadonly characterClassDbRo, AssetLibrary assetLibrary );
        FixColor3 GetBodyTint( InventoryDB.IReadonly inventoryDbRo, AssetLibrary assetLibrary);
        /// <summary>
        /// Try-style lookups: hair tints and face-decal placements arrive through out read-only
        /// lists, which are valid only when the call returns true.
        /// </summary>
        bool TryGetCharacterHairTints(InventoryDB.IReadonly inventoryDbRo, out IReadOnlyList<FixColor3> hairTints);
        bool TryGetCharacterFaceDecals(InventoryDB.IReadonly inventoryDbRo, out IReadOnlyList<CharacterFaceDecalPlacement> faceDecalPlacementsOut);
    }
    
    /// <summary>
    /// Screen lifecycle. Initialize and Open take optional open parameters that default to null,
    /// Update runs while the screen is active, and Close and Deinitialize tear it down.
    /// </summary>
    public interface IScreen : IScreenReadonly {
        void Initialize( ClientApplicationState appState,  IScreenOpenParams screenParams = null);
        void Open( ClientApplicationState appState,  IScreenOpenParams screenParams = null);
        void Close( ClientApplicationState appState);
        void Update(ClientApplicationState appState);
        void Deinitialize( ClientApplicationState appState);
        /// <summary>
        /// Notification hooks keyed by resource name, one for registration and one for
        /// unregistration.
        /// </summary>
        void OnResourceRegistered(string resourceName);
        void OnResourceUnregistered(string resourceName);
        IScreenVisual GetVisual();
        void SetInteractable(bool interactable);
        void SetSortingOrder(int sortingOrder);
        void ClearInputDetected();
    }
    
    /// <summary>
    /// Flags enum: members are powers of two so they can be combined with bitwise OR, and None (0)
    /// means no bits set.
    /// </summary>
    [System.Flags]
    public enum IgnorePointerOverUI {
        None = 0,
        /// <summary>
        /// 1 &lt;&lt; 0 evaluates to 1. Another member would take 1 &lt;&lt; 1, which is 2, so the
        /// two can be tested independently.
        /// </summary>
        PlayerMovement = 1 << 0
    }
    
    public interface IScreenReadonly {
        ScreenName GetScreenName();
        /// <summary>
        /// A screen reports a sort name separate from its own name, so ordering can follow a
        /// different screen's name.
        /// </summary>
        ScreenName GetSortScreenName();
        bool HasVisual();
        IScreenVisualReadonly GetVisualRo();
        bool IsOpen();
        bool DoesBlockInteractions();
        bool IsConsumingInputs();
        bool HasInputDetected();
    }
    
    public interface IScreenVisual : IScreenVisualReadonly {
        void SetVisible(bool visible);
        void SetLocked(bool locked);
        void SetInteractable(bool interactable);
        void SetSortingOrder(int sortingOrder);
        /// <summary>
        /// Receives one input signal plus the ECS components and returns a bool about that signal.
        /// </summary>
        bool ApplyScreenInput( InputSignal inputSignal, EcsComponents comps);
    }
    
    public interface IScreenVisualReadonly {
        bool IsVisible();
        bool IsInteractable();
        int GetSortingOrder();
        /// <summary>
        /// The Selectable a gamepad should focus first on this screen.
        /// </summary>
        Selectable FirstGamepadSelectable { get; }
    }

    /// <summary>
    /// Supplies four base directories as strings: root, temp, preferences and local preferences.
    /// </summary>
    public interface ISaveDirectory {
        string GetRootDirectory();
        string GetTempDirectory();
        string GetPreferencesDirectory();
        string GetLocalPreferencesDirectory();
    }

    /// <summary>
    /// Every operation returns a Task, so callers must await it to see completion or any exception
    /// it throws. reserveSize defaults to 0 and FileCopy's overwrite defaults to false.
    /// </summary>
    public interface ISaveDataFileSystem {
        Task WriteAllText( string path, string textToWrite);
        /// <summary>
        /// The AndFlush variants add a backup flag, unlike the plain WriteAllText and
        /// WriteAllBytes.
        /// </summary>
        Task WriteAllTextAndFlush(string path, string textToWrite, bool backup);
        Task WriteAllBytes(string path, byte[] bytes);
        Task WriteAllBytesAndFlush( string path, byte[] bytes, bool backup);
        Task<string> ReadAllText( string path);
        Task<byte[]> ReadAllBytes( string path);
        Task<bool> FileExists( string path);
        Task FileCreateEmpty( string path, int reserveSize =0);
        Task FileDelete( string path);
        Task FileCopy( string fromPath, string toPath, bool overwrite =false);
        Task FileMove( string fromPath, string toPath);
        Task<bool> DirectoryExists( string path);
        Task DirectoryCreate( string path);
        Task DirectoryDelete( string path, bool recursive);
    }
    
    public interface ISignal {
        /// <summary>
        /// Typed as System.Delegate with a setter, so a delegate of any signature can be stored,
        /// and callers must cast it back before invoking.
        /// </summary>
        System.Delegate listener { get; set; }
        void RemoveAllListeners();
    }

    public interface ITooltipArea {
        void SetActiveArea(bool isActive);
        RectTransform RectTransform { get; }
        bool IsEmpty { get; }
        float PreferredHeight { get; }
        TooltipDashUI.HeaderType HeaderType { get; }
    }
    
    /// <summary>
    /// A tooltip area that must be given an asset DB, an event DB and a localization view through
    /// Initialize. It reports through IsLoadingAddressableAsset while an asset load is pending.
    /// </summary>
    public interface ITooltipAreaAddressable : ITooltipArea {
        void Initialize(ClientAssetDB setClientAssetDb, EcsEventSystem.EventDB setEventDb, LocalizationSystem.State.IReadonly setLocalizationRo);
        bool IsLoadingAddressableAsset { get; }
    }
    
    public interface ITraceConsumer {
        /// <summary>
        /// Records come in through Add, and Flush is the separate step that pushes out whatever has
        /// been collected.
        /// </summary>
        void Add( TraceRecord record);
        void Flush();
    }

    public interface IUpdateable {
        /// <summary>
        /// Both scaled and unscaled delta time are passed, so implementations can choose which
        /// clock to follow.
        /// </summary>
        void DoUpdate( float deltaTime, float unscaledDeltaTime );
    }
    
    public interface IVerifyHash {
        int GetVerifyHash( VerifyHash verifyHash );
    }

    /// <summary>
    /// Marker interface with no members, used only as the type of the optional screen-open
    /// parameters.
    /// </summary>
    public interface IScreenOpenParams {
    }

    public interface IGameUIComponent {
        Component Component { get; }
        bool IsGameUIComponent( IGameUIComponent other);
        /// <summary>
        /// T must be a class that implements IGameUISubComponent. HasUISubComponent lets callers
        /// check before GetUISubComponent.
        /// </summary>
        bool HasUISubComponent<T>( ) where T : class, IGameUISubComponent;
        T GetUISubComponent<T>() where T : class, IGameUISubComponent;
        GameInputName GetHotkey();
        /// <summary>
        /// The audio events are nullable, so null means no sound is set for that button state.
        /// </summary>
        EventReference? GetButtonHighlightedAudioEvent();
        EventReference? GetButtonSelectedAudioEvent();
        bool CanBeActivated();
        bool CanBeSelected();
    }
    
    public interface IGameUIDriverButton : IGameUIDriverSelectable {
        Button button { get; }
    }
    
    public interface IGameUIDriverInputField : IGameUIDriverSelectable {
        TMPro.TMP_InputField inputField { get; }
    }

    /// <summary>
    /// Shared base of the button and input-field driver interfaces: the underlying Selectable plus
    /// its public selection state.
    /// </summary>
    public interface IGameUIDriverSelectable {
        Selectable selectable { get; }
        GameUIDriverSelectable.SelectionStatePublic currentSelectionStatePublic { get; }
    }

    public interface IServerCalledByWorldServer {
        void RemoveClient(uint clientId, DisconnectReason reason);
    }
    
    public interface ILocalizationSystem {
        IReplacementStringLookup ReplacementStringLookupRo { get; }
        ILocSoGuidLookup LocSoGuidLookupRo { get; }
        /// <summary>
        /// One name/value tuple is required before the params array, so a call with no tuples binds
        /// to the next overload instead. For example, Localize(key, ("count", 3)) binds here with
        /// an empty params array.
        /// </summary>
        string Localize(string locKey, ValueTuple<string, object> nameValueArg1 /* can also run e.x. with more args */, params ValueTuple<string, object>[] nameValueArgsMore);
        /// <summary>
        /// Every argument after locKey is optional. A null languageCode leaves the choice of
        /// language to the implementation.
        /// </summary>
        string Localize(string locKey, ILocalizationParameterContext context=null, IEnumerable<object> args=null, bool applyParameters=true, string languageCode=null);
        string LocalizeToEnglish(string locKey, ILocalizationParameterContext context=null, IEnumerable<object> args=null, bool applyParameters=true );
        /// <summary>
        /// Same inputs as Localize but with no defaults. The text comes back through locText and is
        /// valid only on a true return.
        /// </summary>
        bool TryLocalize(string locKey, ILocalizationParameterContext context, IEnumerable<object> args, bool applyParameters, string languageCode, out string locText);
        string ApplyParameters(string translation, ILocalizationParameterContext context = null, IEnumerable<object> args = null);
    }
    
    public interface ILocSoGuidLookup {
        bool TryGetBaseDataNameKey(string dataId, out string nameKey);
    }
    
    public interface IReplacementStringLookup {
        bool TryGetReplacementString( string replacementStringParamName, out ReplacementStringData replacementStringData);
    }
    
    public interface ILocalizationParameterContext {
        /// <summary>
        /// Parameters resolve either to replacement text or to an integer amount, each through a
        /// Try lookup by parameter name.
        /// </summary>
        bool TryGetLocalizationParameterReplacementText(string param, out string paramValue);
        bool TryGetLocalizationParameterPluralAmount(string param, out int paramAmount);
    }

    public interface IGenericPool {
        /// <summary>
        /// Read-only counters of a pool: active objects, allocated objects and an expected maximum
        /// size.
        /// </summary>
        int GetNumActive();
        int GetNumAlloced();
        int GetMaxExpectedSize();
    }
    
    /// <summary>
    /// Optional hooks a pooled object can implement: one for when it is taken from the pool and one
    /// for when it is given back.
    /// </summary>
    public interface IGenericPoolObjectOnGet {
        void OnGetGenericPoolObject();
    }

    public interface IGenericPoolObjectOnRelease {
        void OnReleaseGenericPoolObject();
    }

    public interface IGenericPoolObjectMaxExpectedSize {
        int GetGenericPoolMaxExpectedSize();
    }
    
    public interface IPlayableGraphUpdater : IHasUnityObjectNullCheck {
        void UpdatePlayableGraph(float deltaTime);
    }

    public interface IMaliciousBytesHandler {
        /// <summary>
        /// Takes an error message and returns a bool. The client to blame can be set by numeric id
        /// or by entity handle, and cleared.
        /// </summary>
        bool HandleMaliciousBytesError(string errorMsg);
        void SetMaliciousBytesHandlerClientToBlame( uint setClientId );
        void SetMaliciousBytesHandlerClientToBlame( EntityHandle setClientEntHandle);
        void ClearMaliciousBytesHandlerClientToBlame();
    }

    public interface IExplicitNavElement {
        bool CanBeNavigated();
        /// <summary>
        /// Returns the Selectable to move to in the given direction. SetNavigation assigns a Unity
        /// Navigation struct to the element.
        /// </summary>
        Selectable GetNavigationTarget( NavigationGroup.Direction direction);
        void SetNavigation( Navigation nav);
    }
    
    public interface INavigationLayer {
        void SetLayerNavigatable( bool navigatable);
        IGameUIComponent GetDefaultGameUISelectable();
        /// <summary>
        /// Read-write slot for the last selected UI component, alongside a default selectable for
        /// the layer.
        /// </summary>
        IGameUIComponent PreviouslySelectedUI { get; set; }
    }

    public interface IEntityVotingChoice {
        /// <summary>
        /// The viewers DB is optional and defaults to null. The position is valid only when the
        /// call returns true.
        /// </summary>
        bool TryGetOverheadUiWorldPosition( out Vector3 position, AppViewersDB.IReadonly viewersDbRo = null);
    }
}
