/*
 * Builds the printable debit note document from a DebitNote operation, and stores, loads and
 * deletes it. A new document takes the note's id as its operation number and gets a fresh document
 * number. That number comes from a per-location or a shared sequence, depending on configuration.
 * Fill then keeps the note and loads its details. CommitChanges saves a still-unsaved note under
 * the document's number before adding the document, all in one transaction, and GetById reverses
 * this by loading the document and then the note through its operation number.
 */
using System;
using Warehouse.Data;
using Warehouse.Business.Documenting;
using Warehouse.Business.Entities;
using Warehouse.AdvancedOperations.Operations;
using Warehouse.Business;
using Warehouse.Business.Operations;
using static Configuration;

namespace Warehouse.AdvancedOperations.Documents
{
	public class DebitNoteDocument: DocumentBase<InvoiceDetail>
	{
		DebitNote debitNote;
		/// <summary>
		/// Backing value of DocumentType, shared by every instance; the static constructor sets it
		/// before the type is first used.
		/// </summary>
		static long docType;

		static DebitNoteDocument ()
		{
			DocumentType = 1;
		}

		public DebitNoteDocument ()
		{
		}

		public DebitNoteDocument (DebitNote debitNote) : base ()
		{
			OperationNumber = debitNote.Id;
			OperationType = (long) Data.OperationType.DebitNote;
			// With per-location numbering the sequence is keyed by the note's location; otherwise
			// location 0 gives one shared sequence for all locations.
			Number = BusinessDomain.AppConfiguration.DocumentNumbersPerLocation ? BusinessDomain.DataAccessProvider.GetNextDocumentId(debitNote.LocationId) :
                    BusinessDomain.DataAccessProvider.GetNextDocumentId(0);

			Fill(debitNote);
		}

		public override string Name {
			get {
				return Translator.GetString ("Debit note");
			}
		}

		[FormMemberMapping ("title", FormMemberType.Field)]
		public static string Title {
			get {
				return Translator.GetString ("Debit note");
			}
		}

		public override string FormName {
			get {
				return "ADº┴╝└│└└ôāöôö ãøëã(final)";
			}
		}

		[DbColumn(DataField.DocumentType)]
		public static long DocumentType {
			get {
				return docType;
			}
			set {
				docType = value;
			}
		}

		public DebitNote DebitNote {
			get {
				return debitNote;
			}
		}

		void Fill(DebitNote debitNote)
		{
			this.debitNote = debitNote;
            // The details are loaded as DebitNoteDetail even though the document is typed on
            // InvoiceDetail.
            this.LoadOperationInfo<DebitNoteDetail>(debitNote);
		}

		public override void CommitChanges ()
		{
			using (var dbTransaction = new DbTransaction (BusinessDomain.DataAccessProvider)) {
				// A negative operation number means the note has no stored id yet, so it is saved
				// first under the document's number, and its new id becomes the operation number
				// before the document row is written.
				if (OperationNumber < 0 && debitNote != null) {
					dbTransaction.SnapshotObject(debitNote);
					dbTransaction.SnapshotObject (this);
					debitNote.Number = Number;
					debitNote.CommitChanges ();
					OperationNumber = debitNote.Id;
				} 
				DataProviderExtender.AddDebitNoteDocument (this, BusinessDomain.AppConfiguration.DocumentNumberLength, true);
				dbTransaction.Complete ();
			}
		}

		public override DocumentBase GetInternational ()
		{
			var newDocument = new InternationalDebitNoteDocument ();
			CopyTo (newDocument);
			newDocument.debitNote = debitNote;
            // The note is dereferenced here, so this needs a document that was built with or
            // filled from a note.
            newDocument.LoadOperationDetailInfo (debitNote.DetailsBase);
			Transliterator.TransliterateProperties(newDocument);
			return newDocument;
		}

		public static new void Delete (long noteNumber)
		{
			DataProviderExtender.DeleteDebitNoteDocument (noteNumber);
			// The log entry is written only after the delete call returns.
			ApplicationLogEntry.AddNew (String.Format (Translator.GetString ("Deleted debit note {0}."), Operation.GetFormattedOperationNumber(noteNumber)));
		}

		public static DebitNoteDocument GetById (long id)
		{
			var document = DataProviderExtender.GetDebitNoteDocumentById<DebitNoteDocument> (id);
			if (document == null) {
				return null;
			}
			// The document's operation number is used to look up the debit note operation.
			var debitNote = DebitNote.GetById (document.OperationNumber);
			// If the note cannot be found, the document is still returned, with DebitNote left
			// null.
			if (debitNote != null) document.Fill (debitNote);
			return document;
		}

		/// <summary>
		/// Gets the number of the debit note document related by the given OperationNumber.
		/// </summary>
		/// <returns>The debit note document number by operation number, NULL if no document exists for such operation.</returns>
		/// <param name="number">Debit note number.</param>
		public static long? GetNumberByOperationId (long number)
		{
			return DataProviderExtender.GetDocumentNumberForOperation (number, (long) Data.OperationType.DebitNote);
		}
	}
}
