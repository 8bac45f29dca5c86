namespace LansaLix.Ares
{
    /// <summary>
    /// Where on an entity an effect is attached.
    /// </summary>
    public enum FxConstraintLocationOption
    {
        None,
        Unset,
        NoLocation,
        GroundCenter,
        RootCenter,
        Body,
        Head,
        LeftHand,
        Weapon,
        ProjectileSource,
        AttachedFxSource,
        VotingTarget,
    }
}
