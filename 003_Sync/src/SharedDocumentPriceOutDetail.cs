/*
 * Builds a price-out line from a shared document detail by copying name, unit, quantity, lot and
 * expiry. The price includes tax or not according to VATIncluded.
 */
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Sync.Common.Exchange;

/// <summary>
/// Price out operation item.
/// </summary>
internal sealed class SharedDocumentPriceOutDetail : PriceOutOperationDetail
{
	public SharedDocumentPriceOutDetail()
		: base()
	{
	}

	public SharedDocumentPriceOutDetail(SharedDocumentDetailDescription data)
		: base()
	{
		this.ItemName = data.ItemName;
		this.MUnitName = data.MUnit;
		this.quantity = data.Quantity;
		this.PriceOut = BusinessDomain.AppConfiguration.VATIncluded ?
			data.PriceWithTax : data.PriceWithoutTax;
		// Example: a price of 12 with tax and 10 without gives VATOut 2, and PriceOut is either 12
		// or 10.
		this.VATOut = data.PriceWithTax - data.PriceWithoutTax;
		this.Lot = data.LotNumber;
		this.ExpirationDate = data.ExpirationDate;
	}
}
