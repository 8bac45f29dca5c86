public enum UnitControllerType
{
    /// <summary>
    /// None means no controller is assigned.
    /// </summary>
    None,
    LocalPlayer,
    RemotePlayer,
    AI,
}
