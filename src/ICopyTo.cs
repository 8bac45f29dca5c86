/*
 * Copy-into-destination contracts; ICopyTo needs a T with a parameterless constructor,
 * ICopyToAbstract does not.
 */
namespace LansaLix
{
    public interface ICopyToAbstract<T>
    {
        T CopyToAbstract( T dest );
    }

    public interface ICopyTo<T> where T : new()
    {
        T CopyTo( T dest );
    }
}
