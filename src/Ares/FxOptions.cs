namespace LansaLix.Ares
{
    /// <summary>
    /// Values shared by the effect option enums, so each one's None is the same value.
    /// </summary>
    public enum FxOptions
    {
        None = 0,
    }
}
