public enum RngId : int
{
    /// <summary>
    /// The numeric values are explicit, so reordering members does not change stored ids.
    /// </summary>
    Master = 0,
    NonDeterministic = 1,
}
