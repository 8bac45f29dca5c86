/*
 * Equipment kinds in a byte: NONE is 255 rather than 0, so a default value reads as Hair.
 */
namespace LansaLix.Ares
{
    public enum EquipmentType : byte
    {
        NONE = byte.MaxValue,
        Hair = 0,
        Body = 1,
        Weapon = 2,
        Conduit = 3,
        Accessory = 4,
        Kwill = 5,
        Usable = 6,
        WorldItem = 7,
        Inspiration = 8,
        Model = 9
    }
}
