/*
 * Serializable purchase report: each IapReportOrder carries ids, the buyer's steamId, status,
 * currency, location, times kept as raw strings, and item lines holding quantity, VAT and amount.
 */
using System;

namespace LansaLix.Ares.Networking;

public class IapReportWrapper
{
	public IapReportOrder[] iapReportOrders = new IapReportOrder[0];
}
[Serializable]
public class IapReportOrderItem
{
	public int itemId;

	public int qty;

	public int vat;

	public int amount;

	public string itemStatus = "";
}
[Serializable]
public class IapReportOrder
{
	public string orderId = "";

	public string transId = "";

	public string steamId = "";

	public string status = "";

	public string currency = "";

	public string timeCreated = "";

	public string time = "";

	public string country = "";

	public string usState = "";

	public IapReportOrderItem[] items = new IapReportOrderItem[0];
}
