using System.Linq;
using System.Text;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Documents;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using Warehouse.AdvancedOperations.Business.Operations;

namespace Warehouse.AdvancedOperations.Business.Documents
{
	/// <summary>
	/// The base class of the protocol for consignment
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public abstract class ConsignmentBaseProtocol<T> : Receipt where T : OperationDetail, new()
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ConsignmentBaseProtocol&lt;T&gt;"/> class.
		/// </summary>
		protected ConsignmentBaseProtocol() : base() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ConsignmentBaseProtocol&lt;T&gt;"/> class.
		/// </summary>
		/// <param name="consignment"></param>
		protected ConsignmentBaseProtocol(Operation<T> consignment) : this()
		{
			// General properties are filled first so the recipient, supplier and location set
			// below are not overwritten by them.
			this.FillGeneralProperties(consignment);

			this.FillRecipient(consignment.PartnerId, false);

			this.FillSupplier(consignment.LocationId);
			// The printed location is the operation's second location, while the supplier is
			// filled from the first.
			this.Location = consignment.Location2;

			double receiptVat = consignment.VAT;

			// VAT is always shown separately; only how Total is derived changes. With VAT
			// included, a total of 120 and VAT of 20 print as 100 + 20 = 120; otherwise a total of
			// 100 prints as 100 + 20 = 120.
			if (BusinessDomain.AppConfiguration.VATIncluded)
			{
				this.Total = consignment.Total - receiptVat;
				this.Vat = receiptVat;
				this.TotalPlusVat = consignment.Total;
			}
			else
			{
				this.Total = consignment.Total;
				this.Vat = receiptVat;
				this.TotalPlusVat = consignment.Total + receiptVat;
			}

			// Details with zero quantity are dropped so they never appear as printed lines.
			this.LoadReceiptDetails(consignment.Details.Where(a => !Number.IsZero(a.Quantity)).Select(a => new ReceiptDetail(a, false, 1, null, consignment.LocationId)));
		}

		/// <summary>
		/// The document's full name.
		/// </summary>
		[FormMemberMapping("receiptTitle")]
		public override string ReceiptTitle
		{
			get
			{
				return Translator.GetString("PROTOCOL FOR CONSIGNMENT");
			}
		}

		/// <summary>
		/// Gets the localized 'Consignor' label text.
		/// </summary>
		[FormMemberMapping("consignorLabel")]
		public static string ConsignorLabel
		{
			get
			{
				return Translator.GetString("Consignor");
			}
		}

		/// <summary>
		/// Gets the localized 'Consignee' label text.
		/// </summary>
		[FormMemberMapping("consigneeLabel")]
		public static string ConsigneeLabel
		{
			get
			{
				return Translator.GetString("Consignee");
			}
		}
	}
}
