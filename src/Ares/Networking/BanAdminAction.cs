/*
 * Admin action that names a player, by id, as a ban target.
 */
namespace LansaLix.Ares.Networking
{
    public class BanAdminAction : IAdminAction
    {
        public string PlayerId { get; set; } = "";
    }
}
