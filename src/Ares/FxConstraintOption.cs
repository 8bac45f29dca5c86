namespace LansaLix.Ares
{
    /// <summary>
    /// What an effect takes over from the location it is attached to.
    /// </summary>
    public enum FxConstraintOption
    {
        SnapToPositionRotation,
        SnapToPosition,
        SnapToRotation,
    }
}
