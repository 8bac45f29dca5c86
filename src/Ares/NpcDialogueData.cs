/*
 * Describes how an NPC appears in dialogue: its interactable, ink name, display name and portrait,
 * plus optional alternate portraits chosen by a player record variable. It also carries display
 * flags and chatter data. Sprite references are exposed as address strings taken from each
 * AssetReferenceSprite's RuntimeKey. HasValidPlayerRecordAssets reports whether the alternate
 * portrait set is fully configured.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;
using LansaLix.Loader;

namespace LansaLix.Ares
{
    [LocTable("SoNpcDialogueDataStringTable")]
    public sealed class NpcDialogueData : BaseData
    {
        [SerializeField]
        private InteractableData interactable;
        /// <summary>
        /// These three properties are the only ones here with setters, and each routes writes
        /// through EditorOnlySetter.Set with its backing field passed by ref.
        /// </summary>
        public InteractableData Interactable { get => interactable; set => EditorOnlySetter.Set(ref interactable, value); }

        [SerializeField]
        private string inkName = string.Empty;
        public string InkName { get => inkName; set => EditorOnlySetter.Set(ref inkName, value); }

        [SerializeField]
        [Localize(false)]
        private string displayName = string.Empty;
        public string DisplayName { get => displayName; set => EditorOnlySetter.Set(ref displayName, value); }

        [SerializeField]
        private AssetReferenceSprite portraitSprite;
        /// <summary>
        /// Gives the empty string when no sprite reference is assigned or when its RuntimeKey is
        /// not a string, so callers always get a non-null address.
        /// </summary>
        public string PortraitSpriteAddress => portraitSprite?.RuntimeKey as string ?? string.Empty;

        [SerializeField]
        [Tooltip("Optional Player Record Var used to select between alternate NPC portraits")]
        private PlayerRecordVariableData pr_Variable;
        public PlayerRecordVariableData PR_Variable => pr_Variable;
        /// <summary>
        /// Empty string when no variable is assigned, so callers can read an id without
        /// null-checking the variable.
        /// </summary>
        public string PR_Guid => pr_Variable != null ? pr_Variable.Guid : string.Empty;

        [SerializeField]
        [Tooltip("Portrait to display when 'Pr_Variable' is TRUE")]
        private AssetReferenceSprite pr_TruePortraitSprite;
        public string PR_TruePortraitSpriteAddress => pr_TruePortraitSprite?.RuntimeKey as string ?? string.Empty;

        [SerializeField]
        [Tooltip("Portrait to display when 'Pr_Variable' is FALSE")]
        private AssetReferenceSprite pr_FalsePortraitSprite;
        public string PR_FalsePortraitSpriteAddress => pr_FalsePortraitSprite?.RuntimeKey as string ?? string.Empty;

        /// <summary>
        /// Names the three portrait choices: the default sprite, or the true or the false alternate
        /// portrait for the player record variable.
        /// </summary>
        public enum PortraitMode
        {
            Default = 0,
            PlayerRecordVarTrue = 1,
            PlayerRecordVarFalse = 2
        }

        [SerializeField]
        private GrammaticalGender grammaticalGender;
        public GrammaticalGender GrammaticalGender => grammaticalGender;

        [SerializeField]
        private bool useNarratorDialogueDisplay;
        public bool UseNarratorDialogueDisplay => useNarratorDialogueDisplay;

        [SerializeField]
        private int chanceForNoDialogueLowPriority;
        public int ChanceForNoDialogueLowPriority => chanceForNoDialogueLowPriority;

        /// <summary>
        /// Initialized to an instance so the default chatter is not null on a new asset.
        /// </summary>
        [SerializeField]
        private NpcChatterData chatterData = new NpcChatterData();
        public NpcChatterData ChatterData => chatterData;

        [SerializeField]
        private List<NpcChatterData> conditionalChatterData = new List<NpcChatterData>();
        /// <summary>
        /// Returned as the live list, so edits by the caller change the asset.
        /// </summary>
        public List<NpcChatterData> ConditionalChatterData => conditionalChatterData;

        /// <summary>
        /// True only when the variable is set and both alternate addresses are non-empty; a true
        /// portrait with no false portrait gives false, so the alternate portraits count only as a
        /// complete set.
        /// </summary>
        public bool HasValidPlayerRecordAssets()
        {
            if (PR_Variable != null && !string.IsNullOrEmpty(PR_TruePortraitSpriteAddress) && !string.IsNullOrEmpty(PR_FalsePortraitSpriteAddress))
                return true;

            return false;
        }
    }
}
