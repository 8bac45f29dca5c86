/*
 * Represents a decoration entity as a Unity component and passes entity-controller callbacks on to
 * two optional components: an extension found through GetComponentInChildren and an FX state
 * controller taken from this GameObject. Both are looked up lazily and cached, and every
 * forwarding call checks for null, so a decoration works without either one.
 * SetControllerFullyInitialized hands this controller and its entity handle to those components
 * before signalling them, and OnDestroy deinitializes the FX controller and then unregisters data
 * viewers. The transform methods turn fixed-point positions, yaw and scale into Unity transform
 * values, and several interface methods do nothing.
 */
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using Event = LansaLix.EcsEventSystem.Event;
using LansaLix.SharedDataLoader;
using UnityEngine;
using FixedPointy;

namespace LansaLix {
public class WorldDecorationController : MonoBehaviour, WorldDecorationController.IReadonly, IDataViewerDecoration, IDataViewerEntityGeneral, IDataViewerEntityTransform, IEntityController {

	/// <summary>
	/// Stays InvalidEntity until assigned, and it is copied into the FX controller only inside
	/// SetControllerFullyInitialized, so it must be set before that call.
	/// </summary>
	public EntityHandle EntityHandle { get; set; } = EntityHandle.InvalidEntity;

	[SerializeField] bool canShowOverheadUi;
	/// <summary>
	/// Rotated by the transform's rotation in GetOverheadUiWorldPosition, so the nameplate point
	/// turns with the decoration.
	/// </summary>
	[SerializeField] Vector3 overheadUiOffset = new(0, 0.5f, 0);
    
    private ApplicationBinding appBinding;

    LansaLix.Ares.DecorationControllerExtension controllerExtension;

    public LansaLix.Ares.DecorationControllerExtension DecorationControllerExtension {
        get {
            // Unity's null check also treats a destroyed component as null, and when no extension
            // exists each access searches the hierarchy again.
            if (controllerExtension == null)
            {
                controllerExtension = GetComponentInChildren<LansaLix.Ares.DecorationControllerExtension>();
            }
            return controllerExtension;
        }
    }

    LansaLix.Ares.WorldDecorationFxStateController decorationFxController;

    public LansaLix.Ares.WorldDecorationFxStateController DecorationFxStateController {
        get {
            if (decorationFxController == null)
            {
                decorationFxController = GetComponent<LansaLix.Ares.WorldDecorationFxStateController>();
            }
            return decorationFxController;
        }
    }
    
    public bool ActivateFxState(FxState fxState, PredictionId predictionId, FxStateOption options = FxStateOption.ExclusiveActivation)
    {
        // Short-circuits to false when no FX controller exists, so callers cannot tell a missing
        // controller from a refused activation.
        return DecorationFxStateController != null && DecorationFxStateController.ActivateFxState(fxState, predictionId, options);
    }

    public void DeactivateFxState(FxState fxState)
    {
        if (DecorationFxStateController != null)
        {
            DecorationFxStateController.DeactivateFxState(fxState);
        }
    }

	public void DeactivateAllFxStates()
	{
		if (DecorationFxStateController != null)
		{
			DecorationFxStateController.DeactivateAllFxStates();
		}
	}
	bool isFullyInitialized = false;

    /// <summary>
    /// Unity's overloaded equality makes a destroyed object compare equal to null, so this avoids
    /// reading name from a destroyed object.
    /// </summary>
    public string DebugName => this == null ? "(null)" : name;

    // IDataViewer

    public void RegisterDataViewers()
    {
        // The binding is kept for UnregisterDataViewers; if none is found, both registration and
        // unregistration do nothing.
        appBinding = DataViewerSourceExtensions.FindApplicationBinding(this.gameObject, true);
        if(appBinding!=null)
        {
            // Registration is deferred until the application is bound, and the extension registers
            // in the same callback so both share that timing.
            appBinding.NotifyWhenAppBound(delegate ()
            {
                appBinding.RegisterAllViewers<WorldDecorationController>(this);

                if(DecorationControllerExtension != null)
                {
                    DecorationControllerExtension.RegisterDataViewers(appBinding);
                }
            });
        }
    }

    public void UnregisterDataViewers()
    {
        if (appBinding != null)
        {
            appBinding.UnRegisterAllViewers<WorldDecorationController>(this);

            if(DecorationControllerExtension != null)
            {
                DecorationControllerExtension.UnregisterDataViewers(appBinding);
            }
        }
    }

    public virtual bool GetIsControllerFullyInitialized() => isFullyInitialized;
    public virtual void SetControllerFullyInitialized(
        NetworkSystem.State.IReadonly networkSystemRo = null,
        WorldEngine.IReadonly worldEngineRo = null,
        WorldState.IReadonly worldStateRo = null,
        AssetLibrary assetLibrary = null)
    {
        isFullyInitialized = true;

        // The extension receives its references before OnEntityControllerFullyInitialized so that
        // callback can already use them.
        if(DecorationControllerExtension != null)
        {
            DecorationControllerExtension.DecorationController = this;
            DecorationControllerExtension.DecorationFxStateController = DecorationFxStateController;
            DecorationControllerExtension.OnEntityControllerFullyInitialized();
            
        }

        if (DecorationFxStateController != null)
        {
            // This copies the handle once, so a later change to EntityHandle does not reach the FX
            // controller.
            DecorationFxStateController.EntityHandle = EntityHandle;
            DecorationFxStateController.DecorationController = this;
            DecorationFxStateController.OnEntityControllerFullyInitialized();
        }
    }


