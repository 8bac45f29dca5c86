/*
 * Admin action carrying no data, named for taking a game offline.
 */
namespace LansaLix.Ares.Networking
{
    public class GameOfflineAdminAction : IAdminAction
    {
    }
}
