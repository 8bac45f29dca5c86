namespace LansaLix
{
    /// <summary>
    /// Marks pooled types for which going over the pool's expected size is an error in development
    /// builds rather than a warning (see GenericPool.Get).
    /// </summary>
    public interface IGenericPoolObjectErrorWhenOverMaxExpected
    {
    }
}
