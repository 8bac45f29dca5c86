/*
 * Drives the on-screen side of a combat zone entity. It places and turns its transform from
 * fixed-point simulation values, sizes a fence effect, and switches fx states between idle,
 * target-in-range and activated. The entity framework calls SetControllerFullyInitialized to hand
 * the entity handle to the fx state controller, RegisterDataViewers to publish this object through
 * the application binding, and UpdateController each frame. Each update checks player viewers
 * against the fence radius to choose the in-range or idle state. It stops doing so once the zone
 * is activated or in its outro. OnDestroy deinitializes the fx controller and drops the viewer
 * registrations.
 */
using QFSW.QC;
using Cinemachine;
using FlatBuffers;
using FixedPointy;
using UnityEngine;
using LansaLix;
using LansaLix.Ares;
using LansaLix.SharedDataLoader;
using UnityEngine.Localization;

namespace LansaLix
{
    /// <summary>
    /// One object serves as combat zone, entity transform and general entity viewer, so the same
    /// instance is registered under three viewer interfaces.
    /// </summary>
    public sealed class WorldCombatZoneController : MonoBehaviour, WorldCombatZoneController.IReadonly, IDataViewerCombatZone, IDataViewerEntityTransform, IDataViewer, IHasUnityObjectNullCheck, IEntityController, IDataViewerEntityGeneral
    {
        /// <summary>
        /// Its Radius is both what is drawn and the threshold UpdateController uses to decide
        /// whether a player is in range.
        /// </summary>
        [AssertNotNull, SerializeField]
        private FxElementScalable fenceEffect;

        /// <summary>
        /// Kept from RegisterDataViewers so unregistering targets the same binding. It stays null
        /// when no binding is found, which makes UnregisterDataViewers do nothing.
        /// </summary>
        private ApplicationBinding appBinding;
        
        private WorldEntityFxStateController fxStateController;
        /// <summary>
        /// Looks up the component on first use and caches it. If the component is absent the field
        /// stays null, so every access repeats GetComponent and the assert.
        /// </summary>
        public WorldEntityFxStateController FxStateController
        {
            get
            {
                if (fxStateController == null)
                {
                    fxStateController = GetComponent<WorldEntityFxStateController>();
                    Log.Assert(LogGroups.Gameplay, fxStateController != null, $"Expected to find a {nameof(WorldEntityFxStateController)} on {DebugName} prefab");
                }

                return fxStateController;
            }
        }
        
        /// <summary>
        /// Deinitializes the fx controller before the viewer registrations are removed.
        /// </summary>
        private void OnDestroy()
        {
            DeinitializeController();
            UnregisterDataViewers();
        }
        
        public void SetCameraToFollowTransform(CinemachineVirtualCamera camera)
        {
            camera.Follow = transform;
        }

        public void SetCombatZoneFenceRadius(Fix setRadius)
        {
            fenceEffect.SetRadius(setRadius);
        }

        public void SetCombatZoneTriggerRadius(Fix setRadius)
        {
            // The trigger radius is the simulation's; the fence and the in-range check use the
            // fence radius.
        }

        /// <summary>
        /// Reads the backing field rather than the property, so nothing happens until
        /// FxStateController has been read once, as SetControllerFullyInitialized does. An active
        /// Activated or outro state takes priority over proximity and is never overwritten here.
        /// </summary>
        public void SetCombatZonePlayerInRange(bool isActive)
        {
            if (fxStateController != null)
            {
                if (fxStateController.IsFxStateActive(FxState.Activated)
                    || fxStateController.IsOutroStateActive)
                {
                    return;
                }
                
                if (isActive)
                {
                    fxStateController.ActivateFxState(FxState.TargetInRange, PredictionId.Invalid, FxStateOption.PersistentActivation | FxStateOption.ExclusiveActivation);
                }
                else
                {
                    fxStateController.ActivateFxState(FxState.Idle, PredictionId.Invalid, FxStateOption.PersistentActivation | FxStateOption.ExclusiveActivation);
                }
            }
        }

        /// <summary>
        /// Only switches to Activated. Passing false leaves whatever state is current.
        /// </summary>
        public void SetCombatZoneActiveCombat(bool isActive)
        {
            if (fxStateController != null)
            {
                if (isActive)
                {
                    fxStateController.ActivateFxState(FxState.Activated, PredictionId.Invalid, FxStateOption.PersistentActivation | FxStateOption.ExclusiveActivation);
                }                
            }
        }

