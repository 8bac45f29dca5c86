/*
 * Describes one NPC for dialogue: its interactable, ink name, localized display name, portrait,
 * grammatical gender, narrator-display flag, low-priority no-dialogue chance, default chatter and
 * conditional chatter. Portraits are exposed as addressable runtime-key strings. An optional
 * player record variable selects between a true portrait and a false portrait, and
 * HasValidPlayerRecordAssets reports whether that alternate setup is complete. The interactable,
 * ink name and display name have setters routed through EditorOnlySetter; the other values are
 * read-only.
 */
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares.SharedSOs
{
    // Derived from data-ares/dataDefinition.xlsm NpcData
    [LocTable("SoNpcDialogueDataStringTable")]
    public sealed class NpcDialogueData : BaseData
    {
        /// <summary>
        /// Names three portrait choices: the default sprite, or the sprite for the record variable
        /// being true or false.
        /// </summary>
        public enum PortraitMode
        {
            Default,
            PlayerRecordVarTrue,
            PlayerRecordVarFalse
        }
 
        [SerializeField] InteractableData interactable;
        [SerializeField] string inkName = string.Empty;
        [SerializeField]
        [Localize(false)]
        string displayName = string.Empty;
        [SerializeField] AssetReferenceSprite portraitSprite;

        [Tooltip("Optional Player Record Var used to select between alternate NPC portraits")]
        [SerializeField] PlayerRecordVariableData pr_Variable;
        [Tooltip("Portrait to display when 'Pr_Variable' is TRUE")]
        [SerializeField] AssetReferenceSprite pr_TruePortraitSprite;
        [Tooltip("Portrait to display when 'Pr_Variable' is FALSE")]
        [SerializeField] AssetReferenceSprite pr_FalsePortraitSprite;

        [SerializeField] GrammaticalGender grammaticalGender;
        [SerializeField] bool useNarratorDialogueDisplay;
        [SerializeField] int chanceForNoDialogueLowPriority;

        [SerializeField] NpcChatterData chatterData = new NpcChatterData();
        [SerializeField] List<NpcChatterData> conditionalChatterData = new List<NpcChatterData>();

        public InteractableData            Interactable                    { get => interactable; set => EditorOnlySetter.Set(ref interactable, value); }
        public string                      InkName                         { get => inkName; set => EditorOnlySetter.Set(ref inkName, value); }
        public string                      DisplayName                     { get => displayName; set => EditorOnlySetter.Set(ref displayName, value); }
        /// <summary>
        /// A missing sprite reference, or a runtime key that is not a string, gives an empty string
        /// rather than null.
        /// </summary>
        public string                      PortraitSpriteAddress           => portraitSprite?.RuntimeKey as string ?? string.Empty;
        public PlayerRecordVariableData PR_Variable                     => pr_Variable;
        /// <summary>
        /// Returns an empty string when no variable is assigned, so callers can read the Guid
        /// without a null check.
        /// </summary>
        public string                      PR_Guid                         => pr_Variable == null ? string.Empty : pr_Variable.Guid;
        public string                      PR_TruePortraitSpriteAddress    => pr_TruePortraitSprite?.RuntimeKey as string ?? string.Empty;
        public string                      PR_FalsePortraitSpriteAddress   => pr_FalsePortraitSprite?.RuntimeKey as string ?? string.Empty;
        public GrammaticalGender           GrammaticalGender               => grammaticalGender;
        public bool                        UseNarratorDialogueDisplay      => useNarratorDialogueDisplay;
        public int                         ChanceForNoDialogueLowPriority  => chanceForNoDialogueLowPriority;
        public NpcChatterData              ChatterData                     => chatterData;
        public List<NpcChatterData>        ConditionalChatterData          => conditionalChatterData;

        /// <summary>
        /// True only when the variable and both alternate portrait addresses are present. For
        /// example, a variable with only the true portrait set gives false.
        /// </summary>
        public bool HasValidPlayerRecordAssets()
        {
            if (PR_Variable != null && !string.IsNullOrEmpty(PR_TruePortraitSpriteAddress) && !string.IsNullOrEmpty(PR_FalsePortraitSpriteAddress))
            {
                return true;
            }
            
            return false;
        }
    }
}
