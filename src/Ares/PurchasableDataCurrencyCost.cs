/*
 * Describes a purchase price as a currency type and an amount, implements IPurchasable, and
 * renders itself as readable text through AppendDescription.
 */
using System;
using System.Text;
using UnityEngine;

namespace LansaLix.Ares;

[Serializable]
public sealed class PurchasableDataCurrencyCost : IPurchasable
{
    public CurrencyType CurrencyType => currencyType;
    public long CurrencyCost => currencyCost;

    [SerializeField]
    private CurrencyType currencyType;

    [SerializeField]
    private long currencyCost;
    
    public PurchasableDataCurrencyCost()
    {
    }
    
    public PurchasableDataCurrencyCost(CurrencyType setCurrencyType, long setCurrencyCost)
    {
        currencyType = setCurrencyType;
        currencyCost = setCurrencyCost;
    }
    
    /// <summary>
    /// Writes the enum member name, a colon and the amount, so a member named X with cost 250 gives
    /// "X: 250"; a value with no named member adds nothing for the name.
    /// </summary>
    public void AppendDescription(StringBuilder sb)
    {
        sb.Append(Enum.GetName(typeof(CurrencyType), currencyType));
        sb.Append(": ");
        sb.Append(currencyCost);
    }
}
