/*
 * Holds the content of one print-server receipt: title and title type, order and invoice
 * references, partner, user and location names, and a ToClient flag. It also has three lists:
 * mixed Lines, item Details and ModifiedDetails. Nullable fields use null to mean "not given".
 * Each list is created empty on first read when none was assigned, so callers can add entries
 * without checking for null.
 */
using System;
using System.Collections.Generic;
using Warehouse.Business;

// ReSharper disable once CheckNamespace

namespace Warehouse.Hardware.Obrarix.PrintServer
{
	public class PrintServerReceipt
	{
		#region Private members

		private ReceiptTitleType? titleType;
		private Int64? orderId;
		private Int64? invoiceId;
		/// <summary>
		/// This is nullable, unlike the cash receipt's InvoiceOriginal, so "unknown" can be told
		/// apart from false.
		/// </summary>
		private bool? invoiceOriginal;
		private string title;
		private string partnerName;
		private string userName;
		private string locationName;
		private bool toClient;
		private List<PrintServerReceiptLine> lines;
		private List<PrintServerReceiptLineItem> details;
		private List<PrintServerReceiptLineModifiedItem> modifiedDetails;

		#endregion

		#region Constructors

		public PrintServerReceipt()
		{
		}

		#endregion

		public ReceiptTitleType? TitleType
		{
			get => this.titleType;
			set => this.titleType = value;
		}

		public Int64? OrderId
		{
			get => this.orderId;
			set => this.orderId = value;
		}

		public Int64? InvoiceId
		{
			get => this.invoiceId;
			set => this.invoiceId = value;
		}

		public bool? InvoiceOriginal
		{
			get => this.invoiceOriginal;
			set => this.invoiceOriginal = value;
		}

		public string Title
		{
			get => this.title;
			set => this.title = value;
		}

		public string PartnerName
		{
			get => this.partnerName;
			set => this.partnerName = value;
		}

		public string UserName
		{
			get => this.userName;
			set => this.userName = value;
		}

		public string LocationName
		{
			get => this.locationName;
			set => this.locationName = value;
		}

		public bool ToClient
		{
			get => this.toClient;
			set => this.toClient = value;
		}

		public List<PrintServerReceiptLine> Lines
		{
			// Any PrintServerReceiptLine subtype can go here, so text, key-value and item lines
			// can share one ordered list.
			get => this.lines ?? (this.lines = new List<PrintServerReceiptLine>());
			set => this.lines = value;
		}

		public List<PrintServerReceiptLineItem> Details
		{
			// Details holds only plain item lines; modified items go to ModifiedDetails.
			get => this.details ?? (this.details = new List<PrintServerReceiptLineItem>());
			set => this.details = value;
		}

		public List<PrintServerReceiptLineModifiedItem> ModifiedDetails
		{
			// Reads with no list set get a new empty list, the same as Details.
			get => this.modifiedDetails ?? (this.modifiedDetails = new List<PrintServerReceiptLineModifiedItem>());
			set => this.modifiedDetails = value;
		}
	}
}
