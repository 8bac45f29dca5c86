/*
 * Identifier for a client asset owner that reports whether it is valid.
 */
namespace LansaLix
{
    public interface IClientAssetOwnerId
    {
        bool IsValid { get; }
    }
}
