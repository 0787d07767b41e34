using Mono.Addins;
using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	/// <summary>
	/// A kind of operation that an add-in brings (an offer, an order, a note) and registers at
	/// /Warehouse/Business/Operations; Operation.GetById reads an operation of its type through it.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Business/Operations")]
	public interface IAdditionalOperation
	{
		OperationType Type { get; }

		Operation GetByOperationId (long operationId);

		Operation GetPendingOperation (long pId, long lId, long? refDocId);
	}
}
