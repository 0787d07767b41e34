/*
 * Builds, stores and annuls credit note documents, either from a single CreditNote operation or
 * from a set of purchase returns. A document keeps its source either in creditNote or in the
 * inherited allOperations list. LoadOperationInfo and LoadOperations fill the inherited invoice
 * fields from that source, and RefreshOperationInformation and SetLocalizationInternal rebuild
 * them later. CommitChanges saves an uncommitted credit note, then adds the documents inside one
 * transaction. The static members look documents up through the data providers and reattach their
 * credit note.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.AdvancedOperations.Business.Documents
{
	public class CreditNoteDocument : InvoiceBase
	{
		public CreditNoteDocument()
		{
			base.DocumentType = DocumentType.CreditNote;
		}

		/// <param name="creditNote"></param>
		public CreditNoteDocument(CreditNote creditNote)
			: this()
		{
			// The operation number and type point back at the credit note. CommitChanges and
			// GetOperation use this type to choose between the credit note path and the purchase
			// return path.
			base.OperationNumber = creditNote.Id;
			base.OperationType = OperationType.CreditNote;

			// With per-location numbering, the next number is requested for the note's main
			// location, so branch locations draw from their main location's sequence. Otherwise
			// location 0 is passed for every note.
			base.Number = BusinessDomain.AppConfiguration.DocumentNumbersPerLocation
				? BusinessDomain.DataAccessProvider.GetNextDocumentId(Warehouse.Business.Entities.Location.GetMainLocationId(creditNote.LocationId))
				: BusinessDomain.DataAccessProvider.GetNextDocumentId(0);

			this.Date = BusinessDomain.Today;

			// The reference number and date are copied only when the property exists and holds a
			// value; otherwise the inherited values stay as they are.
			var i = creditNote.Properties.FirstOrDefault(a => a.Key == OperationProperty.PropertyReferenceNumber);
			if (i != null)
			{
				if (i.IntValue != null)
					base.ReferenceNumber = i.IntValue.Value;
			}

			i = creditNote.Properties.FirstOrDefault(a => a.Key == OperationProperty.PropertyReferenceDate);
			if (i != null)
			{
				if (i.DateValue != null)
					base.ReferenceDate = i.DateValue.Value;
			}

			LoadOperationInfo(creditNote);
		}

		/// <param name="purchaseReturns"></param>
		public CreditNoteDocument(IList<PurchaseReturn> purchaseReturns)
			: this()
		{
			// Documents built from purchase returns leave creditNote unset and take their data
			// only from allOperations.
			LoadOperations(purchaseReturns, false);
		}

		CreditNote creditNote;
		public CreditNote CreditNote
		{
			get { return this.creditNote; }
		}

		/// <summary>
		/// Gets a value indicating the document's name.
		/// </summary>
		public override string Name
		{
			get
			{
				return Translator.GetString("Credit note");
			}
		}

		/// <summary>
		/// Gets the document's form name.
		/// </summary>
		public override string FormName
		{
			get
			{
				return "CreditNoteProtocol";
			}
		}

		/// <summary>
		/// Gets the document's title.
		/// </summary>
		[FormMemberMapping("title")]
		public static string Title
		{
			get
			{
				return Translator.GetString("Credit note");
			}
		}

		/// <summary>
		/// Gets a value indicating whether the user can interfere before printing.
		/// </summary>
		public override bool CanAskUserBeforePrint { get { return false; } }

		public override void RefreshOperationInformation()
		{
			// Documents built from operations are refreshed from the operation with the highest id
			// together with the whole list; otherwise the single credit note is reloaded.
			if (this.allOperations.Count > 0)
				base.LoadOperationInfo(this.allOperations.Last(), this.allOperations);
			else
				LoadOperationInfo(this.creditNote);
		}

		private void LoadOperationInfo(CreditNote note)
		{
			this.creditNote = note;

			// The note is stored first so that GetInternational, CommitChanges and
			// SetLocalizationInternal can reuse it. The base load receives a one-item list holding
			// the same note.
			base.LoadOperationInfo(note, new List<Operation> { note });
		}

		/// <param name="currencyId"></param>
		/// <param name="currencyRate"></param>
		/// <param name="localization"></param>
		protected override void SetLocalizationInternal(long currencyId, double currencyRate, string localization)
		{
			base.SetLocalizationInternal(currencyId, currencyRate, localization);

			// load the details too, if not loaded so far (if the operation is not committed, the details would not have been loaded by default)
			this.creditNote.LoadDetails();

			// The note's currency is changed before the reload, so the reloaded fields use the new
			// currency and rate.
			this.creditNote.SetCurrency(currencyId, currencyRate);

			LoadOperationInfo(this.creditNote);
		}

		public override void CommitChanges()
		{
			using (var ts = new DbTransaction(BusinessDomain.DataAccessProvider, IsolationLevel.ReadCommitted))
			{
				ts.SnapshotObject(this, false);

				// A negative operation number means the credit note has not been committed yet. It
				// is saved under this document's number, and its new id becomes the operation
				// number, so the document row added below links to it.
				if (base.OperationNumber < 0 && this.creditNote != null)
				{
					// save the credit note; set the number to be that of the credit note document
					ts.SnapshotObject(this.creditNote, false);
					this.creditNote.Number = this.Number;
					this.creditNote.Commit();
					base.OperationNumber = this.creditNote.Id;
				}

				bool isCreditNote = base.operationType == OperationType.CreditNote;

				// For purchase returns, each operation except the last gets its own copy of this
				// document. For example, returns with ids 5, 7 and 9 give copies for 5 and 7,
				// while this document, whose operation number LoadOperations set to 9, is added
				// below.
				if (!isCreditNote)
				{
					for (int i = 0; i < this.allOperations.Count - 1; i++)
					{
						var copy = new CreditNoteDocument();
						base.CopyTo(copy);

						copy.OperationNumber = this.allOperations[i].Id;
						copy.OperationType = this.allOperations[i].OperationType;

						BusinessDomain.DataAccessProvider.AddDocument(copy, BusinessDomain.AppConfiguration.DocumentNumberLength, false);

						BusinessDomain.OnDocumentAdded(copy, this.allOperations[i]);
					}
				}

				BusinessDomain.DataAccessProvider.AddDocument(this, BusinessDomain.AppConfiguration.DocumentNumberLength, isCreditNote);

				// The added-document event receives the credit note, or the last operation for
				// purchase returns.
				BusinessDomain.OnDocumentAdded(this, isCreditNote ? this.creditNote : this.allOperations.LastOrDefault());

				// Complete is reached only after every save and add above has finished, so an
				// exception anywhere leaves the transaction uncompleted.
				ts.Complete();
			}
		}

		/// <returns></returns>
		public override InvoiceBase GetInternational()
		{
			// The international variant gets this document's copied fields and the same credit
			// note, then reloads its operation info from that note.
			CreditNoteDocument internationalDocument = new InternationalCreditNoteDocument();
			base.CopyTo(internationalDocument);

			internationalDocument.creditNote = this.creditNote;
			internationalDocument.LoadOperationInfo(this.creditNote);

			return internationalDocument;
		}

		/// <param name="operations"></param>
		/// <param name="issuing"></param>
		public override void LoadOperations(IEnumerable<Operation> operations, bool issuing)
		{
			// Operations are sorted by id, so the last one has the highest id and supplies the
			// operation number, type and date. An empty list leaves those fields unchanged.
			this.allOperations.Clear();

			this.allOperations.AddRange(operations.OrderBy(a => a.Id));

			if (this.allOperations.Count == 0)
				return;

			var lastOp = this.allOperations.Last();
			base.OperationNumber = lastOp.Id;
			base.OperationType = lastOp.OperationType;
			base.OperationDate = lastOp.Date;

			// A partner that was set earlier is kept; otherwise the main partner of the last
			// operation is used.
			if (!base.PartnerId.HasValue)
				base.PartnerId = Partner.GetMainPartnerId(lastOp.PartnerId);

			foreach (var o in this.allOperations)
				o.LoadDetails();

			base.LoadOperationInfo(lastOp, this.allOperations);
			base.detailsLoaded = true;
		}

		public override void Annul()
		{
			// A negative number marks a document that was never issued, so there is nothing to
			// annul. The partner comes from the document or, failing that, from its operation; if
			// neither has one, the call stops.
			if (this.Number < 0)
				return;

			var partnerId = base.PartnerId ?? Operation.GetById(this.operationType, this.OperationNumber)?.PartnerId;
			if (!partnerId.HasValue)
				return;

			Annul(this.DocumentNumber, partnerId.Value, this.OperationType);
		}

		/// <param name="noteNumber"></param>
		/// <param name="partnerId"></param>
		/// <param name="operationType"></param>
		public static void Annul(string noteNumber, long partnerId, OperationType operationType)
		{
			// For credit notes, the localization sets of every issued document under this external
			// number are removed before the documents are deleted.
			if (operationType == OperationType.CreditNote)
			{
				// delete local documents
				var docIds = BusinessDomain.DataAccessProvider.GetIssuedDocumentIds(Convert.ToInt64(noteNumber));
				foreach (long id in docIds)
					LocalizationSet.DeleteForEntity<CreditNoteDocument>(id);
			}

			BusinessDomain.DataAccessProvider.DeleteDocument(noteNumber, Partner.GetMainPartnerId(partnerId), DocumentType.CreditNote, operationType, BusinessDomain.LoggedInUser.Id);

			ApplicationLogEntry.AddNew(operationType == OperationType.CreditNote ? string.Format(Translator.GetString("Credit note documents of external number {0} annuled"), noteNumber) : string.Format(Translator.GetString("Credit note {0} annuled"), noteNumber));
		}

		/// <param name="id"></param>
		/// <returns></returns>
		public static CreditNoteDocument GetById(long id)
		{
			var doc = Configuration.DataProviderExtender.GetCreditNoteDocumentById<CreditNoteDocument>(id);
			if (doc == null)
				return null;

			// A document whose credit note is no longer found is still returned, only without its
			// operation info.
			var creditNote = CreditNote.GetById(doc.OperationNumber);
			if (creditNote != null)
				doc.LoadOperationInfo(creditNote);

			return doc;
		}

		/// <param name="number"></param>
		/// <returns></returns>
		public static CreditNoteDocument GetIssuedByNumber(long number)
		{
			var doc = Configuration.DataProviderExtender.GetCreditNoteDocumentByNumber<CreditNoteDocument>(number);
			if (doc == null)
				return null;

			var creditNote = CreditNote.GetById(doc.OperationNumber);
			if (creditNote != null)
				doc.LoadOperationInfo(creditNote);

			return doc;
		}

		/// <param name="number"></param>
		/// <returns></returns>
		public static CreditNoteDocument[] GetAllIssuedByExternalNumber(long number)
		{
			return Configuration.DataProviderExtender.GetAllCreditNoteDocumentsByExternalNumber<CreditNoteDocument>(number);
		}

		/// <param name="dataQuery"></param>
		/// <param name="getPurchaseTotal"></param>
		/// <returns></returns>
		public static Warehouse.Data.Model.IManageableListModel<CreditNoteDocument> GetAllIssued(DataQuery dataQuery, bool getPurchaseTotal = false)
		{
			// Partner and location filters are added to the query. Issued lists use operation type
			// CreditNote, and GetAllReceived uses PurchaseReturn.
			Operation.AddPartnerLocationFilters(ref dataQuery, true, true);

			return BusinessDomain.DataAccessProvider.GetAllDocuments<CreditNoteDocument>(dataQuery, DocumentType.CreditNote, getPurchaseTotal, OperationType.CreditNote);
		}

		/// <param name="dataQuery"></param>
		/// <param name="getPurchaseTotal"></param>
		/// <returns></returns>
		public static Warehouse.Data.Model.IManageableListModel<CreditNoteDocument> GetAllReceived(DataQuery dataQuery, bool getPurchaseTotal = false)
		{
			Operation.AddPartnerLocationFilters(ref dataQuery, true, true);

			return BusinessDomain.DataAccessProvider.GetAllDocuments<CreditNoteDocument>(dataQuery, DocumentType.CreditNote, getPurchaseTotal, OperationType.PurchaseReturn);
		}

		/// <summary>
		/// Retrieves the operation related to this document
		/// </summary>
		/// <returns></returns>
		public override Operation GetOperation()
		{
			// Only PurchaseReturn maps to purchase return operations; every other type, CreditNote
			// included, is loaded as a credit note.
			switch (base.operationType)
			{
				case OperationType.PurchaseReturn:
					return base.GetOperation<PurchaseReturn, PurchaseReturnDetail>();
			}
			return base.GetOperation<CreditNote, CreditNoteDetail>();
		}
	}
}
