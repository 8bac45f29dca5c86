namespace LansaLix.Ares
{
    /// <summary>
    /// General is 0, so an unset behaviour type is General.
    /// </summary>
    public enum AIBehaviorType : byte
    {
        General = 0,
        Support,    // Buffer units
        Protector,  // Defender units
    }
}
