/*
 * Implements the debit note as an add-in business operation that carries payments and a document
 * number. Commit looks up a price group for the partner and location. CommitChanges then builds
 * the payment arrays and calls Save. Save runs inside one database transaction: it snapshots the
 * note, optionally runs automatic production, assigns a new id when the state requires one and
 * writes the details through the data provider extender. It then commits the payments, whose cash
 * entries UpdateCashBook turns into outgoing cash book records. A note can also be cloned into a
 * Sale, or annulled together with its linked document.
 */
using System; 
using System.Linq;
using System.Collections.Generic;
using Mono.Addins;
using Warehouse.AdvancedOperations.Documents;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.AdvancedOperations.Operations
{
	[Extension("/Warehouse/Business/Operations")]
	public class DebitNote : Operation<DebitNoteDetail>, IAdditionalOperation
	{
		/// <summary>
		/// _number and _numberString are kept in step only by the Number and NumberString setters.
		/// </summary>
		private long _number;
		private string _numberString;
		/// <summary>
		/// Fallback price group for CommitChanges when no argument is given; it can only be set
		/// through the write-only CommitPriceGroup.
		/// </summary>
		private PriceGroup? _commitPriceGroup;

		public DebitNote()
			: base()
		{
			operationType = OperationType.DebitNote;
		}

		#region Properties

		public long Number {
			get { return this._number; }
			// Values below 1 clear the string; for example, 0 gives an empty NumberString, and 12
			// gives the invoice-style formatted number.
			set {
				this._number = value;
				this._numberString = (value < 1) ? string.Empty : DocumentBase<InvoiceDetail>.GetFormattedDocumentNumber(value);
			}
		}

		[DbColumn (DataField.DocumentNumber)]
		public string NumberString {
			get { return this._numberString; }
			// The string is stored as given, not reformatted. A non-numeric value such as "abc"
			// makes TryParse set _number to 0.
			set {
				this._numberString = value;	
				long.TryParse(value, out this._number);
			}
		}

		public PriceGroup? CommitPriceGroup {
			set { this._commitPriceGroup = value; }
		}

		#endregion

		#region IAdditionalOperation members

		/// <summary>
		/// The argument wins over _commitPriceGroup; if neither has a value, an
		/// ArgumentNullException is thrown before any payment is created.
		/// </summary>
		public void CommitChanges (PriceGroup? priceGroup = null) {
			if (!priceGroup.HasValue) {
				priceGroup = this._commitPriceGroup;
			}
			if (!priceGroup.HasValue) {
				throw new ArgumentNullException ("priceGroup");
			}
			Payment[] addedPayments, deletedPayments;
			this.CreatePayments (out deletedPayments, out addedPayments);
			this.Save (deletedPayments, addedPayments, priceGroup.Value);
		}

		public override void CommitPayments () {
			base.CommitPayments (false);
		}

		public override void Commit () {
			this.CommitChanges (GetPriceGroup (this.partnerId, this.locationId));
		}

		#region Save

		private void Save (Payment[] addedPayments, Payment[] deletedPayments, PriceGroup priceGroup) 
		{
			bool keepOldDetails = true;
			var transaction = new DbTransaction (BusinessDomain.DataAccessProvider);

			try {
				// The snapshot is taken before the id or any payment is changed below.
				transaction.SnapshotObject (this, false);

				if (BusinessDomain.AppConfiguration.AutoProduction) {
					this.AutomaticProduction (this.locationId);
				}
				
				// Save main operation
				if (this.State == OperationState.Pending || this.State == OperationState.Edit) {
					// A fresh id means every payment passed in is re-pointed to it, and old
					// details are not kept.
					this.id = this.CreateNewId ();
					
					foreach (Payment pay in addedPayments) {
						transaction.SnapshotObject (pay, false);
						pay.OperationId = this.id;
					}
					foreach (Payment pay in deletedPayments) {
						transaction.SnapshotObject (pay, false);
						pay.OperationId = this.id;
					}
					keepOldDetails = false;
				}
				
				// Save the details
				this.LotsEvaluate (base.Details);
				// The chosen price group is mapped to its item price field, so the details are
				// written with the prices of that group.
				Configuration.DataProviderExtender.AddUpdateDebitNote (this, this.details.ToArray(), BusinessDomain.AppConfiguration.AllowNegativeAvailability, Item.GetPriceGroupField (priceGroup));

				this.LogChanges(false);

				// Save payments
				base.CommitPayments (addedPayments, deletedPayments, keepOldDetails, true);

				// Only an operation that kept its id prunes details that have become empty.
				if (keepOldDetails) {
					base.RemoveAllEmptyDetails ();
				}

				transaction.Complete ();
			} finally {
				transaction.Dispose ();
			}
		}

		protected override void UpdateCashBook (IEnumerable<Payment> paidPayments) {
			// Only payments with a negative Id and a Cash base type get a cash book entry, and it
			// is recorded as an outgoing DebitNoteExpense.
			var addedPayments = paidPayments.Where (pay => pay.Id < 0 && pay.Type.BaseType == BasePaymentType.Cash).Select (pay => {
				var cashBookEntry = new CashBookEntry(pay);
				cashBookEntry.PaymentDirection = TurnoverDirection.Out;
				cashBookEntry.LocationId = this.LocationId;
				cashBookEntry.TurnoverType = TurnoverType.DebitNoteExpense;
				cashBookEntry.DescriptionTemplate = Translator.GetString ("Debit Note payment for document {0}");
				return cashBookEntry;
			}).ToArray ();
			
			// The note number is cast to int so the cash book can fill the {0} placeholder of the
			// description template.
			base.UpdateCashBook (addedPayments, (int) this.Number);
		}

		#endregion

		#endregion

		protected override string LogVoidOperation () {
			return Translator.GetString(/*~*/"Debit Note {0} voided");
		}

		protected override string LogEditOperation () {
			return Translator.GetString(/*~*/"Debit Note {0} modified");
		}

		public override void LoadDetails () {
			base.LoadDetails (false);
		}

		#region Conversions

		/// <summary>
		/// A detail is copied when it is new (DetailId below 0) or when skipOldDetails is false. Of
		/// those, new details with zero quantity are dropped. For example, with skipOldDetails
		/// true, DetailId 5 is skipped, DetailId -1 with quantity 0 is skipped, and DetailId -1
		/// with quantity 2 becomes a SaleDetail with DetailId -1.
		/// </summary>
		public Sale CreateSale (bool skipOldDetails) {
			Sale sale = base.CloneOperationBody<Sale> ();
			sale.OperationType = OperationType.Sale;

			sale.Payments.AddRange (this.Payments);

			foreach (var debitNoteDetail in this.details) { 
				if (debitNoteDetail.DetailId < 0 || !skipOldDetails) {
					if (debitNoteDetail.DetailId >= 0 || !debitNoteDetail.Quantity.IsZero ()) { 
						sale.Details.Add (new SaleDetail(debitNoteDetail) { DetailId = -1 });
					}
				}
			}
			return sale;
		}

		#endregion

		#region Voiding

		/// <summary>
		/// Details are loaded and then cleared before CommitChanges, so the saved note ends up with
		/// cleared details. The linked document is deleted in the same outer transaction, and only
		/// when one is found for this id.
		/// </summary>
		public override void Annul () {
			this.LoadDetails ();
			this.ClearDetails (true);
			
			var transaction = new DbTransaction (BusinessDomain.DataAccessProvider);
			
			try { 
				this.CommitChanges (GetPriceGroup (this.PartnerId, this.LocationId));

				// Annul document
				long? documentId = Warehouse.AdvancedOperations.Documents.DebitNoteDocument.GetNumberByOperationId (this.Id);
				if (documentId.HasValue) {
					Warehouse.AdvancedOperations.Documents.DebitNoteDocument.Delete (documentId.Value);
				}
				transaction.Complete ();
			} finally {                    
				transaction.Dispose ();                
			}
		}

		#endregion

		#region Static getters
		
		/// <summary>
		/// Partner and location filters are added to the query before the provider call.
		/// </summary>
		public static LazyListModel<DebitNote> GetAll(DataQuery dataQuery) {
			Operation.AddPartnerLocationFilters (ref dataQuery, true, true);
			return Configuration.DataProviderExtender.GetAllDebitNotes<DebitNote> (dataQuery);
		}

		public static LazyListModel<DebitNoteDocument> GetAllDocuments(DataQuery dataQuery, bool getPurchaseTotal = false) {
			Operation.AddPartnerLocationFilters (ref dataQuery, true, true);
			return Configuration.DataProviderExtender.Provider.GetAllDocuments<DebitNoteDocument> (dataQuery, DocumentType.NonInvoice, getPurchaseTotal, OperationType.DebitNote);
		}

		public static DebitNote GetById(long noteId) {
			var debitNote = BusinessDomain.DataAccessProvider.GetOperationWithPartnerById<DebitNote> (OperationType.DebitNote, noteId);
			if (debitNote != null) {
				debitNote.LoadDetails ();
				// IsDirty is reset because LoadDetails changed the object after it was read.
				debitNote.IsDirty = false;
			}
			return debitNote;
		}

		#endregion

		#region IAdditionalOperation members

		public OperationType Type {
			get { return this.OperationType; }
		}

		public Operation GetByOperationId (long operationId) {
			return GetById (operationId);
		}

		/// <summary>
		/// A debit note never reports a pending operation; this always returns null.
		/// </summary>
		public Operation GetPendingOperation (long pId, long lId) {
			return null;
		}

		#endregion
	}
}
