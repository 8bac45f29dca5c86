using System.Collections.Generic;

namespace LansaLix.Ares
{
    /// <summary>
    /// The BoardTargetingResults class encapsulates the data encoded by an AbilityTargetingIndicator, in order to encode information about
    /// an area-of-effect (AOE) ability.
    ///
    /// For example, the results of a targeting ability can specify which board tiles are being targeted.
    /// </summary>
    public class BoardTargetingResults
    {
        /// <summary>
        /// Positions keep insertion order and may repeat; lookups are linear.
        /// </summary>
        private List<BoardPosition> targetBoardPositions = new List<BoardPosition>();

        public void AddTargetPosition(BoardPosition boardPosition)
        {
            targetBoardPositions.Add(boardPosition);
        }

        public int GetNumBoardPositions()
        {
            return targetBoardPositions.Count;
        }

        /// <summary>
        /// Index must be between 0 and GetNumBoardPositions() - 1, or the list throws.
        /// </summary>
        public BoardPosition GetBoardPosition(int index)
        {
            return targetBoardPositions[index];
        }

        public bool GetContainsBoardPosition(BoardPosition boardPosition)
        {
            foreach (BoardPosition targetBoardPosition in targetBoardPositions)
            {
                if (boardPosition == targetBoardPosition)
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsEmpty()
        {
            return targetBoardPositions.Count == 0;
        }
    }
}
