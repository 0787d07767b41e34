using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	public partial class Payment
	{
		/// <summary>When the payment was entered.</summary>
		public DateTime TimeStamp { get; set; } = BusinessDomain.Now;

		/// <summary>
		/// Saves money paid before there is an operation for it: a paid incoming payment under a
		/// number of its own.
		/// </summary>
		public Payment CommitAdvance ()
		{
			Mode = PaymentMode.Paid;
			OperationType = OperationType.IncomingPayment;
			OperationId = BusinessDomain.DataAccessProvider.CreateNewOperationId (OperationType, LocationId, OperationState.Default);
			return CommitChanges ();
		}
	}
}
