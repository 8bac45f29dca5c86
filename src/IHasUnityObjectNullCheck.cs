namespace LansaLix
{
    /// <summary>
    /// Marks interfaces implemented by Unity objects. Such a reference can be non-null in C# while
    /// the object is destroyed, so callers check it with IsNullOrDestroyed instead of == null.
    /// </summary>
    public interface IHasUnityObjectNullCheck
    {
    }
}

