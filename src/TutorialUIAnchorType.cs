/*
 * UI elements a tutorial can anchor to, from the health bar to accessory, with None at 0.
 */
namespace LansaLix
{
    public enum TutorialUIAnchorType
    {
        None,
        HealthBar,
        ManaBar,
        EndTurnButton,
        Ability,
        StatDetailButton,
        PartyScreenButton,
        VestigeSet,
        Accessory
    }
}
