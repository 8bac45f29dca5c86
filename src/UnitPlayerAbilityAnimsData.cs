/*
 * Routes player ability animations by character class, with each ClassPlayerAbilityAnimData entry
 * holding one class's animations. On registration, every entry is asked to register its clips with
 * the service and is given this asset's two relay handlers. The handlers fan each main-start or
 * main-end notification out to the callbacks stored here for that service. Playback and lookups
 * use the entry whose class equals the requested one. Callers subscribe through RegisterCallbacks,
 * which keys listeners per service as the enemy asset does.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using UnityEngine;

namespace LansaLix
{
[CreateAssetMenu(fileName = "New UnitPlayerAbilityAnimsData", menuName = "Artemis/Units/UnitPlayerAbilityAnimsData")]
    public sealed class UnitPlayerAbilityAnimsData : ScriptableObject
    {
        [SerializeField]
        List<ClassPlayerAbilityAnimData> classAbilityAnimations = new List<ClassPlayerAbilityAnimData>();
        public IReadOnlyList<ClassPlayerAbilityAnimData> ClassPlayerAbilityAnimations => classAbilityAnimations;

        /// <summary>
        /// Fed by the relay handlers below. Keyed by service so events raised for one unit's
        /// service reach only that service's listeners.
        /// </summary>
        Dictionary<LansaLix.Playables.AnimationClipStateService, List<Action<AbilityAnimationType, string>>> OnAbilityMainAnimationStartCallbacks = new Dictionary<LansaLix.Playables.AnimationClipStateService, List<Action<AbilityAnimationType, string>>>();
        Dictionary<LansaLix.Playables.AnimationClipStateService, List<Action<AbilityAnimationType, string>>> OnAbilityMainAnimationEndCallbacks = new Dictionary<LansaLix.Playables.AnimationClipStateService, List<Action<AbilityAnimationType, string>>>();

        /// <summary>
        /// Clips and relay handlers are registered on every class entry, not only the entry for the
        /// unit's own class.
        /// </summary>
        public void RegisterPlayerUnitAbilityAnimations(LansaLix.Playables.AnimationClipStateService animationStateService)
        {
            foreach (var classAbilityAnim in classAbilityAnimations)
            {
                classAbilityAnim.RegisterPlayerAbilityAnimations(animationStateService);
                classAbilityAnim.RegisterCallbacks(animationStateService, OnAbilityMainAnimationStart, OnAbilityMainAnimationEnd);
            }
        }

        /// <summary>
        /// Only the callback hookups are undone here. Method-group delegates compare equal by
        /// target and method, so the handlers passed here match those added at registration.
        /// </summary>
        public void UnregisterPlayerUnitAbilityAnimations(LansaLix.Playables.AnimationClipStateService animationStateService)
        {
            foreach (var classAbilityAnim in classAbilityAnimations)
            {
                classAbilityAnim.UnregisterCallbacks(animationStateService, OnAbilityMainAnimationStart, OnAbilityMainAnimationEnd);
            }
        }

        /// <summary>
        /// Called by class entries with the service that raised the event. It does nothing if no
        /// listener has registered for that service.
        /// </summary>
        void OnAbilityMainAnimationStart(LansaLix.Playables.AnimationClipStateService animationStateService, AbilityAnimationType animType, string animCustomTypeTag)
        {
            if (OnAbilityMainAnimationStartCallbacks.TryGetValue(animationStateService, out var callbackList))
            {
                foreach (var callback in callbackList)
                {
                    callback.Invoke(animType, animCustomTypeTag);
                }
            }
        }
        
        /// <summary>
        /// End-side counterpart of the start relay, reading OnAbilityMainAnimationEndCallbacks for
        /// the service that raised the event.
        /// </summary>
        void OnAbilityMainAnimationEnd(LansaLix.Playables.AnimationClipStateService animationStateService, AbilityAnimationType animType, string animCustomTypeTag)
        {
            if (OnAbilityMainAnimationEndCallbacks.TryGetValue(animationStateService, out var callbackList))
            {
                foreach (var callback in callbackList)
                {
                    callback.Invoke(animType, animCustomTypeTag);
                }
            }
        }

        /// <summary>
        /// A list is created the first time a service is seen. Duplicate delegates are kept, and
        /// each copy is invoked.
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
        /// Removes the first matching copy of each delegate and drops the service's key when its
        /// list is empty. A delegate that isn't found is ignored.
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
        /// Only the first entry with the requested class is tried, and no AI state is involved.
        /// Returns false when no entry has that class or when that entry's call returns false.
        /// </summary>
        public bool TryPlayClassAbilityAnimation(
            LansaLix.Playables.AnimationClipStateService animationClipService, 
            CharacterClassType classType,
            AbilityAnimationTypeTag animationTypeTag)
        {
            var result = false;
            
            foreach (var classAbilityAnim in classAbilityAnimations)
            {
                if (classAbilityAnim.ClassType == classType)
                {
                    result = classAbilityAnim.TryPlayAbilityAnimation(animationClipService, animationTypeTag);
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Stops at the first entry for the class even if it has no match for the tag, so a later
        /// entry for the same class is never checked here.
        /// </summary>
        public bool TryGetAbilityMoveAnimationType(CharacterClassType classType, AbilityAnimationTypeTag animationTypeTag, out AbilityMoveAnimationType value)
        {
            var wasMatchFound = false;
            value = AbilityMoveAnimationType.NONE;
            foreach (var classAbilityAnim in classAbilityAnimations)
            {
                if (classAbilityAnim.ClassType == classType)
                {
                    wasMatchFound = classAbilityAnim.TryGetAbilityMoveAnimationType(animationTypeTag, out value);
                    break;
                }
            }
            return wasMatchFound;
        }

        /// <summary>
        /// Unlike the move-type lookup, this keeps scanning later entries of the same class when
        /// one has no tag match with a main clip. The inner break leaves only the inner loop, which
        /// is why the outer check follows it.
        /// </summary>
        public bool TryGetClassAbilityAnimation(CharacterClassType classType, AbilityAnimationTypeTag animationTypeTag, out AnimationClip clip, out AnimationClip transitionInClip, out AnimationClip transitionOutClip)
        {
            var wasMatchFound = false;
            clip = null;
            transitionInClip = null;
            transitionOutClip = null;
            foreach (var classAbilityAnim in classAbilityAnimations)
            {
                if (classAbilityAnim.ClassType == classType)
                {
                    foreach (var abilityAnim in classAbilityAnim.AbilityAnimationDatas)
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
                    if (wasMatchFound)
                    {
                        break;
                    }
                }
            }
            return wasMatchFound;
        }

    }
}
