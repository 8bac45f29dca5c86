/*
 * Base asset for a bot behaviour that a bot brain can pick, run and leave. Each action is a
 * ScriptableObject holding inspector-tuned gates (a link to the local player and a required
 * interaction state), a priority, targeting settings and optional on-enter effects. Callers ask
 * CanRun and GetPriorityScore, then call Enter, UpdateAction while the action runs, and Exit. Any
 * state that outlives a call goes in the BotBlackboard passed in, because the asset itself is
 * shared. Subclasses override the public virtuals and call the protected Internal methods so that
 * the base gates, the interpolator override and the FX activation still apply.
 */
using System;
using UnityEngine;
using JetBrains.Annotations;
using CoreInterp = LansaLix.Ares.CoreUtils.CoreInterpolator;
using LansaLix.Ares.SharedSOs;


namespace LansaLix.Ares
{
    public abstract class BotAction : ScriptableObject, IEquatable<BotAction>, IBotAction
    {
        public const float ACTION_RANGE_MAX = 100;
        public const float ACTION_RANGE_MIN = 0.1f;

        /// <summary>
        /// Bounds for the priority sliders below. A score of 0.0f returned by a subclass falls
        /// below ACTION_PRIORITY_MIN and equals ACTION_PRIORITY_INACTIVE.
        /// </summary>
        public const float ACTION_PRIORITY_MAX = 100;
        public const float ACTION_PRIORITY_MIN = 1;
        public const float ACTION_PRIORITY_INACTIVE = 0; // DO NOT CHANGE or all bot logic changes, always less than ACTION_PRIORITY_MIN

        public const float ACTION_EQUALITY_EPSILON = 0.01f;

        /// <summary>
        /// Returned by ToString, so it is the label shown for this action. It is empty unless set
        /// in the asset.
        /// </summary>
        [SerializeField] string actionName = string.Empty;
        /// <summary>
        /// The base GetPriorityScore returns this value unchanged, and subclasses return it as
        /// MaxPriority when they want to run.
        /// </summary>
        [Range(ACTION_PRIORITY_MIN, ACTION_PRIORITY_MAX)]
        [SerializeField] float maxPriority = ACTION_PRIORITY_MIN;
        [Range(ACTION_PRIORITY_MIN, ACTION_PRIORITY_MAX)]
        [SerializeField] float minPriority = ACTION_PRIORITY_MIN;

        /// <summary>
        /// Chooses how subclasses such as the face-target and track-target actions find their
        /// target. The default is the bot's linked entity.
        /// </summary>
        [SerializeField] BotBrainTargetingMode targetingMode = BotBrainTargetingMode.LinkedEntity;

        [SerializeField] bool hasOuterRange;
        [SerializeField] bool hasInnerRange;
        [Range(ACTION_RANGE_MIN, ACTION_RANGE_MAX)]
        [SerializeField] float targetingRangeOuter = 0;
        [Range(ACTION_RANGE_MIN, ACTION_RANGE_MAX)]
        [SerializeField] float targetingRangeInner = 0; // use with attack logic

        /// <summary>
        /// When set, CanRunInternal refuses to run unless the linked entity is valid and is the
        /// local player's entity.
        /// </summary>
        [SerializeField] bool requireLinkToLocalPlayer = false;
        [SerializeField] bool ignoreActionSwitchInertia = false;

        [SerializeField] FxState requireFxState;
        /// <summary>
        /// A null value turns the interaction-state gate off. Otherwise its handle must equal the
        /// blackboard's CurrentInteractionState.
        /// </summary>
        [SerializeField] InteractionState requireInteractionState = null;

        // Set by bot action on enter
        [SerializeField] FxState onEnterFxState;
        [SerializeField] InteractionState onEnterInteractionState = null;

        /// <summary>
        /// When set, EnterInternal and ResetAction install the method and constant below on the
        /// blackboard's interpolator. ExitInternal resets the interpolator whether or not this is
        /// set.
        /// </summary>
        [SerializeField] bool overrideBrainInterpolation = false;
        [SerializeField] CoreInterp.Method interpMethodOverride = CoreInterp.Method.Invalid;
        [SerializeField] float interpConstantOverride = 0.0f;

        public float MinPriority => minPriority;
        public float MaxPriority => maxPriority;

        public BotBrainTargetingMode TargetingMode => targetingMode;
        public float TargetingRangeOuter => targetingRangeOuter;
        public float TargetingRangeInner => targetingRangeInner;

        public bool IgnoreActionSwitchInertia => ignoreActionSwitchInertia;

        public bool RequireLinkToLocalPlayer => requireLinkToLocalPlayer;
        public InteractionState RequireInteractionState => requireInteractionState;
        public FxState RequireFxState => requireFxState;


        public bool OverrideBrainInterpolation => overrideBrainInterpolation;
        public CoreInterp.Method InterpMethodOverride => interpMethodOverride;
        public float InterpConstantOverride => interpConstantOverride;

        /// <summary>
        /// Checks onEnterFxState on the controller that matches the bot type: the plain FX
        /// controller for cosmetic bots and the viewer FX controller for every other type. Returns
        /// false when that controller is null or destroyed, so a missing controller reads as
        /// inactive.
        /// </summary>
        public bool IsOnEnterFxStateActive(BotBlackboard blackboard)
        {
            if (blackboard.BotEntityType == EntityType.Cosmetic)
            {
                if (false == blackboard.iBotFxStateController.IsNullOrDestroyed())
                {
                    return blackboard.iBotFxStateController.IsFxStateActive(onEnterFxState);
                }
            }
            else
            {
                if (false == blackboard.iBotViewerFxStateController.IsNullOrDestroyed())
                {
                    return blackboard.iBotViewerFxStateController.IsFxStateActive(onEnterFxState);
                }
            }
            
            return false;
        }

