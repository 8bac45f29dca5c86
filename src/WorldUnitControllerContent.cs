/*
 * Acts as the scene-side view of one unit. It drives animator parameters, tracks whether spawn,
 * ability and hit-react animations have started or finished, applies skin and hair tints and face
 * decals to equipment materials, and switches the body between animated and ragdoll physics.
 * Parameter requests from the public setters are held in queue fields and pushed to the animation
 * service in Update, but only once the animator playable is valid. Completion flags are flipped by
 * callbacks that OnEnable registers and OnDisable unregisters, and callers poll the Is...Started
 * and Is...Complete methods. Tints and decals are cached so the equipment-change handler added in
 * Start can reapply them to new materials.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FixedPointy;
using FMODUnity;
using LansaLix.Ares;
using UnityEngine;
using UnityEngine.Pool;

namespace LansaLix
{
    /// <summary>
    /// When this component is added in the editor, Unity also adds these two components. Awake and
    /// the lazy getters assert that both are present.
    /// </summary>
    [RequireComponent(typeof(WorldUnitFxStateController))]
    [RequireComponent(typeof(EquipmentVisualController))]
    public sealed class WorldUnitControllerContent : MonoBehaviour, IWorldUnitContent, IHasUnityObjectNullCheck
    {
        /// <summary>
        /// In Start its materials are copied into unitVisualsMaterialInstances. Start also disables
        /// the ragdoll only when this renderer is assigned. GetVisualsRenderer returns it
        /// unchanged.
        /// </summary>
        [SerializeField] private Renderer unitVisuals = null;
        [SerializeField] private Animator animator = null;
        /// <summary>
        /// SetUnitClassForAnimation passes it the class cast to a byte, and only while the animator
        /// playable is valid.
        /// </summary>
        [SerializeField] private AnimatorOverrideSetter overrideSetter = null;
        
        /// <summary>
        /// Holds the last class given to SetUnitClassForAnimation, even when the override itself
        /// was skipped. Player ability animation lookups and playback read it.
        /// </summary>
        private CharacterClassType currentClassType;

        /// <summary>
        /// Multiplies the attack direction into the impulse given to every rigidbody. For example,
        /// direction (1,0,0) with 10 gives each body an impulse of (10,0,0), so the total push
        /// grows with the number of bodies.
        /// </summary>
        [SerializeField] private float ragdollPushForce = 10f;
        [SerializeField] private float statsDisplayHeight = default;
        [SerializeField] private bool canShowOverheadUI = true;

        [Tooltip("Does this unit use combat targeting visuals?")]
        [SerializeField] private bool canShowTargetingVisuals = true;

        [Tooltip("Does this unit have a standard animation set?")]
        [SerializeField] private bool canTriggerUnitAnimations = true;

        [Tooltip("Does this unit have death animations and ragdoll support?")]
        [SerializeField] private bool canTriggerDeathAnimations = true;

        [Tooltip("Will prevent the targeting from getting destroyed/respawned every time the intent updates. Needs to be managed individually")]
        [SerializeField] private bool usePersistentIntent = false;

        /// <summary>
        /// Used only to tag log messages in this class. SetUnitHandle sets it.
        /// </summary>
        private EntityHandle unitHandle = EntityHandle.InvalidEntity;
        private WorldUnitFxStateController unitFxStateController = null;
        private EquipmentVisualController equipmentVisualController = null;
        /// <summary>
        /// This field and the dispatcher below start null. Their properties fill them on first
        /// access.
        /// </summary>
        private AnimatorUpdater animatorUpdater = null;
        private AnimationEventDispatcher animEventDispatcher = null;
        /// <summary>
        /// TakeRigidbodySnapshot fills it on a ragdoll death. RestoreRigidbodySnapshot consumes and
        /// clears it.
        /// </summary>
        private readonly List<RigidbodySnapshotData> rigidbodySnapshot = new List<RigidbodySnapshotData>();
        /// <summary>
        /// Names the bool parameter that the queue last set to true. An empty string means none is
        /// set. It is also passed to enemy ability playback.
        /// </summary>
        private string currentAnimationState = string.Empty;
        private string currentIntentAnimationState = string.Empty;

        /// <summary>
        /// Refilled from the renderer in Start. CoreUtil destroys its contents before that refill
        /// and again in OnDestroy.
        /// </summary>
        private List<Material> unitVisualsMaterialInstances = new List<Material>(4);
        /// <summary>
        /// These three caches stay null until their setter runs. While null, the equipment-change
        /// handler skips them.
        /// </summary>
        private FixColor3? unitBodyTint = null;
        private IReadOnlyList<FixColor3> unitHairTints = null;
        private Texture2D loadedFaceDecals = null;

        /// <summary>
        /// TriggerAnimation and SetBoolAnimation share this handle. Each stops the previous wait
        /// before starting its own, so an older pending reset is dropped and its trigger or bool
        /// stays set.
        /// </summary>
        private CoroutineController animationWaitForFinishCoroutine = null;
        
        private bool isSpawnAnimationStarted = false; // Intentionally lazy-initialized to avoid any unnecessary Animation Event overhead
        private bool isSpawnAnimationComplete = true; // Intentionally lazy-initialized to avoid any unnecessary Animation Event overhead
        /// <summary>
        /// True only when the last InitializeAnimationCompleteCallbacks call subscribed at least
        /// one ability behaviour. While it is false, IsAbilityAnimationComplete reports true.
        /// </summary>
        private bool isAbilityAnimationCompleteBehaviorBound = false;
        private bool isAbilityAnimationComplete = true; // Intentionally lazy-initialized to avoid any unnecessary Animation Event overhead
        private bool isAbilityMainAnimationStarted = false; // Intentionally lazy-initialized to avoid any unnecessary Animation Event overhead
        private bool isAbilityMainAnimationComplete = false; // Intentionally lazy-initialized to avoid any unnecessary Animation Event overhead
        /// <summary>
        /// The hit-react counterpart of the ability flag above. It also decides whether
        /// SetUnitHitAnimation clears isHitReactAnimationComplete.
        /// </summary>
        private bool isHitReactAnimationCompleteBehaviorBound = false;
        private bool isHitReactAnimationComplete = true; // Intentionally lazy-initialized to avoid any unnecessary Animation Event overhead
        /// <summary>
        /// Mirrors the last value given to SetRagdollEnabled.
        /// </summary>
        private bool isRagdoll = false;
        /// <summary>
        /// Holds the data objects that had callbacks registered, so
        /// DeinitializeAnimationCompleteCallbacks unregisters those same objects.
        /// </summary>
        private UnitAnimsData optionalAnims = null;
        private UnitPlayerAbilityAnimsData optionalPlayerAbilityAnims = null;
        private UnitEnemyAbilityAnimsData optionalEnemyAbilityAnims = null;
        /// <summary>
        /// Pairs each callback registration in OnEnable with a single unregistration in OnDisable.
        /// </summary>
        private bool isEnabled = false;
        
        // Animation Property Queues
        private float? idleOffsetPropertyQueue = null;
        /// <summary>
        /// A null queue means no pending request. A setter called twice before the next Update
        /// keeps only its latest value.
        /// </summary>
        private float? speedPropertyQueue = null;
        /// <summary>
        /// The last speed actually sent, used to skip near-equal repeats. Because it starts at 0, a
        /// first request of 0 is not sent.
        /// </summary>
        private float speedPrevious = 0f;
        /// <summary>
        /// Null means no pending change. An empty string clears the current state without setting a
        /// new one.
        /// </summary>
        private string animationStatePropertyQueue = null;
        /// <summary>
        /// Uses the same null and empty rules as animationStatePropertyQueue, but tracks its own
        /// current bool, so a state and an intent can be true together.
        /// </summary>
        private string intentAnimationStatePropertyQueue = null;
        /// <summary>
        /// Applied in Update without checking that an InCombat parameter exists.
        /// </summary>
        private bool? inCombatPropertyQueue = null;

        /// <summary>
        /// The this != null test uses Unity's overloaded equality, so a destroyed component returns
        /// "(null)" instead of throwing on gameObject.
        /// </summary>
        public string DebugName => this != null ? gameObject.name : "(null)";

        /// <summary>
        /// Returns null when no animator is assigned. While the lookup fails, each access searches
        /// again and logs the assert again.
        /// </summary>
        public AnimatorUpdater AnimatorUpdater
        {
            get
            {
                if(animator != null && animatorUpdater == null)
                    {
                        animatorUpdater = animator.GetComponent<AnimatorUpdater>();
                        Log.Assert(LogGroups.Gameplay, animatorUpdater != null,
                            $"Expected to find a AnimatorUpdater next to Animator on {name} prefab");
                    }

                return animatorUpdater;
            }
        }

        /// <summary>
        /// Uses the same lazy lookup as AnimatorUpdater, but without an assert, so a missing
        /// dispatcher just returns null.
        /// </summary>
        public AnimationEventDispatcher AnimEventDispatcher
        {
            get
            {
                if (animator != null && animEventDispatcher == null)
                    {
                        animEventDispatcher = animator.GetComponent<AnimationEventDispatcher>();
                    }

                return animEventDispatcher;
            }
        }

        /// <summary>
        /// Searches again whenever the field is null. Several methods read the
        /// unitFxStateController field directly rather than this property, so they rely on Awake
        /// having run.
        /// </summary>
        public WorldUnitFxStateController UnitFxStateController
        {
            get
            {
                if(unitFxStateController == null)
                {
                    unitFxStateController = GetComponent<WorldUnitFxStateController>();
                    Log.Assert(LogGroups.Gameplay, unitFxStateController != null, $"Expected to find a WorldUnitFxStateController on {name} prefab");
                }
                
                return unitFxStateController;
            }
        }

        public EquipmentVisualController UnitEquipmentVisualController
        {
            get
            {
                if (equipmentVisualController == null)
                {
                    equipmentVisualController = GetComponent<EquipmentVisualController>();
                    Log.Assert(LogGroups.Gameplay, equipmentVisualController != null, $"Expected to find a EquipmentVisualController on {name} prefab");
                }
                
                return equipmentVisualController;
            }
        }

        /// <summary>
        /// Null when there is no FX state controller. Queue flushing, triggers and bool animations
        /// all skip their work in that case.
        /// </summary>
        public Playables.AnimationClipStateService AnimationService => UnitFxStateController?.FxStateAnimationService ?? null;

        /// <summary>
        /// Unity runs Awake before OnEnable. InitializeAnimationCompleteCallbacks reads the cached
        /// unitFxStateController field, so it must be set here first.
        /// </summary>
        private void Awake()
        {
            unitFxStateController = GetComponent<WorldUnitFxStateController>();
            Log.Assert(LogGroups.Gameplay, unitFxStateController != null, $"Expected to find a WorldUnitFxStateController on {name} prefab");

            equipmentVisualController = GetComponent<EquipmentVisualController>();
            Log.Assert(LogGroups.Gameplay, equipmentVisualController != null, $"Expected to find a EquipmentVisualController on {name} prefab");
        }

        /// <summary>
        /// Only Start wires the equipment handler and takes the initial material copy. Both happen
        /// after Awake and the first OnEnable.
        /// </summary>
        private void Start()
        {
            if (this.equipmentVisualController != null)
            {
                // After each equipment change, reapplies whichever of body tint, hair tints and
                // face decals were cached, in that order, to the materials the equipment
                // controller now reports.
                equipmentVisualController.onVisualEquipmentChanged += () =>
                {
                    if (this.unitBodyTint.HasValue)
                    {
                        SetUnitBodyTint(this.unitBodyTint.Value);
                    }

                    if (this.unitHairTints != null)
                    {
                        this.SetUnitHairTints(this.unitHairTints);
                    }

                    if (this.loadedFaceDecals != null)
                    {
                        this.SetUnitFaceDecals(this.loadedFaceDecals);
                    }
                };
            }


            if (this.unitVisuals != null)
            {
                // Destroys anything already in the list before GetMaterials replaces its contents.
                // On a first Start the list is still empty.
                CoreUtil.DestroyMaterialInstances(this.unitVisualsMaterialInstances);
                this.unitVisuals.GetMaterials(this.unitVisualsMaterialInstances);

                // The pooled list goes back to the pool when the using block ends. Disabling the
                // ragdoll makes every active child body kinematic with collisions off, so the
                // animator drives the body.
                using (CollectionPool<List<Rigidbody>, Rigidbody>.Get(out List<Rigidbody> unitRigidbodies))
                {
                    GetComponentsInChildren<Rigidbody>(unitRigidbodies);
                    SetRagdollEnabled(false, unitRigidbodies);
                }
            }
        }

        private void OnEnable()
        {
            // With the isEnabled guard, each enable registers the callbacks exactly once.
            if (isEnabled) //Handles unity calling OnEnable on initial creation of template
                return;

            InitializeAnimationCompleteCallbacks();

            isEnabled = true;
        }

        private void OnDisable()
        {
            if (!isEnabled) //Handles unity calling OnDisable on destruction of template
                return;

            DeinitializeAnimationCompleteCallbacks();
            
            isEnabled = false;
        }

        /// <summary>
        /// Subscribes this component to animator state-machine behaviours and to the optional spawn
        /// and ability clip data. A behaviour that already has IsInitialized set is skipped, and
        /// DeinitializeAnimationCompleteCallbacks does not unsubscribe behaviours. The bound flags
        /// therefore end up true only if this call subscribed at least one uninitialized behaviour.
        /// </summary>
        private void InitializeAnimationCompleteCallbacks()
        {
            // These earlier values are used only to log that an earlier binding is being redone.
            bool previouslyBoundAbilityAnimationComplete = isAbilityAnimationCompleteBehaviorBound;
            bool previouslyBoundHitReactAnimationComplete = isHitReactAnimationCompleteBehaviorBound;
            isAbilityAnimationCompleteBehaviorBound = false;
            isHitReactAnimationCompleteBehaviorBound = false;
            // Behaviours are subscribed only when the animator's object also has an
            // AnimationEventDispatcher.
            if (animator != null && animator.TryGetComponent(out AnimationEventDispatcher animationEventDispatcher))
            {
                // Subscribe to ability animation events
                AbilityAnimationCompleteBehavior[] abilityAnimationCompleteBehaviours = animator.GetBehaviours<AbilityAnimationCompleteBehavior>();
                if (abilityAnimationCompleteBehaviours != null)
                {
                    for (int iAbilityBehaviour = 0; iAbilityBehaviour < abilityAnimationCompleteBehaviours.Length; ++iAbilityBehaviour)
                    {
                        AbilityAnimationCompleteBehavior abilityBehavior = abilityAnimationCompleteBehaviours[iAbilityBehaviour];
                        // IsInitialized is stored on the behaviour instance and set right after
                        // subscribing. This stops the same handler being added twice to that
                        // behaviour.
                        if (!abilityBehavior.IsInitialized)
                        {
                            if (previouslyBoundAbilityAnimationComplete)
                            {
                                Log.Info(LogGroups.Animation, $"Ability animation complete callbacks were previously bound, but need to be rebound: {unitHandle}");
                            }
                            abilityAnimationCompleteBehaviours[iAbilityBehaviour].OnAbilityAnimationComplete += AnimationEventDispatcher_OnAbilityAnimationComplete;
                            abilityBehavior.IsInitialized = true;
                            isAbilityAnimationCompleteBehaviorBound = true;
                        }
                    }
                }

                // Subscribe to HitReact animation events
                HitReactAnimationCompleteBehavior[] hitReactAnimationCompleteBehaviours = animator.GetBehaviours<HitReactAnimationCompleteBehavior>();
                if (hitReactAnimationCompleteBehaviours != null)
                {
                    for (int iHitReactBehaviour = 0; iHitReactBehaviour < hitReactAnimationCompleteBehaviours.Length; ++iHitReactBehaviour)
                    {
                        HitReactAnimationCompleteBehavior hitReactBehavior = hitReactAnimationCompleteBehaviours[iHitReactBehaviour];
                        if (!hitReactBehavior.IsInitialized)
                        {
                            if (previouslyBoundHitReactAnimationComplete)
                            {
                                Log.Info(LogGroups.Animation, $"HitReact animation complete callbacks were previously bound, but need to be rebound: {unitHandle}");
                            }

                            // Mirrors the ability loop above, but for hit-react behaviours and
                            // their handler.
                            hitReactAnimationCompleteBehaviours[iHitReactBehaviour].OnHitReactAnimationComplete += AnimationEventDispatcher_OnHitReactAnimationComplete;
                            hitReactBehavior.IsInitialized = true;
                            isHitReactAnimationCompleteBehaviorBound = true;
                        }
                    }
                }
            }

            // The data object is kept in a field before registering, so the later unregister uses
            // that same object.
            if (unitFxStateController?.OptionalAnims != null)
            {
                // Subscribe to spawn animation start/end events
                optionalAnims = unitFxStateController.OptionalAnims;
                unitFxStateController.OptionalAnims.RegisterSpawnCallbacks(unitFxStateController.AnimationService, OnSpawnAnimationStart, OnSpawnAnimationEnd);
            }

            if (unitFxStateController?.OptionalPlayerAbilityAnims != null)
            {
                // Subscribe to player ability animation start/end events
                optionalPlayerAbilityAnims = unitFxStateController.OptionalPlayerAbilityAnims;
                // Player and enemy ability data share the same start and end handlers, so both
                // feed the same two ability flags.
                unitFxStateController.OptionalPlayerAbilityAnims.RegisterCallbacks(unitFxStateController.AnimationService, OnAbilityMainAnimationStart, OnAbilityMainAnimationEnd);
            }

            if (unitFxStateController?.OptionalEnemyAbilityAnims != null)
            {
                // Subscribe to enemy ability animation start/end events
                optionalEnemyAbilityAnims = unitFxStateController.OptionalEnemyAbilityAnims;
                unitFxStateController.OptionalEnemyAbilityAnims.RegisterCallbacks(unitFxStateController.AnimationService, OnAbilityMainAnimationStart, OnAbilityMainAnimationEnd);
            }
        }

        /// <summary>
        /// Called through the callbacks registered on the spawn data. TrySetUnitSpawnAnimation
        /// resets both flags to false before asking for playback.
        /// </summary>
        private void OnSpawnAnimationStart()
        {
            this.isSpawnAnimationStarted = true;
            this.isSpawnAnimationComplete = false;
        }

        private void OnSpawnAnimationEnd()
        {
            this.isSpawnAnimationStarted = false;
            this.isSpawnAnimationComplete = true;
        }

        /// <summary>
        /// Sets only the started flag. The complete flag is cleared by SetUnitAbilityAnimation
        /// before playback and set by the end handler.
        /// </summary>
        private void OnAbilityMainAnimationStart(AbilityAnimationType animType, string animCustomTypeTag)
        {
            this.isAbilityMainAnimationStarted = true;
        }

        private void OnAbilityMainAnimationEnd(AbilityAnimationType animType, string animCustomTypeTag)
        {
            this.isAbilityMainAnimationStarted = false;
            this.isAbilityMainAnimationComplete = true;
        }

        /// <summary>
        /// Removes only the spawn and ability data callbacks. The fields keep their objects and are
        /// overwritten on the next enable.
        /// </summary>
        private void DeinitializeAnimationCompleteCallbacks()
        {
            if (optionalAnims != null && unitFxStateController != null)
            {
                optionalAnims.UnregisterSpawnCallbacks(unitFxStateController.AnimationService, OnSpawnAnimationStart, OnSpawnAnimationEnd);
            }
            
            if (optionalPlayerAbilityAnims != null && unitFxStateController != null)
            {
                optionalPlayerAbilityAnims.UnregisterCallbacks(unitFxStateController.AnimationService, OnAbilityMainAnimationStart, OnAbilityMainAnimationEnd);
            }
            
            if (optionalEnemyAbilityAnims != null && unitFxStateController != null)
            {
                optionalEnemyAbilityAnims.UnregisterCallbacks(unitFxStateController.AnimationService, OnAbilityMainAnimationStart, OnAbilityMainAnimationEnd);
            }
        }

        /// <summary>
        /// Flushes queued animator parameters once per frame.
        /// </summary>
        private void Update()
        {
            UpdateQueuedProperties();
        }

        /// <summary>
        /// Destroys the material copies taken in Start.
        /// </summary>
        private void OnDestroy()
        {
            CoreUtil.DestroyMaterialInstances(this.unitVisualsMaterialInstances);
        }

        /// <summary>
        /// Called by the ability behaviours subscribed in InitializeAnimationCompleteCallbacks.
        /// IsAbilityAnimationComplete reports this flag only while a behaviour is bound.
        /// </summary>
        private void AnimationEventDispatcher_OnAbilityAnimationComplete()
        {
            Log.Info(LogGroups.Animation, "AnimationEventDispatcher_OnAbilityAnimationComplete reached");
            this.isAbilityAnimationComplete = true;
        }

        /// <summary>
        /// SetUnitHitAnimation clears this flag when a behaviour is bound. This callback sets it
        /// again, which ends the wait started by TriggerAnimation.
        /// </summary>
        private void AnimationEventDispatcher_OnHitReactAnimationComplete()
        {
            Log.Info(LogGroups.Animation, "AnimationEventDispatcher_OnHitReactAnimationComplete reached");
            this.isHitReactAnimationComplete = true;
        }

        public float GetStatsDisplayHeight() => statsDisplayHeight;

        /// <summary>
        /// Both the serialized flag and the object being active in the hierarchy are required.
        /// </summary>
        public bool GetCanShowOverheadUI() => canShowOverheadUI && gameObject.activeInHierarchy;

        public bool GetCanTriggerUnitAnimations() => canTriggerUnitAnimations;

        public bool GetUsePersistentAIIntent() => usePersistentIntent;

        public bool GetCanTriggerDeathAnimations() => canTriggerDeathAnimations;
        
        public bool GetCanShowTargetingVisuals() => canShowTargetingVisuals;
        
        public void SetUnitHandle(EntityHandle unitHandle)
        {
            this.unitHandle = unitHandle;
        }

        public void SetIsTargeted(bool isTargeted)
        {
            if(UnitFxStateController != null)
            {
                UnitFxStateController.SetHighlight(isTargeted);
            }
        }

        /// <summary>
        /// The override is applied only when the playable is valid and a setter is assigned. The
        /// current clips are logged first so the log shows what was playing before the switch. The
        /// class is stored either way.
        /// </summary>
        public void SetUnitClassForAnimation(CharacterClassType classType)
        {
            if (this.AnimatorUpdater != null && this.AnimatorUpdater.AnimatorControllerPlayable.IsValid())
            {
                if (overrideSetter != null)
                {
                    LogVerboseCurrentAnimationInfo(this.AnimatorUpdater);
                    overrideSetter.setOverride((byte)classType);
                }
            }

            currentClassType = classType;
        }

        /// <summary>
        /// The tint is cached before the material lookup, so a call made before any body material
        /// exists is applied by the equipment-change handler later. The shader's tint flag is set
        /// to 1 and the color is clamped before assignment.
        /// </summary>
        public void SetUnitBodyTint(FixColor3 setUnitBodyTint)
        {
            unitBodyTint = setUnitBodyTint;
            if (this.equipmentVisualController != null && this.equipmentVisualController.TryGetBodyMaterial(out var bodyMaterial))
            {
                bodyMaterial.SetInt("_Skin_Tint_Is_Active", 1);
                bodyMaterial.SetColor("_Skin_Tint", ColorHelper.ClampColorBounds(ColorHelper.ToColor(setUnitBodyTint)));
            }
        }

        /// <summary>
        /// Entry 0 goes to the primary color and entry 1 to the secondary. Further entries are
        /// ignored, and an empty list is cached but changes nothing. A null list throws at Count
        /// once a hair material is found.
        /// </summary>
        public void SetUnitHairTints(IReadOnlyList<FixColor3> setUnitHairTints)
        {
            unitHairTints = setUnitHairTints;
            if (this.equipmentVisualController != null && this.equipmentVisualController.TryGetHairMaterial(out var hairMaterial))
            {
                if (setUnitHairTints.Count > 0)
                {
                    hairMaterial.SetColor("_PrimaryColor", ColorHelper.ClampColorBounds(ColorHelper.ToColor(setUnitHairTints[0])));
                }

                if (setUnitHairTints.Count > 1)
                {
                    hairMaterial.SetColor("_SecondaryColor", ColorHelper.ClampColorBounds(ColorHelper.ToColor(setUnitHairTints[1])));
                }
            }

        }

        /// <summary>
        /// The texture is cached first, then set on the body material if one exists. The
        /// equipment-change handler reapplies it only when it is non-null.
        /// </summary>
        public void SetUnitFaceDecals(Texture2D setLoadedFaceDecals)
        {
            loadedFaceDecals = setLoadedFaceDecals;
            if (this.equipmentVisualController != null && this.equipmentVisualController.TryGetBodyMaterial(out var bodyMaterial))
            {
                bodyMaterial.SetTexture("_Face_Decals", setLoadedFaceDecals);
            }
        }

        /// <summary>
        /// Does nothing while the service is missing or the playable is invalid. The queues stay
        /// pending, so requests made before the animator is ready are applied on the first valid
        /// frame.
        /// </summary>
        private void UpdateQueuedProperties()
        {
            Playables.AnimationClipStateService animService = AnimationService;
            if (animService != null && this.AnimatorUpdater != null && this.AnimatorUpdater.AnimatorControllerPlayable.IsValid())
            {
                if (idleOffsetPropertyQueue.HasValue)
                {
                    // A missing parameter still clears the queue below, so each request logs its
                    // warning once rather than every frame.
                    if (HasAnimationProperty(this.AnimatorUpdater, "IdleOffset"))
                    {
                        animService.SetFloat("IdleOffset", idleOffsetPropertyQueue.Value);
                    }
                    else
                    {
                        Log.Warning(LogGroups.Animation, $"Unit {DebugName} {unitHandle} has an animator, but does not have a IdleOffset property set up");
                    }
                    
                    idleOffsetPropertyQueue = null;
                }

                if (speedPropertyQueue.HasValue)
                {
                    if (HasAnimationProperty(this.AnimatorUpdater, "Speed"))
                    {
                        // Sends the value only if it differs from the last one sent. For example,
                        // queuing 2.0 in two frames sends 2.0 once.
                        if (!Mathf.Approximately(speedPropertyQueue.Value, speedPrevious))
                        {
                            speedPrevious = speedPropertyQueue.Value;
                            animService.SetFloat("Speed", speedPropertyQueue.Value);
                        }
                    }
                    else
                    {
                        Log.Warning(LogGroups.Animation, $"Unit {DebugName} {unitHandle} has an animator, but does not have a Speed property set up");
                    }

                    speedPropertyQueue = null;
                }

                // Swaps the active state bool. For example, with current "Idle" and queue "Walk",
                // Idle is set false and Walk true, then current becomes "Walk". A following empty
                // queue sets Walk false and leaves current empty.
                if (animationStatePropertyQueue != null)
                {
                    if (!string.IsNullOrEmpty(currentAnimationState))
                    {
                        if (HasAnimationProperty(this.AnimatorUpdater, currentAnimationState))
                        {
                            animService.SetBool(currentAnimationState, false);
                        }
                        else
                        {
                            Log.Info(LogGroups.Animation, $"Unit {DebugName} {unitHandle} did not have animation property when unsetting previous animation state: {currentAnimationState}");
                        }
                    }

                    if (!string.IsNullOrEmpty(animationStatePropertyQueue))
                    {
                        if (HasAnimationProperty(this.AnimatorUpdater, animationStatePropertyQueue))
                        {
                            animService.SetBool(animationStatePropertyQueue, true);
                        }
                        else
                        {
                            Log.Info(LogGroups.Animation, $"Unit {DebugName} {unitHandle} did not have animation property for new animation state: {animationStatePropertyQueue}");
                        }
                    }
                    
                    // The state is recorded even when its parameter was missing. The next swap
                    // then tries to unset it and logs instead.
                    currentAnimationState = animationStatePropertyQueue;
                    animationStatePropertyQueue = null;
                }

                // Follows the same swap rules as the animation state, but with its own current
                // value, so state and intent bools are switched independently.
                if (intentAnimationStatePropertyQueue != null)
                {
                    if (!string.IsNullOrEmpty(currentIntentAnimationState))
                    {
                        if (HasAnimationProperty(this.AnimatorUpdater, currentIntentAnimationState))
                        {
                            animService.SetBool(currentIntentAnimationState, false);
                        }
                        else
                        {
                            Log.Info(LogGroups.Animation, $"Unit {DebugName} {unitHandle} did not have animation property when unsetting previous intent animation state: {currentIntentAnimationState}");
                        }
                    }

                    if (!string.IsNullOrEmpty(intentAnimationStatePropertyQueue))
                    {
                        if (HasAnimationProperty(this.AnimatorUpdater, intentAnimationStatePropertyQueue))
                        {
                            animService.SetBool(intentAnimationStatePropertyQueue, true);
                        }
                        else
                        {
                            Log.Info(LogGroups.Animation, $"Unit {DebugName} {unitHandle} did not have animation property for new intent animation state: {intentAnimationStatePropertyQueue}");
                        }
                    }
                    
                    currentIntentAnimationState = intentAnimationStatePropertyQueue;
                    intentAnimationStatePropertyQueue = null;
                }

                if (inCombatPropertyQueue.HasValue)
                {
                    animService.SetBool("InCombat", inCombatPropertyQueue.Value);
                    inCombatPropertyQueue = null;
                }
            }
        }

        public void SetUnitIdleAnimationOffset(float offset)
        {
            idleOffsetPropertyQueue = offset;
        }

        public void SetUnitMovementAnimationSpeed(float speed)
        {
            speedPropertyQueue = speed;
        }

        /// <summary>
        /// Reads the FX controller field directly. The spawn flags are cleared before playback and
        /// set by the registered start and end callbacks. When nothing plays, both are forced true
        /// so pollers do not wait. Without spawn data the flags stay as they were and false is
        /// returned.
        /// </summary>
        public bool TrySetUnitSpawnAnimation()
        {
            bool spawnAnimationPlayed = false;
            if(unitFxStateController != null)
            {
                bool playerAnimationPlayed = false;
                Playables.AnimationClipStateService animService = unitFxStateController.FxStateAnimationService;
                
                if (unitFxStateController.OptionalAnims != null)
                {
                    //Default to false; These bools get set to true on the Start/End calls on the UnitAnimsData
                    isSpawnAnimationStarted = false;
                    isSpawnAnimationComplete = false;
                    if (unitFxStateController.OptionalAnims.TryPlaySpawnAnimation(animService))
                    {
                        playerAnimationPlayed = true;
                        spawnAnimationPlayed = true;
                    }
                    else
                    {
                        isSpawnAnimationStarted = true;
                        isSpawnAnimationComplete = true;
                    }
                }

                if (!playerAnimationPlayed)
                {
                    Log.Warning(LogGroups.Animation, $"Failed to find any spawn animation. {DebugName} UnitHandle:{unitHandle}");
                }
            }

            return spawnAnimationPlayed;
        }

        /// <summary>
        /// Takes effect on the next Update. An empty string clears the current state there, while
        /// null leaves nothing pending.
        /// </summary>
        public void SetUnitAnimationState(string newAnimationState)
        {
            animationStatePropertyQueue = newAnimationState;
        }

        public void SetUnitIntentAnimationState(string newIntentAnimationState)
        {
            intentAnimationStatePropertyQueue = newIntentAnimationState;
        }

        public void SetUnitInCombatAnimation()
        {
            inCombatPropertyQueue = true;
        }

        public void SetUnitOutOfCombatAnimation()
        {
            inCombatPropertyQueue = false;
        }

        /// <summary>
        /// When both player and enemy data exist, the enemy lookup runs last and overwrites both
        /// the out value and the result. The player lookup uses currentClassType. With neither, the
        /// result is false and the value is NONE.
        /// </summary>
        public bool TryGetAbilityAnimationMoveTypeFromViewer(AbilityAnimationTypeTag animationTypeTag, out AbilityMoveAnimationType value)
        {
            bool foundAbilityMove = false;
            value = AbilityMoveAnimationType.NONE;
            // Was player ability move animation found?
            if (unitFxStateController != null)
            {
                if (unitFxStateController.OptionalPlayerAbilityAnims != null)
                {
                    foundAbilityMove = unitFxStateController.OptionalPlayerAbilityAnims.TryGetAbilityMoveAnimationType(currentClassType, animationTypeTag, out value);
                }
                if (unitFxStateController.OptionalEnemyAbilityAnims != null)
                {
                    foundAbilityMove = unitFxStateController.OptionalEnemyAbilityAnims.TryGetAbilityMoveAnimationType(animationTypeTag, out value);
                }
            }

            return foundAbilityMove;
        }
        
        /// <summary>
        /// Only melee attack, random melee, charged melee, projectile, and custom with a non-empty
        /// tag are handled. Any other type returns false without logging. The enemy branch runs
        /// after the player branch, so when both data sets exist, its outcome decides the final
        /// flag values. The method returns true if either branch played.
        /// </summary>
        public bool SetUnitAbilityAnimation(AbilityAnimationTypeTag animationTypeTag)
        {
            bool animationPlayed = false;
            if (animationTypeTag.AnimationType == AbilityAnimationType.MeleeAttack ||
                animationTypeTag.AnimationType == AbilityAnimationType.MeleeRandom ||
                (animationTypeTag.AnimationType == AbilityAnimationType.Custom && !string.IsNullOrEmpty(animationTypeTag.CustomAnimationTypeTag)) ||
                animationTypeTag.AnimationType == AbilityAnimationType.MeleeCharged ||
                animationTypeTag.AnimationType == AbilityAnimationType.Projectile)
            {
                if (unitFxStateController != null)
                {
                    bool playerAnimationPlayed = false;
                    Playables.AnimationClipStateService animService = unitFxStateController.FxStateAnimationService;
                    
                    if (unitFxStateController.OptionalPlayerAbilityAnims != null)
                    {
                        //Default to false; These bools get set to true on the Start/End calls on the UnitAbilityAnimsData
                        isAbilityMainAnimationStarted = false;
                        isAbilityMainAnimationComplete = false;
                        if (unitFxStateController.OptionalPlayerAbilityAnims.TryPlayClassAbilityAnimation(animService, currentClassType, animationTypeTag))
                        {
                            playerAnimationPlayed = true;
                            animationPlayed = true;
                        }
                        else
                        {
                            isAbilityMainAnimationStarted = true;
                            isAbilityMainAnimationComplete = true;
                            Log.Warning(LogGroups.Animation, $"Failed to find player animation for given class or animation type. {DebugName} UnitHandle:{unitHandle} Class: {currentClassType} AnimationTypeTag: {animationTypeTag}");
                        }
                    }

                    if (unitFxStateController.OptionalEnemyAbilityAnims != null)
                    {
                        //Default to false; These bools get set to true on the Start/End calls on the UnitEnemyAbilityAnimsData
                        isAbilityMainAnimationStarted = false;
                        isAbilityMainAnimationComplete = false;
                        // Enemy playback also receives the current animation state bool name.
                        if (unitFxStateController.OptionalEnemyAbilityAnims.TryPlayAbilityAnimation(animService, animationTypeTag, currentAnimationState))
                        {
                            playerAnimationPlayed = true;
                            animationPlayed = true;
                        }
                        else
                        {
                            isAbilityMainAnimationStarted = true;
                            isAbilityMainAnimationComplete = true;
                            Log.Warning(LogGroups.Animation, $"Failed to find enemy animation for given class or animation type. {DebugName} UnitHandle:{unitHandle} AnimationTypeTag: {animationTypeTag}");
                        }
                    }

                    if (!playerAnimationPlayed)
                    {
                        Log.Warning(LogGroups.Animation, $"Failed to find any animation for given animation type. {DebugName} UnitHandle:{unitHandle} AnimationTypeTag: {animationTypeTag}");
                    }
                }
            }

            return animationPlayed;
        }

        /// <summary>
        /// Only the trigger is set here. The wait started by TriggerAnimation resets it once
        /// isHitReactAnimationComplete is true. Without a bound behaviour the flag is never
        /// cleared, so the wait is already satisfied on its first check.
        /// </summary>
        public void SetUnitHitAnimation()
        {
            if (!gameObject.activeInHierarchy)
            {
                Log.Warning(LogGroups.Animation, "Unable to play Hurt animation as the controller is not active");
                return;
            }

            TriggerAnimation("Hurt", () => isHitReactAnimationComplete);

            if (isHitReactAnimationCompleteBehaviorBound)
            {
                isHitReactAnimationComplete = false;
            }
        }

        /// <summary>
        /// A ragdoll is used when any active child rigidbody exists. Local transforms are saved
        /// first so RestoreRigidbodySnapshot can put them back, and the push is applied after
        /// physics is enabled. Otherwise "Dead" is set true for the given seconds and then reset;
        /// the duration is unused on the ragdoll path.
        /// </summary>
        public void SetUnitDeadAnimation(float animationDurationInSeconds, FixVec3 attackDirection)
        {
            if (HasRagdoll())
            {
                using (CollectionPool<List<Rigidbody>, Rigidbody>.Get(out List<Rigidbody> unitRigidbodies))
                {
                    GetComponentsInChildren<Rigidbody>(unitRigidbodies);
                    TakeRigidbodySnapshot(unitRigidbodies);
                    SetRagdollEnabled(true, unitRigidbodies);
                    ApplyForceToRagdoll(attackDirection, unitRigidbodies);
                }
            }
            else
            {
                SetBoolAnimation("Dead", animationDurationInSeconds);
            }
        }

        public bool IsSpawnAnimationStarted()
        {
            return isSpawnAnimationStarted;
        }
        
        public bool IsSpawnAnimationComplete()
        {
            return isSpawnAnimationComplete;
        }

        /// <summary>
        /// Reports true when there is no animator or no bound behaviour, so callers polling it
        /// never wait on a callback that cannot arrive.
        /// </summary>
        public bool IsAbilityAnimationComplete()
        {
            if (animator == null || !isAbilityAnimationCompleteBehaviorBound)
            {
                return true;
            }

            return isAbilityAnimationComplete;
        }

        public bool IsAbilityMainAnimationStarted()
        {
            return isAbilityMainAnimationStarted;
        }

        public bool IsAbilityMainAnimationComplete()
        {
            return isAbilityMainAnimationComplete;
        }

        /// <summary>
        /// Applies the same fallback as IsAbilityAnimationComplete, but to the hit-react flag.
        /// </summary>
        public bool IsHitReactAnimationComplete()
        {
            if (animator == null || !isHitReactAnimationCompleteBehaviorBound)
            {
                return true;
            }

            return isHitReactAnimationComplete;
        }

        /// <summary>
        /// Sets the trigger, then starts a wait that resets it once isComplete returns true, unless
        /// resetOnFinish is false. Any earlier wait on the shared handle is stopped first, so its
        /// reset never runs. When the service or playable is unavailable it only logs a warning.
        /// </summary>
        private void TriggerAnimation(string animationName, Func<bool> isComplete, bool resetOnFinish = true)
        {
            Playables.AnimationClipStateService animService = AnimationService;
            if (animService != null && this.AnimatorUpdater != null && this.AnimatorUpdater.AnimatorControllerPlayable.IsValid())
            {
                Log.Info(LogGroups.Animation, $"Triggering unit {unitHandle} animation-{animationName}");
                LogVerboseCurrentAnimationInfo(this.AnimatorUpdater);
                
                animService.SetTrigger(animationName);

                if (animationWaitForFinishCoroutine != null)
                {
                    animationWaitForFinishCoroutine.Stop();
                }
            
                animationWaitForFinishCoroutine = this.StartCoroutineController(WaitForAnimationComplete(isComplete, () =>
                    {
                        if (resetOnFinish)
                        {
                            Log.Info(LogGroups.Animation, $"Resetting unit {unitHandle} animation-{animationName}");
                            animService.ResetTrigger(animationName);
                        }
                    }
                ));
            }
            else
            {
                Log.Warning(LogGroups.Animation, $"Unable to trigger animation for unit content because unit animator was null-UnityEngine.Object.Name:{this.name}-UnitHandle:{unitHandle}");
            }
        }

        /// <summary>
        /// Yields until the predicate is true, then runs the completion action once.
        /// </summary>
        private static IEnumerator WaitForAnimationComplete(Func<bool> isComplete, Action actionOnComplete)
        {
            yield return new WaitUntil(isComplete);
            actionOnComplete();
        }

        /// <summary>
        /// Works like TriggerAnimation but waits a fixed time before setting the bool back to
        /// false. When the service or playable is unavailable it does nothing and logs nothing.
        /// </summary>
        private void SetBoolAnimation(string animationName, float animationDurationInSeconds, bool resetOnFinish = true)
        {
            Playables.AnimationClipStateService animService = AnimationService;
            if (animService != null && this.AnimatorUpdater != null && this.AnimatorUpdater.AnimatorControllerPlayable.IsValid())
            {
                Log.Info(LogGroups.Animation, $"Setting unit {unitHandle} bool animation to true-{animationName}");
                LogVerboseCurrentAnimationInfo(this.AnimatorUpdater);
            
                animService.SetBool(animationName, true);

                if (animationWaitForFinishCoroutine != null)
                {
                    animationWaitForFinishCoroutine.Stop();
                }
            
                animationWaitForFinishCoroutine = this.StartCoroutineController(WaitForAnimationTimeComplete(animationDurationInSeconds, () =>
                    {
                        if (resetOnFinish)
                        {
                            Log.Info(LogGroups.Animation, $"Resetting unit {unitHandle} bool animation to false-{animationName}");
                            animService.SetBool(animationName, false);
                        }
                    }
                ));
            }
        }

        /// <summary>
        /// Compares each parameter name in turn, on every call, and stops at the first match. It
        /// returns false when the controller has no parameters.
        /// </summary>
        private static bool HasAnimationProperty(AnimatorUpdater animator, string propertyName)
        {
            bool hasProperty = false;
            for (int iParameter = 0; iParameter < animator.AnimatorControllerPlayable.GetParameterCount(); iParameter++)
            {
                if (animator.AnimatorControllerPlayable.GetParameter(iParameter).name == propertyName)
                {
                    hasProperty = true;
                    break;
                }
            }

            return hasProperty;
        }

        private static IEnumerator WaitForAnimationTimeComplete(float animationDurationInSeconds, Action actionOnComplete)
        {
            yield return CoroutineHelper.WaitForSeconds(animationDurationInSeconds, true);
            actionOnComplete();
        }

        /// <summary>
        /// For each layer, normalizedTime % 1 keeps only the progress through the current loop. For
        /// example, 2.25 gives 0.25, a quarter of the way through. Only clips with positive blend
        /// weight are logged.
        /// </summary>
        private static void LogVerboseCurrentAnimationInfo(AnimatorUpdater animator)
        {
            for (int iLayer = 0; iLayer < animator.AnimatorControllerPlayable.GetLayerCount(); ++iLayer)
            {
                float currentClipTime = animator.AnimatorControllerPlayable.GetCurrentAnimatorStateInfo(iLayer).normalizedTime % 1f;
                foreach (AnimatorClipInfo clipInfo in animator.AnimatorControllerPlayable.GetCurrentAnimatorClipInfo(iLayer))
                {
                    if (clipInfo.weight > 0)
                    {
                        Log.Info(LogGroups.Animation, 
                            $"Animator-name:{animator.name}-clip.name:{clipInfo.clip.name}-normalizedTime:{currentClipTime}");
                    }
                }
            }
        }

        /// <summary>
        /// Logs the InCombat and Speed values and the controller name, which falls back to "???"
        /// when there is no runtime controller.
        /// </summary>
        private static void LogVerboseAnimationProperties(EntityHandle unitHandle, AnimatorUpdater animator)
        {
            Log.Info(LogGroups.Animation, $"InCombat ({unitHandle}): {animator.AnimatorControllerPlayable.GetBool("InCombat")}");
            Log.Info(LogGroups.Animation, $"Speed ({unitHandle}): {animator.AnimatorControllerPlayable.GetFloat("Speed")}");
            Log.Info(LogGroups.Animation, $"Class ({unitHandle}): {animator.RuntimeAnimatorController?.name ?? "???"}");
        }

        /// <summary>
        /// GetComponentInChildren also checks this object itself and skips inactive objects by
        /// default, matching the default of the list-filling calls used with ragdolls.
        /// </summary>
        private bool HasRagdoll()
        {
            return GetComponentInChildren<Rigidbody>() != null;
        }

        /// <summary>
        /// The animator updater and service are told about the switch only while the playable is
        /// valid. Enabling makes each body non-kinematic with collisions on, and disabling reverses
        /// both.
        /// </summary>
        private void SetRagdollEnabled(bool enabled, List<Rigidbody> unitRigidbodies)
        {
            isRagdoll = enabled;

            // Set the animator in/outside ragdoll mode
            if (this.AnimatorUpdater != null && this.AnimatorUpdater.AnimatorControllerPlayable.IsValid())
            {
                this.AnimatorUpdater.OnRagdollEnabled(isRagdoll);
                if (AnimationService != null)
                {
                    AnimationService.OnRagdollEnabled(enabled);
                }
            }

            // Set the rigidbodies in/outside ragdoll mode
            foreach (Rigidbody unitRigidbody in unitRigidbodies)
            {
                unitRigidbody.isKinematic = !isRagdoll;
                unitRigidbody.detectCollisions = isRagdoll;
            }
        }

        /// <summary>
        /// Casts each fixed-point component to float, then gives every body the same impulse.
        /// </summary>
        private void ApplyForceToRagdoll(FixVec3 direction, List<Rigidbody> unitRigidbodies)
        {
            Vector3 forceVector = new Vector3((float) direction.X, (float) direction.Y, (float) direction.Z);
            foreach (Rigidbody unitRigidbody in unitRigidbodies)
            {
                unitRigidbody.AddForce(forceVector * ragdollPushForce, ForceMode.Impulse);
            }
        }

        // Restore persistence of certain properties that the animator has removed from the Rigidbodies
        private void TakeRigidbodySnapshot(List<Rigidbody> unitRigidbodies)
        {
            // Clears the old snapshot, then records the local position, rotation and scale of each
            // body's transform.
            this.rigidbodySnapshot.Clear();
            foreach (Rigidbody rigidbody in unitRigidbodies)
            {
                RigidbodySnapshotData snapshot;
                snapshot.rigidbody = rigidbody;
                snapshot.localPosition = rigidbody.transform.localPosition;
                snapshot.localRotation = rigidbody.transform.localRotation;
                snapshot.localScale = rigidbody.transform.localScale;
                rigidbodySnapshot.Add(snapshot);
            }
        }

        // Restore persistence of certain properties that the animator has removed from the Rigidbodies
        public void RestoreRigidbodySnapshot()
        {
            // The ragdoll is turned off before transforms are written, so physics stops moving the
            // bodies. A call without a prior snapshot only disables the ragdoll.
            CollectionPool<List<Rigidbody>, Rigidbody>.Get(out List<Rigidbody> unitRigidbodies);
            GetComponentsInChildren<Rigidbody>(unitRigidbodies);
            SetRagdollEnabled(false, unitRigidbodies);

            foreach (RigidbodySnapshotData snapshot in rigidbodySnapshot)
            {
                Rigidbody rigidbody = snapshot.rigidbody;
                // Bodies destroyed since the snapshot are skipped.
                if (rigidbody == null)
                {
                    continue;
                }

                rigidbody.transform.localPosition = snapshot.localPosition;
                rigidbody.transform.localScale = snapshot.localScale;
                rigidbody.transform.localRotation = snapshot.localRotation;
            }

            // Clearing the snapshot means a second call only disables the ragdoll again.
            rigidbodySnapshot.Clear();
        }

        /// <summary>
        /// Holds one body's local transform values from the moment of a ragdoll death.
        /// </summary>
        private struct RigidbodySnapshotData
        {
            public Rigidbody rigidbody;
            public Vector3 localPosition;
            public Vector3 localScale;
            public Quaternion localRotation;
        }

        public Renderer GetVisualsRenderer()
        {
            return unitVisuals;
        }

        /// <summary>
        /// Delegates to the FX state controller when it exists. Otherwise it returns false, with
        /// this unit's own transform as a non-null location.
        /// </summary>
        public bool TryGetFxConstraintLocation(FxConstraintLocationOption option, out Transform location)
        {
            if (UnitFxStateController != null)
            {
                return UnitFxStateController.TryGetFxConstraintLocation(option, out location);
            }

            location = transform;
            return false;
        }
    }
}
