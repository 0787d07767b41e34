using Warehouse.Business.Documents;

namespace Warehouse.Business.Operations
{
	public partial class FinalizeOperationOptions
	{
		/// <summary>The invoice that SaveInvoice saves.</summary>
		public Invoice Invoice { get; set; }
	}
}
