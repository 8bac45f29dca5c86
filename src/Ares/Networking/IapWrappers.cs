/*
 * Serializable in-app purchase data. StoreIapItem describes a store item with its pricing per
 * currency. FinalizedIapTransaction and PlayerIapTransaction identify orders by a ulong order id
 * and an item code, with integer prices. The two wrappers hold arrays of store items, and of a
 * player's transactions alongside IapReportOrder records.
 */
using System;

namespace LansaLix.Ares.Networking;

[Serializable]
public sealed class StoreIapItem
{
	public string type = string.Empty;

	public int code;

	public int quantity;

	public string description = string.Empty;

	public bool isPurchasable;

	public StoreIapItemPricing[] pricing = new StoreIapItemPricing[0];
}
[Serializable]
public sealed class StoreIapItemPricing
{
	public int price;

	public string currencyCode = string.Empty;

	public string displayPrice = string.Empty;
}
[Serializable]
public sealed class FinalizedIapTransaction
{
	public ulong orderId;

	public int code;

	public int quantity;
}
[Serializable]
public sealed class PlayerIapTransaction
{
	public string transactionId = "";

	public string playerId = "";

	public string status = "";

	public ulong orderId;

	public int itemCode;

	public int quantity;

	public int priceUsd;

	public DateTime lastUpdatedUtc = DateTime.MinValue;
}
public sealed class IapWrapper
{
	public StoreIapItem[] storeIapItems = new StoreIapItem[0];
}
public sealed class PlayerIapTransactionsWrapper
{
	public PlayerIapTransaction[] playerIapTransactions = new PlayerIapTransaction[0];

	public IapReportOrder[] iapReportOrders = new IapReportOrder[0];
}
