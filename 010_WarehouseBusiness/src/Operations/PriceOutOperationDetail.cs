namespace Warehouse.Business.Operations
{
	/// <summary>A detail valued at its sale price, as in documents given to customers.</summary>
	public class PriceOutOperationDetail : OperationDetail
	{
	}
}
