/*
 * A JSON-serialisable receipt record built from a sale, with fixed country and store type values.
 * Newtonsoft.Json maps each property to the camel-case name given in its attribute. CouponCode and
 * Note are left null unless set by the caller.
 */
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;

sealed class SaleReceipt2
{
	string couponCode;
	string receiptId;
	string location;
	string country;
	string timeSpent;
	string note;
	string storeType;

	public SaleReceipt2 (Sale sale)
	{
		ReceiptId = sale.Id.ToString (CultureInfo.InvariantCulture);
		// An empty name is used when the location is not found in the cache.
		Location = Warehouse.Business.Entities.Location.Cache.GetById (sale.LocationId)?.Name ?? string.Empty;
		Country = "SK";
		// This is the latest detail timestamp with seconds forced to zero, so 14:37:52 becomes
		// "14:37:00". An empty Details list makes Max throw InvalidOperationException.
		TimeSpent = sale.Details.Max (id => id.TimeStamp).ToString ("HH:mm") + ":00";
		StoreType = "CRM";
	}

	[JsonProperty ("couponCode")]
	public string CouponCode
	{
		get => couponCode;
		set => couponCode = value;
	}

	[JsonProperty ("receiptId")]
	public string ReceiptId
	{
		get => receiptId;
		set => receiptId = value;
	}

	[JsonProperty ("location")]
	public string Location
	{
		get => location;
		set => location = value;
	}

	[JsonProperty ("country")]
	public string Country
	{
		get => country;
		set => country = value;
	}

	[JsonProperty ("timeSpent")]
	public string TimeSpent
	{
		get => timeSpent;
		set => timeSpent = value;
	}

	[JsonProperty ("note")]
	public string Note
	{
		get => note;
		set => note = value;
	}

	[JsonProperty ("storeType")]
	public string StoreType
	{
		get => storeType;
		set => storeType = value;
	}
}
