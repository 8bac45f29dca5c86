/*
 * Exposes one static EnumValuesCache of ReplayAsyncMethodType values, shared by all callers.
 */
namespace LansaLix.ReplaySystem
{
    public static class ReplayAsyncMethodTypeUtil
    {
        //
        // Public Data
        //

        public static readonly EnumValuesCache<ReplayAsyncMethodType> valuesCache = new EnumValuesCache<ReplayAsyncMethodType>();
    }
}
