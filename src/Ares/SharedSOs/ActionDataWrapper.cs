/*
 * Configures one action: the ActionData to run, required and excluded status-effect filters,
 * target, team and selection settings, a UI flag and an unlocking status effect. Both filters are
 * lists of StatusEffectData that are turned into GUID sets on first request. Each list is paired
 * with a flag saying whether all of its effects count.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{

    [Serializable]
    public struct ActionDataWrapper
    {
        [SerializeField]
        private List<StatusEffectData> requiredStatusEffectFilter;

        [SerializeField]
        private bool requireAllIncludedStatuses;

        [SerializeField]
        private List<StatusEffectData> excludedStatusEffectFilter;

        [SerializeField]
        private bool requiresAllExcludedStatuses;

        [SerializeField]
        private TargetFilterMode targetFilterMode;

        [SerializeField]
        private bool selfOnly;

        [SerializeField]
        private ActionDataSelectionType actionDataSelectionType;

        [SerializeField]
        private TeamAlignment teamAlignment;

        [SerializeField][AssertNotNull]
        private ActionData actionData;

        [SerializeField]
        private bool visualizeInUI;

        [SerializeField]
        [Tooltip("When a StatusEffectData is assigned, this action will not resolve unless the unit has this StatusEffect")]
        private StatusEffectData unlockedByStatusEffect;

        /// <summary>
        /// These caches are built once and never rebuilt, so later edits to the lists are not
        /// reflected. Because this is a struct, a copy taken before the first call builds its own
        /// set, while copies taken after it share the same HashSet.
        /// </summary>
        private HashSet<string> includedStatusEffectsLookup;
        private HashSet<string> excludedStatusEffectsLookup;

        public HashSet<string> GetRequiredStatusEffectFilter()
        {
            // A null list gives an empty set, which is still cached. Duplicate effects collapse to
            // one GUID. Callers get the cached instance itself, so modifying it changes later
            // results.
            if (includedStatusEffectsLookup == null)
            {
                includedStatusEffectsLookup = new HashSet<string>();
                if (requiredStatusEffectFilter != null)
                {
                    foreach (var data in requiredStatusEffectFilter)
                    {
                        includedStatusEffectsLookup.Add(data.Guid);
                    }
                }
            }

            return includedStatusEffectsLookup;
        }

        public HashSet<string> GetExcludedStatusEffectFilter()
        {
            // Built the same way as the required filter, from each excluded effect's Guid.
            if (excludedStatusEffectsLookup == null)
            {
                excludedStatusEffectsLookup = new HashSet<string>();
                if (excludedStatusEffectFilter != null)
                {
                    foreach (var data in excludedStatusEffectFilter)
                    {
                        excludedStatusEffectsLookup.Add(data.Guid);
                    }
                }
            }

            return excludedStatusEffectsLookup;
        }

        public bool RequiresAllIncludedStatuses => requireAllIncludedStatuses;
        public bool RequiresAllExcludedStatuses => requiresAllExcludedStatuses;

        public TargetFilterMode GetTargetFilterMode() => targetFilterMode;
        public bool GetSelfOnly() => selfOnly;
        public ActionDataSelectionType GetActionDataSelectionType() => actionDataSelectionType;
        public TeamAlignment GetTeamAlignment() => teamAlignment;
        public ActionData GetAction() => actionData;
        public bool GetVisualizeInUI() => visualizeInUI;
        public StatusEffectData GetUnlockedByStatusEffect() => unlockedByStatusEffect;
    }


}
