using System.Linq;
using Warehouse.Business.Operations;

namespace Warehouse.Business.Documents
{
	/// <summary>The printed receipt of a transfer: the location the goods left and the one they entered (as its recipient), its lines and totals at the prices the transfer is valued at.</summary>
	public class TransferReceipt : Receipt
	{
		public TransferReceipt ()
		{
		}

		public TransferReceipt (Transfer transfer)
		{
			SourceLocationId = transfer.LocationId;
			TargetLocationId = transfer.TargetLocationId;
			FillGeneralProperties (transfer);
			FillSupplier (transfer.LocationId);
			RecipientName = Entities.Location.Cache.GetById (transfer.TargetLocationId)?.Name;
			FillTotals (transfer);
			LoadReceiptDetails (transfer.Details.Select (detail => new ReceiptDetail (detail, false, 1, null, transfer.LocationId)));
		}

		/// <summary>The locations the goods left and entered.</summary>
		public long SourceLocationId { get; set; }
		public long TargetLocationId { get; set; }

		public override string Name => Translator.GetString ("Transfer Receipt");

		public override string FormName => "TransferReceipt";
	}
}
