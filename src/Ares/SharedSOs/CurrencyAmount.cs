/*
 * Serializable pairing of a currency type with a long amount, which can write itself into a
 * StringBuilder as readable text.
 */
using System;
using System.Text;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs{
	[Serializable]
	public sealed class CurrencyAmount
    {
        [SerializeField]
        private CurrencyType    currencyType = default;
        [SerializeField]
        private long            amount = default;
        
        public CurrencyType CurrencyType { get => currencyType; }
        public long Amount { get => amount; }

        public CurrencyAmount() { }

        public CurrencyAmount(CurrencyType setCurrencyType, long setAmount) {
            currencyType = setCurrencyType;
            amount = setAmount;
        }

        public void AppendDescription(StringBuilder sb) {
            // Writes the enum member name, then ": " and the amount, so Gold with 250 becomes
            // "Gold: 250"; a value with no named member adds no name.
            sb.Append(System.Enum.GetName(typeof(CurrencyType), currencyType));
            sb.Append(": ");
            sb.Append(amount);
        }
    }
}
