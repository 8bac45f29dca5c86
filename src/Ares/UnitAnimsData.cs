/*
 * Stores a unit's optional spawn clip and plays it through an AnimationClipStateService. Other
 * code can also be told when that clip starts and finishes on a given service. RegisterAnimations
 * builds a state name for the clip, adds the clip under that name, and hooks the service's start
 * and finish events. RegisterSpawnCallbacks and UnregisterSpawnCallbacks keep per-service lists of
 * actions that those events run. TryPlaySpawnAnimation only works after RegisterAnimations has set
 * the state name. Because the state name and callback dictionaries are instance fields of the
 * asset, every service registered with the same asset shares that state name.
 */
using System;
namespace LansaLix.Ares
{
    using System.Collections.Generic;
    using LansaLix.Playables;
    using UnityEngine;
    [CreateAssetMenu(fileName = "New UnitAnimsData", menuName = "Artemis/Units/UnitAnimsData")]
    public sealed class UnitAnimsData : ScriptableObject
    {
        [SerializeField]
        private AnimationClip spawnAnimation;
        /// <summary>
        /// Not serialized. It stays null until RegisterAnimations runs, and each later
        /// RegisterAnimations call overwrites it.
        /// </summary>
        private string spawnAnimationStateName;
        /// <summary>
        /// The dictionary is keyed by service, so the one asset can keep separate callback lists
        /// for each service that plays the clip.
        /// </summary>
        private Dictionary<AnimationClipStateService, List<Action>> SpawnAnimationStartCallbacks
            = new Dictionary<AnimationClipStateService, List<Action>>();
        private Dictionary<AnimationClipStateService, List<Action>> SpawnAnimationEndCallbacks
            = new Dictionary<AnimationClipStateService, List<Action>>();
        public bool TryGetSpawnAnimation(out AnimationClip value)
        {
            value = this.spawnAnimation;
            return this.spawnAnimation != null;
        }

        /// <summary>
        /// The listeners are added before the state name is computed. The lambdas read
        /// spawnAnimationStateName when an event fires, not when they are added, so they see the
        /// value set further down. Each call adds another pair of listeners to the service.
        /// </summary>
        public void RegisterAnimations(AnimationClipStateService animationStateService)
        {
            // These listeners fire on every clip start and finish of the service, so only the
            // spawn clip's state runs the spawn callbacks.
            animationStateService.NotifyClipStarted.AddListener((stateName, clip) =>
            {
                if (stateName == spawnAnimationStateName)
                {
                    OnAnimationServiceClipStarted(animationStateService);
                }
            });
            animationStateService.NotifyClipFinished.AddListener((stateName, clip) =>
            {
                if (stateName == spawnAnimationStateName)
                {
                    OnAnimationServiceClipFinished(animationStateService);
                }
            });
            
            int i = 0;
            // The index is 0, so a clip named Rise gives the state name spawn_Rise_0. With no
            // spawn clip the helper returns an empty string and nothing is added.
            spawnAnimationStateName = GetUniqueAnimatorStateName(i++, "spawn", spawnAnimation);
            if (!string.IsNullOrEmpty(spawnAnimationStateName))
            {
                animationStateService.AddClip(spawnAnimation, spawnAnimationStateName);
            }
        }

        /// <summary>
        /// Creates the service's start and end lists on first use, then appends to them. No
        /// duplicate check is made, so registering the same action twice makes it run twice.
        /// </summary>
        public void RegisterSpawnCallbacks(AnimationClipStateService setAnimationClipService, Action setSpawnAnimationStart, Action setSpawnAnimationEnd)
        {
            if(!SpawnAnimationStartCallbacks.TryGetValue(setAnimationClipService, out List<Action> startCallbacks))
            {
                SpawnAnimationStartCallbacks[setAnimationClipService] = startCallbacks = new List<Action>();
            }
            startCallbacks.Add(setSpawnAnimationStart);
            
            if(!SpawnAnimationEndCallbacks.TryGetValue(setAnimationClipService, out List<Action> endCallbacks))
            {
                SpawnAnimationEndCallbacks[setAnimationClipService] = endCallbacks = new List<Action>();
            }
            endCallbacks.Add(setSpawnAnimationEnd);
        }

