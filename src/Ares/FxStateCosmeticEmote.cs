/*
 * Plays a cosmetic emote on a bound unit. It picks the transition-in, loop and transition-out
 * clips for the unit's character class, falling back to the universal set for any clip that is not
 * valid. It registers those clips with an AnimationClipStateService that drives the unit's
 * animator updater and queues them in order on Play. It can also run an optional timeline director
 * and the particle systems. BindEntityController must come before Play, because Play does nothing
 * without a bound unit. Each view update then runs a three-state machine: Playing, which is killed
 * when the unit moves or everything is done, then Stopping, then Idle, which raises a
 * cosmetic-cancel event and hides the assets. Preview mode applies temporary particle, offset and
 * scale tweaks.
 */
using LansaLix.Playables;
using UnityEngine;
using UnityEngine.Playables;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxState Cosmetic Emote")]
    public class FxStateCosmeticEmote : FxStateCosmetic
    {
        [System.Serializable]
        public class EmoteAnimationData
        {
            /// <summary>
            /// Shared static instance returned by GetClassAnimationData when the class type matches
            /// no case.
            /// </summary>
            public static EmoteAnimationData NullData = new EmoteAnimationData();
            public FxAnimData transitionInAnim;
            public FxAnimData emoteAnim;
            public FxAnimData transitionOutAnim;
        }

        public enum EmoteStyle
        {
            None,
            Dance,
            Emoji
        }

        public enum PlaybackState
        {
            Idle,
            Playing,
            Stopping
        }

        /// <summary>
        /// Used both as the crossfade time for each queued clip and as the fade time when Kill
        /// fades out all states.
        /// </summary>
        [SerializeField, Space] private float fadeTime = 0.2f;

        [SerializeField, Space, Tooltip("Optional styles used to flag special playback handling")]
        private EmoteStyle emoteStyle;

        [SerializeField, Tooltip("Emote Animation suitable for any player rig"), Space]
        private EmoteAnimationData universalAnim = new EmoteAnimationData();

        [SerializeField, Tooltip("Optional Class specific Emote Animation"), Space]
        private EmoteAnimationData characterClassC01 = new EmoteAnimationData();

        [SerializeField, Tooltip("Optional Class specific Emote Animation")]
        private EmoteAnimationData characterClassC02 = new EmoteAnimationData();

        [SerializeField, Tooltip("Optional Class specific Emote Animation")]
        private EmoteAnimationData characterClassC03 = new EmoteAnimationData();

        [SerializeField, Tooltip("Optional Class specific Emote Animation")]
        private EmoteAnimationData characterClassC04 = new EmoteAnimationData();

        [SerializeField, Tooltip("Optional Class specific Emote Animation")]
        private EmoteAnimationData characterClassC05 = new EmoteAnimationData();

        [SerializeField, Tooltip("Optional Class specific Emote Animation")]
        private EmoteAnimationData characterClassC06 = new EmoteAnimationData();

        [SerializeField, Tooltip("Optional Class specific Emote Animation")]
        private EmoteAnimationData characterClassC07 = new EmoteAnimationData();

        [SerializeField, Tooltip("Optional Class specific Emote Animation")]
        private EmoteAnimationData characterClassC08 = new EmoteAnimationData();

        [SerializeField, Tooltip("Optional Class specific Emote Animation")]
        private EmoteAnimationData characterClassC09 = new EmoteAnimationData();

        /// <summary>
        /// While previewing, this becomes the curve multiplier of the first particle system's
        /// velocity-over-lifetime Y curve. It is set back to 1 when preview mode ends.
        /// </summary>
        [Range(-1f, 1f), Header("Preview Only Overrides"), SerializeField, Tooltip("When previewing, adjust main ParticleSystem velocity")]
        private float particleVelOverTimeYScale;

        /// <summary>
        /// Multiplies the first particle system's start size only when that size is a constant. For
        /// example, 0.5 applied to a start size of 2 gives 1.
        /// </summary>
        [SerializeField, Tooltip("When previewing, adjust main ParticleSystem start size"), Range(0.1f, 1f)]
        private float particleStartSizeScale;

        [SerializeField, Tooltip("When previewing, add this adjustment to the OffsetRoot setting")]
        private Vector3 previewOffset;

        /// <summary>
        /// Only axes that are not zero take effect; any other axis gets 1. For example, (0, 2, 0)
        /// gives a localScale of (1, 2, 1).
        /// </summary>
        [SerializeField, Tooltip("When previewing, apply this adjustment to the root scale (ignored if set to zero)")]
        private Vector3 previewParentScale;

        [SerializeField, Space, AssertNotNull]
        private Transform assetsRoot;

        [SerializeField, Tooltip("Timeline Director for Emotes that require specific custom sequencing for assets"), AssertNotNull]
        private PlayableDirector optionalTimelineDirector;

        /// <summary>
        /// Holds the constant start size captured on entering preview, so that leaving preview can
        /// restore it.
        /// </summary>
        private float previousParticleStartSize;

        protected AnimatorUpdater boundAnimatorUpdater;
        /// <summary>
        /// Selects which per-class clip set is used. Play compares it with the unit's current class
        /// to detect a class change.
        /// </summary>
        protected CharacterClassType animationClassType;
        /// <summary>
        /// Captured on Play. Each update in the Playing state compares it with the unit's position,
        /// and any difference cancels the emote.
        /// </summary>
        protected FixedPointy.FixVec3 playedAtWorldPosition;

        protected AnimationClipStateService animationServiceEmote = new AnimationClipStateService();
        /// <summary>
        /// Starts as Idle, the first enum value, until Play sets Playing.
        /// </summary>
        protected PlaybackState currentState;

        private bool isPreviewing;

        public EmoteStyle Style => emoteStyle;
        /// <summary>
        /// Unlike IsPlaying, this always counts running particle systems, whatever
        /// IsPlayingIgnoresParticles says.
        /// </summary>
        public bool IsDone => animationServiceEmote.IsDonePlayingClips && IsDirectorPlaying() == false && IsParticleSystemPlaying() == false;

        public bool IsPreviewMode
        {
            get => isPreviewing;
            // Only a real change calls OnEnterPreviewMode. This matters because the offset is
            // added or subtracted each call, so setting true twice would otherwise apply it twice.
            set
            {
                if(isPreviewing != value)
                {
                    isPreviewing = value;
                    OnEnterPreviewMode(isPreviewing);
                }
            }
        }

        /// <summary>
        /// Reports 0 when no clip is playing, instead of whatever weight the service last held.
        /// </summary>
        public float EmoteBlendWeight => animationServiceEmote.IsPlayingAnyClip ? animationServiceEmote.ServiceOutputBlendWeight : 0.0f;
        public AnimationClipStateService AnimationClipStateService => animationServiceEmote;

        #region MonoBehavior
        void OnEnable()
        {
        }

        void OnDisable()
        {
        }
        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// For example, a C03 unit whose class slot has no valid transition-in clip gets
        /// universalAnim.transitionInAnim instead.
        /// </summary>
        private FxAnimData GetTransitionInAnimData()
        {
            EmoteAnimationData data = GetClassAnimationData();
            return data.transitionInAnim.IsValidClip() == true ? data.transitionInAnim : universalAnim.transitionInAnim;
        }

        private FxAnimData GetTransitionOutAnimData()
        {
            EmoteAnimationData data = GetClassAnimationData();
            return data.transitionOutAnim.IsValidClip() == true ? data.transitionOutAnim : universalAnim.transitionOutAnim;
        }

        private FxAnimData GetEmoteAnimData()
        {
            EmoteAnimationData data = GetClassAnimationData();
            return data.emoteAnim.IsValidClip() == true ? data.emoteAnim : universalAnim.emoteAnim;
        }

        /// <summary>
        /// Maps the cached class type to its serialized slot. C06_StarterClass maps to
        /// characterClassC06.
        /// </summary>
        private EmoteAnimationData GetClassAnimationData()
        {
            switch (animationClassType)
            {
                case CharacterClassType.C01:
                    return characterClassC01;

                case CharacterClassType.C02:
                    return characterClassC02;

                case CharacterClassType.C03:
                    return characterClassC03;

                case CharacterClassType.C04:
                    return characterClassC04;

                case CharacterClassType.C05:
                    return characterClassC05;

                case CharacterClassType.C06_StarterClass:
                    return characterClassC06;

                case CharacterClassType.C07:
                    return characterClassC07;

                case CharacterClassType.C08:
                    return characterClassC08;

                case CharacterClassType.C09:
                    return characterClassC09;
            }

            return EmoteAnimationData.NullData;
        }

        /// <summary>
        /// Registers each valid resolved clip under its clip name and skips names the service
        /// already holds. A clip used for two phases is therefore added once, and repeated calls
        /// from bind and Play do not add duplicates. animationClassType must be set first, because
        /// clip resolution depends on it.
        /// </summary>
        private void RegisterClipsWithService()
        {
            FxAnimData xitionInAnim = GetTransitionInAnimData();
            FxAnimData emoteAnim = GetEmoteAnimData();
            FxAnimData xitionOutAnim = GetTransitionOutAnimData();

            if (xitionInAnim.IsValidClip() == true)
            {
                if (animationServiceEmote.HasState(xitionInAnim.clip.name) == false)
                {
                    animationServiceEmote.AddClip(xitionInAnim.clip, xitionInAnim.clip.name, xitionInAnim.clipWrapModeOverride);
                }
            }

            if (emoteAnim.IsValidClip() == true)
            {
                if (animationServiceEmote.HasState(emoteAnim.clip.name) == false)
                {
                    animationServiceEmote.AddClip(emoteAnim.clip, emoteAnim.clip.name, emoteAnim.clipWrapModeOverride);
                }
            }

            if (xitionOutAnim.IsValidClip() == true)
            {
                if (animationServiceEmote.HasState(xitionOutAnim.clip.name) == false)
                {
                    animationServiceEmote.AddClip(xitionOutAnim.clip, xitionOutAnim.clip.name, xitionOutAnim.clipWrapModeOverride);
                }
            }
        }

        /// <summary>
        /// Only ParticleSystems[0] is adjusted. The start size and velocity curves are value
        /// copies, so each edited curve is assigned back to its module.
        /// </summary>
        private void OnEnterPreviewMode(bool isEntering)
        {
            if (ParticleSystems != null && ParticleSystems.Length != 0)
            {
                var main = ParticleSystems[0].main;
                var velocityOverLife = ParticleSystems[0].velocityOverLifetime;
                var velOverLifeYScale = velocityOverLife.y;

                var startSize = main.startSize;
                if (isEntering == true)
                {
                    offsetRoot += previewOffset;

                    // Curve-mode start sizes are left alone both on entry and on exit.
                    if (startSize.mode == ParticleSystemCurveMode.Constant)
                    {
                        previousParticleStartSize = startSize.constant;
                        startSize.constant = particleStartSizeScale * previousParticleStartSize;
                        main.startSize = startSize;
                    }

                    velOverLifeYScale.curveMultiplier = particleVelOverTimeYScale;
                }
                else
                {
                    offsetRoot -= previewOffset;

                    if (startSize.mode == ParticleSystemCurveMode.Constant)
                    {
                        startSize.constant = previousParticleStartSize;
                        main.startSize = startSize;
                    }

                    // Leaving preview always resets the Y multiplier to 1, whatever value it had
                    // before entering.
                    velOverLifeYScale.curveMultiplier = 1.0f;
                }

                velocityOverLife.y = velOverLifeYScale;
            }

            // This scale block runs on entry and on exit alike. Whenever any axis of
            // previewParentScale is not zero, localScale is replaced by that axis value and 1 on
            // the other axes.
            Vector3 scale = Vector3.one;
            bool wasScaleChanged = false;

            if (Mathf.Approximately(previewParentScale.x, 0.0f) == false)
            {
                scale.x = previewParentScale.x;
                wasScaleChanged = true;
            }

            if (Mathf.Approximately(previewParentScale.y, 0.0f) == false)
            {
                scale.y = previewParentScale.y;
                wasScaleChanged = true;
            }

            if (Mathf.Approximately(previewParentScale.z, 0.0f) == false)
            {
                scale.z = previewParentScale.z;
                wasScaleChanged = true;
            }

            if (wasScaleChanged)
            {
                transform.localScale = scale;
            }
        }
        #endregion

        #region FxStateCosmetic
        public override void BindEntityController(WorldUnitController unitCtrlOwner, FxHandle handle)
        {
            // The base bind runs first. The clip service is initialized only when the unit
            // provides an animator updater.
            base.BindEntityController(unitCtrlOwner, handle);

            boundAnimatorUpdater = unitCtrlOwner.GetAnimatorUpdater();
            if (boundAnimatorUpdater != null)
            {
                const int animationClipLayerIndex = 0;
                animationServiceEmote.Initialize(boundAnimatorUpdater, DebugName, animationClipLayerIndex);
            }

            // The class type is cached before RegisterClipsWithService, which resolves clips from
            // it.
            animationClassType = unitCtrlOwner.AnimationClassType;
            RegisterClipsWithService();
        }

        /// <summary>
        /// The updater is dropped and the clip service deinitialized before the internal unbind.
        /// </summary>
        public override void UnbindEntityController()
        {
            boundAnimatorUpdater = null;
            animationServiceEmote.Deinitialize();

            UnbindEntityControllerInternal();
        }
        #endregion

        #region IPooledVisualEffect
        public override PlayableDirector Director => optionalTimelineDirector;
        /// <summary>
        /// True while any clip or the director is playing, or while particles play, unless
        /// IsPlayingIgnoresParticles is set.
        /// </summary>
        public override bool IsPlaying
        {
            get
            {
                if (animationServiceEmote.IsPlayingAnyClip == true)
                {
                    return true;
                }

                if (IsDirectorPlaying() == true)
                {
                    return true;
                }

                if (IsPlayingIgnoresParticles == false)
                {
                    if (IsParticleSystemPlaying() == true)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        /// <summary>
        /// Assets start hidden after spawning; Play shows them.
        /// </summary>
        public override void Spawn(bool isVisible = true)
        {
            base.Spawn(isVisible);

            if(assetsRoot != null)
            {
                assetsRoot.gameObject.SetActive(false);
            }
        }

        public override void Despawn(bool isVisible = true)
        {
            // Leaves preview mode before the base despawn, so the preview offset and particle
            // tweaks are reverted first.
            IsPreviewMode = false;
            base.Despawn(isVisible);
        }

        /// <summary>
        /// Does nothing when no unit is bound, leaving currentState unchanged.
        /// </summary>
        public override void Play()
        {
            if (BoundUnitController == null)
            {
                return;
            }

            base.Play();

            if(assetsRoot != null)
            {
                // Turning the root off and then on makes its children go through disable and
                // enable again even when they were already active.
                assetsRoot.gameObject.SetActive(false);
                assetsRoot.gameObject.SetActive(true);
            }

            if (Director != null && IsDirectorValid())
            {
                // The director is rewound so that each Play starts the timeline from the
                // beginning.
                Director.time = 0;
                Director.Play();
            }

            // Re-register clips if the animation class type has changed
            if (BoundUnitController.AnimationClassType != animationClassType)
            {
                // The service is rebuilt against the unit's current animator updater, and the new
                // class's clips are registered in place of the old ones.
                animationServiceEmote.Deinitialize();
                boundAnimatorUpdater = BoundUnitController.GetAnimatorUpdater();
                if(boundAnimatorUpdater != null )
                { 
                    const int animationClipLayerIndex = 0;
                    animationServiceEmote.Initialize(boundAnimatorUpdater, DebugName, animationClipLayerIndex);
                }

                animationClassType = BoundUnitController.AnimationClassType;
                RegisterClipsWithService();
            }

            FxAnimData xitionInAnim = GetTransitionInAnimData();
            FxAnimData emoteAnim = GetEmoteAnimData();
            FxAnimData xitionOutAnim = GetTransitionOutAnimData();

            // The phases are queued in the order in, loop, out, each with CompleteOthers and
            // fadeTime, so each one follows the previous. A phase without a valid clip is skipped.
            if (xitionInAnim.IsValidClip() == true)
            {
                xitionInAnim.CrossFadeClipQueued(animationServiceEmote, fadeTime, QueueMode.CompleteOthers);
            }

            if (emoteAnim.IsValidClip() == true)
            {
                emoteAnim.CrossFadeClipQueued(animationServiceEmote, fadeTime, QueueMode.CompleteOthers);
            }

            if (xitionOutAnim.IsValidClip() == true)
            {
                xitionOutAnim.CrossFadeClipQueued(animationServiceEmote, fadeTime, QueueMode.CompleteOthers);
            }

            // Rewinds the registered clips after queuing, so clips played before start from the
            // beginning.
            animationServiceEmote.RewindAllClips();

            playedAtWorldPosition = BoundUnitController.GetEntityWorldPosition();
            // From here each view update watches for movement or completion.
            currentState = PlaybackState.Playing;
        }

        public override void Kill(ParticleSystemStopBehavior behavior = ParticleSystemStopBehavior.StopEmitting)
        {
            // Particles stop emitting and all clip states fade out over fadeTime. The Stopping
            // state then waits for playback to end.
            StopParticleSystems(ParticleSystemStopBehavior.StopEmitting);
            animationServiceEmote.KillAllStates(fadeTime);

            currentState = PlaybackState.Stopping;
        }

        public override void Stop()
        {
            // Skipped when nothing is playing, so an idle emote does not enter Stopping and does
            // not later raise a cancel event.
            if(IsPlaying == false)
            {
                return;
            }

            StopInternal(ParticleSystemStopBehavior.StopEmitting);
            animationServiceEmote.StopAllStates();

            currentState = PlaybackState.Stopping;
        }

        /// <summary>
        /// Unlike Stop, this has no IsPlaying guard and clears live particles. It still goes
        /// through Stopping, so the cancel event follows.
        /// </summary>
        public void StopImmediately()
        {
            StopInternal(ParticleSystemStopBehavior.StopEmittingAndClear);
            animationServiceEmote.StopAllStates();

            currentState = PlaybackState.Stopping;
        }

        public override void VfxSystemInitController(VisualEffectsSystem.State.IFxRequest fxRequest = null, VisualEffectsSystem.Components comps = null)
        {
            base.VfxSystemInitController(fxRequest, comps);
        }

        public override void VfxSystemDeinitController()
        {
            base.VfxSystemDeinitController();
        }
        #endregion

        #region ViewsSystem.IViewerController
        public override void ViewsSystemUpdateController(ViewsSystem.Components comps, float deltaTime)
        {
            // The internal update runs first and regardless of binding. The state machine runs
            // only when a unit is bound.
            ViewsSystemUpdateControllerInternal(comps, deltaTime);
            
            if(BoundUnitController != null)
            {
                switch (currentState)
                {
                    case PlaybackState.Idle:
                        break;

                    case PlaybackState.Playing:
                        {
                            // The fixed-point positions are compared exactly, so any movement at
                            // all cancels the emote.
                            if (playedAtWorldPosition != BoundUnitController.GetEntityWorldPosition())
                            {
                                Kill(ParticleSystemStopBehavior.StopEmitting);
                            }

                            if (IsDone)
                            {
                                Kill(ParticleSystemStopBehavior.StopEmitting);
                            }
                        }
                        break;

                    case PlaybackState.Stopping:
                        {
                            // Waits until IsPlaying is false. With IsPlayingIgnoresParticles set,
                            // this can happen while particles are still alive.
                            if (IsPlaying == false)
                            {
                                // Notify our UI this cosmetic has stopped
                                if (BoundViewerEntityHandle.IsValid)
                                {
                                    // The cancel event is raised only for a valid viewer entity
                                    // handle. The assets are hidden either way.
                                    comps.events.GetEventDB().AddEvent(LansaLix.EcsEventSystem.EventOnCosmeticCancel.Create(BoundViewerEntityHandle, CosmeticDataGuid));
                                }

                                if(assetsRoot != null)
                                {
                                    assetsRoot.gameObject.SetActive(false);
                                }
                                currentState = PlaybackState.Idle;
                            }
                        }
                        break;
                }
            }
        }
        #endregion
    }
}
