/*
 * Gives an item's default maximum stack size: 1 when it is not stackable, otherwise 99.
 */
using FixedPointy;

namespace LansaLix.Ares
{
	public static class ItemableHelper
	{
	    public const int MaxStackSizeDefault = 99;

	    public static int GetMaxStackSizeDefault(this IItemable item)
	    {
	        if (!item.IsStackable)
	        {
	            return 1;
	        }
	        return MaxStackSizeDefault;
	    }

	}
}
