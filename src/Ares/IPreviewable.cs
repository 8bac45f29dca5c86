/*
 * Internal contract for copying state into a supplied A, returning an A.
 */
namespace LansaLix.Ares
{
    internal interface IPreviewable<A>
    {
        A CopyTo(A copyTo);
    }
}
