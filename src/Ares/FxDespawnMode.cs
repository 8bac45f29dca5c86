namespace LansaLix.Ares
{
    /// <summary>
    /// When a spawned effect goes back to its pool: by itself once it stops playing, only when
    /// released by its owner, or once the entity it is bound to is no longer valid.
    /// </summary>
    public enum FxDespawnMode
    {
        AutoRelease,
        ManualRelease,
        InvalidEntityRelease,
    }
}
