using Warehouse.Data.DataBinding;

namespace Warehouse.Business.Documents
{
	/// <summary>
	/// A protocol the company draws up on an operation of its own (goods written off, prices
	/// changed): the document's number, date, company and totals, with a subtitle, and its lines.
	/// </summary>
	public abstract class Protocol : Receipt
	{
		[FormMemberMapping ("protocolSubTitle")]
		public string ProtocolSubTitle { get; set; }

		[FormMemberMapping ("protocolDetails")]
		public BindList<ProtocolDetail> ProtocolDetails { get; } = new BindList<ProtocolDetail> ();

		/// <summary>Takes the company that draws up the protocol.</summary>
		protected void FillCompany ()
		{
			FillSupplier (-1);
		}

		/// <summary>Puts the lines in the list, numbered from one.</summary>
		protected void LoadProtocolDetails<TDetail> (IEnumerable<TDetail> details, BindList<TDetail> target) where TDetail : ReceiptDetail
		{
			target.Clear ();
			foreach (TDetail detail in details) {
				detail.Number = target.Count + 1;
				target.Add (detail);
			}
		}
	}

	/// <summary>A line of a protocol.</summary>
	public class ProtocolDetail : ReceiptDetail
	{
		public ProtocolDetail ()
		{
		}

		/// <summary>The line at its sale price, in the base currency and the operation's language.</summary>
		public ProtocolDetail (Operations.OperationDetail detail)
			: this (detail, false, 1, null, -1)
		{
		}

		public ProtocolDetail (Operations.OperationDetail detail, bool usePriceIn, long currencyId, string localization, long locationId)
			: base (detail, usePriceIn, currencyId, localization, locationId)
		{
		}
	}
}
