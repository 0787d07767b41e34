using System.Linq;
using Warehouse.Business.Operations;

namespace Warehouse.Business.Documents
{
	/// <summary>The receipt of a sale printed for the customer: its header, lines and totals at sale prices.</summary>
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
			Location = sale.Location2;
			Total = sale.Total;
			Vat = sale.VAT;
			TotalPlusVat = sale.TotalPlusVAT;
			LoadReceiptDetails (sale.Details.Select (detail => new ReceiptDetail (detail, false, 1, null, sale.LocationId)));
		}

		public override string Name => Translator.GetString ("Sale receipt");

		public override string FormName => "SaleReceipt";
	}
}
