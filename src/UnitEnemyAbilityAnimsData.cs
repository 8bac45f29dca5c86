/*
 * Holds the enemy's serialized list of ability animation entries and plays them on an
 * AnimationClipStateService. RegisterEnemyAbilityAnimations must run first. It builds a cache of
 * unique state names in the same order as the list, adds each clip to the service, and subscribes
 * to the service's clip start and finish events. TryPlayAbilityAnimation picks an entry by tag and
 * AI state, then plays its intro, main and outro clips in sequence. Clip events are matched back
 * to the cached names to fire the per-service start and end callbacks stored by RegisterCallbacks,
 * with special handling for teleport entries that have no main clip.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using UnityEngine;

namespace LansaLix
{
    [CreateAssetMenu(fileName = "New UnitEnemyAbilityAnimsData", menuName = "Artemis/Units/UnitEnemyAbilityAnimsData")]
    public sealed class UnitEnemyAbilityAnimsData : ScriptableObject
    {
        /// <summary>
        /// Per-entry data cached at registration. An empty name means that clip slot was null, and
        /// the event handlers compare incoming state names against these fields.
        /// </summary>
        struct AbilityAnimationSet
        {
            public AbilityAnimationType abilityType;
            public string customAnimationTypeTag;
            public string aiState;
            public AbilityMoveAnimationType moveAnimationType;

            public string transitionInAnimName;
            public string abilityAnimName;
            public string transitionOutAnimName;
        }
        
        [SerializeField]
        List<AbilityAnimData> abilityAnimations = new List<AbilityAnimData>();
        /// <summary>
        /// Read-only view of the same list, whose order must stay aligned with
        /// allAbilityAnimationSets once registration has run.
        /// </summary>
        public IReadOnlyList<AbilityAnimData> EnemyAbilityAnimations => abilityAnimations;

        /// <summary>
        /// Built by RegisterEnemyAbilityAnimations so that element i describes
        /// abilityAnimations[i], and TryPlayAbilityAnimation indexes it by that position. It is
        /// null until registration runs.
        /// </summary>
        IReadOnlyList<AbilityAnimationSet> allAbilityAnimationSets;

        /// <summary>
        /// Keyed by service so one asset can drive several services and notify only the listeners
        /// of the service that raised the event.
        /// </summary>
        Dictionary<LansaLix.Playables.AnimationClipStateService, List<Action<AbilityAnimationType, string>>> OnAbilityMainAnimationStartCallbacks = new Dictionary<LansaLix.Playables.AnimationClipStateService, List<Action<AbilityAnimationType, string>>>();
        /// <summary>
        /// Same keying as the start map, but these listeners are told when the main ability is
        /// treated as finished.
        /// </summary>
        Dictionary<LansaLix.Playables.AnimationClipStateService, List<Action<AbilityAnimationType, string>>> OnAbilityMainAnimationEndCallbacks = new Dictionary<LansaLix.Playables.AnimationClipStateService, List<Action<AbilityAnimationType, string>>>();


        /// <summary>
        /// Each listener lambda captures the given service so the handlers know which callback list
        /// to use. The cache is replaced wholesale, so the handlers read names from the most recent
        /// registration.
        /// </summary>
        public void RegisterEnemyAbilityAnimations(LansaLix.Playables.AnimationClipStateService animationStateService)
        {
            animationStateService.NotifyClipStarted.AddListener((stateName, clip) => OnAnimationServiceClipStarted(animationStateService, stateName, clip));
            animationStateService.NotifyClipFinished.AddListener((stateName, clip) => OnAnimationServiceClipFinished(animationStateService, stateName, clip));

            // The first pass builds names for every entry, including entries whose clips are all
            // null, so cache indices stay equal to list indices.
            var tempAllAnimationSets = new List<AbilityAnimationSet>();

            var abilityIndex = 0;
            foreach (var abilityAnim in abilityAnimations)
            {
                // A null clip gets an empty name instead of a generated one. For example, entry 2
                // with a main clip named Slash gets ability_Slash_2, and the index suffix keeps
                // names distinct when two entries reuse the same clip.
                tempAllAnimationSets.Add(new AbilityAnimationSet()
                {
                    abilityType = abilityAnim.AbilityType,
                    customAnimationTypeTag = abilityAnim.CustomAnimationTypeTag,
                    aiState = abilityAnim.AIState,
                    moveAnimationType = abilityAnim.MoveAnimationType,
                    transitionInAnimName = abilityAnim.TransitionInAnimation != null ? GetUniqueAbilityAnimatorStateName(abilityIndex, "intro", abilityAnim.TransitionInAnimation) : string.Empty,
                    abilityAnimName = abilityAnim.AbilityAnimation != null ? GetUniqueAbilityAnimatorStateName(abilityIndex, "ability", abilityAnim.AbilityAnimation) : string.Empty,
                    transitionOutAnimName = abilityAnim.TransitionOutAnimation != null ? GetUniqueAbilityAnimatorStateName(abilityIndex, "outro", abilityAnim.TransitionOutAnimation) : string.Empty,
                });
                ++abilityIndex;
            }

            allAbilityAnimationSets = tempAllAnimationSets;

            // The second pass adds only non-null clips, each as a one-shot (WrapMode.Once) state
            // under the name cached for the same index.
            abilityIndex = 0;
            foreach (var abilityAnim in abilityAnimations)
            {
                var transitionInAnim = abilityAnim.TransitionInAnimation;
                if (transitionInAnim != null)
                {
                    animationStateService.AddClip(transitionInAnim, allAbilityAnimationSets[abilityIndex].transitionInAnimName, UnityEngine.WrapMode.Once);
                }
                var attackAnim = abilityAnim.AbilityAnimation;
                if (attackAnim != null)
                {
                    animationStateService.AddClip(attackAnim, allAbilityAnimationSets[abilityIndex].abilityAnimName, UnityEngine.WrapMode.Once);
                }
                
                var transitionOutAnim = abilityAnim.TransitionOutAnimation;
                if (transitionOutAnim != null)
                {
                    animationStateService.AddClip(transitionOutAnim, allAbilityAnimationSets[abilityIndex].transitionOutAnimName, UnityEngine.WrapMode.Once);
                }

                ++abilityIndex;
            }
        }

        /// <summary>
        /// A list is created the first time a service is seen. The same delegate can be added more
        /// than once, and every copy is invoked. Start and end delegates go into separate maps.
        /// </summary>
        public void RegisterCallbacks(LansaLix.Playables.AnimationClipStateService setAnimationClipService, Action<AbilityAnimationType, string> setOnAbilityMainAnimationStart, Action<AbilityAnimationType, string> setOnAbilityMainAnimationEnd)
        {
            if (!OnAbilityMainAnimationStartCallbacks.TryGetValue(setAnimationClipService, out var callbackList))
            {
                OnAbilityMainAnimationStartCallbacks[setAnimationClipService] = callbackList = new List<Action<AbilityAnimationType, string>>();
            }
            callbackList.Add(setOnAbilityMainAnimationStart);

            if (!OnAbilityMainAnimationEndCallbacks.TryGetValue(setAnimationClipService, out var endCallbackList))
            {
                OnAbilityMainAnimationEndCallbacks[setAnimationClipService] = endCallbackList = new List<Action<AbilityAnimationType, string>>();
            }
            endCallbackList.Add(setOnAbilityMainAnimationEnd);
        }

        /// <summary>
        /// Removes only the first matching copy of each delegate, found by delegate equality, and
        /// drops the service's key once its list is empty. A delegate that isn't found is ignored,
        /// and start and end removal don't depend on each other.
        /// </summary>
        public void UnregisterCallbacks(LansaLix.Playables.AnimationClipStateService animationClipService, Action<AbilityAnimationType, string> setOnAbilityMainAnimationStart, Action<AbilityAnimationType, string> setOnAbilityMainAnimationEnd)
        {
            if (OnAbilityMainAnimationStartCallbacks.TryGetValue(animationClipService, out var callbackList))
            {
                var callbackIndex = callbackList.IndexOf(setOnAbilityMainAnimationStart);
                if (callbackIndex != -1)
                {
                    callbackList.RemoveAt(callbackIndex);
                    if (callbackList.Count == 0)
                    {
                        OnAbilityMainAnimationStartCallbacks.Remove(animationClipService);
                    }
                }
            }

            if (OnAbilityMainAnimationEndCallbacks.TryGetValue(animationClipService, out var endCallbackList))
            {
                var callbackIndex = endCallbackList.IndexOf(setOnAbilityMainAnimationEnd);
                if (callbackIndex != -1)
                {
                    endCallbackList.RemoveAt(callbackIndex);
                    if (endCallbackList.Count == 0)
                    {
                        OnAbilityMainAnimationEndCallbacks.Remove(animationClipService);
                    }
                }
            }
        }


        /// <summary>
        /// A match indexes into the cache, so RegisterEnemyAbilityAnimations must have run. Returns
        /// true if at least one clip of the chosen entry was started or queued, and false when no
        /// entry matches or the entry has no clips.
        /// </summary>
        public bool TryPlayAbilityAnimation(
            LansaLix.Playables.AnimationClipStateService animationClipService, 
            AbilityAnimationTypeTag animationTypeTag,
            string unitAiState)
        {
            var result = false;

            var wasMatchFound = false;

            // Starts at -1 and is incremented before each test, so after a break it equals the
            // index of the matching entry.
            var foundSetIndex = -1;
            foreach (var abilityAnim in abilityAnimations)
            {
                ++foundSetIndex;
                // An exact AI state match takes priority, and the first matching entry in list
                // order wins.
                if (animationTypeTag.Matches(abilityAnim.AbilityType, abilityAnim.CustomAnimationTypeTag) &&
                    unitAiState == abilityAnim.AIState)
                {
                    wasMatchFound = true;
                    break;
                }
            }
            // Fallback to default animation state if we did not find specific set for the AI state
            if (!wasMatchFound)
            {
                foundSetIndex = -1;
                foreach (var abilityAnim in abilityAnimations)
                {
                    ++foundSetIndex;
                    // Only entries with a null or empty AI state act as defaults. For example,
                    // with state Alert and entries [tag X, Idle] and [tag X, empty], the first
                    // pass fails and this pass picks index 1.
                    if (animationTypeTag.Matches(abilityAnim.AbilityType, abilityAnim.CustomAnimationTypeTag) &&
                        string.IsNullOrEmpty(abilityAnim.AIState))
                    {
                        wasMatchFound = true;
                        break;
                    }
                }
            }

            if (wasMatchFound)
            {
                var set = abilityAnimations[foundSetIndex];
                // The flag is shared across all three calls, so only the first non-null clip stops
                // current states and cross-fades in, and later clips queue behind it.
                var first = true;
                var transitionInAnim = set.TransitionInAnimation;
                var animSets = allAbilityAnimationSets[foundSetIndex];

                result |= TryPlayClip(transitionInAnim, animSets.transitionInAnimName, set.OverrideCrossFadeInTime, set.FadeTime, set.CrossFadeInTime, ref first, animationClipService);

                var attackAnim = set.AbilityAnimation;
                result |= TryPlayClip(attackAnim, animSets.abilityAnimName, set.OverrideCrossFadeInTime, set.FadeTime, set.CrossFadeInTime, ref first, animationClipService);

                var transitionOutAnim = set.TransitionOutAnimation;
                result |= TryPlayClip(transitionOutAnim, animSets.transitionOutAnimName, set.OverrideCrossFadeInTime, set.FadeTime, set.CrossFadeInTime, ref first, animationClipService);
                
                // With neither an intro nor a main clip, start callbacks fire here as soon as
                // playback is requested. For example, an entry with only an outro clip reports its
                // start immediately.
                if (result && string.IsNullOrEmpty(animSets.abilityAnimName)
                    && string.IsNullOrEmpty(animSets.transitionInAnimName)
                    && OnAbilityMainAnimationStartCallbacks.TryGetValue(animationClipService, out var callbackList))
                {
                    foreach (var callback in callbackList)
                    {
                        callback.Invoke(animSets.abilityType, animSets.customAnimationTypeTag);
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// A null clip returns false and leaves isFirstAnimation unchanged, so the next present
        /// clip becomes the first. The first clip clears all states and fades in over
        /// crossFadeInTime when the override is set, otherwise over fadeTime. Later clips queue
        /// with CompleteOthers and always use fadeTime. The flag clears once a clip is attempted,
        /// even if the service returns false.
        /// </summary>
        static bool TryPlayClip(AnimationClip animationClip, string stateName, bool overrideCrossFadeInTime, float fadeTime, float crossFadeInTime, ref bool isFirstAnimation, LansaLix.Playables.AnimationClipStateService animationClipService)
        {

            var result = false;

            if (animationClip != null)
            {
                if (isFirstAnimation)
                {
                    animationClipService.StopAllStates();
                    result = animationClipService.CrossFadeClip(stateName, overrideCrossFadeInTime ? crossFadeInTime : fadeTime);
                }
                else
                {
                    result = animationClipService.CrossFadeClipQueued(stateName, fadeTime, QueueMode.CompleteOthers);
                }
                isFirstAnimation = false;
            }
            
            return result;
        }

        static string GetUniqueAbilityAnimatorStateName(int abilityIndex, string namePrefix, AnimationClip animationClip)
        {
            return $"{namePrefix}_{animationClip.name}_{abilityIndex}";
        }

        /// <summary>
        /// Scans cached entries in list order and stops at the first whose names match the started
        /// state. For a teleport entry with no main clip, the outro starting counts as the end of
        /// the main ability, so end callbacks fire. For any entry, its main clip starting fires
        /// start callbacks.
        /// </summary>
        void OnAnimationServiceClipStarted(LansaLix.Playables.AnimationClipStateService animationStateService, string stateName, AnimationClip clip)
        {

            // Special case: teleport abilities without a main ability animation
            foreach (var animSets in allAbilityAnimationSets)
            {
                if (animSets.moveAnimationType == AbilityMoveAnimationType.Teleport &&
                    string.IsNullOrEmpty(animSets.abilityAnimName) &&
                    animSets.transitionOutAnimName == stateName)
                {
                    if (OnAbilityMainAnimationEndCallbacks.TryGetValue(animationStateService, out var callbackList))
                    {
                        foreach (var callback in callbackList)
                        {
                            callback.Invoke(animSets.abilityType, animSets.customAnimationTypeTag);
                        }
                    }
                    return;
                }
                if (animSets.abilityAnimName == stateName)
                {
                    if (OnAbilityMainAnimationStartCallbacks.TryGetValue(animationStateService, out var callbackList))
                    {
                        foreach (var callback in callbackList)
                        {
                            callback.Invoke(animSets.abilityType, animSets.customAnimationTypeTag);
                        }
                    }
                    return;
                }
            }
        }
        
        /// <summary>
        /// For a teleport entry with no main clip, the intro finishing is treated as the main
        /// start, and also as the main end when there is no outro either. Otherwise, the main clip
        /// finishing fires end callbacks. Finished intro or outro states of other entries trigger
        /// nothing.
        /// </summary>
        void OnAnimationServiceClipFinished(LansaLix.Playables.AnimationClipStateService animationStateService, string stateName, AnimationClip clip)
        {
            // Special case: teleport abilities without a main ability animation
            foreach (var animSets in allAbilityAnimationSets)
            {
                if (animSets.moveAnimationType == AbilityMoveAnimationType.Teleport &&
                    string.IsNullOrEmpty(animSets.abilityAnimName) &&
                    animSets.transitionInAnimName == stateName)
                {
                    if (OnAbilityMainAnimationStartCallbacks.TryGetValue(animationStateService, out var callbackList))
                    {
                        foreach (var callback in callbackList)
                        {
                            callback.Invoke(animSets.abilityType, animSets.customAnimationTypeTag);
                        }
                    }
                    if (string.IsNullOrEmpty(animSets.transitionOutAnimName)
                        && OnAbilityMainAnimationEndCallbacks.TryGetValue(animationStateService, out var transitionInCallbackList))
                    {
                        foreach (var callback in transitionInCallbackList)
                        {
                            callback.Invoke(animSets.abilityType, animSets.customAnimationTypeTag);
                        }
                    }
                    return;
                }

                if (animSets.abilityAnimName == stateName)
                {
                    if (OnAbilityMainAnimationEndCallbacks.TryGetValue(animationStateService, out var callbackList))
                    {
                        foreach (var callback in callbackList)
                        {
                            callback.Invoke(animSets.abilityType, animSets.customAnimationTypeTag);
                        }
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Matches on tag alone, ignoring AI state, and takes the first entry in list order. When
        /// nothing matches, value stays NONE and false is returned.
        /// </summary>
        public bool TryGetAbilityMoveAnimationType(AbilityAnimationTypeTag animationTypeTag, out AbilityMoveAnimationType value)
        {
            var wasMatchFound = false;
            value = AbilityMoveAnimationType.NONE;
            foreach (var abilityAnim in abilityAnimations)
            {
                if (animationTypeTag.Matches(abilityAnim.AbilityType, abilityAnim.CustomAnimationTypeTag))
                {
                    value = abilityAnim.MoveAnimationType;
                    wasMatchFound = true;
                    break;
                }
            }
            return wasMatchFound;
        }

        /// <summary>
        /// Tag matches without a main clip are skipped, so an entry with only transitions is never
        /// returned. Either transition output may still be null for the entry that is found.
        /// </summary>
        public bool TryGetAbilityAnimation(AbilityAnimationTypeTag animationTypeTag, out AnimationClip clip, out AnimationClip transitionInClip, out AnimationClip transitionOutClip)
        {
            var wasMatchFound = false;
            clip = null;
            transitionInClip = null;
            transitionOutClip = null;
            foreach (var abilityAnim in abilityAnimations)
            {
                if (animationTypeTag.Matches(abilityAnim.AbilityType, abilityAnim.CustomAnimationTypeTag) && abilityAnim.AbilityAnimation != null)
                {
                    clip = abilityAnim.AbilityAnimation;
                    transitionInClip = abilityAnim.TransitionInAnimation;
                    transitionOutClip = abilityAnim.TransitionOutAnimation;
                    wasMatchFound = true;
                    break;
                }
            }
            return wasMatchFound;
        }

    }
}