        /// <summary>
        /// A subclass that overrides this should call CanRunInternal, or the local-player link gate
        /// and the interaction-state gate are skipped for it.
        /// </summary>
        public virtual bool CanRun([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            return CanRunInternal(comps, botEntity, linkedEntityHandle, blackboard);
        }

        protected bool CanRunInternal([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            // The using declaration closes the profiling sample when the method returns, including
            // on the early false returns.
            using var _profile = new ProfilingUtils.Sample("BotAction.CanRunInternal");

            if (requireLinkToLocalPlayer)
            {
                // An invalid link fails even if the local handle is also invalid, so two invalid
                // handles never count as a match.
                if (linkedEntityHandle.IsInvalid || linkedEntityHandle != comps.network.LocalEntityHandle)
                {
                    return false;
                }
            }

            if (requireInteractionState != null && requireInteractionState.GetHandle() != blackboard.CurrentInteractionState)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The base score is the constant maxPriority, so an action that passes CanRun competes at
        /// full priority whatever the game state.
        /// </summary>
        public virtual float GetPriorityScore([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            return maxPriority;
        }

        /// <summary>
        /// Reapplies the interpolator override and the on-enter FX state the same way EnterInternal
        /// does, but without the profiling sample. The FX branch is skipped when onEnterFxState is
        /// FxState.INVALID.
        /// </summary>
        public virtual void ResetAction(BotBlackboard blackboard)
        {
            if (overrideBrainInterpolation)
            {
                blackboard.SetInterpolator(interpMethodOverride, interpConstantOverride);
            }

            if (onEnterFxState != FxState.INVALID)
            {
                if (blackboard.BotEntityType == EntityType.Cosmetic)
                {
                    if (false == blackboard.iBotFxStateController.IsNullOrDestroyed())
                    {
                        blackboard.iBotFxStateController.ActivateFxState(fxState : onEnterFxState, 
                            predictionId : PredictionId.Invalid, options : FxStateOption.ExclusiveActivation);
                    }
                }
                else 
                {
                    if (false == blackboard.iBotViewerFxStateController.IsNullOrDestroyed())
                    {
                        ((IFxStateController)blackboard.iBotViewerFxStateController).ActivateFxState(fxState : onEnterFxState, 
                            predictionId : PredictionId.Invalid, options : FxStateOption.ExclusiveActivation);
                    }
                }
            }
        }

        /// <summary>
        /// A subclass that overrides Enter calls EnterInternal itself. Where it makes that call
        /// decides whether the on-enter FX state and interpolator are applied before or after its
        /// own setup.
        /// </summary>
        public virtual void Enter([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            EnterInternal(comps, botEntity, linkedEntityHandle, blackboard);
        }

        protected void EnterInternal([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            using var _profile = new ProfilingUtils.Sample("BotAction.EnterInternal");

            if (overrideBrainInterpolation)
            {
                blackboard.SetInterpolator(interpMethodOverride, interpConstantOverride);
            }

            // FxState.INVALID means no on-enter FX state is configured. ExclusiveActivation is
            // passed when the state is activated.
            if (onEnterFxState != FxState.INVALID)
            {
                // Cosmetic bots drive FX through iBotFxStateController and all other types through
                // the viewer controller. A null or destroyed controller skips activation without
                // any error.
                if (blackboard.BotEntityType == EntityType.Cosmetic)
                {
                    if (false == blackboard.iBotFxStateController.IsNullOrDestroyed())
                    {
                        blackboard.iBotFxStateController.ActivateFxState(fxState : onEnterFxState, 
                            predictionId : PredictionId.Invalid, options : FxStateOption.ExclusiveActivation);
                    }
                }
                else 
                {
                    if (false == blackboard.iBotViewerFxStateController.IsNullOrDestroyed())
                    {
                        ((IFxStateController)blackboard.iBotViewerFxStateController).ActivateFxState(fxState : onEnterFxState, 
                            predictionId : PredictionId.Invalid, options : FxStateOption.ExclusiveActivation);
                    }
                }
            }
        }

        public virtual void Exit([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            ExitInternal(comps, botEntity, linkedEntityHandle, blackboard);
        }

        /// <summary>
        /// Resets the interpolator every time, which undoes any override installed on enter. A
        /// subclass that overrides Exit must call this to keep that pairing.
        /// </summary>
        protected void ExitInternal([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            blackboard.ResetInterpolator();
        }

        public virtual void UpdateAction([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
        }

        /// <summary>
        /// Empty by default. The idle action overrides it to extend its timer by the length of a
        /// non-looping clip.
        /// </summary>
        public virtual void NotifyAnimationServiceStateChanged(int stateShortHash, int stateFullPathHash,
            AnimationClip clip, bool looped, BotBlackboard blackboard)
        {
        }

        /// <summary>
        /// Equality and hashing all defer to the UnityEngine.Object base, so no serialized field
        /// takes part. Two assets with identical settings are still distinct.
        /// </summary>
        public bool Equals(BotAction other)
        {
            return base.Equals(other);
        }

        public override bool Equals(object other)
        {
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return actionName;
        }
    }
}
