namespace LansaLix.Ares
{
    /// <summary>
    /// What a decoration's cinematic is played for.
    /// </summary>
    public enum FxCinematicType
    {
        None,
        LevelStart,
        Villain,
        NPC,
        LocalPlayer,
    }
}
