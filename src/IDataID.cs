/// <summary>
/// Anything that exposes a string identifier through GetID.
/// </summary>
public interface IDataID
{
    string GetID();
}