        #region IEntityController
        
        /// <summary>
        /// Unity's overloaded null check makes a destroyed object report "(null)" instead of
        /// throwing on name.
        /// </summary>
        public string DebugName => this != null ? name : "(null)";
        
        public EntityHandle EntityHandle { get; set; }
        
        public GameObject GetGameObject => gameObject;
        
        public EntityType EntityType => EntityType.CombatZone;

        public bool GetIsControllerFullyInitialized()
        {
            // Assumes this controller cannot be spawned unless the combat zone has been properly created w/ id, and has a valid transform.
            return true;
        }

        /// <summary>
        /// The parameters are unused. The handle and this controller are set on the fx controller
        /// before it is notified, so its initialization can read them.
        /// </summary>
        public void SetControllerFullyInitialized(NetworkSystem.State.IReadonly networkSystemRo = null, WorldEngine.IReadonly worldEngineRo = null, WorldState.IReadonly worldStateRo = null, AssetLibrary assetLibrary = null)
        {
            WorldEntityFxStateController _fxStateController = FxStateController;
            if (_fxStateController != null)
            {
                _fxStateController.EntityHandle = EntityHandle;
                _fxStateController.IEntityController = this;
                _fxStateController.OnEntityControllerFullyInitialized();
            }
        }
        
        public void SetEntityVisible(bool setVisible)
        {
            // Hiding deactivates the whole GameObject. GetEntityVisible uses activeInHierarchy, so
            // an inactive parent also reads as hidden.
            gameObject.SetActive(setVisible);
        }

        public bool GetEntityVisible()
        {
            return gameObject.activeInHierarchy;
        }
        
        public void RegisterDataViewers()
        {
            appBinding = DataViewerSourceExtensions.FindApplicationBinding(gameObject);
            if (appBinding != null)
            {
                // The three registrations run inside the callback, so the viewers appear only once
                // the binding reports it is bound.
                appBinding.NotifyWhenAppBound(() =>
                {
                    appBinding.RegisterViewer<IDataViewerCombatZone>(this);
                    appBinding.RegisterViewer<IDataViewerEntityGeneral>(this);
                    appBinding.RegisterViewer<IDataViewerEntityTransform>(this);
                });
            }
        }
        
        /// <summary>
        /// Unregisters all three regardless of whether the bound callback ever ran.
        /// </summary>
        public void UnregisterDataViewers()
        {
            if (appBinding != null)
            {
                appBinding.UnRegisterViewer<IDataViewerCombatZone>(this);
                appBinding.UnRegisterViewer<IDataViewerEntityGeneral>(this);
                appBinding.UnRegisterViewer<IDataViewerEntityTransform>(this);
            }
        }

        public void DeinitializeController()
        {
            // deinitialize the FxStateController.
            if (FxStateController != null)
            {
                FxStateController.OnEntityControllerDeinitialized();
            }
        }

        public void NotifyEcsEvent(EcsEventSystem.Event evt, WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
        }

        public void UpdateController(ViewsSystem.Components comps, float deltaTime)
        {
            if (FxStateController != null)
            {
                // No proximity fx is driven before the fx controller reports it has spawned.
                if (!FxStateController.IsSpawned)
                    return;

                if (FxStateController.IsFxStateActive(FxState.Activated)
                    || FxStateController.IsOutroStateActive)
                {
                    return;
                }
                
                bool isUnitNear = false; 
                // When no player viewers are available, the state is left untouched rather than
                // reset to idle.
                if (comps.viewers.TryGetViewers<IDataViewerUnitPlayer>(out var viewerUnitPlayers))
                {
                    var worldPosition = transform.position;
                    foreach (var viewerUnitPlayer in viewerUnitPlayers)
                    {
                        if (viewerUnitPlayer.IsNullOrDestroyed())
                            continue;

                        // The distance is the full 3D magnitude, so height differences count too.
                        var offset = viewerUnitPlayer.GetEntityWorldPosition().ToVector3() - worldPosition;
                        var distance = offset.magnitude;
                        // Example: zone at (0,0,0) and a player at (3,0,4) give a distance of 5. A
                        // fence radius of 5 counts as in range, while 4.9 does not. The first
                        // player found in range ends the search.
                        if (distance <= fenceEffect.Radius)
                        {
                            isUnitNear = true;
                            break;
                        }
                    }
                    SetCombatZonePlayerInRange(isUnitNear); // update the rifts inrange fx
                }
            }
        }
        
