/*
 * Records a player joining a combat that is already running, with the player and combat zone
 * handles and the turn phase the player enters at. The constructor asserts both handles, and it
 * asserts that the phase is neither of the INITIAL and FINAL sentinel values. ToString prints all
 * three values for logging.
 */
using System;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangePlayerEnteredExistingCombat : WorldStateChange
    {
        public EntityHandle PlayerEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle CombatZoneEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        /// <summary>
        /// Any TurnPhase value other than INITIAL and FINAL passes the constructor assert.
        /// </summary>
        public TurnPhase NewTurnPhase { get; private set; }

        public WorldStateChangePlayerEnteredExistingCombat(EntityHandle playerEntityHandle, EntityHandle combatZoneEntityHandle, TurnPhase newTurnPhase)
        {
            Log.Assert(LogGroups.Gameplay, playerEntityHandle.IsValid, "Expected playerEntityHandle to be valid");
            Log.Assert(LogGroups.Gameplay, combatZoneEntityHandle.IsValid, "Expected combatZoneEntityHandle to be valid");
            // The message string is built on every call, even when the check passes. Enum.GetName
            // returns null for a value that is not defined on TurnPhase, and concatenation turns
            // that null into an empty string.
            Log.Assert(LogGroups.Gameplay, newTurnPhase != TurnPhase.INITIAL && newTurnPhase != TurnPhase.FINAL, "New turn phase must be valid non-sentinal value. Was: " + Enum.GetName(typeof(TurnPhase), newTurnPhase));

            PlayerEntityHandle = playerEntityHandle;
            CombatZoneEntityHandle = combatZoneEntityHandle;
            // Stored after the asserts even if one of them failed, since this code does not return
            // early.
            NewTurnPhase = newTurnPhase;
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangePlayerEnteredExistingCombat)}-PlayerEntityHandle:{PlayerEntityHandle}-CombatZoneEntityHandle:{CombatZoneEntityHandle}-NewTurnPhase:{NewTurnPhase}";
        }
    }
}
