/*
 * Holds the data for one print-server cash receipt as plain get/set properties over private
 * fields. The object performs no validation or computation. The two list properties create an
 * empty list on first read if none was assigned, so callers can add detail ids and payments
 * directly.
 */
using System;
using System.Collections.Generic;
using Warehouse.Data;
// ReSharper disable InconsistentNaming

namespace Warehouse.Hardware.Obrarix.PrintServer
{
	public class PrintServerCashReceipt
	{
		#region Private members

		private string operationId;
		/// <summary>
		/// Null here means no operation type was given.
		/// </summary>
		private OperationType? operationType;
		private string location;
		private string usn;
		private string ecrReceiptId;
		/// <summary>
		/// This is not nullable, so an unset timestamp reads as DateTime.MinValue.
		/// </summary>
		private DateTime ecrReceiptTimestamp;
		private string ecrFMemoryId;
		/// <summary>
		/// Null means the receipt has no invoice.
		/// </summary>
		private Int64? invoiceId;
		private bool invoiceOriginal;
		private bool retainECRReceipt;
		private bool manualCancelOnError;
		private List<Int64> detailIds;
		private List<PrintServerCashReceiptPayment> payments;

		#endregion

		#region Constructors

		public PrintServerCashReceipt()
		{
		}

		#endregion

		public string OperationId
		{
			get => this.operationId;
			set => this.operationId = value;
		}

		public OperationType? OperationType
		{
			get => this.operationType;
			set => this.operationType = value;
		}

		public string Location
		{
			get => this.location;
			set => this.location = value;
		}

		public string USN
		{
			get => this.usn;
			set => this.usn = value;
		}

		public string ECRReceiptID
		{
			get => this.ecrReceiptId;
			set => this.ecrReceiptId = value;
		}

		public DateTime ECRReceiptTimestamp
		{
			get => this.ecrReceiptTimestamp;
			set => this.ecrReceiptTimestamp = value;
		}

		public string ECRFMemoryID
		{
			get => this.ecrFMemoryId;
			set => this.ecrFMemoryId = value;
		}

		public Int64? InvoiceId
		{
			get => this.invoiceId;
			set => this.invoiceId = value;
		}

		public bool InvoiceOriginal
		{
			get => this.invoiceOriginal;
			set => this.invoiceOriginal = value;
		}

		public bool RetainECRReceipt
		{
			get => this.retainECRReceipt;
			set => this.retainECRReceipt = value;
		}

		public bool ManualCancelOnError
		{
			get => this.manualCancelOnError;
			set => this.manualCancelOnError = value;
		}

		public List<long> DetailIds
		{
			// The list is created on first read. Assigning null does not make later reads return
			// null, because the next read creates a fresh empty list.
			get => this.detailIds ?? (this.detailIds = new List<long>());
			set => this.detailIds = value;
		}

		public List<PrintServerCashReceiptPayment> Payments
		{
			// This uses the same lazy creation as DetailIds. Each entry pairs a payment type id
			// with an amount.
			get => this.payments ?? (this.payments = new List<PrintServerCashReceiptPayment>());
			set => this.payments = value;
		}
	}
}
