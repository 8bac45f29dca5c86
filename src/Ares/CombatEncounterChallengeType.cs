/*
 * Challenge levels for a combat encounter, stored in a byte with None as the zero default.
 */
namespace LansaLix.Ares
{
    public enum CombatEncounterChallengeType : byte
    {
        None = 0,
        Normal,     // Regular art resources
        Hard,
        Elite,
        Boss,
        Prologue,
    }
}
