using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	public partial class OperationDetail
	{
		/// <summary>The fields that report queries on operation lines filter and show.</summary>
		public static class Fields
		{
			/// <summary>The line's discount, all discounts taken together.</summary>
			public static readonly DbField CumulativeDiscount5 = DataField.OperationDetailDiscount;
		}
	}
}
