using Warehouse.Business.Entities;

namespace Warehouse.Business.Operations
{
	/// <summary>An operation printed on a cash register's receipt.</summary>
	public interface IReceiptOperation
	{
		ECRReceipt Receipt { get; set; }
	}

	/// <summary>An operation whose receipt the fiscal device signs.</summary>
	public interface ISignedOperation
	{
		SaleSignature Signature { get; set; }
	}
}
