/*
 * Defines a tutorial as a serialized Unity asset made of a list of states, a list of transitions
 * between them, and a player record reference. Each TutorialState is a set of inspector-set
 * strings and flags that are exposed only through read-only properties. Each
 * TutorialStateTransition names a source state, a target state and a trigger by enum value.
 * Transitions therefore point at states by TutorialStateName rather than by list position, and
 * TryGetStateWithName turns such a name back into a state with a linear search. Nothing here
 * checks that state names are unique or that a transition's endpoints exist in the states list.
 */
using System.Collections.Generic;
using FixedPointy;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Lets designers create this asset from Unity's Create menu under the given path.
    /// </summary>
    [CreateAssetMenu(fileName = "TutorialStateMachineData", menuName = "Artemis/TutorialStateMachineData")]
    public class TutorialStateMachineData : BaseData
    {
        /// <summary>
        /// Starts as null and stays so until it is assigned in the inspector; SeenPlayerRecord
        /// passes it on as is.
        /// </summary>
        [SerializeField]
        private PlayerRecordVariableData seenPlayerRecord = null;

        /// <summary>
        /// Order matters here: when two states share a name, TryGetStateWithName returns the
        /// earlier one.
        /// </summary>
        [SerializeField]
        private List<TutorialState> states = new();
        [SerializeField]
        private List<TutorialStateTransition> transitions = new();

        public PlayerRecordVariableData SeenPlayerRecord => seenPlayerRecord;

        /// <summary>
        /// These return the serialized lists themselves typed as read-only, not copies, so callers
        /// see whatever the asset holds.
        /// </summary>
        public IReadOnlyList<TutorialState> States => states;
        public IReadOnlyList<TutorialStateTransition> Transitions => transitions;

        /// <summary>
        /// Walks states from the start and stops at the first name match, so with duplicates the
        /// first entry wins. On an empty list or no match, result is null and the method returns
        /// false. A state left at TutorialStateName.None can be found by asking for None.
        /// </summary>
        public bool TryGetStateWithName(TutorialStateName stateName, out TutorialState result)
        {
            foreach(TutorialState state in states)
            {
                if (state.StateName == stateName)
                {
                    result = state;
                    return true;
                }
            }
            result = null;
            return false;
        }
    }

    /// <summary>
    /// One tutorial step: a title and two description strings, one of them for gamepad, plus dialog
    /// settings, input-blocking flags, an optional move target and a set of highlight flags, all
    /// read-only outside the inspector.
    /// </summary>
    [System.Serializable]
    public class TutorialState
    {
        [SerializeField, Localize(false)]
        string title = string.Empty;
        [SerializeField, Description, Localize(false)]
        string description = string.Empty;
        [SerializeField, Description, Localize(false)]
        string gamepadDescription = string.Empty;
        [SerializeField]
        TutorialStateName stateName = TutorialStateName.None;
        [SerializeField]
        bool useModalDialog = false;
        /// <summary>
        /// With no initializer this starts at the enum's zero value, unlike stateName, which is set
        /// to None explicitly.
        /// </summary>
        [SerializeField]
        TutorialStateDialogSide dialogSide;
        [SerializeField]
        bool blockInput = false;
        [SerializeField]
        bool blockEndTurn = false;
        [SerializeField]
        bool blockAllAbilities = false;
        /// <summary>
        /// Independent of blockAllAbilities; both can be true at once and this class does not rank
        /// one over the other.
        /// </summary>
        [SerializeField]
        bool blockAllAbilitiesExceptFirst = false;
        [SerializeField]
        bool hasTargetMovePosition = false;
        /// <summary>
        /// Stored separately from hasTargetMovePosition and defaults to the zero vector, so the
        /// flag and the vector must be set together in the inspector.
        /// </summary>
        [SerializeField]
        FixVec2 targetMovePositionRelativeToCombatOrigin = FixVec2.Zero;
        [SerializeField]
        bool targetMovePositionIsNextToEnemy = false;
        [SerializeField]
        bool highlightEnemy = false;
        [SerializeField]
        bool highlightOrb = false;
        [SerializeField]
        bool highlightMana = false;
        [SerializeField]
        bool highlightHealth = false;
        [SerializeField]
        bool highlightEndTurn = false;
        [SerializeField]
        bool highlightFirstAbility = false;
        [SerializeField]
        bool highlightCritAbility = false;
        [SerializeField]
        bool highlightStatScreenButton = false;
        [SerializeField]
        bool highlightPartyScreenButton = false;
        [SerializeField]
        bool highlightVestigeSetArea = false;

        public TutorialStateName StateName => stateName;
        /// <summary>
        /// The Key properties return the serialized strings unchanged, which are empty until filled
        /// in.
        /// </summary>
        public string TitleKey => title;
        public string DescriptionKey => description;
        public string GamepadDescriptionKey => gamepadDescription;
        public bool UseModalDialog => useModalDialog;
        public TutorialStateDialogSide DialogSide => dialogSide;

        public bool BlockInput => blockInput;
        public bool BlockEndTurn => blockEndTurn;
        public bool BlockAllAbilities => blockAllAbilities;
        public bool BlockAllAbilitiesExceptFirst => blockAllAbilitiesExceptFirst;

        public bool HasTargetMovePosition => hasTargetMovePosition;
        public FixVec2 TargetMovePositionRelativeToCombatOrigin => targetMovePositionRelativeToCombatOrigin;
        public bool TargetMovePositionIsNextToEnemy => targetMovePositionIsNextToEnemy;

        public bool HighlightEnemy => highlightEnemy;
        public bool HighlightOrb => highlightOrb;
        public bool HighlightMana => highlightMana;
        public bool HighlightHealth => highlightHealth;
        public bool HighlightEndTurn => highlightEndTurn;
        public bool HighlightFirstAbility => highlightFirstAbility;
        public bool HighlightCritAbility => highlightCritAbility;
        public bool HighlightStatScreenButton => highlightStatScreenButton;
        public bool HighlightPartyScreenButton => highlightPartyScreenButton;
        public bool HighlightVestigeSetArea => highlightVestigeSetArea;
    }

    /// <summary>
    /// One edge of the tutorial graph: leave stateFrom for stateTo when transitionTrigger fires.
    /// Both names default to None.
    /// </summary>
    [System.Serializable]
    public class TutorialStateTransition
    {
        [SerializeField]
        private TutorialStateName stateFrom = TutorialStateName.None;
        [SerializeField]
        private TutorialStateName stateTo = TutorialStateName.None;
        /// <summary>
        /// Has no initializer, so it defaults to the trigger enum's zero value.
        /// </summary>
        [SerializeField]
        private TutorialStateTransitionTrigger transitionTrigger;

        public TutorialStateName StateFrom => stateFrom;
        public TutorialStateName StateTo => stateTo;
        public TutorialStateTransitionTrigger TransitionTrigger => transitionTrigger;
    }

}
