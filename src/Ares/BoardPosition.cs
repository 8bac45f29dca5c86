/*
 * Represents a mutable integer grid coordinate with value equality, vector addition, conversion to
 * a float vector, and neighbourhood queries. GetAdjacencyType classifies another position by first
 * asking IsPositionAdjacent, which accepts the same cell or any of the eight surrounding cells,
 * and then IsPositionDiagonal, which checks only the four corner offsets. Because Set rewrites the
 * coordinates, the hash code of an instance changes after Set, which matters while it sits in a
 * hashed collection.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Numerics;

namespace LansaLix.Ares
{
    [Serializable]
    public class BoardPosition : IEquatable<BoardPosition>
    {
        public int x => _x;
        public int y => _y;

        private int _x;
        private int _y;


        public BoardPosition()
        {
            _x = 0;
            _y = 0;
        }
        public BoardPosition(int setX, int setY)
        {
            _x = setX;
            _y = setY;
        }

        public void Set(BoardPosition setTo)
        {
            _x = setTo.x;
            _y = setTo.y;
        }

        public static bool operator ==(BoardPosition lhs, BoardPosition rhs)
        {
            // Checking lhs first avoids calling Equals on null: two nulls compare equal, and null
            // against a non-null position compares unequal.
            if (lhs is object)
                return lhs.Equals(rhs);


            return rhs is null;
        }
        public static bool operator !=(BoardPosition lhs, BoardPosition rhs)
        {
            return !(lhs == rhs);
        }
        public static BoardPosition operator +(BoardPosition lhs, BoardPosition rhs)
        {
            // Adds component by component, for example (2,3) + (-1,1) gives (1,4); a null operand
            // throws because x is read directly.
            return new BoardPosition(lhs.x + rhs.x, lhs.y + rhs.y);
        }

        public override string ToString()
        {
            return $"BoardPos({x}, {y})";
        }
        public bool Equals(BoardPosition other)
        {
            return other is not null &&
                x == other.x &&
                y == other.y;
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as BoardPosition);
        }
        public override int GetHashCode()
        {
            unchecked
            {
                // Scaling x before the XOR keeps swapped coordinates apart: (1,2) hashes to 397^2
                // = 399 while (2,1) hashes to 794^1 = 795. Overflow wraps instead of throwing.
                return (x * 397) ^ y;
            }
        }
        public Vector2 ToVector()
        {
            return new Vector2(x, y);
        }

        /// <summary>
        /// Get new position given current position and direction
        /// </summary>
        public static BoardPosition GetBoardPositionInDirection(BoardPosition fromPosition, BoardDirection inDirection)
        {
            // North increases y and East increases x, so (0,0) moved North becomes (0,1).
            if (inDirection == BoardDirection.North)
                return new BoardPosition(fromPosition.x, fromPosition.y + 1);
            else if (inDirection == BoardDirection.South)
                return new BoardPosition(fromPosition.x, fromPosition.y - 1);
            else if (inDirection == BoardDirection.West)
                return new BoardPosition(fromPosition.x - 1, fromPosition.y);
            else if (inDirection == BoardDirection.East)
                return new BoardPosition(fromPosition.x + 1, fromPosition.y);

            // A direction other than the four compass values yields a new position equal to the
            // starting one rather than throwing.
            return new BoardPosition(fromPosition.x, fromPosition.y);
        }

        /// <summary>
        /// Determines how a passed argument board position is adjacent to this {None, Diagonal, Orthogonal}
        /// </summary>
        public AdjacencyType GetAdjacencyType(BoardPosition other)
        {
            // A position compared with itself passes the adjacency check but is not diagonal, so
            // it is classed as Orthogonal.
            if (!IsPositionAdjacent(other))
                return AdjacencyType.None;
            else if (IsPositionDiagonal(other))
                return AdjacencyType.Diagonal;

            return AdjacencyType.Orthogonal;
        }

        /// <summary>
        /// Determines if a passed argument board position is adjacent to this or the same as this
        /// </summary>
        public bool IsPositionAdjacent(BoardPosition position)
        {
            // A null argument is not equal to this and matches none of the offsets below, so the
            // method returns false for it.
            if (position == this)
                return true;

            var adjacentPositions = new BoardPosition[]{
                this + new BoardPosition(-1,-1),
                this + new BoardPosition(1,1),
                this + new BoardPosition(-1,1),
                this + new BoardPosition(1,-1),

                this + new BoardPosition(0,1),
                this + new BoardPosition(0,-1),
                this + new BoardPosition(1,0),
                this + new BoardPosition(-1,0)

            };

            if (adjacentPositions.Any(a => a == position))
                return true;

            return false;
        }

        private bool IsPositionDiagonal(BoardPosition position)
        {
            if (!IsPositionAdjacent(position))
                return false;

            // From (3,3) these corners are (2,2), (4,4), (2,4) and (4,2).
            var diagonalPositions = new BoardPosition[]{
                this + new BoardPosition(-1,-1),
                this + new BoardPosition(1,1),
                this + new BoardPosition(-1,1),
                this + new BoardPosition(1,-1),
            };


            if (diagonalPositions.Any(a => a == position))
                return true;

            return false;
        }
    }

}
