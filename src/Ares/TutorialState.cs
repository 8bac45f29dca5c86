/*
 * Describes one tutorial step as serialized data: a state name, localization keys for the dialog
 * title and descriptions, dialog placement, input and ability blocks, an optional target move
 * position and a set of UI highlight flags. Each public property returns its backing field
 * unchanged, so the class holds no logic and any rule about how the flags combine lives in the
 * code that reads them. Marked Serializable rather than being an asset, it is meant to be embedded
 * inside other serialized data.
 */
using System;
using FixedPointy;
using UnityEngine;

namespace LansaLix.Ares
{
    [Serializable]
    public class TutorialState
    {
        public TutorialStateName StateName => stateName;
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

        /// <summary>
        /// These strings are localization keys, not display text; the gamepad description is a
        /// separate key from the default one, and all three default to empty.
        /// </summary>
        [Localize] [SerializeField] string title = string.Empty;
        [Description] [Localize][SerializeField]
        string description = string.Empty;
        [Description]
        [Localize][SerializeField]
        string gamepadDescription = string.Empty;
        [SerializeField] TutorialStateName stateName;
        [SerializeField] bool useModalDialog;
        [SerializeField] TutorialStateDialogSide dialogSide;
        [SerializeField] bool blockInput;
		[SerializeField] bool blockEndTurn;
        [SerializeField] bool blockAllAbilities;
        /// <summary>
        /// The two ability-blocking flags are stored independently, and nothing here stops both
        /// from being set at once.
        /// </summary>
        [SerializeField] bool blockAllAbilitiesExceptFirst;
        [SerializeField] bool hasTargetMovePosition;

        /// <summary>
        /// Stored in fixed point and defaulting to the origin; the getter returns it whether or not
        /// hasTargetMovePosition is set, so a reader that skips that flag still sees this value.
        /// </summary>
        [SerializeField]
        FixVec2 targetMovePositionRelativeToCombatOrigin =
            new FixVec2(Fix.Zero, Fix.Zero);

        [SerializeField] bool targetMovePositionIsNextToEnemy;

        [SerializeField] bool highlightEnemy;
        [SerializeField] bool highlightOrb;
        [SerializeField] bool highlightMana;
        [SerializeField] bool highlightHealth;
        [SerializeField] bool highlightEndTurn;
        [SerializeField] bool highlightFirstAbility;
        [SerializeField] bool highlightCritAbility;
        [SerializeField] bool highlightStatScreenButton;
        [SerializeField] bool highlightPartyScreenButton;
        [SerializeField] bool highlightVestigeSetArea;
    }
}
