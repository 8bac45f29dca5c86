/*
 * Range check between two board positions; as written it reports every tile out of range.
 */
namespace LansaLix.Ares
{
    public class BoardUtil
    {
        public static bool IsTileWithinRange(BoardPosition sourceTile, BoardPosition checkTile, int radius)
        {
            return false;
        }
    }
}
