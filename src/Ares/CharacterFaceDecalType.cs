/*
 * Face decal kinds for a character: none, standard or eyes, numbered 0 to 2.
 */
namespace LansaLix.Ares
{
    public enum CharacterFaceDecalType
    {
        None = 0,
        Standard = 1,
        Eyes = 2
    }
}
