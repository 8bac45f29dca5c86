namespace LansaLix.Ares.WorldHandle {
    /// <summary>
    /// Marks a type that may stand as T of Handle&lt;T&gt;, the kind of thing a handle refers to.
    /// </summary>
    public interface IWorldHandle { }

    /// <summary>
    /// Common to every Handle&lt;T&gt;, whatever its kind.
    /// </summary>
    public interface IHandle {
        int RawInt { get; }
        bool IsValid { get; }
        bool IsInvalid { get; }
    }
}
