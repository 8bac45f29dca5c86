/*
 * Character class ids in a byte: NONE is 0, the classes run 1 to 9, and NoSelection takes the
 * maximum byte value, 255.
 */
namespace LansaLix.Ares
{
    public enum CharacterClassType : byte
    {
        NONE = 0,
        C01 = 1,
        C02 = 2,
        C03 = 3,
        C04 = 4,
        C05 = 5,
        C06_StarterClass = 6,
        C07 = 7,
        C08 = 8,
        C09 = 9,
        NoSelection = byte.MaxValue,
    }
}