        /// <summary>
        /// IndexOf finds the first match, so only one occurrence of each action is removed per
        /// call. Emptied lists stay in the dictionaries, and unknown services or actions are
        /// ignored.
        /// </summary>
        public void UnregisterSpawnCallbacks(AnimationClipStateService animationClipService, Action setSpawnAnimationStart, Action setSpawnAnimationEnd)
        {
            if (SpawnAnimationStartCallbacks.TryGetValue(animationClipService, out List<Action> startCallbacks))
            {
                int index = startCallbacks.IndexOf(setSpawnAnimationStart);
                if (index != -1)
                {
                    startCallbacks.RemoveAt(index);
                }
            }
            
            if (SpawnAnimationEndCallbacks.TryGetValue(animationClipService, out List<Action> endCallbacks))
            {
                int index = endCallbacks.IndexOf(setSpawnAnimationEnd);
                if (index != -1)
                {
                    endCallbacks.RemoveAt(index);
                }
            }
        }

        public bool TryPlaySpawnAnimation(AnimationClipStateService animationClipService)
        {
            // Passes no cross-fade override and a fade time of 0, so the call stops every state
            // and cross-fades into the spawn state over zero time. It returns false if the clip is
            // null or RegisterAnimations has not yet set the state name.
            return TryPlayClip(spawnAnimation, spawnAnimationStateName, false, 0, 0, animationClipService);
        }

        /// <summary>
        /// A convenience overload for a single clip. It passes a fresh flag set to true, so the
        /// clip is always treated as the first of a sequence.
        /// </summary>
        private static bool TryPlayClip(AnimationClip animationClip, string stateName, bool overrideCrossFadeInTime, float fadeTime,
            float crossFadeInTime, AnimationClipStateService animationClipService)
        {
            bool isFirstAnimation = true;
            return TryPlayClip(animationClip, stateName, overrideCrossFadeInTime, fadeTime, crossFadeInTime, ref isFirstAnimation, animationClipService);
        }

        /// <summary>
        /// With the ref flag, a caller can chain clips. The first clip that is not skipped stops
        /// all states and cross-fades in, using crossFadeInTime when the override is set and
        /// fadeTime otherwise. Later clips are queued with CompleteOthers and fadeTime. The flag
        /// changes only when a clip was attempted, so a null clip or state name does not use up the
        /// first slot.
        /// </summary>
        private static bool TryPlayClip(AnimationClip animationClip, string stateName, bool overrideCrossFadeInTime, float fadeTime,
            float crossFadeInTime, ref bool isFirstAnimation, AnimationClipStateService animationClipService)
        {
            bool animationPlayed = false;
            if (animationClip != null && stateName != null)
            {
                if (isFirstAnimation)
                {
                    // when attacking, play the transitionInAnimation that crossfades into the imported armature
                    animationClipService.StopAllStates();
                    animationPlayed = animationClipService.CrossFadeClip(stateName, overrideCrossFadeInTime ? crossFadeInTime :
                        fadeTime);
                }
                else
                {
                    animationPlayed = animationClipService.CrossFadeClipQueued(stateName, fadeTime, UnityEngine.QueueMode.CompleteOthers);
                }

                isFirstAnimation = false;
            }

            return animationPlayed;
        }

        /// <summary>
        /// Builds prefix_clipname_index, and returns an empty string when there is no clip so the
        /// caller can skip registration.
        /// </summary>
        private static string GetUniqueAnimatorStateName(int abilityIndex, string namePrefix, AnimationClip animationClip)
        {
            if (animationClip == null)
            {
                return string.Empty;
            }

            return $"{namePrefix}_{ animationClip.name}_{abilityIndex}";
        }

        /// <summary>
        /// Runs only the callbacks registered for the service that raised the event. Other services
        /// sharing this asset are not notified.
        /// </summary>
        private void OnAnimationServiceClipStarted(AnimationClipStateService animationStateService)
        {
            if (SpawnAnimationStartCallbacks.TryGetValue(animationStateService, out List<Action> startCallbacks))
            {
                foreach (Action callback in startCallbacks)
                {
                    callback.Invoke();
                }
            }
        }

        /// <summary>
        /// The same as the start handler, but it reads the end-callback list for the finishing
        /// service.
        /// </summary>
        private void OnAnimationServiceClipFinished(AnimationClipStateService animationStateService)
        {
            if (SpawnAnimationEndCallbacks.TryGetValue(animationStateService, out List<Action> endCallbacks))
            {
                foreach (Action callback in endCallbacks)
                {
                    callback.Invoke();
                }
            }
        }
    }
}
