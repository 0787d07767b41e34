using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Operations
{
	public class SaleDetail : OperationDetail
	{
		public SaleDetail ()
		{
		}

		/// <summary>A line with the item, quantity and prices of another operation's line; a full copy takes its id too.</summary>
		public SaleDetail (OperationDetail detail, bool fullCopy)
		{
			Populate (detail, fullCopy);
		}
	}

	/// <summary>
	/// Goods sold from a location, whose lines are of type T: the sale itself, and the kinds of sale
	/// the add-ins bring (a consignment sale, a sale's description). It keeps values beside it and
	/// the cash register's receipt it was printed on.
	/// </summary>
	public class Sale<T> : OperationWithPropertiesBase<T>, IReceiptOperation where T : SaleDetail, new ()
	{
		/// <summary>Raised when a sale is saved.</summary>
		public static event EventHandler<Sale<T>> Committed;

		/// <summary>A sale takes its goods out of the location.</summary>
		protected override int Sign => -1;

		/// <summary>The receipt of the cash register the sale was printed on, or null.</summary>
		public ECRReceipt Receipt { get; set; }

		/// <summary>Saves the sale with its lines and the values kept beside it (Properties).</summary>
		public override void Commit ()
		{
			bool existed = id >= 0;
			base.Commit ();
			CommitPropertiesAndFinalize (existed);
			Committed?.Invoke (this, this);
		}

		/// <summary>What the fiscal device signed the sale's receipt with, when it gave a signature.</summary>
		public SaleSignature Signature { get; set; }

		/// <summary>What the sale stands for under the operation that made it (a booking's lines, a payment, a deposit); kept with the sale.</summary>
		public OperationProperty.ChildOperationType ChildOperationType
		{
			get => (OperationProperty.ChildOperationType) (GetIntPropertyValue ("ChildOperationType") ?? 0);
			set => SetPropertyValue ("ChildOperationType", value == OperationProperty.ChildOperationType.None ? (long?) null : (long) value);
		}

		/// <summary>Ties the sale to the operation that made it, kept with the sale under ReferenceDocumentId (its number); the room a caller names is the sale's own location.</summary>
		public void SetParentOperationPropertyValue (Operation parent, string locationId)
		{
			SetPropertyValue ("ReferenceDocumentId", parent.Id);
		}

		/// <summary>The receipts printed for the sale, and their count.</summary>
		public List<ECRReceipt> ECRReceiptsList => ECRReceipt.GetForOperation (this);
		public int TotalECRReceiptsCount => ECRReceiptsList.Count;

		/// <summary>The sale's total with VAT in the base currency.</summary>
		public double ConvertedTotalAmount => TotalPlusVATInBaseCurrency;

		/// <summary>
		/// Before the sales are annulled: true when none of them was printed on a fiscal device. A
		/// printed receipt is annulled on its device, which nothing here does, so then it is false and nothing is annulled.
		/// </summary>
		public static bool PrintCashReceiptAnnulment (List<Sale> sales)
		{
			return sales.All (s => s.Id < 0 || ECRReceipt.Get (s.OperationType, s.Id).All (r => r.ReceiptType != ECRReceiptType.FiscalReceipt));
		}

		/// <summary>The plain sale that stands for this one, as it is printed and paid.</summary>
		public virtual Sale GetSale ()
		{
			return this as Sale;
		}

		/// <summary>The sale of the number, of whichever kind it was saved as, or null when it is no sale of this kind.</summary>
		public static Sale<T> GetById (long id)
		{
			int? type = BusinessDomain.DataAccessProvider.ExecuteScalar<int?> ("SELECT MIN(OperType) FROM operations WHERE Acct = @id", new DbParam ("id", id));
			return type.HasValue ? Operation.GetById ((OperationType) type.Value, id) as Sale<T> : null;
		}

		/// <summary>The sale of the kind TSale and the number, with its lines, or null.</summary>
		public static TSale GetById<TSale> (long id) where TSale : Sale<T>, new ()
		{
			TSale sale = GetById<TSale> (new TSale ().OperationType, id);
			if (sale != null)
				sale.IsDirty = false;
			return sale;
		}

		/// <summary>The sale of the kind TSale kept pending for the partner at the location, with its lines, or null.</summary>
		public static TSale GetPending<TSale> (long partnerId, long locationId, long? refDocId) where TSale : Sale<T>, new ()
		{
			TSale sale = BusinessDomain.DataAccessProvider.GetPendingOperationWithPartner<TSale> (new TSale ().OperationType, partnerId, locationId);
			if (sale != null) {
				sale.LoadDetails (refDocId: refDocId);
				sale.IsDirty = false;
			}
			return sale;
		}

		/// <summary>
		/// The operations of the type (sales for Any) that the query's filters let through, each
		/// with its details; the query's date filters look at CreateDate, the operation's date, and its
		/// location filter at OperationLocationId.
		/// Every document state is listed.
		/// </summary>
		public static List<Sale> GetAll (DataQuery query, OperationType operationType, OperationDocumentState documentState)
		{
			List<Sale> sales = BusinessDomain.DataAccessProvider.ExecuteDataQuery<Sale> (query ?? new DataQuery (),
				@"SELECT Acct AS Id, OperType AS OperationType, PartnerID AS PartnerId, ObjectID AS LocationId, UserID AS UserId,
  OperatorID AS LoggedUserId, Date, Date AS CreateDate, UserRealTime AS TimeStamp, ObjectID AS OperationLocationId FROM operations
  WHERE ID IN (SELECT MIN(ID) FROM operations WHERE OperType = @type GROUP BY Acct)",
				new DbParam ("type", operationType == OperationType.Any ? OperationType.Sale : operationType)).ToList ();
			foreach (Sale sale in sales)
				sale.LoadDetails ();
			return sales;
		}

		/// <summary>
		/// The sales that the query lets through and no invoice is issued for, each with its
		/// details; with <paramref name="onlyFullyPaid"/> only those whose payments cover their total.
		/// </summary>
		public static LazyListModel<Sale> GetAllUnInvoiced (DataQuery query, bool onlyFullyPaid)
		{
			IEnumerable<Sale> sales = BusinessDomain.DataAccessProvider.ExecuteDataQuery<Sale> (query ?? new DataQuery (),
				@"SELECT Acct AS Id, OperType AS OperationType, PartnerID AS PartnerId, ObjectID AS LocationId, UserID AS UserId,
  OperatorID AS LoggedUserId, Date, Date AS CreateDate, UserRealTime AS TimeStamp FROM operations
  WHERE ID IN (SELECT MIN(ID) FROM operations WHERE OperType = @type GROUP BY Acct)
  AND Acct NOT IN (SELECT OperationID FROM invoices WHERE OperationType = @type)",
				new DbParam ("type", OperationType.Sale)).ToList ();
			foreach (Sale sale in sales)
				sale.LoadDetails ();
			if (onlyFullyPaid)
				sales = sales.Where (s => Payment.GetForOperation (s, PaymentMode.Paid).Sum (p => p.Quantity) >= s.TotalPlusVAT - 0.005).ToList ();
			return new LazyListModel<Sale> (sales);
		}
	}

	/// <summary>
	/// Goods sold to a partner from a location.
	/// </summary>
	public class Sale : Sale<SaleDetail>, ISignedOperation
	{
		public Sale ()
		{
			operationType = OperationType.Sale;
		}

		/// <summary>Takes the change out of the payments: what is paid over the total comes off the last payments made, so they add up to the total.</summary>
		public void SubtractChange ()
		{
			double change = Payments.Where (p => p.Mode == PaymentMode.Paid).Sum (p => p.Quantity) - TotalPlusVAT;
			foreach (Payment payment in Payments.Where (p => p.Mode == PaymentMode.Paid).Reverse ().ToList ()) {
				if (change <= 0)
					break;
				double taken = Math.Min (change, payment.Quantity);
				payment.Quantity -= taken;
				change -= taken;
			}
		}

		/// <summary>What the fiscal device signed the sale's receipt with, when it gave a signature.</summary>
		public SaleSignature Signature { get; set; }

		/// <summary>The cash paid for the sales that the query lets through.</summary>
		public static double GetCashIncome (DataQuery query)
		{
			return GetAll (query, OperationType.Sale, OperationDocumentState.Any)
				.SelectMany (s => Payment.GetForOperation (s, PaymentMode.Paid))
				.Where (p => p.Type.BaseType == BasePaymentType.Cash)
				.Sum (p => p.Quantity);
		}

		public new static Sale GetById (long id)
		{
			return GetById<Sale> (OperationType.Sale, id);
		}

		/// <summary>Copies of the lines, with the lines of the same item, price, discount and note made one.</summary>
		public Warehouse.Data.DataBinding.BindList<SaleDetail> GetCombinedDetails ()
		{
			var result = new Warehouse.Data.DataBinding.BindList<SaleDetail> ();
			foreach (SaleDetail detail in Details) {
				SaleDetail same = result.FirstOrDefault (d => d.ItemId == detail.ItemId && d.PriceOut.IsEqualTo (detail.PriceOut) &&
					d.Discount.IsEqualTo (detail.Discount) && d.Note == detail.Note);
				if (same != null)
					same.Quantity += detail.Quantity;
				else
					result.Add ((SaleDetail) detail.Clone ());
			}
			return result;
		}
	}
}
