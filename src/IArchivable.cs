/// <summary>
/// Marks objects that report through IsArchived whether they are archived.
/// </summary>
public interface IArchivable
{
    bool IsArchived { get; }
}
