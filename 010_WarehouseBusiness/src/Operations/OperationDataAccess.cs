using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	/// <summary>The operations' writes that the data provider takes for the kinds of operation.</summary>
	public static class OperationDataAccess
	{
		/// <summary>Saves the operation with the lines under its type and number, in one transaction; a new operation gets its number.</summary>
		public static void AddUpdateOperation<T> (this DataProvider provider, Operation<T> operation, IEnumerable<T> details) where T : OperationDetail
		{
			operation.CommitOperation (details);
		}
	}
}
