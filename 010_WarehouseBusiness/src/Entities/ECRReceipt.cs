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
	}
}
