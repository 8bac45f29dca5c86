namespace LansaLix.Ares
{
    /// <summary>
    /// None is 0; OneOption is 1 and AllOptions is 2.
    /// </summary>
    public enum DraftConsumptionType : byte
    {
        None,
        OneOption,  // Picking one consumes the entire draft. Similar to Hades chamber boon picking.
        AllOptions  // Each option, when picked, will consume the option but your can pick multiple times from the same draft
    }
}
