/*
 * A price made of a currency type and a long amount, exposed through IPurchasable.
 */
using System;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class PurchasableDataCurrencyCost : IPurchasable
    {
        [SerializeField] private CurrencyType currencyType = default;
        [SerializeField] private long currencyCost = default;

        public CurrencyType CurrencyType => currencyType;
        public long CurrencyCost => currencyCost;

        /// <summary>
        /// Leaves both fields at their defaults, so the cost is 0 in the default currency.
        /// </summary>
        public PurchasableDataCurrencyCost()
        {
        }

        public PurchasableDataCurrencyCost(CurrencyType setCurrencyType, long setCurrencyCost)
        {
            currencyType = setCurrencyType;
            currencyCost = setCurrencyCost;
        }

        /// <summary>
        /// Writes the enum member name, then ": ", then the amount; a cost of 250 in a member named
        /// Foo appends "Foo: 250". A value with no named member makes Enum.GetName return null, and
        /// appending null adds nothing.
        /// </summary>
        public void AppendDescription(System.Text.StringBuilder sb)
        {
            sb.Append(Enum.GetName(typeof(CurrencyType), currencyType));
            sb.Append(": ");
            sb.Append(currencyCost);
        }
    }
}
