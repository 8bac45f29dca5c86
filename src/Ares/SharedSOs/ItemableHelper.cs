/*
 * Gives an item's default stack limit: 1 for a non-stackable item, otherwise MaxStackSizeDefault,
 * which is 99.
 */
namespace LansaLix.Ares.SharedSOs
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
