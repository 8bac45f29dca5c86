/*
 * Checks how a BoardPosition classifies another position: one step north is orthogonal and one
 * step on both axes is diagonal.
 */
using LansaLix.Ares;
using Xunit;

namespace LansaLix.Tests
{
    public class BoardPositionTests
    {
        [Fact]
        public void AdjacencyTellsDiagonalFromOrthogonalNeighbours()
        {
            var center = new BoardPosition(2, 3);

            Assert.Equal(AdjacencyType.Orthogonal, center.GetAdjacencyType(BoardPosition.GetBoardPositionInDirection(center, BoardDirection.North)));
            Assert.Equal(AdjacencyType.Diagonal, center.GetAdjacencyType(new BoardPosition(3, 4)));
            // (4, 3) is two steps from (2, 3) along one axis, so it is no neighbour.
            Assert.Equal(AdjacencyType.None, center.GetAdjacencyType(new BoardPosition(4, 3)));
            // The position compared with itself reports Orthogonal, not None.
            Assert.Equal(AdjacencyType.Orthogonal, center.GetAdjacencyType(new BoardPosition(2, 3)));
        }
    }
}
