using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;

namespace Warehouse.Business.Documents
{
	/// <summary>The printed receipt of a purchase: its partner, the company's location the goods came into, its lines at their purchase prices and its totals.</summary>
	public class PurchaseReceipt : Receipt
	{
		public PurchaseReceipt ()
		{
		}

		public PurchaseReceipt (Purchase purchase)
		{
			FillGeneralProperties (purchase);
			FillRecipient (purchase.PartnerId);
			FillSupplier (purchase.LocationId);
			FillTotals (purchase);
			LoadReceiptDetails (purchase.Details.Select (detail => new ReceiptDetail (detail, true, 1, null, purchase.LocationId)));
		}

		public override string Name => Translator.GetString ("Purchase Receipt");

		public override string FormName => "PurchaseReceipt";

		public override PriceType TotalsPriceType => PriceType.PurchaseTotal;
	}
}
