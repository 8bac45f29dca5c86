namespace LansaLix.Ares
{
    /// <summary>
    /// What happens to the players while a cinematic plays.
    /// </summary>
    public enum FxCinematicPlayerManagement
    {
        None,
        Hide,
        MoveToMarkerPositions,
    }
}
