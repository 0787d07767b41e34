/*
 * Models a credit note operation: its number, saving with payments, cash book entries, annulment
 * and lookups. Commit splits the payments into paid and unpaid ones. SaveCreditNote then gives a
 * new note a fresh id, points the payments at it, writes the note and its details, and commits the
 * payments, all inside one transaction. Annul clears the details, commits that state and deletes
 * the linked credit note document. CreditNoteDetail supplies the per-line discount handling.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Business.Entities;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Mono.Addins;
using static Configuration;

namespace Warehouse.AdvancedOperations.Operations
{
	/// <summary>
	/// Credit note.
	/// </summary>
	[Extension (Path = "/Warehouse/Business/Operations")]
	public class CreditNote: Business.Operations.Operation<CreditNoteDetail>, Business.Operations.IAdditionalOperation
	{
		long number;
		string numberString;

		public CreditNote ()
		{
			operationType = OperationType.CreditNote;
		}

		public long Number{
			get {
				return number;
			}
			set {
				number = value;
				// Values below 1 mean no number yet, so the text form is empty; for example,
				// Number = 0 gives an empty NumberString.
				numberString = value <1 ? string.Empty : DocumentBase<InvoiceDetail>.GetFormattedDocumentNumber(value);
			}
		}

		[DbColumn(DataField.NumberString)]
		public string NumberString{
			get {
				return numberString;
			}
			set {
				numberString = value;
				// TryParse writes 0 into number when the text is not a plain integer, while
				// numberString keeps the raw text.
				long.TryParse (value, out number);
			}
		}

		#region implemented abstract members of Operation

		public override void CommitPayments ()
		{
			CommitPayments (false);
		}

		public override void Commit ()
		{
			Payment[] paidPayments, unpaidPayments;

			base.CreatePayments (out paidPayments, out unpaidPayments);

			SaveCreditNote (paidPayments, unpaidPayments);
		}

		void SaveCreditNote (Payment[] paidPayment, Payment[] unpaidPayment)
		{
			bool isOperationExisting = true;

			using (var dbTransaction = new DbTransaction(BusinessDomain.DataAccessProvider)) {
				dbTransaction.SnapshotObject (this);
				// Only new or NoStore operations get a new id here; every snapshot is taken before
				// the id and the payments' OperationId change.
				if (State == OperationState.New || State == OperationState.NoStore) {
					id = CreateNewId ();
					foreach (Payment payment in paidPayment) {
						dbTransaction.SnapshotObject (payment);
						payment.OperationId = id;
					}

					foreach (Payment payment in unpaidPayment) {
						dbTransaction.SnapshotObject (payment);
						payment.OperationId = id;
					}

					isOperationExisting = false;
				}

				// The note and its details are written before the payments are committed, with the
				// negative availability setting passed through.
				DataProviderExtender.AddUpdateCreditNote(this, details.ToArray(), BusinessDomain.AppConfiguration.AllowNegativeAvailability);

				InvalidateItemsCache();
				base.CommitPayments (paidPayment, unpaidPayment, isOperationExisting, true);

				// Empty detail rows are removed only for an operation that existed before this
				// save.
				if (isOperationExisting) base.RemoveAllEmptyDetails ();
				dbTransaction.Complete ();
			}
		}

		protected override void UpdateCashBook (IEnumerable<Payment> paidPayments)
		{
			// Only payments not yet stored, shown by a negative id, and of cash base type become
			// cash book entries; a stored cash payment or a new card payment is skipped.
			CashBookEntry[] entries = paidPayments.Where (p => p.Id < 0 && p.Type.BaseType == BasePaymentType.Cash).Select (p => {
				CashBookEntry entry = new CashBookEntry (p);
				entry.PaymentDirection = (TurnoverDirection)(-1); // The payment direction should be negative.
				entry.LocationId = LocationId;
				entry.TurnoverType = TurnoverType.CreditNote;
				entry.DescriptionTemplate = Translator.GetString ("Money add by credit note operation on {0}.");
				return entry;
			}).ToArray ();

			base.UpdateCashBook (entries, (int)number);
		}

		protected override string LogVoidOperation ()
		{
			return Translator.GetString ("Annulled credit note operation.");
		}

		protected override string LogEditOperation ()
		{
			return Translator.GetString ("Updated credit note operation.");
		}


        public override void LoadDetails ()
        {
            LoadDetails(false);
        }

		public override void Annul ()
		{
			// The details are loaded first so that ClearDetails acts on the stored lines; Commit
			// then saves the emptied note.
			LoadDetails ();
			ClearDetails (true);
			using(var dbTransaction = new DbTransaction(BusinessDomain.DataAccessProvider))
			{	
				Commit ();
				// Runs after the commit and inside the same outer transaction; a document is
				// deleted only when one is linked to this operation id.
				long? noteAnnuled = Documents.CreditNoteDocument.GetNumberByOperationId (Id);
				if (noteAnnuled != null) {
					Documents.CreditNoteDocument.Delete ((long)noteAnnuled);				
				}
				dbTransaction.Complete ();
			}
		}
		#endregion

		#region API methods
		public static LazyListModel<CreditNote> GetAll (DataQuery dataQuery)
		{
			// Narrows the query by partner and location before it reaches the provider, in the
			// same way as GetAllDocuments.
			Business.Operations.Operation.AddPartnerLocationFilters (ref dataQuery, true, true);
			return DataProviderExtender.GetAllCreditNotes<CreditNote> (dataQuery);
		}

        public static LazyListModel<Documents.CreditNoteDocument> GetAllDocuments (DataQuery dataQuery, bool getPurchaseTotal = false)
        {
			Business.Operations.Operation.AddPartnerLocationFilters (ref dataQuery, true, true);
            return DataProviderExtender.Provider.GetAllDocuments<Documents.CreditNoteDocument> (dataQuery, DocumentType.Vat, getPurchaseTotal, OperationType.CreditNote);
        }

		public static CreditNote GetById (long noteId)
		{
			CreditNote note = BusinessDomain.DataAccessProvider.GetOperationWithPartnerById<CreditNote> (OperationType.CreditNote, noteId);
			if (note != null) {
				note.LoadDetails ();
                // Cleared so that the details just loaded are not treated as unsaved edits.
                note.IsDirty = false;
			}
			return note;
		}
		#endregion

		#region IAdditionalOperation implementation

		public OperationType Type {
			get {
				return OperationType;
			}
		}

		public Business.Operations.Operation GetByOperationId (long operationId)
		{
			return GetById (operationId);
		}

		public Business.Operations.Operation GetPendingOperation(long pId, long lId)
		{
			// Always returns null for credit notes.
			return null;
		}
		#endregion
	}

	public class CreditNoteDetail: PriceOutOperationDetail
	{
		public CreditNoteDetail () : base ()
		{
			sign = 1;
		}

		#region implemented abstract members of OperationDetail


		public override void DiscountEvaluate (double discountPercent)
		{
			CalculateDiscount (discountPercent);
		}

		public override void DiscountValueEvaluate (double value)
		{
			CalculateValueDiscount (value);
		}

		public override void OriginalPriceOutEvaluate (double value)
		{
			base.OriginalPriceOut = value;
			// Reapplies the current discount percentage so the discounted price follows the new
			// original price.
			this.DiscountEvaluate (this.discount);
		}
		#endregion
	}
}
