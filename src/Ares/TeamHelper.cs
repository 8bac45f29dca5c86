/*
 * Extension that swaps Friendly and Enemy to give the opposing team.
 */
namespace LansaLix.Ares
{
    public static class TeamHelper
    {
        public static Team GetOppositeTeam( this Team team )
        {
            // Any other value, such as a combination of flags, comes back unchanged.
            return team switch
            {
                Team.Friendly => Team.Enemy,
                Team.Enemy => Team.Friendly,
                _ => team
            };
        }
    }
}
