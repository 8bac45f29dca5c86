/*
 * Adjacency kinds as single bits, 1 and 2, so OR-ing both gives 3, meaning orthogonal and diagonal
 * together.
 */
namespace LansaLix.Ares
{
    public enum AdjacencyType
    {
        None = 0,
        Orthogonal = 1 << 0,
        Diagonal = 1 << 1,
    }
}
