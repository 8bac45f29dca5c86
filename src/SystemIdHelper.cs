/*
 * Maps the dynamic SystemId range, Dynamic00 through Dynamic19, to zero-based indices and back,
 * treating the enum's short values in that range as consecutive.
 */
using LansaLix.Ares;

namespace LansaLix {
    public static class SystemIdHelper {
        public static readonly EnumValuesCache<SystemId> valuesCache = new EnumValuesCache<SystemId>();

        public static SystemId FirstDynamic => SystemId.Dynamic00;
        public static SystemId LastDynamic => SystemId.Dynamic19;

        public static int GetNumDynamic() => ((short)LastDynamic - (short)FirstDynamic) + 1;
        /// <summary>
        /// Inverse of ToDynamicIndex: the cache is indexed by FirstDynamic's short value plus the
        /// index.
        /// </summary>
        public static SystemId ConvertDynamicIndexToSystemId(int dynamicIndex) => valuesCache[(int)((short)FirstDynamic) + dynamicIndex].value;
        public static int ToDynamicIndex(this SystemId systemId) => ((short)systemId - (short)FirstDynamic);
        public static bool IsDynamic(this SystemId systemId) => ((short)systemId >= (short)FirstDynamic && (short)systemId <= (short)LastDynamic);
    }
}
