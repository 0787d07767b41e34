using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	public class SaleDetail : OperationDetail
	{
	}

	/// <summary>
	/// Goods sold to a partner from a location.
	/// </summary>
	public class Sale : Operation<SaleDetail>
	{
		public Sale ()
		{
			operationType = OperationType.Sale;
		}

		/// <summary>What the fiscal device signed the sale's receipt with, when it gave a signature.</summary>
		public SaleSignature Signature { get; set; }

		/// <summary>The fiscal receipt the sale was printed on.</summary>
		public ECRReceipt Receipt { get; set; }

		public static Sale GetById (long id)
		{
			return GetById<Sale> (OperationType.Sale, id);
		}

		/// <summary>
		/// The operations of the type (sales for Any) that the query's filters let through, each
		/// with its details; the query's date filters look at CreateDate, the operation's date.
		/// Every document state is listed.
		/// </summary>
		public static List<Sale> GetAll (DataQuery query, OperationType operationType, OperationDocumentState documentState)
		{
			List<Sale> sales = BusinessDomain.DataAccessProvider.ExecuteDataQuery<Sale> (query ?? new DataQuery (),
				@"SELECT Acct AS Id, OperType AS OperationType, PartnerID AS PartnerId, ObjectID AS LocationId, UserID AS UserId,
  OperatorID AS LoggedUserId, Date, Date AS CreateDate, UserRealTime AS TimeStamp FROM operations
  WHERE ID IN (SELECT MIN(ID) FROM operations WHERE OperType = @type GROUP BY Acct)",
				new DbParam ("type", operationType == OperationType.Any ? OperationType.Sale : operationType)).ToList ();
			foreach (Sale sale in sales)
				sale.LoadDetails ();
			return sales;
		}
	}
}
