/*
 * Nameplate placement modes, numbered implicitly from Default = 0.
 */
namespace LansaLix.Ares
{
    public enum NameplatePositionType
    {
        Default = 0,
        Book,
        Villain,
        RunStart,
        DailyClass,
        Vote,
        VotePrologue
    }
}
