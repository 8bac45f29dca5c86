/*
 * Registers a character class's ability animation clips with an AnimationClipStateService and
 * turns that service's clip start and finish events into ability start and end callbacks.
 * RegisterPlayerAbilityAnimations has to run before playback or event handling. It subscribes to
 * the service's clip events, builds one AbilityAnimationSet per entry with generated state names,
 * and adds each non-null clip under its name. TryPlayAbilityAnimation and the two event handlers
 * read that set list, and it stays parallel to abilityAnimationDatas. Start and end callbacks are
 * kept per service in two dictionaries, so one data asset can drive several services
 * independently.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using UnityEngine;
using LansaLix.Playables;

namespace LansaLix
{
    [Serializable]
    public sealed class ClassPlayerAbilityAnimData
    {
        [SerializeField] CharacterClassType classType;
        /// <summary>
        /// Order matters: an entry's index is part of its generated state names and is used to find
        /// its AbilityAnimationSet, so reordering after registration desynchronizes the two.
        /// </summary>
        [SerializeField] List<AbilityAnimData> abilityAnimationDatas = new List<AbilityAnimData>();
        /// <summary>
        /// Keyed by service; UnregisterCallbacks removes a key once its list empties, so a present
        /// key normally has at least one callback.
        /// </summary>
        Dictionary<AnimationClipStateService, List<Action<AnimationClipStateService, AbilityAnimationType, string>>>
            OnAbilityMainAnimationStartCallbacks =
                new Dictionary<AnimationClipStateService, List<Action<AnimationClipStateService,
                    AbilityAnimationType, string>>>();
        Dictionary<AnimationClipStateService, List<Action<AnimationClipStateService, AbilityAnimationType, string>>>
            OnAbilityMainAnimationEndCallbacks =
                new Dictionary<AnimationClipStateService, List<Action<AnimationClipStateService, AbilityAnimationType,
                    string>>>();

        /// <summary>
        /// Parallel to abilityAnimationDatas (entry i maps to set i) and stays null until
        /// RegisterPlayerAbilityAnimations assigns it.
        /// </summary>
        IReadOnlyList<AbilityAnimationSet> allAbilityAnimationSets;

        public CharacterClassType ClassType
        {
            get { return classType; }
        }

        public IReadOnlyList<AbilityAnimData> AbilityAnimationDatas
        {
            get { return abilityAnimationDatas; }
        }

        /// <summary>
        /// The listener lambdas capture the service so the handlers know whose callbacks to fire.
        /// Calling this for a second service rebuilds the set list, but the names depend only on
        /// class, index and clip, so the result is the same for unchanged data.
        /// </summary>
        public void RegisterPlayerAbilityAnimations(AnimationClipStateService animationStateService)
        {
            animationStateService.NotifyClipStarted.AddListener(delegate(string stateName, AnimationClip clip)
                { OnAnimationServiceClipStarted(animationStateService, stateName, clip); });
            animationStateService.NotifyClipFinished.AddListener(delegate(string stateName, AnimationClip clip)
                { OnAnimationServiceClipFinished(animationStateService, stateName, clip); });

            // The index keeps names distinct when entries share a clip. Two entries both using a
            // clip named Slash get intro names ending in _0 and _1.
            int count = 0;
            List<AbilityAnimationSet> allAbilityAnimationSetsList = new List<AbilityAnimationSet>();
            foreach (AbilityAnimData anim in abilityAnimationDatas)
            {
                allAbilityAnimationSetsList.Add(new AbilityAnimationSet()
                {
                    abilityType = anim.AbilityType,
                    customAnimationTypeTag = anim.CustomAnimationTypeTag,
                    moveAnimationType = anim.MoveAnimationType,
                    transitionInAnimName =  anim.TransitionInAnimation != null ? GetUniqueAbilityAnimatorStateName(classType, count, "intro", anim.TransitionInAnimation) : string.Empty,
                    abilityAnimName =  anim.AbilityAnimation != null ? GetUniqueAbilityAnimatorStateName(classType, count, "ability", anim.AbilityAnimation) : string.Empty,
                    transitionOutAnimName = anim.TransitionOutAnimation != null ? GetUniqueAbilityAnimatorStateName(classType, count, "outro", anim.TransitionOutAnimation) : string.Empty,
                });
                count++;
            }
            allAbilityAnimationSets = allAbilityAnimationSetsList;
            
            
            // The second pass reuses the names just computed, so the names registered with the
            // service match the names the sets look for.
            count = 0;
            foreach (AbilityAnimData anim in abilityAnimationDatas)
            {
                AnimationClip transitionInAnim = anim.TransitionInAnimation;
                if (transitionInAnim != null)
                {
                    animationStateService.AddClip(transitionInAnim, allAbilityAnimationSets[count].transitionInAnimName);
                }
                AnimationClip abilityAnim = anim.AbilityAnimation;
                if (abilityAnim != null)
                {
                    animationStateService.AddClip(abilityAnim,allAbilityAnimationSets[count].abilityAnimName);;
                }
                AnimationClip transitionOutAnim = anim.TransitionOutAnimation;
                if (transitionOutAnim != null)
                {
                    animationStateService.AddClip(transitionOutAnim, allAbilityAnimationSets[count].transitionOutAnimName);
                }
                count++;
            }
        }

        /// <summary>
        /// Lists are created lazily per service. Adding the same delegate twice stores it twice,
        /// and it is then invoked twice per event.
        /// </summary>
        public void RegisterCallbacks(AnimationClipStateService setAnimationClipService,
            Action<AnimationClipStateService, AbilityAnimationType, string> setOnAbilityMainAnimationStart,
            Action<AnimationClipStateService, AbilityAnimationType, string> setOnAbilityMainAnimationEnd)
        {
            if (!OnAbilityMainAnimationStartCallbacks.TryGetValue(setAnimationClipService, out var startCallbacks))
            {
                // The chained assignment stores the new list in the dictionary and in the local
                // variable at once, so the Add below targets the stored list.
                OnAbilityMainAnimationStartCallbacks
                        [setAnimationClipService] =
                    startCallbacks =
                        new List<Action<AnimationClipStateService, AbilityAnimationType, string>>();
            }

            startCallbacks.Add(setOnAbilityMainAnimationStart);

            if (!OnAbilityMainAnimationEndCallbacks.TryGetValue(setAnimationClipService, out var endCallbacks))
            {
                OnAbilityMainAnimationEndCallbacks
                        [setAnimationClipService] =
                    endCallbacks =
                        new List<Action<AnimationClipStateService, AbilityAnimationType, string>>();
            }

            endCallbacks.Add(setOnAbilityMainAnimationEnd);
        }

        /// <summary>
        /// Removes only the first occurrence, found through delegate equality in IndexOf. An
        /// unknown service or delegate is silently ignored, and the start and end lists are handled
        /// independently.
        /// </summary>
        public void UnregisterCallbacks(
            AnimationClipStateService animationClipService,
            Action<AnimationClipStateService, AbilityAnimationType, string> setOnAbilityMainAnimationStart,
            Action<AnimationClipStateService, AbilityAnimationType, string> setOnAbilityMainAnimationEnd)
        {
            if (OnAbilityMainAnimationStartCallbacks.TryGetValue(animationClipService, out var startCallbacks))
            {
                int index = startCallbacks.IndexOf(setOnAbilityMainAnimationStart);
                if (index != -1)
                {
                    startCallbacks.RemoveAt(index);
                    if (startCallbacks.Count == 0)
                    {
                        OnAbilityMainAnimationStartCallbacks.Remove(animationClipService);
                    }
                }
            }

            if (OnAbilityMainAnimationEndCallbacks.TryGetValue(animationClipService, out var endCallbacks))
            {
                int index = endCallbacks.IndexOf(setOnAbilityMainAnimationEnd);
                if (index != -1)
                {
                    endCallbacks.RemoveAt(index);
                    if (endCallbacks.Count == 0)
                    {
                        OnAbilityMainAnimationEndCallbacks.Remove(animationClipService);
                    }
                }
            }
        }

        /// <summary>
        /// Only the first entry whose tag matches is played. Its intro, main and outro clips go
        /// through TryPlayClip in that order: the first non-null clip starts immediately and later
        /// ones are queued. The result is true if any of the three calls succeeded.
        /// </summary>
        public bool TryPlayAbilityAnimation(AnimationClipStateService animationClipService, AbilityAnimationTypeTag animationTypeTag)
        {
            bool isAnimationSuccessful = false;
            int count = 0;
            foreach (AbilityAnimData anim in abilityAnimationDatas)
            {
                if (animationTypeTag.Matches(anim.AbilityType, anim.CustomAnimationTypeTag))
                {
                    bool isFirstAnimation = true;
                    // count equals the entry's index here, so this is the set built for the same
                    // entry during registration.
                    var animSet = allAbilityAnimationSets[count];
                    isAnimationSuccessful |= TryPlayClip(anim.TransitionInAnimation, animSet.transitionInAnimName, anim.OverrideCrossFadeInTime, anim.FadeTime, anim.CrossFadeInTime, ref isFirstAnimation, animationClipService);
                    isAnimationSuccessful |= TryPlayClip(anim.AbilityAnimation, animSet.abilityAnimName, anim.OverrideCrossFadeInTime, anim.FadeTime, anim.CrossFadeInTime, ref isFirstAnimation, animationClipService);
                    isAnimationSuccessful |= TryPlayClip(anim.TransitionOutAnimation, animSet.transitionOutAnimName, anim.OverrideCrossFadeInTime, anim.FadeTime, anim.CrossFadeInTime, ref isFirstAnimation, animationClipService);
                    
                    // When the entry has neither an intro nor a main clip, no clip event will
                    // announce the main start, so start callbacks fire right away. In all other
                    // cases the event handlers raise start.
                    if (isAnimationSuccessful && string.IsNullOrEmpty(animSet.abilityAnimName) && string.IsNullOrEmpty(animSet.transitionInAnimName) && OnAbilityMainAnimationStartCallbacks.TryGetValue(animationClipService, out var callbacks))
                    {
                        foreach (var func in callbacks)
                        {
                            func(animationClipService, animSet.abilityType, animSet.customAnimationTypeTag);
                        }
                    }
                    // Stops after the first match, so later entries with the same tag are never
                    // played.
                    break;
                }
                count++;
            }

            return isAnimationSuccessful;
        }

        /// <summary>
        /// Uses the same first-match rule as TryPlayAbilityAnimation and returns NONE with false
        /// when nothing matches. It reads only the serialized list, so it works before
        /// registration.
        /// </summary>
        public bool TryGetAbilityMoveAnimationType(AbilityAnimationTypeTag animationTypeTag,out AbilityMoveAnimationType value)
        {
            bool wasFound = false;
            value = AbilityMoveAnimationType.NONE;
            foreach (AbilityAnimData anim in abilityAnimationDatas)
            {
                if (animationTypeTag.Matches(anim.AbilityType, anim.CustomAnimationTypeTag))
                {
                    value = anim.MoveAnimationType;
                    wasFound = true;
                    break;
                }
            }
            return wasFound;
        }

        /// <summary>
        /// A null clip is skipped and leaves isFirstAnimation unchanged, so the next non-null clip
        /// is treated as first. The first clip rewinds every clip and cross-fades immediately,
        /// using crossFadeInTime when overridden and fadeTime otherwise. Later clips are queued
        /// with fadeTime to play after the current one completes. For example, with no intro the
        /// main clip starts at once and the outro is queued.
        /// </summary>
        static bool TryPlayClip(AnimationClip animationClip, string stateName, bool overrideCrossFadeInTime, float fadeTime, float crossFadeInTime, ref bool isFirstAnimation, AnimationClipStateService animationClipService)
        {
            bool retVal = false;
            if (animationClip != null)
            {
                if (isFirstAnimation)
                {
                    // Rewinding before the first clip makes clips played earlier restart from
                    // their beginning rather than resume.
                    animationClipService.RewindAllClips();
                    retVal = animationClipService.CrossFadeClip(stateName,
                        overrideCrossFadeInTime
                            ? crossFadeInTime
                            : fadeTime);
                }
                else
                {
                    retVal = animationClipService.CrossFadeClipQueued(stateName, fadeTime, QueueMode.CompleteOthers);
                }

                // Set only after a real clip, so every later stage of this ability is queued
                // behind it.
                isFirstAnimation = false;
            }

            return retVal;
        }

        /// <summary>
        /// Checks sets in order and stops at the first one the state name belongs to. For a
        /// teleport with no main clip, the outro starting marks the ability's end. Otherwise the
        /// main clip starting marks its start.
        /// </summary>
        void OnAnimationServiceClipStarted(AnimationClipStateService animationClipService, string stateName, AnimationClip clip)
        {
            foreach (AbilityAnimationSet set in allAbilityAnimationSets)
            {
                if (set.moveAnimationType == AbilityMoveAnimationType.Teleport && string.IsNullOrEmpty(set.abilityAnimName) && set.transitionOutAnimName == stateName)
                {
                    if (OnAbilityMainAnimationEndCallbacks.TryGetValue(animationClipService, out var callbacks))
                    {
                        foreach (var func in callbacks)
                        {
                            func(animationClipService, set.abilityType, set.customAnimationTypeTag);
                        }
                    }
                    break;
                }

                if (set.abilityAnimName == stateName)
                {
                    if (OnAbilityMainAnimationStartCallbacks.TryGetValue(animationClipService, out var newCallbacks))
                    {
                        foreach (var callback in newCallbacks)
                        {
                            callback(animationClipService, set.abilityType, set.customAnimationTypeTag);
                        }
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Mirrors the start handler. For a teleport with no main clip, the intro finishing marks
        /// the start. It also marks the end when there is no outro, because no outro start event
        /// would follow. Otherwise the main clip finishing marks the end.
        /// </summary>
        void OnAnimationServiceClipFinished(AnimationClipStateService animationClipService, string stateName, AnimationClip clip)
        {
            foreach (AbilityAnimationSet set in allAbilityAnimationSets)
            {
                if (set.moveAnimationType == AbilityMoveAnimationType.Teleport &&
                    string.IsNullOrEmpty(set.abilityAnimName) && set.transitionInAnimName == stateName)
                {
                    if (OnAbilityMainAnimationStartCallbacks.TryGetValue(animationClipService, out var startsCallbacks))
                    {
                        foreach (var func in startsCallbacks)
                        {
                            func(animationClipService, set.abilityType, set.customAnimationTypeTag);
                        }
                    }

                    // When an outro exists, end is signaled when that outro starts, in
                    // OnAnimationServiceClipStarted, so it is not signaled here as well.
                    if (string.IsNullOrEmpty(set.transitionOutAnimName) &&
                        OnAbilityMainAnimationEndCallbacks.TryGetValue(animationClipService, out var callbacks))
                    {
                        foreach (var func in callbacks)
                        {
                            func(animationClipService, set.abilityType, set.customAnimationTypeTag);
                        }
                    }

                    break;
                }

                if (set.abilityAnimName == stateName)
                {
                    if (OnAbilityMainAnimationEndCallbacks.TryGetValue(animationClipService, out var newCallbacks))
                    {
                        foreach (var callback in newCallbacks)
                        {
                            callback(animationClipService, set.abilityType, set.customAnimationTypeTag);
                        }
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Produces class name, stage prefix, clip name and entry index joined by underscores, for
        /// example "&lt;class&gt;_outro_&lt;clip&gt;_3". The handlers match on these names.
        /// </summary>
        static string GetUniqueAbilityAnimatorStateName(CharacterClassType classType, int abilityIndex, string namePrefix, AnimationClip animationClip) =>
            string.Format("{0}_{1}_{2}_{3}", Enum.GetName(typeof(Ares.CharacterClassType), classType), namePrefix, animationClip.name, abilityIndex);

        /// <summary>
        /// Holds a snapshot of an entry's type data together with its generated state names, with
        /// an empty name for each absent stage. The event handlers compare these names with
        /// incoming state names.
        /// </summary>
        struct AbilityAnimationSet
        {
            public AbilityAnimationType abilityType;
            public string customAnimationTypeTag;
            public AbilityMoveAnimationType moveAnimationType;
            public string transitionInAnimName;
            public string abilityAnimName;
            public string transitionOutAnimName;
        }
    }
}
