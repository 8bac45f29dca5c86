/*
 * Sums costs per currency type into a caller-supplied dictionary, clearing it first so one map can
 * be reused.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares {
    public static class CurrencyHelper {
        public static void GetCurrencyTypeToCostMap(
            IEnumerable<IPurchasable> costs,
            Dictionary<CurrencyType, Int64> currencyTypeToCostMap
        ) {
            currencyTypeToCostMap.Clear();
            foreach (IPurchasable cost in costs) {
                CurrencyType currencyType = cost.CurrencyType;
                // A currency not seen yet starts at zero, so costs of 5 and 7 in one currency
                // total 12.
                if (! currencyTypeToCostMap.TryGetValue(currencyType, out long value)) {
                    value = 0L;
                }
                value += cost.CurrencyCost;
                currencyTypeToCostMap[currencyType] = value;
            }
        }
    }
}
