/*
 * Bundles one ActionData with the filters that decide when it applies. These cover required and
 * excluded status effects, their all-or-any flags, the target filter mode, self-only, selection
 * type, team alignment, UI visibility and an unlocking status effect. The two status-effect lists
 * are turned lazily into GUID hash sets on first request, and those sets are cached in
 * non-serialized fields. Because this is a struct, the cache belongs to whichever copy makes the
 * call. A copy taken before the first call builds its own sets.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    [System.Serializable]
    public struct ActionDataWrapper
    {
        /// <summary>
        /// Builds the set once, adding the Guid of each listed effect. A null or empty list gives
        /// an empty set. Duplicate GUIDs collapse to one entry. Later edits to the serialized list
        /// are not reflected after the first call.
        /// </summary>
        public HashSet<string> GetRequiredStatusEffectFilter()
        {
            if (includedStatusEffectsLookup == null)
            {
                includedStatusEffectsLookup = new HashSet<string>();

                if (requiredStatusEffectFilter != null)
                {
                    foreach (var statusEffect in requiredStatusEffectFilter)
                    {
                        includedStatusEffectsLookup.Add(statusEffect.Guid);
                    }
                }
            }

            // Callers get the cached set itself, so adding to or removing from it changes what
            // every later call returns.
            return includedStatusEffectsLookup;
        }

        /// <summary>
        /// Works the same way as GetRequiredStatusEffectFilter, but for the exclusion list and its
        /// own cache.
        /// </summary>
        public HashSet<string> GetExcludedStatusEffectFilter()
        {
            if (excludedStatusEffectsLookup == null)
            {
                excludedStatusEffectsLookup = new HashSet<string>();

                if (excludedStatusEffectFilter != null)
                {
                    foreach (var statusEffect in excludedStatusEffectFilter)
                    {
                        excludedStatusEffectsLookup.Add(statusEffect.Guid);
                    }
                }
            }

            return excludedStatusEffectsLookup;
        }

        public bool RequiresAllIncludedStatuses => requireAllIncludedStatuses;

        public bool RequiresAllExcludedStatuses => requiresAllExcludedStatuses;

        public TargetFilterMode GetTargetFilterMode()
        {
            return targetFilterMode;
        }

        public bool GetSelfOnly()
        {
            return selfOnly;
        }

        public ActionDataSelectionType GetActionDataSelectionType()
        {
            return actionDataSelectionType;
        }

        public TeamAlignment GetTeamAlignment()
        {
            return teamAlignment;
        }

        public ActionData GetAction()
        {
            return actionData;
        }

        public bool GetVisualizeInUI()
        {
            return visualizeInUI;
        }

        public StatusEffectData GetUnlockedByStatusEffect()
        {
            return unlockedByStatusEffect;
        }

        [SerializeField] private List<StatusEffectData> requiredStatusEffectFilter;

        [SerializeField] private bool requireAllIncludedStatuses;

        [SerializeField] private List<StatusEffectData> excludedStatusEffectFilter;

        [SerializeField] private bool requiresAllExcludedStatuses;

        [SerializeField] private TargetFilterMode targetFilterMode;

        [SerializeField] private bool selfOnly;

        [SerializeField] private ActionDataSelectionType actionDataSelectionType;

        [SerializeField] private TeamAlignment teamAlignment;

        [SerializeField, AssertNotNull] private ActionData actionData;

        [SerializeField] private bool visualizeInUI;

        [Tooltip("When a StatusEffectData is assigned, this action will not resolve unless the unit has this StatusEffect")]
        [SerializeField] private StatusEffectData unlockedByStatusEffect;

        /// <summary>
        /// These caches are not serialized, so each deserialized or copied instance starts with
        /// null and rebuilds them on demand.
        /// </summary>
        private HashSet<string> includedStatusEffectsLookup;
        private HashSet<string> excludedStatusEffectsLookup;
    }
}
