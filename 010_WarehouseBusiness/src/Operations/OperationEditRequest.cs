using Warehouse.Business.Entities;

namespace Warehouse.Business.Operations
{
	/// <summary>
	/// The changes to an operation that another site manages, sent to that site to be made there:
	/// the changed operation and its payments.
	/// </summary>
	public class OperationEditRequest
	{
		public Operation Operation { get; set; }

		public Payment [] Payments { get; set; }
	}
}
