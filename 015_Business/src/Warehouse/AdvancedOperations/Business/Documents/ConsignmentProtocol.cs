/*
 * Prints a consignment protocol. The base class fills the partner, locations, VAT totals and
 * non-zero lines from a consignment operation, and this class supplies only the document name, the
 * form name and the subtitle.
 */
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
	/// The consignment protocol
	/// </summary>
	public class ConsignmentProtocol : ConsignmentBaseProtocol<ConsignmentDetail>
	{
		public ConsignmentProtocol() { }

		/// <param name="consignmentReturn"></param>
		public ConsignmentProtocol(Operation<ConsignmentDetail> consignmentReturn) : base(consignmentReturn) { }

		public override string Name
		{
			get
			{
				return Translator.GetString("Protocol for Consignment");
			}
		}

		public override string FormName
		{
			get
			{
				return "ConsignmentProtocol";
			}
		}

		/// <summary>
		/// The subtitle goes to the form's receiptSubTitle field and is shown under the title the
		/// base class provides.
		/// </summary>
		[FormMemberMapping("receiptSubTitle")]
		public override string ReceiptSubTitle
		{
			get
			{
				return Translator.GetString("CONSIGNMENT");
			}
		}
	}
}
