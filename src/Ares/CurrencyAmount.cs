/*
 * Pairs a currency type with a long amount and can append a readable name: amount description to a
 * StringBuilder.
 */
using System;
using System.Text;
using UnityEngine;

namespace LansaLix.Ares
{
	[Serializable]
	public sealed class CurrencyAmount
	{
		[SerializeField]
		private CurrencyType currencyType;
		[SerializeField]
		private long amount;

		public CurrencyType CurrencyType { get { return currencyType; } }
		public long Amount { get { return amount; } }

		public CurrencyAmount()
		{
		}
		
		public CurrencyAmount(CurrencyType setCurrencyType, long setAmount)
		{
			currencyType = setCurrencyType;
			amount = setAmount;
		}

		public void AppendDescription(StringBuilder sb)
		{
			// Enum.GetName returns null for a value with no named member, and appending null adds
			// nothing, leaving only ": " and the amount.
			sb.Append(Enum.GetName(typeof(CurrencyType), currencyType));
			sb.Append(": ");
			sb.Append(amount);
		}
	}
}
