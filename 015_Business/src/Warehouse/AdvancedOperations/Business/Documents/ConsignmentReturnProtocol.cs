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
	/// Stores enough data for printing a consignment return document
	/// </summary>
	public class ConsignmentReturnProtocol : ConsignmentBaseProtocol<ConsignmentReturnDetail>
	{
		/// <summary> 
		/// Initializes a new instance of the <see cref="ConsignmentReturnProtocol"/> class.
		/// </summary>
		public ConsignmentReturnProtocol() : base() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ConsignmentReturnProtocol"/> class.
		/// </summary>
		/// <param name="consignmentReturn"></param>
		public ConsignmentReturnProtocol(ConsignmentReturn consignmentReturn) : base(consignmentReturn) { }

		public override string Name
		{
			get
			{
				return Translator.GetString("Consignment return protocol");
			}
		}

		public override string FormName
		{
			get
			{
				// This name selects the print form template, so it must match the template's name.
				return "ConsignmentReturnProtocol";
			}
		}

		[FormMemberMapping("receiptSubTitle")]
		public override string ReceiptSubTitle
		{
			get
			{
				// The subtitle is what distinguishes this printout from the consignment protocol,
				// which shares the base title.
				return Translator.GetString("CONSIGNOR RETURN");
			}
		}
	}
}