        /// <summary>
        /// Same as the three-argument overload. The rotation speed is ignored.
        /// </summary>
        public void InitDataViewerEntityTransform(FixVec2 setWorldPosition, FixVec2 setWorldPositionInitial, Fix setRotation, Fix setRotationSpeed)
        {
            SetEntityWorldPosition(setWorldPosition);
            SetEntityWorldPositionInitial(setWorldPositionInitial);
            SetEntityRotation(setRotation);
        }
        
        public void InitDataViewerEntityTransform(FixVec2 setWorldPosition, FixVec2 setWorldPositionInitial, Fix setRotation)
        {
            SetEntityWorldPosition(setWorldPosition);
            SetEntityWorldPositionInitial(setWorldPositionInitial);
            SetEntityRotation(setRotation);
        }
        
        public FixVec3 GetEntityWorldPosition()
        {
            return transform.position.ToFixVec3();
        }

        public Vector3 GetOverheadUiOffset()
        {
            return Vector3.zero;
        }

        public Vector3 GetOverheadUiWorldPosition(AppViewersDB.IReadonly viewersDbRo = null)
        {
            // The offset is zero, so this is just the transform position.
            return transform.position + (transform.rotation * GetOverheadUiOffset());
        }

        public bool GetCanShowOverheadUi()
        {
            return false;
        }

        public NameplatePositionType GetNameplatePositionType()
        {
            return NameplatePositionType.Default;
        }

        public void SetEntityWorldPosition(FixVec2 setWorldPosition, bool allowInterpolation = false)
        {
            // The allowInterpolation flag is ignored, so the position always snaps.
            Vector3 pos = setWorldPosition.FixVec2ToVector3();
            transform.position = pos;
        }

        public void SetEntityWorldPositionInitial(FixVec2 setWorldPosition)
        {
            // The main use of the initial position is for animation purposes (eg: animate movement of a thrown unit when throw fails)
            // Other usages would best be handled by how you're animating the entity yourself.
            // Keeping the method in case we want it for larger level rework / narrative elements.
        }

        #region IDataViewerEntityTransform

        /// <summary>
        /// Returns local rotation to match SetEntityRotation, which writes localRotation.
        /// </summary>
        public Quaternion GetEntityRotation()
        {
            return transform.localRotation;
        }

        public void SetEntityRotation(Fix setRotation, bool allowInterpolation = false)
        {
            // Quaternion.Euler takes degrees, so setRotation is a yaw in degrees about Y. For
            // example, 90 turns the forward axis from +Z to +X. The allowInterpolation flag is
            // ignored.
            Quaternion rot = Quaternion.Euler(0f, (float)setRotation, 0f);
            transform.localRotation = rot;
        }

        public void SetEntityRotationToFace(FixVec2 targetWorldPosition, bool allowInterpolation = false)
        {
            // not used
        }

        public void SetEntityScale(FixVec3 setScale)
        {
            // Applies scale locally, so a scaled parent still multiplies it.
            transform.localScale = new Vector3((float)setScale.X, (float)setScale.Y, (float)setScale.Z);
        }

        public FixVec3 GetEntityForwardDirection()
        {
            return transform.forward.ToFixVec3();
        }    

        public FixVec3 GetEntityRightDirection()
        {
            return transform.right.ToFixVec3();
        }

        /// <summary>
        /// Without an fx controller the own transform is given as the location, but false is
        /// returned, so callers should check the result before using it.
        /// </summary>
        public bool TryGetFxConstraintLocation(FxConstraintLocationOption option, out Transform location)
        {
            if (FxStateController != null)
            {
                return FxStateController.TryGetFxConstraintLocation(option, out location);
            }
            else
            {
                location = transform;
                return false;
            }     
        }
        #endregion
        #endregion

        #region IReadonly

        /// <summary>
        /// Narrow view of the controller that exposes only camera following.
        /// </summary>
        public interface IReadonly
        {
            // Camera set target
            void SetCameraToFollowTransform(CinemachineVirtualCamera camera);
        }

        #endregion
    }
}
