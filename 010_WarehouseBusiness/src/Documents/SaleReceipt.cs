using System.Linq;
using Warehouse.Business.Operations;

namespace Warehouse.Business.Documents
{
	/// <summary>The printed receipt of a sale: the partner who buys, the company that sells at the sale's location, its lines at their sale prices and its totals.</summary>
	public class SaleReceipt : Receipt
	{
		public SaleReceipt ()
		{
		}

		public SaleReceipt (Sale sale)
		{
			FillGeneralProperties (sale);
			FillRecipient (sale.PartnerId);
			FillSupplier (sale.LocationId);
			FillTotals (sale);
			LoadReceiptDetails (sale.Details.Select (detail => new ReceiptDetail (detail, false, 1, null, sale.LocationId)));
		}

		public override string Name => Translator.GetString ("Sale Receipt");

		public override string FormName => "SaleReceipt";
	}
}
