/*
 * Paperdoll slots numbered implicitly from NONE = 0 to Accessory7 = 16; the Accessory values
 * aren't contiguous (5, 10, 11, 13–16).
 */
namespace LansaLix.Ares
{
	public enum PaperdollLocationType
	{
		NONE = 0,
		Helmet,
		Body,
		Weapon,
		Conduit,
		Accessory1,
		Kwill,
		Usable,
		WorldItem1,
		Inspiration,
		Accessory2,
		Accessory3,
		WorldItem2,
		Accessory4,
		Accessory5,
		Accessory6,
		Accessory7
	}
}
