/*
 * Names the player and the party for an admin party-abandon action.
 */
namespace LansaLix.Ares.Networking
{
    public class PlayerAbandonPartyAdminAction : IAdminAction
    {
        public string PlayerId { get; set; } = "";
        public string PartyId { get; set; } = "";
    }
}