    private void OnDestroy()
    {
        // The FX controller is deinitialized first, then the viewers are removed through the
        // stored binding.
        DeinitializeController();
        UnregisterDataViewers();
    }

    // IDataViewerEntityGeneral
    public GameObject GetGameObject => this.gameObject;
    public EntityType EntityType => EntityType.Decoration;

    public void SetEntityVisible(bool setVisible)
    {
        gameObject.SetActive(setVisible);
    }
    public bool GetEntityVisible()
    {
        // Uses activeInHierarchy, so it returns false while a parent is inactive, even after
        // SetEntityVisible(true).
        return gameObject.activeInHierarchy;
    }
    public void DeinitializeController()
    {
        if (DecorationFxStateController != null)
        {
            DecorationFxStateController.OnEntityControllerDeinitialized();
        }
    }
    public void NotifyEcsEvent(Event evt, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
    {

    }
    public void UpdateController(ViewsSystem.Components comps, float deltaTime)
    {
        if (DecorationControllerExtension != null)
        {
            DecorationControllerExtension.ViewsSystemUpdateController(comps, deltaTime);
        }
    }

    /// <summary>
    /// The rotation speed is ignored, so this behaves the same as the three-argument overload.
    /// </summary>
    public void InitDataViewerEntityTransform(
        FixVec2 setWorldPosition,
        FixVec2 setWorldPositionInitial,
        Fix setRotation,
        Fix setRotationSpeed)
    {
        SetEntityWorldPosition(setWorldPosition);
        SetEntityWorldPositionInitial(setWorldPositionInitial);
        SetEntityRotation(setRotation);

    }

    public void InitDataViewerEntityTransform(
        FixVec2 setWorldPosition,
        FixVec2 setWorldPositionInitial,
        Fix setRotation)
    {
        SetEntityWorldPosition(setWorldPosition);
        SetEntityWorldPositionInitial(setWorldPositionInitial);
        SetEntityRotation(setRotation);
    }

    // IDataViewerEntityTransform
    public FixVec3 GetEntityWorldPosition() => transform.position.ToFixVec3();
    public Vector3 GetOverheadUiOffset() => overheadUiOffset;
    /// <summary>
    /// With the default offset and no rotation, a decoration at (2,0,3) gives (2,0.5,3).
    /// </summary>
    public Vector3 GetOverheadUiWorldPosition(AppViewersDB.IReadonly viewersDbRo = null) => transform.position + transform.rotation * GetOverheadUiOffset();
    public bool GetCanShowOverheadUi() => canShowOverheadUi;
    public NameplatePositionType GetNameplatePositionType() => NameplatePositionType.Default;
    public void SetEntityWorldPosition(FixVec2 setWorldPosition, bool allowInterpolation = false)
    {
        // allowInterpolation is ignored, and the position is applied at once.
        Vector3 actualVector3Position = setWorldPosition.FixVec2ToVector3();
        transform.position = actualVector3Position;
    }

    /// <summary>
    /// The initial position is accepted but not stored or applied.
    /// </summary>
    public void SetEntityWorldPositionInitial(FixVec2 setWorldPosition)
    {
        // no-op
    }

    /// <summary>
    /// Reads the local rotation, which matches SetEntityRotation, while the direction getters below
    /// use world-space axes.
    /// </summary>
    public Quaternion GetEntityRotation() => transform.localRotation;

    public void SetEntityRotation(Fix rotation, bool allowInterpolation = false)
    {
        // Quaternion.Euler takes degrees, so a rotation of 90 turns the decoration 90 degrees
        // about the Y axis.
        Quaternion quaternion = Quaternion.Euler(0, (float)rotation, 0);
        transform.localRotation = quaternion;
    }
    public void SetEntityRotationToFace(FixVec2 targetWorldPosition, bool allowInterpolation = false)
    {
        // no-op
    }

    public void SetEntityScale(FixVec3 setScale)
    {
        // Each fixed-point component is cast to float on its own.
        transform.localScale = new Vector3((float)setScale.X, (float)setScale.Y, (float)setScale.Z);
    }
    public FixVec3 GetEntityForwardDirection() => transform.forward.ToFixVec3();

    public FixVec3 GetEntityRightDirection() => transform.right.ToFixVec3();

    public bool TryGetFxConstraintLocation(FxConstraintLocationOption option, out Transform location)
    {
        if (DecorationFxStateController != null)
        {
            return DecorationFxStateController.TryGetFxConstraintLocation(option, out location);
        }

        // With no FX controller, the out value is this transform, but the false return tells
        // callers not to rely on it.
        location = transform;
        return false;
    }

    public interface IReadonly
    {
    }
}
}
