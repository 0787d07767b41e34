using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	public abstract partial class Operation
	{
		/// <summary>The fields that report queries on operations filter and show.</summary>
		public static class Fields
		{
			public static readonly DbField PaymentDate = DataField.PaymentDate;
			public static readonly DbField LocationId = DataField.OperationLocationId;
			public static readonly DbField UserId = DataField.OperationUserId;
		}
	}
}
