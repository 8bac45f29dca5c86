namespace LansaLix.Ares.Networking
{
    /// <summary>
    /// An action that the backend's admin tools send to a game server over its web socket (ban,
    /// abandon party, new build, game offline); the server tells them apart by type.
    /// </summary>
    public interface IAdminAction
    {
    }
}
