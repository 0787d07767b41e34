using Warehouse.AdvancedOperations.Operations;
using Warehouse.Business;
using Warehouse.Business.Documenting;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.AdvancedOperations.Documents
{
	/// <summary>
	/// Represents credit noted persistable document.
	/// </summary>
	public class CreditNoteDocument : DocumentBase<InvoiceDetail>
	{
		#region Fields

		private CreditNote creditNote;
		/// <summary>
		/// Static, so one value is shared by every credit note document. The column mapping on
		/// DocumentType reads and writes it through the class.
		/// </summary>
		static long documentType;

		#endregion

		static CreditNoteDocument()
		{
			// The static constructor sets this before any instance is made or DocumentType is
			// first read.
			DocumentType = 2;
		}

		#region Constructors

		/// <summary>
		/// Leaves creditNote null. GetById fills it only when a credit note with the same id
		/// exists.
		/// </summary>
		public CreditNoteDocument() {}

		public CreditNoteDocument(CreditNote creditNote)
		{
			OperationNumber = creditNote.Id;
			OperationType = (long) Warehouse.Data.OperationType.CreditNote;
			// With per-location numbering, the next number comes from the credit note's location.
			// Otherwise location 0 gives one sequence shared by all locations.
			Number = (BusinessDomain.AppConfiguration.DocumentNumbersPerLocation)
			         	? BusinessDomain.DataAccessProvider.GetNextDocumentId(creditNote.LocationId)
			         	: BusinessDomain.DataAccessProvider.GetNextDocumentId(0);

			LoadOperationInfo(creditNote);
		}

		#endregion

		#region DocumentBase overrides

		/// <summary>
		/// Represents credit note operation.
		/// </summary>
		public CreditNote CreditNote
		{
			get { return creditNote; }
		}

		/// <summary>
		/// Gets the document name.
		/// </summary>
		/// <value>The document name.</value>
		public override string Name
		{
			get { return Translator.GetString(Constants.TitleElement); }
		}

		/// <summary>
		/// Gets the name of the form.
		/// </summary>
		/// <value>The name of the form.</value>
		public override string FormName
		{
			get { return "CreditNoteDocument"; }
		}

		/// <summary>
		/// Gets the title.
		/// </summary>
		/// <value>The title.</value>
		[FormMemberMapping("title", FormMemberType.Setter)]
		public static string Title
		{
			get { return Translator.GetString(Constants.TitleElement); }
		}

		/// <summary>
		/// Gets or sets the type of the document.
		/// </summary>
		/// <value>The type of the document.</value>
		[DbColumn(DataField.F2REF)]
		public static long DocumentType
		{
			get { return documentType; }
			set { documentType = value; }
		}

		//- LoadOperationInfo
		void LoadOperationInfo(CreditNote creditNote)
		{
			// The typed reference is kept here because CreditNote, CommitChanges and
			// GetInternational read this field rather than the base class.
			this.creditNote = creditNote;
			base.LoadOperationInfo(creditNote);
		}//- LoadOperationInfo

		/// <summary>
		/// Commits the changes to the object.
		/// </summary>
		public override void CommitChanges()
		{
			using (var transaction = new DbTransaction(BusinessDomain.DataAccessProvider))
			{
				// A negative OperationNumber means the credit note has not been stored yet. In
				// that case it is committed first, so the document points at its real id.
				if (OperationNumber < 0 && creditNote != null)
				{
					// Both objects are snapshotted before Number and Id are changed below.
					transaction.SnapshotObject(creditNote, false);
					transaction.SnapshotObject(this, false);
					// The credit note takes the document's number before its commit, so both are
					// stored with the same number.
					creditNote.Number = Number;
					creditNote.Commit();
					OperationNumber = creditNote.Id;
				}

				// This runs on every commit, whether or not the credit note was committed just
				// above.
				Configuration.DataProviderExtender.AddCreditNoteDocument(this, BusinessDomain.AppConfiguration.DocumentNumberLength, true);
				
				// If anything above throws, Complete is skipped and the transaction is disposed
				// without completing.
				transaction.Complete();
			}
		}//- CommitChanges

		/// <summary>
		/// Gets the business entity object to be used.
		/// </summary>
		/// <value>The business entity object.</value>
		public override DocumentBase GetInternational()
		{
			var result = new InternationalCreditNoteDocument();
			CopyTo(result);
			result.creditNote = creditNote;
			// creditNote must not be null here. A document from GetById keeps a null creditNote
			// when no credit note has that id.
			result.LoadOperationDetailInfo(creditNote.DetailsBase);
			Transliterator.TransliterateProperties(result);
			return result;
		}

		#endregion

		#region Static methods

		/// <summary>
		/// Deletes the document with specified number.
		/// </summary>
		/// <param name="noteNumber">Note number.</param>
		public static void Delete(long noteNumber)
		{
			Configuration.DataProviderExtender.DeleteCreditNoteDocument(noteNumber);
			// The log entry is written only after the delete call returns without throwing.
			ApplicationLogEntry.AddNew(string.Format(Translator.GetString(Constants.DeleteLogItemMessage),
			                                         Warehouse.Business.Operations.Operation.GetFormattedOperationNumber(noteNumber)));
		}//- Delete

		/// <summary>
		/// Gets the document by specified identifier.
		/// </summary>
		/// <param name="id">The number.</param>
		/// <returns></returns>
		public static CreditNoteDocument GetById(long id)
		{
			// The same id is used for the document and for the credit note lookup. A missing
			// credit note still returns the document.
			var result = Configuration.DataProviderExtender.GetCreditNoteDocumentById<CreditNoteDocument>(id);
			if (result == null) return null;
			CreditNote creditNote = CreditNote.GetById(id);
			if (creditNote != null)
			{
				result.LoadOperationInfo(creditNote);
			}
			return result;
		}//- GetById

		public static long? GetNumberByOperationId(long number)
		{
			// The result is nullable, so callers must handle the case where no document number
			// comes back.
			return Configuration.DataProviderExtender.GetDocumentNumberForOperation(number, (long) Warehouse.Data.OperationType.CreditNote);
		}
		#endregion
	}//- CreditNoteDocument
}//- Warehouse.AdvancedOperations.Documents
