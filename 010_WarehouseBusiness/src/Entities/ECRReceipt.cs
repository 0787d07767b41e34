using System;
using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>A receipt a cash register printed: when, by whom, on which register, for what and how it was paid.</summary>
	public class ECRReceipt
	{
		/// <summary>The field of the receipt's time, as date filters name it.</summary>
		public static readonly DbField RealTime = DataField.ECRReceiptRealTime;

		[DbColumn (DataField.ECRReceiptId)]
		public long Id { get; set; } = -1;

		/// <summary>The time the receipt was printed.</summary>
		[DbColumn (DataField.ECRReceiptRealTime)]
		public DateTime UserRealTime { get; set; }

		[DbColumn (DataField.ECRReceiptUserName, 255)]
		public string UserName { get; set; } = string.Empty;

		/// <summary>The cash register that printed the receipt.</summary>
		[DbColumn (DataField.ECRReceiptECRID, 255)]
		public string ECRID { get; set; } = string.Empty;

		[DbColumn (DataField.ECRReceiptOperTypeName, 255)]
		public string OperTypeName { get; set; } = string.Empty;

		[DbColumn (DataField.ECRReceiptTotal)]
		public double Total { get; set; }

		[DbColumn (DataField.ECRReceiptInvoiceNo, 255)]
		public string InvoiceNo { get; set; } = string.Empty;

		/// <summary>The number of the operation the receipt was printed for.</summary>
		[DbColumn (DataField.ECRReceiptAcctNo)]
		public long AcctNo { get; set; }

		[DbColumn (DataField.ECRReceiptCardType, 255)]
		public string CardType { get; set; } = string.Empty;

		[DbColumn (DataField.ECRReceiptEntryMethod, 255)]
		public string EntryMethod { get; set; } = string.Empty;

		[DbColumn (DataField.ECRReceiptRecordNo, 255)]
		public string RecordNo { get; set; } = string.Empty;

		/// <summary>The fiscal device's number of the receipt.</summary>
		[DbColumn ("ReceiptId")]
		public long ReceiptId { get; set; }

		/// <summary>The code the tax authority verifies the receipt by.</summary>
		[DbColumn ("ECRReceiptCode")]
		public string ECRReceiptID { get; set; } = string.Empty;

		/// <summary>The receipt's counters as the fiscal device numbered it (the daily counter and Z report, with the time).</summary>
		[DbColumn ("Description")]
		public string Description { get; set; } = string.Empty;

		/// <summary>The operation the receipt was printed for.</summary>
		[DbColumn ("OperationId")]
		public long OperationId { get; set; }

		[DbColumn ("ReceiptType")]
		public ECRReceiptType ReceiptType { get; set; }

		/// <summary>The fiscal memory the receipt is in; an online fiscal device keeps there where the receipt is on its way to the tax service.</summary>
		[DbColumn ("ECRFMemoryID")]
		public string ECRFMemoryID { get; set; } = string.Empty;

		/// <summary>The kind of operation the receipt was printed for.</summary>
		public OperationType OperationType => Enum.TryParse (OperTypeName, out OperationType type) ? type : OperationType.Any;

		/// <summary>Stores the receipt's changes.</summary>
		public void CommitChanges ()
		{
			BusinessDomain.DataAccessProvider.SaveECRReceipt (this);
		}

		/// <summary>The receipts printed for the operation, in the order they were stored.</summary>
		public static List<ECRReceipt> GetForOperation (Operations.Operation operation)
		{
			return BusinessDomain.DataAccessProvider.GetECRReceiptsForOperation<ECRReceipt> (operation.Id);
		}

		/// <summary>The receipts printed for the operation of the type and number.</summary>
		public static List<ECRReceipt> Get (OperationType operationType, long operationId)
		{
			return BusinessDomain.DataAccessProvider.GetECRReceiptsForOperation<ECRReceipt> (operationId).Where (r => r.OperationType == operationType).ToList ();
		}

		/// <summary>Whether the device gave the receipt its unique sale number.</summary>
		public bool CheckContainsUniqueSaleNumber ()
		{
			return !string.IsNullOrEmpty (ECRReceiptID);
		}

		/// <summary>
		/// The receipts of the kind, printed on the device of that serial into that fiscal memory, with
		/// that verification code, from one day to another (both whole days included; a null
		/// matches any), in the order they were stored; at most <paramref name="count"/> of them.
		/// </summary>
		public static List<ECRReceipt> Get (ECRReceiptType? receiptTPType, int? count, string deviceSerial, string deviceOperator, string fiscalCode, DateTime? startDate, DateTime? endDate)
		{
			List<ECRReceipt> receipts = BusinessDomain.DataAccessProvider.GetECRReceipts<ECRReceipt> ((int?) receiptTPType, deviceSerial, deviceOperator, fiscalCode,
				startDate?.Date, endDate?.Date.AddDays (1).AddTicks (-1));
			return count == null ? receipts : receipts.Take (count.Value).ToList ();
		}

		/// <summary>
		/// Keeps a receipt printed for the operation: the one given (stored again where it was), else a new one, is stored for the
		/// operation with its kind, the register that printed it and its total (the operation's when
		/// none is given), and the operation carries it from then on.
		/// </summary>
		public static void OnCashReceiptCreated (Operations.Operation operation, ECRReceipt receipt, ECRReceiptType receiptType, string ecrId, double? total)
		{
			receipt = receipt ?? new ECRReceipt ();
			receipt.OperationId = operation.Id;
			receipt.OperTypeName = operation.OperationType.ToString ();
			receipt.ReceiptType = receiptType;
			receipt.ECRID = ecrId ?? receipt.ECRID;
			receipt.Total = total ?? operation.TotalPlusVAT;
			receipt.UserName = BusinessDomain.LoggedUser?.Name ?? string.Empty;
			receipt.UserRealTime = BusinessDomain.Now;
			BusinessDomain.DataAccessProvider.SaveECRReceipt (receipt);
			if (operation is Operations.IReceiptOperation receiptOperation)
				receiptOperation.Receipt = receipt;
		}

		/// <summary>Deletes the stored receipt, as the payments of its sale are annulled.</summary>
		public void Delete ()
		{
			BusinessDomain.DataAccessProvider.DeleteECRReceipt (Id);
		}
	}
}
