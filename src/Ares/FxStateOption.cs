namespace LansaLix.Ares
{
    /// <summary>
    /// How ActivateFxState treats the state: flags, combined with |.
    /// </summary>
    [System.Flags]
    public enum FxStateOption
    {
        None = 0,
        ExclusiveActivation = 1 << 0,
        PersistentActivation = 1 << 1,
        OnlyIfNeverActivated = 1 << 2,
    }
}
