/*
 * Drives the effects an entity plays when it enters or leaves an FX state. Each FxStateChange
 * bundles one state's object toggles, FxControllers, animation, timeline and FMOD audio.
 * FxStateChangeList finds entries by FxState and gates their activation. It keeps a short history
 * of activations keyed by prediction id, so a rolled-back prediction can restore the earlier
 * state. Each update it deactivates finished entries that may auto-deactivate. The expected order
 * is Initialize, then RegisterAnimationService and camera binding, then activations and per-frame
 * UpdateFxState, and finally Deinitialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Playables;
using FMODUnity;
using Cinemachine;
using LansaLix.Logging;
using LansaLix.Playables;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
#region FxStateChange

	/// <summary>
	/// One state's effects. The public fields are authored data, and the protected fields hold
	/// runtime state between InitStateChange and DeinitStateChange.
	/// </summary>
	[Serializable]
	public class FxStateChange
	{
		public string fxStateName = string.Empty;

		public List<GameObject> showGameObjects = new List<GameObject>();
		public List<GameObject> hideGameObjects = new List<GameObject>();

		public FMODUnity.EventReference audioEventOnTrigger;
		protected bool audioEventAllowFadeout = true;

		public bool optionsFoldout;
		public bool audioFoldout;
		public bool gameobjectFoldout;

		public FxAnimData animData;
		public PlayableDirector timelineDirector;

		/// <summary>
		/// INVALID here means the name has not been parsed yet, or that it failed to parse.
		/// </summary>
		private FxState fxState = FxState.INVALID;
		public FxState FxState
		{
			get
			{
				// The name is parsed on first read and then cached. An empty name stays INVALID
				// without logging. A bad name is reset to INVALID, so every later read parses and
				// logs again. For example, "Outro" caches FxState.Outro after one parse.
				if(fxState == FxState.INVALID)
				{
					try
					{
						if(!string.IsNullOrEmpty(fxStateName))
						{
							fxState = (FxState)Enum.Parse(typeof(FxState), fxStateName);
						}
					}
					catch(Exception e)
					{
						Log.Error(LogGroups.Gameplay, e.Message);
						Log.Error(LogGroups.Gameplay, $"Entity FxController has an invalid FxStateName setting '{fxStateName}'. Needs to be refreshed/reserialized?");
						fxState = FxState.INVALID;
					}
				}

				return fxState;
			}
		}

		/// <summary>
		/// This is the key used with the animation service for clip states. Subclasses derive it
		/// from a clip or an interaction state instead of the name.
		/// </summary>
		public virtual string FxStateID => fxStateName;

		protected bool audioEventIsSnapshot = false;
		/// <summary>
		/// A one-shot plays through PlayOneShot and is never stored, so deactivation cannot stop
		/// it.
		/// </summary>
		protected bool audioEventIsOneshot = false; //for disqualifying eventinstance start/stop

		/// <summary>
		/// The description is cached by ValidateAudioEvent. The instance exists only while a
		/// non-one-shot event is playing, and deactivation releases it.
		/// </summary>
		protected FMOD.Studio.EventDescription audioEventDescription;
		protected FMOD.Studio.EventInstance audioEventInstance;

		protected bool isActive = false;
		public bool IsActive => isActive;

		/// <summary>
		/// Unlike isActive, this stays true after deactivation until InitStateChange resets it. It
		/// backs the OnlyIfNeverActivated option.
		/// </summary>
		protected bool hasActivated = false;
		public bool HasActivated => hasActivated;

		/// <summary>
		/// The list overwrites this on every activation attempt, from the PersistentActivation
		/// flag.
		/// </summary>
		protected bool autoDeactivate = true; //fx state will auto deactivate when not playing any fx assets

		/// <summary>
		/// The timer starts off. Only the list starts it, for outro-like states that lack another
		/// completion signal, and DeactivateStateChanges stops it.
		/// </summary>
		protected ExpirationTimer deactivationTimer = new ExpirationTimer(false, -1);
		public bool CanAutoDeactivate { get => autoDeactivate; set => autoDeactivate = value; }
		public ExpirationTimer DeactivationTimer => deactivationTimer;

		public bool IsDirectorValid => timelineDirector != null && timelineDirector.playableAsset != null;
		/// <summary>
		/// The animation clip state and the deactivation timer are checked separately, by the
		/// list's IsFxStateEntryPlayingInternal.
		/// </summary>
		public bool IsPlaying => IsDirectorPlaying || IsShowObjectPlaying;

		public bool IsDirectorPlaying => timelineDirector != null && timelineDirector.state == PlayState.Playing;

		public bool IsShowObjectPlaying
		{
			get
			{
				// This reads only controllers cached by InitStateChange, so it is false before
				// initialization.
				foreach(var o in showFxControllerGameObjects)
				{
					if(o.IsPlaying) return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Holds the FxController found on the root of each show object (not its children). It is
		/// filled by InitStateChange and emptied by DeinitStateChange.
		/// </summary>
		protected List<FxController> showFxControllerGameObjects = new List<FxController>();
		public bool HasFxControllers => showFxControllerGameObjects.Count > 0;

		/// <summary>
		/// Unlike the FxState property, this neither caches nor catches. Enum.Parse throws on an
		/// unknown name, and the integrity check relies on that.
		/// </summary>
		public FxState GetFxStateFromName()
		{
			return string.IsNullOrEmpty(fxStateName) ? FxState.INVALID : (FxState)Enum.Parse(typeof(FxState), fxStateName);
		}

		/// <summary>
		/// Returns the largest main.duration among the first ParticleSystem found (inactive
		/// included) under each show object, or 0 if none exists. For example, systems of 0.8s and
		/// 1.5s give 1.5.
		/// </summary>
		public float GetParticleSystemDuration()
		{
			float particleSystemDuration = 0f;

			foreach(var o in showGameObjects)
			{
				if(o == null) continue;

				var particleSystem = o.GetComponentInChildren<ParticleSystem>(true);
				if(particleSystem == null) continue;

				if(particleSystem.main.duration > particleSystemDuration)
				{
					particleSystemDuration = particleSystem.main.duration;
				}
			}

			return particleSystemDuration;
		}

		/// <summary>
		/// Call this once per lifetime, paired with DeinitStateChange. It readies each controller
		/// and caches the audio description so TriggerAudio can usually skip validation.
		/// </summary>
		public void InitStateChange(string debugName)
		{
			hasActivated = false;

			foreach(var o in showGameObjects)
			{
				if(o != null)
				{
					var fxController = o.GetComponent<FxController>();

					if(fxController != null)
					{
						fxController.VfxSystemInitController();
						showFxControllerGameObjects.Add(fxController);
					}
				}
				else Log.Warning(LogGroups.Gameplay, $"[FxStateChange] Null reference in showGameObjects list: (Asset: {debugName}) (FxState ID: {FxStateID})");
			}

			ValidateAudioEvent(debugName);
		}

		public void DeinitStateChange()
		{
			foreach(var o in showFxControllerGameObjects)
			{
				o.VfxSystemDeinitController();
			}

			showFxControllerGameObjects.Clear();
		}

		/// <summary>
		/// Registers the clip under FxStateID. Without this, TriggerAnimation's HasState branch
		/// never matches.
		/// </summary>
		public virtual void RegisterStateChangeAnimations(AnimationClipStateService animationStateService)
		{
			if(animData.clip != null && !string.IsNullOrEmpty(FxStateID))
			{
				animationStateService.AddClip(animData.clip, FxStateID, animData.clipWrapModeOverride);
			}
		}

		protected bool IsAudioEventValidated()
		{
			return audioEventDescription.isValid();
		}

		protected bool ValidateAudioEvent(string debugName = "")
		{
			// With no event set, or FMOD not ready, this returns false and leaves the description
			// unset. TriggerAudio then retries at activation.
			if(audioEventOnTrigger.IsNull || !RuntimeManager.IsValid)
			{
				return false;
			}
			else
			{
				try
				{
					// A missing event path surfaces as EventNotFoundException. It is logged, and
					// the state still works without audio.
					audioEventDescription = RuntimeManager.GetEventDescription(audioEventOnTrigger);
				}
				catch(EventNotFoundException)
				{
					Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Missing FMOD audio reference: (Prefab: {debugName}) (FxState: {FxStateID}) (Event: {audioEventOnTrigger})");
					return false;
				}

				audioEventDescription.isSnapshot(out audioEventIsSnapshot);

				// Snapshots count as non-one-shot, so they get an instance that deactivation
				// stops.
				audioEventIsOneshot = false;
				if(!audioEventIsSnapshot)
				{
					audioEventDescription.isOneshot(out audioEventIsOneshot);
				}

				return true;
			}
		}

		/// <summary>
		/// Jumps the timeline to its end without stopping the director.
		/// </summary>
		public void FastForward()
		{
			if(IsDirectorValid && timelineDirector != null)
			{
				timelineDirector.time = timelineDirector.duration;
			}
		}

		public void ActivateStateChanges(AnimationClipStateService animationService, Transform xform)
		{
			// A repeated activation is ignored, so effects and audio instances are not started
			// twice.
			if(isActive)
			{
				return;
			}

			isActive = true;
			hasActivated = true;

			// Effects fire in this order: animation, timeline, object visuals, then audio
			// positioned at xform.
			TriggerAnimation(true, animationService);
			TriggerTimeline(true, animationService);
			TriggerGameObjectVisuals(true);
			TriggerAudio(true, xform);
		}

		public void DeactivateStateChanges(AnimationClipStateService animationService, bool rollBack = false)
		{
			// A rollback bypasses the inactive guard, so visuals can be reverted even for a state
			// that has already deactivated.
			if(!isActive && !rollBack)
			{
				return;
			}

			isActive = false;
			// Stopping the timer keeps leftover time from making the entry look like it is still
			// playing.
			deactivationTimer.StopTimer();

			TriggerAnimation(false, animationService);
			TriggerTimeline(false, animationService);
			TriggerGameObjectVisuals(false, rollBack);
			TriggerAudio(false);
		}

		/// <summary>
		/// Entering rewinds to 0 and plays. Leaving parks the director at its end instead of
		/// stopping it. The animator updater is told to bind to or unbind from the timeline in each
		/// case.
		/// </summary>
		protected virtual void TriggerTimeline(bool enteringState, AnimationClipStateService animationService)
		{
			if(timelineDirector != null && IsDirectorValid)
			{
				if(enteringState)
				{
					animationService.AnimatorUpdater?.OnBindToTimeline();

					timelineDirector.time = 0;
					timelineDirector.Play();
				}
				else
				{
					animationService.AnimatorUpdater?.OnUnbindFromTimeline();

					timelineDirector.time = timelineDirector.duration;
				}
			}
		}

		/// <summary>
		/// Controllers that own an Intro or Outro state get that state exclusively, and the others
		/// get Play or Kill. Show and hide objects are toggled on entry. A plain exit leaves them
		/// as they are, and only a rollback reverses the toggles.
		/// </summary>
		protected virtual void TriggerGameObjectVisuals(bool enteringState, bool rollback = false)
		{
			foreach(var o in showFxControllerGameObjects)
			{
				if(enteringState)
				{
					o.Spawn();

					if(o is IFxStateController stateController && stateController.HasFxState(FxState.Intro))
					{
						stateController.ActivateFxState(FxState.Intro, PredictionId.Invalid, FxStateOption.ExclusiveActivation);
					}
					else
					{
						o.Play();
					}
				}
				else
				{
					if(o is IFxStateController stateController && stateController.HasFxState(FxState.Outro))
					{
						stateController.ActivateFxState(FxState.Outro, PredictionId.Invalid, FxStateOption.ExclusiveActivation);
					}
					else
					{
						o.Kill();
					}
				}
			}

			if(enteringState)
			{
				// enable game objects
				foreach(GameObject obj in showGameObjects)
				{
					if(obj != null) obj.SetActive(true);
				}

				foreach(GameObject obj in hideGameObjects)
				{
					if(obj != null) obj.SetActive(false);
				}
			}
			else
			{
				if(rollback)
				{
					// disable shown game objects
					foreach(GameObject obj in showGameObjects)
					{
						if(obj != null) obj.SetActive(false);
					}

					// activate previously hidden game objects
					foreach(GameObject obj in hideGameObjects)
					{
						if(obj != null) obj.SetActive(true);
					}
				}
			}
		}
		/// <summary>
		/// On entry, the first match wins: a registered clip state, then an animator state name,
		/// then one animator parameter. On exit only a registered clip state is ended, and animator
		/// states and parameters are left as they are.
		/// </summary>
		protected virtual void TriggerAnimation(bool enteringState, AnimationClipStateService animationService)
		{
			if(!animationService.IsInitialized) return;

			if(enteringState)
			{
				if(animationService.HasState(FxStateID))
				{
					animationService.PlayState(FxStateID);
					return;
				}

				if(!string.IsNullOrEmpty(animData.animatorStateName))
				{
					animationService.PlayAnimatorState(animData.animatorStateName);
					return;
				}

				if(!string.IsNullOrEmpty(animData.animatorParamName))
				{
					switch(animData.animatorParamType)
					{
						case AnimatorControllerParameterType.Bool: animationService.SetBool(animData.animatorParamName, animData.animatorParamBool); break;
						case AnimatorControllerParameterType.Float: animationService.SetFloat(animData.animatorParamName, animData.animatorParamFloat); break;
						case AnimatorControllerParameterType.Int: animationService.SetInteger(animData.animatorParamName, animData.animatorParamInt); break;
						case AnimatorControllerParameterType.Trigger: animationService.SetTrigger(animData.animatorParamName); break;
					}
					return;
				}
			}
			else
			{
				if(animationService.HasState(FxStateID))
				{
					if(animData.clipWrapModeOverride == WrapMode.Once) //HACK: really need to specific force once, else it will loop
					{
						animationService.FinishState(FxStateID);
					}
					else
					{
						animationService.StopState(FxStateID);
					}
				}
			}
		}

		protected virtual void TriggerAudio(bool enteringState, Transform xform = null)
		{
			if(audioEventOnTrigger.IsNull) return;

			// Validates lazily when initialization ran before FMOD was ready or the event was
			// missing.
			if(!IsAudioEventValidated() && !ValidateAudioEvent()) return;

			if(enteringState)
			{
				//HACK: need better check if audio event is one shot or loop
				//according to FMOD api: "sounds that have a max time of 0 (e.g. no sustain points, sound lengths etc) are treated as looping instances."
				if(audioEventIsOneshot)
				{
					if(RuntimeManager.IsValid)
					{
						// Without a transform, the one-shot plays at the world origin.
						Vector3 position = xform != null ? xform.position : Vector3.zero;
						RuntimeManager.PlayOneShot(audioEventOnTrigger, position);
					}
				}
				else
				{
					// Clears a stale handle before a new instance is created.
					if(!audioEventInstance.isValid())
					{
						audioEventInstance.clearHandle();
					}

					if(RuntimeManager.IsValid)
					{
						// A fresh instance is made per activation. When attached, it follows
						// xform.
						audioEventDescription.createInstance(out audioEventInstance);

						if(xform != null)
						{
							RuntimeManager.AttachInstanceToGameObject(audioEventInstance, xform);
						}

						audioEventInstance.start();
					}
				}
			}
			else
			{
				// Detaching, stopping, releasing and clearing the handle leaves isValid false, so
				// a repeated exit does nothing.
				if(audioEventInstance.isValid())
				{
					RuntimeManager.DetachInstanceFromGameObject(audioEventInstance);

					audioEventInstance.stop(audioEventAllowFadeout ? FMOD.Studio.STOP_MODE.ALLOWFADEOUT : FMOD.Studio.STOP_MODE.IMMEDIATE);
					audioEventInstance.release();
					audioEventInstance.clearHandle();
				}
			}
		}

		public override string ToString()
		{
			return string.IsNullOrEmpty(FxStateID) ? base.ToString() : FxStateID;
		}
	}

#endregion


#region FxStateChangeAnimIDs

	/// <summary>
	/// Keys its animation state by the assigned clip's name, and uses an empty ID when no clip is
	/// set.
	/// </summary>
	[Serializable]
	public class FxStateChangeAnimIDs : FxStateChange
	{
		public AnimationClip fxStateClip;

		public override string FxStateID => fxStateClip == null ? string.Empty : fxStateClip.name;

		public override void RegisterStateChangeAnimations(AnimationClipStateService animationStateService)
		{
			if(animData.IsValidClip() && !string.IsNullOrEmpty(FxStateID))
			{
				animationStateService.AddClip(animData.clip, FxStateID, animData.clipWrapModeOverride);
			}
		}

		/// <summary>
		/// With a valid registered clip, it plays on entry and always uses StopState on exit, even
		/// for WrapMode.Once. Otherwise the base priority order applies.
		/// </summary>
		protected override void TriggerAnimation(bool enteringState, AnimationClipStateService animationClipService)
		{
			if(!animationClipService.IsInitialized) return;

			if(animData.IsValidClip() && animationClipService.HasState(FxStateID))
			{
				if(enteringState)
				{
					animationClipService.PlayState(FxStateID);
				}
				else
				{
					animationClipService.StopState(FxStateID);
				}
			}
			else
			{
				base.TriggerAnimation(enteringState, animationClipService);
			}
		}
	}

#endregion


#region FxStateChangeInteraction

	/// <summary>
	/// Keys its animation state by the target interaction state's name.
	/// </summary>
	[Serializable]
	public class FxStateChangeInteraction : FxStateChange
	{
		public InteractionState fxInteractionStateTo;

		public bool playAnimInteraction; //use fxInteractionStateTo's animInteraction?

		public override string FxStateID => fxInteractionStateTo == null ? string.Empty : fxInteractionStateTo.GetStateName();
		public InteractionState InteractionState => fxInteractionStateTo;

		public override void RegisterStateChangeAnimations(AnimationClipStateService animationStateService)
		{
			if(animData.clip != null && !string.IsNullOrEmpty(FxStateID))
			{
				animationStateService.AddClip(animData.clip, FxStateID, animData.clipWrapModeOverride);
			}
		}

		/// <summary>
		/// Uses the same clip-first handling as FxStateChangeAnimIDs, and falls back to the base
		/// animator state and parameter handling.
		/// </summary>
		protected override void TriggerAnimation(bool enteringState, AnimationClipStateService animationClipService)
		{
			if(!animationClipService.IsInitialized) return;

			if(animData.IsValidClip() && animationClipService.HasState(FxStateID))
			{
				if(enteringState)
				{
					animationClipService.PlayState(FxStateID);
				}
				else
				{
					animationClipService.StopState(FxStateID);
				}
			}
			else
			{
				base.TriggerAnimation(enteringState, animationClipService);
			}
		}
	}

#endregion


#region FxStateChangeList
	/// <summary>
	/// Holds one entity's state changes, of type T, and coordinates them: lookup, activation rules,
	/// history for rollback, auto-deactivation and track bindings.
	/// </summary>
	[Serializable]
	public class FxStateChangeList<T> : IFxStateChangeList where T : FxStateChange
	{
		/// <summary>
		/// Fallback timer length for outro-like states whose particle systems report no duration.
		/// </summary>
		protected const float defaultOutroStateMaxSecs = 1.2f; //tween fx are a little softer so they need to stay visible longer

		[SerializeField]
		private List<T> fxStateChanges = new List<T>();
		public List<T> FxStateChanges => fxStateChanges;

		/// <summary>
		/// Used until RegisterAnimationService supplies one. Setting the service back to null
		/// returns to this default.
		/// </summary>
		private AnimationClipStateService defaultAnimationService = new AnimationClipStateService();
		private AnimationClipStateService currentAnimationService = null;

		public EntityHandle EntityHandle { get; set; } = EntityHandle.InvalidEntity;
		protected IFxStateController parentFxStateCtrl = null;


		protected string debugName = string.Empty;

		protected System.Text.StringBuilder sbStateInfo = new System.Text.StringBuilder(128); //reusable to reduce GC

		public struct HistoryEntry
		{
			public T StateChange;
			public PredictionId Id;

			public HistoryEntry(T stateChange, PredictionId id)
			{
				StateChange = stateChange;
				Id = id;
			}
		}

		//history container to record order of fx states applied
		//this allows us to safely roll back states to previous states as ids get discarded and applied in a lifo manner
		protected CircularBuffer.CircularBuffer<HistoryEntry> activeStateHistory = new CircularBuffer.CircularBuffer<HistoryEntry>(5);

		/// <summary>
		/// Lists the IDs of active entries, for example "FxStates Boss: (count: 3) (active:
		/// Intro)", or "(None)" when none is active.
		/// </summary>
		public override string ToString()
		{
			sbStateInfo.Clear();
			foreach(var o in fxStateChanges)
			{
				if(!o.IsActive) continue;
				sbStateInfo.Append(" ");
				sbStateInfo.Append(o.ToString());
			}

			if(sbStateInfo.Length == 0) sbStateInfo.Append(" (None)");

			return $"FxStates {DebugName}: (count: {fxStateChanges.Count}) (active:{sbStateInfo})";
		}

		public int Count => fxStateChanges.Count;
		public string DebugName => debugName;

		public AnimationClipStateService AnimationService
		{
			get => currentAnimationService == null ? defaultAnimationService : currentAnimationService;
			protected set => currentAnimationService = value;
		}

		public bool IsPlaying
		{
			get
			{
				foreach(var o in fxStateChanges)
				{
					if(IsFxStateEntryPlayingInternal(o)) return true;
				}

				return false;
			}
		}

		public virtual bool HasIntroState
		{
			get
			{
				foreach(var o in fxStateChanges)
				{
					if(o.FxState.IsIntroState()) return true;
				}
				return false;
			}
		}
		public virtual bool IsIntroStateActive
		{
			get
			{
				foreach(var o in fxStateChanges)
				{
					if(o.IsActive && o.FxState.IsIntroState()) return true;
				}
				return false;
			}
		}

		public virtual bool HasOutroState
		{
			get
			{
				foreach(var o in fxStateChanges)
				{
					if(o.FxState.IsOutroState()) return true;
				}
				return false;
			}
		}
		public virtual bool IsOutroStateActive
		{
			get
			{
				foreach(var o in fxStateChanges)
				{
					if(o.IsActive && o.FxState.IsOutroState()) return true;
				}
				return false;
			}
		}

		public bool HasFxState(FxState fxState)
		{
			return GetFxStateData(fxState) != null;
		}

		public bool IsFxStateActive(FxState fxState)
		{
			T stateData = GetFxStateData(fxState);
			return stateData != null && stateData.IsActive;
		}

		public bool IsFxStatePlaying(FxState fxState)
		{
			T stateData = GetFxStateData(fxState);
			return stateData != null && IsFxStateEntryPlayingInternal(stateData);
		}

		public bool HasFxStateTimeline(FxState fxState)
		{
			T stateData = GetFxStateData(fxState);
			return stateData != null && stateData.IsDirectorValid;
		}

		/// <summary>
		/// An inactive entry never counts as playing. An active one counts if its director or
		/// controllers play, its clip state plays, or its timer is running. For example, an Outro
		/// on a 1.2s timer reads as playing until the 1.2s pass.
		/// </summary>
		protected bool IsFxStateEntryPlayingInternal(T entry)
		{
			if(entry.IsActive)
			{
				if(entry.IsPlaying) return true;
				if(AnimationService.IsPlayingState(entry.FxStateID)) return true;
				if(entry.DeactivationTimer.IsTimerOn() && !entry.DeactivationTimer.IsTimerExpired()) return true;
			}

			return false;
		}

		/// <summary>
		/// A linear scan returns the first match, so a later entry with the same FxState is never
		/// reached. Entries with unparseable names match FxState.INVALID.
		/// </summary>
		protected T GetFxStateData(FxState fxState)
		{
			foreach(var o in fxStateChanges)
			{
				if(o.FxState == fxState)
				{
					return o;
				}
			}

			return null;
		}

		/// <summary>
		/// The history is cleared before entries initialize, so no earlier rollback record survives
		/// re-initialization. Bad names are only logged and do not abort initialization.
		/// </summary>
		public void Initialize(IFxStateController parentCtrl, string parentDebugName)
		{
			parentFxStateCtrl = parentCtrl;

			activeStateHistory.Clear();

			foreach(var o in fxStateChanges)
			{
				o.InitStateChange(parentDebugName);
			}

			CheckFxStateIntegrity();
		}

		/// <summary>
		/// Only active entries are deactivated here, without rollback, so show and hide objects
		/// keep their last toggles. Renderer track bindings are left for UnbindEntityController.
		/// </summary>
		public void Deinitialize()
		{
			UnbindCamera();
			foreach(var o in fxStateChanges)
			{
				o.DeactivateStateChanges(AnimationService);
				o.DeinitStateChange();
			}

			activeStateHistory.Clear();

			AnimationService = null;
			parentFxStateCtrl = null;
		}

		public void RegisterAnimationService(AnimationClipStateService animationService)
		{
			AnimationService = animationService;

			// Clips are registered only on an initialized service. Otherwise the entries fall back
			// to animator states and parameters.
			if(AnimationService.IsInitialized)
			{
				foreach(var o in fxStateChanges)
				{
					o.RegisterStateChangeAnimations(AnimationService);
				}
			}
		}

		public void Reset()
		{
		}

		public void FastForward(FxState fxState)
		{
			T stateData = GetFxStateData(fxState);

			if(stateData != null)
			{
				stateData.FastForward();
			}
		}

		public virtual bool ActivateFxState(FxState fxState, PredictionId predictionId, FxStateOption options = FxStateOption.None)
		{
			T stateData = GetFxStateData(fxState);

			// Returns false when no entry matches.
			return stateData != null && ActivateFxStateInternal(stateData, predictionId, options);
		}

		/// <summary>
		/// Returns true only when this call activated the entry. An already active entry just gets
		/// its auto-deactivate flag refreshed.
		/// </summary>
		protected bool ActivateFxStateInternal(T entry, PredictionId predictionId, FxStateOption options)
		{
			if(entry.IsActive)
			{
				if(entry.CanAutoDeactivate != ((options & FxStateOption.PersistentActivation) == 0))
				{
					entry.CanAutoDeactivate = ((options & FxStateOption.PersistentActivation) == 0);
				}
				return false;
			}
			else if((options & FxStateOption.OnlyIfNeverActivated) != 0 && entry.HasActivated)
			{
				return false;
			}
			else if(!CanActivateFxStateInternal(entry))
			{
				return false;
			}

			// PersistentActivation keeps UpdateFxState from ending the state once its effects
			// stop.
			entry.CanAutoDeactivate = ((options & FxStateOption.PersistentActivation) == 0);

			if((options & FxStateOption.ExclusiveActivation) != 0)
			{
				// The target is still inactive here, so only the other entries are affected, and
				// the parent is not notified for them.
				DeactivateAllFxStates();
			}

			switch(entry.FxState)
			{
				// For outro-like states that may auto-deactivate, a timer is started only when
				// nothing else ends the state. Other completion signals are a Once clip, a
				// non-looping timeline, or FxControllers. For example, a Died entry with particle
				// durations of 0.5s and 2.0s and nothing else gets a 2.0s timer, and one with no
				// particles gets 1.2s.
				case FxState.Outro:
				case FxState.PickedUp:
				case FxState.Died:
				{
					if(entry.CanAutoDeactivate)
					{
						//NOTE: should only handle here if fx is playing an FX State with one-shot vfx
						//eg: play for a determined secs and then deactivate when complete...

						bool hasDefinedPlayDuration = false;

						//check animation clips
						if(entry.animData.clip != null)
						{
							// Either the clip asset's own wrap mode or the override counts.
							if(entry.animData.clip.wrapMode == WrapMode.Once || entry.animData.clipWrapModeOverride == WrapMode.Once)
							{
								hasDefinedPlayDuration = true;
							}
						}

						//check timelines
						if(entry.timelineDirector != null && entry.timelineDirector.playableAsset != null)
						{
							// DirectorWrapMode.None means the timeline stops at its end instead of
							// holding or looping.
							if(entry.timelineDirector.extrapolationMode == DirectorWrapMode.None)
							{
								hasDefinedPlayDuration = true;
							}
						}

						//special case: if is has fx controllers, assume something else will tell it when to deactivate
						if(entry.HasFxControllers)
						{
							hasDefinedPlayDuration = true;
						}

						//otherwise calculate play duration and auto-deactivate afterwards
						if(!hasDefinedPlayDuration)
						{
							//start a timer to automatically cancel the state
							float durationSecs = entry.GetParticleSystemDuration();
							if(durationSecs == 0)
							{
								durationSecs = defaultOutroStateMaxSecs;
							}

							entry.DeactivationTimer.StartTimer(durationSecs);
						}
					}
				}
				break;
			}

			// The entry is recorded before effects start, so a rollback can find it even if
			// activation misbehaves.
			RecordFxStateChange(entry, predictionId);

			entry.ActivateStateChanges(AnimationService, GetTransform());

			OnFxStateActivated(entry.FxState);

			return true;
		}

		protected bool CanActivateFxStateInternal(T entry)
		{
			//NOTE: this check makes it impossible to activate a non-outro state on an entity,
			//despite having outro state paused or delayed, with current stateful design.
			//consider adding additional states to control, like Pause, etc.
			if(IsOutroStateActive && !entry.FxState.IsIntroState())
			{
				return false;
			}

			return true;
		}

		protected void OnFxStateActivated(FxState fxState)
		{
			// The parent may be a destroyed Unity object, so it is checked before the callback.
			if(parentFxStateCtrl.IsNullOrDestroyed() == false)
			{
				parentFxStateCtrl.OnFxStateActivated(fxState);
			}
		}

		public void DeactivateFxState(FxState fxState)
		{
			T stateData = GetFxStateData(fxState);

			if(stateData != null)
			{
				if(stateData.IsActive)
				{
					DeactivateFxStateEntryInternal(stateData);
				}
			}
		}

		protected void DeactivateFxStateEntryInternal(T entry)
		{
			entry.DeactivateStateChanges(AnimationService);

			OnFxStateDeactivated(entry.FxState);
		}

		/// <summary>
		/// Unlike DeactivateFxState, this sends no OnFxStateDeactivated callbacks.
		/// </summary>
		public void DeactivateAllFxStates()
		{
			foreach(var o in fxStateChanges)
			{
				if(o.IsActive) o.DeactivateStateChanges(AnimationService);
			}
		}

		protected void OnFxStateDeactivated(FxState fxState)
		{
			if(parentFxStateCtrl.IsNullOrDestroyed() == false)
			{
				parentFxStateCtrl.OnFxStateDeactivated(fxState);
			}
		}

		/// <summary>
		/// Every renderer is offered to each state's director, and each goes into an available
		/// material tween track.
		/// </summary>
		public void BindEntityController(IDataViewerFxStateController viewerFxStateController, List<Renderer> renderersList, FxHandle handle)
		{
			foreach(var fxState in fxStateChanges)
			{
				PlayableDirector director = fxState.timelineDirector;
				if(director != null)
				{
					//bind renderer tracks
					foreach(var renderer in renderersList)
					{
						VisualEffectsSystem.TryBindAvailableTrack<RendererMaterialPropTweenTrack>(director, renderer);
					}
				}
			}
		}

		/// <summary>
		/// Clears the renderer, scale and entity FX state track bindings from every director.
		/// </summary>
		public void UnbindEntityController()
		{
			foreach(var fxState in fxStateChanges)
			{
				PlayableDirector director = fxState.timelineDirector;
				if(director != null)
				{
					VisualEffectsSystem.TryClearTrackBindings<RendererMaterialPropTweenTrack>(director);
					VisualEffectsSystem.TryClearTrackBindings<TransformScaleTweenTrack>(director);
					VisualEffectsSystem.TryClearTrackBindings<WorldEntityFxStateTrack>(director);
				}
			}
		}

		/// <summary>
		/// The cinematic camera is preferred when set. Every Cinemachine track binds to the brain,
		/// and the chosen camera's Perlin noise component binds to one available shake track.
		/// </summary>
		public void BindCamera(CinemachineBrain worldCameraBrain, CinemachineVirtualCamera worldVirtualCamera, CinemachineVirtualCamera optionalCinematicCamera)
		{
			CinemachineBasicMultiChannelPerlin cinemachineBasicMultiChannelPerlin = null;

			//NOTE: for now: use cinematic camera if set, otherwise world virtual camera
			CinemachineVirtualCamera virtualCamera = optionalCinematicCamera != null ? optionalCinematicCamera : worldVirtualCamera;
			if(virtualCamera != null)
			{
				cinemachineBasicMultiChannelPerlin = virtualCamera.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
			}

			foreach(var state in fxStateChanges)
			{
				PlayableDirector director = state.timelineDirector;
				if(director != null)
				{
					if(worldCameraBrain != null)
					{
						//bind cinemachine track
						VisualEffectsSystem.TryBindAllTracks<CinemachineTrack>(director, worldCameraBrain);
					}

					if(cinemachineBasicMultiChannelPerlin != null)
					{
						VisualEffectsSystem.TryBindAvailableTrack<VirtualCameraPerlinShakeTrack>(director, cinemachineBasicMultiChannelPerlin);
					}
				}
			}
		}

		/// <summary>
		/// Also run by Deinitialize, so camera bindings do not outlive the list.
		/// </summary>
		public void UnbindCamera()
		{
			foreach(var state in fxStateChanges)
			{
				PlayableDirector director = state.timelineDirector;
				if(director != null)
				{
					VisualEffectsSystem.TryClearTrackBindings<CinemachineTrack>(director);
					VisualEffectsSystem.TryClearTrackBindings<VirtualCameraPerlinShakeTrack>(director);
				}
			}
		}

		/// <summary>
		/// Succeeds only when the entry exists and its director has a playable asset.
		/// </summary>
		public bool TryGetFxStateDirector(FxState fxState, out PlayableDirector director)
		{
			director = null;

			T stateData = GetFxStateData(fxState);
			if(stateData != null && stateData.IsDirectorValid)
			{
				director = stateData.timelineDirector;
				return true;
			}

			return false;
		}

		protected void RecordFxStateChange(T stateChange, PredictionId predictionId)
		{
			//NOTE: this is helpful because state changes are applied server-authoritatively, and can sometimes arrive
			//in a different order than client predictions applied them in. This allows us to rollback the oldest state first.
			for(int i = 0; i < activeStateHistory.Size; i++)
			{
				if(activeStateHistory[i].Id == predictionId)
				{
					//avoid adding duplicate states in the event of history clear
					return;
				}
			}

			// Pushing to the front keeps the newest activation first.
			activeStateHistory.PushFront(new HistoryEntry(stateChange, predictionId));
		}

		public virtual bool RollBackFxStateWithPredictionId(PredictionId rollBackId)
		{
			return RollBackFxStateWithPredictionIdInternal(rollBackId);
		}

		/// <summary>
		/// Entries are popped newest first until the id matches. Newer entries popped on the way
		/// are dropped without being deactivated. The match is reverted with rollback visuals,
		/// every state is deactivated, and the next older entry is re-applied through
		/// ActivateStateChanges. That path skips timers, history and parent callbacks. For example,
		/// [C:3, B:2, A:1] rolled back to 2 leaves [A:1] with A re-activated. An unknown id empties
		/// the history and returns false.
		/// </summary>
		protected bool RollBackFxStateWithPredictionIdInternal(PredictionId rollBackId)
		{
			bool found = false;

			while(!activeStateHistory.IsEmpty)
			{
				HistoryEntry entry = activeStateHistory.Front();
				activeStateHistory.PopFront();

				if(entry.Id == rollBackId)
				{
					found = true;
					//NOTE: make sure to clear non predicted fx state when rolling back
					entry.StateChange.DeactivateStateChanges(AnimationService, true);
					DeactivateAllFxStates();

					//re apply the oldest applied state when setting
					if(!activeStateHistory.IsEmpty)
					{
						entry = activeStateHistory.Front();

						if(entry.StateChange != null)
						{
							entry.StateChange.ActivateStateChanges(AnimationService, GetTransform());
							break;
						}
					}
				}
			}

			return found;
		}

		public virtual void UpdateFxState(VisualEffectsSystem.Components comps)
		{
			//check if current state changes can be removed after finished
			UpdateFxStateInternal(comps);
		}

		/// <summary>
		/// Each frame, ends active auto-deactivating entries whose effects, clip state and timer
		/// have all finished, and notifies the parent.
		/// </summary>
		protected void UpdateFxStateInternal(VisualEffectsSystem.Components comps)
		{
			foreach(var entry in fxStateChanges)
			{
				if(entry.IsActive && entry.CanAutoDeactivate && !IsFxStateEntryPlayingInternal(entry))
				{
					DeactivateFxStateEntryInternal(entry);
				}
			}
		}

		protected Vector3 GetPosition()
		{
			return parentFxStateCtrl.IsNullOrDestroyed() == false ? parentFxStateCtrl.GetFxPosition() : Vector3.zero;
		}

		/// <summary>
		/// When the parent is gone this returns null, so audio plays at the origin and is not
		/// attached.
		/// </summary>
		protected Transform GetTransform()
		{
			return parentFxStateCtrl.IsNullOrDestroyed() == false ? parentFxStateCtrl.GetFxTransform() : null;
		}

		/// <summary>
		/// Logs each entry whose name is not a valid FxState, without removing it.
		/// </summary>
		private void CheckFxStateIntegrity()
		{
			foreach(var entry in fxStateChanges)
			{
				try
				{
					entry.GetFxStateFromName();
				}
				catch(Exception e)
				{
					Log.Error(LogGroups.Gameplay, e.Message);
					Log.Error(LogGroups.Gameplay, $"FxController on {DebugName} has an invalid FxStateName setting '{entry.fxStateName}'! Needs to be refreshed/reserialized?");
				}
			}
		}
	}

#endregion
} //namespace LansaLix.Ares
