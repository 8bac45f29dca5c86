/*
 * Decides whether two teams are friendly from whether their bit values overlap.
 */
namespace LansaLix.Ares
{
    public static class TeamAlignmentHelper
    {
        public static TeamAlignment GetTeamAlignment( Team lhs, Team rhs )
        {
            // Any shared bit means friendly, so a zero value is always an opponent.
            if( ( lhs & rhs ) != 0 )
            {
                return TeamAlignment.Friendly;
            }
            else
            {
                return TeamAlignment.Opponent;
            }
        }
    }
}
