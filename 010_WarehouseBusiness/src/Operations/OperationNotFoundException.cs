namespace Warehouse.Business.Operations
{
	/// <summary>No operation is saved under the number a page or dialog was asked to open.</summary>
	public class OperationNotFoundException : Exception
	{
		public OperationNotFoundException () : base ("The operation was not found.")
		{
		}
	}
}
