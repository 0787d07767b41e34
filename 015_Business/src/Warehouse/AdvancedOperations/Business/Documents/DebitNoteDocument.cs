/*
 * Builds a printable invoice-type document on top of InvoiceBase, either from one DebitNote or
 * from a list of purchases. A single note goes through LoadDebitNote. A list goes through
 * LoadOperations, which sorts it by id and takes the header from the last entry. Both paths end in
 * LoadOperationInfo, and RefreshOperationInformation chooses between them by whether allOperations
 * holds anything. CommitChanges first saves the note if OperationNumber is still negative, then
 * writes one document row per extra operation plus this one, all in one ReadCommitted transaction.
 * Static members fetch, list and annul stored documents through the data provider.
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
using Warehouse.Data.DataBinding;
using Warehouse.Data.Model;

namespace Warehouse.AdvancedOperations.Business.Documents
{
    /// <summary>
    /// Represents debit note document
    /// </summary>
    public class DebitNoteDocument : InvoiceBase
    {
        /// <summary>
        /// Set through LoadDebitNote, and directly by GetInternational on the copy it builds; it
        /// stays null for documents built from purchases or by the parameterless constructor.
        /// </summary>
        private DebitNote debitNote;

        /// <summary>
        /// Instantiates a new <see cref="DebitNoteDocument"/> object
        /// </summary>
        public DebitNoteDocument()
        {
            // Debit notes are stored under the Invoice document type; Annul and the GetAll queries
            // also use DocumentType.Invoice and tell debit notes apart by operation type.
            DocumentType = DocumentType.Invoice;
        }

        /// <summary>
        /// Instantiates a new <see cref="DebitNoteDocument"/> object
        /// </summary>
        /// <param name="debitNote">Debit note to create document for</param>
        public DebitNoteDocument(DebitNote debitNote) : this()
        {
            // The note's id becomes OperationNumber, which CommitChanges checks: while it is
            // negative, the note is saved before the document.
            OperationNumber = debitNote.Id;
            OperationType = OperationType.DebitNote;
            // With per-location numbering the next number is asked for the main location of the
            // note's location; otherwise the counter is asked with 0 instead of a location id.
            Number = BusinessDomain.AppConfiguration.DocumentNumbersPerLocation
                         ? BusinessDomain.DataAccessProvider.GetNextDocumentId(Warehouse.Business.Entities.Location.GetMainLocationId(debitNote.LocationId))
                         : BusinessDomain.DataAccessProvider.GetNextDocumentId(0);

            // The document date is today, not the note's own date.
            Date = BusinessDomain.Today;
            // Reference number and date are copied only when the property exists and holds a
            // value; otherwise those fields keep what they had.
            OperationProperty operationProperty = debitNote.Properties.FirstOrDefault(p => p.Key == OperationProperty.PropertyReferenceNumber);

            if (operationProperty != null)
            {
                if (operationProperty.IntValue != null)
                {
                    ReferenceNumber = operationProperty.IntValue.Value;
                }
            }

            operationProperty = debitNote.Properties.FirstOrDefault(p => p.Key == OperationProperty.PropertyReferenceDate);

            if (operationProperty != null)
            {
                if (operationProperty.DateValue != null)
                {
                    ReferenceDate = operationProperty.DateValue.Value;
                }
            }


            // Runs after the header fields are set, so LoadOperationInfo sees the number, date and
            // reference values.
            LoadDebitNote(debitNote);
        }

        /// <summary>
        /// Instantiates a new <see cref="DebitNoteDocument"/> object
        /// </summary>
        /// <param name="purchases">Purchases to create document for</param>
        public DebitNoteDocument(IList<Purchase> purchases) : this()
        {
            // Purchases go through LoadOperations with issuing false; debitNote stays null, so
            // operation type and number come from the purchase with the highest id.
            LoadOperations(purchases, false);
        }

        /// <inheritdoc/>
        public override string Name
        {
            get { return Translator.GetString("debitNoteDocument"); }
        }

        /// <inheritdoc/>
        public override string FormName
        {
            get { return "debitNoteDocument"; }
        }

        /// <summary>
        /// Gets the associated <see cref="DebitNote"/>
        /// </summary>
        public DebitNote DebitNote
        {
            get { return debitNote; }
        }

        /// <summary>
        /// Gets the debit note document title
        /// </summary>
        [FormMemberMapping("title", FormMemberType.Constant)]
        public static string Title
        {
            // Static, so the form can read it as a constant; it returns the same text as Name.
            get { return Translator.GetString("debitNoteDocument"); }
        }

        /// <inheritdoc/>
        public override bool CanAskUserBeforePrint
        {
            // This document never asks the user before printing.
            get { return false; }
        }

        /// <inheritdoc/>
        public override void RefreshOperationInformation()
        {
            // A document built from operations reloads from its last operation and the whole list;
            // with no operations it falls back to the stored debit note.
            if (allOperations.Count > 0)
            {
                LoadOperationInfo(allOperations.Last(), allOperations);
            }
            else
            {
                LoadDebitNote(debitNote);
            }
        }

        /// <summary>
        /// Stores the note and loads operation info with the note as both the source and the only
        /// list entry, the same shape LoadOperations passes for many operations; allOperations
        /// itself is left unchanged.
        /// </summary>
        private void LoadDebitNote(DebitNote debitNote)
        {
            this.debitNote = debitNote;

            LoadOperationInfo(debitNote, new List<Operation> { debitNote });
        }

        /// <inheritdoc/>
        protected override void SetLocalizationInternal(long currencyId, double currencyRate, string localization)
        {
            // Details are loaded before the currency is applied to the note, and the document is
            // reloaded afterwards so it shows the converted note.
            base.SetLocalizationInternal(currencyId, currencyRate, localization);

            debitNote.LoadDetails();
            debitNote.SetCurrency(currencyId, currencyRate);

            LoadDebitNote(debitNote);
        }

        /// <inheritdoc/>
        public override void CommitChanges()
        {
            // All writes below share one transaction, which is completed only at the end, so an
            // exception on the way skips Complete; this document is snapshotted with it before
            // anything changes.
            using (DbTransaction transaction = new DbTransaction(BusinessDomain.DataAccessProvider, IsolationLevel.ReadCommitted))
            {
                transaction.SnapshotObject(this);

                //External number has to be set in base class before given to the operation 
                if (OperationNumber < 0 && debitNote != null)
                {
                    // The unsaved note takes the document's number, is saved, and its new id
                    // becomes OperationNumber, so the document rows written below refer to the
                    // saved note.
                    transaction.SnapshotObject(debitNote);
                    debitNote.Number = Number;
                    debitNote.CommitChanges();
                    OperationNumber = debitNote.Id;
                }

                // True when the document came from a debit note, false for purchases; it also goes
                // to AddDocument for this document's own row.
                bool isNote = operationType == OperationType.DebitNote;

                if (!isNote)
                {
                    // For purchase documents every operation except the last gets its own copy of
                    // this document pointing at it; the last is covered by this document, whose
                    // OperationNumber LoadOperations set. Example: purchases with ids 5, 7 and 9
                    // give child rows for 5 and 7, and this document covers 9.
                    for (int i = 0; i < allOperations.Count - 1; i++)
                    {
                        DebitNoteDocument childNote = new DebitNoteDocument();
                        CopyTo(childNote);
                        childNote.OperationNumber = allOperations[i].Id;
                        childNote.OperationType = allOperations[i].OperationType;

                        BusinessDomain.DataAccessProvider.AddDocument(childNote, BusinessDomain.AppConfiguration.DocumentNumberLength);

                        BusinessDomain.OnDocumentAdded(childNote, allOperations[i]);
                    }
                }
                
                BusinessDomain.DataAccessProvider.AddDocument(this, BusinessDomain.AppConfiguration.DocumentNumberLength, isNote);
                // For purchase documents debitNote is null here, so the added event receives null
                // as its operation.
                BusinessDomain.OnDocumentAdded(this, debitNote);
                transaction.Complete();
            }
        }

        /// <inheritdoc/>
        public override InvoiceBase GetInternational()
        {
            // The copy gets the same debit note instance, not a copy of it, and is reloaded from
            // that note.
            InternationalDebitNote internationalNote = new InternationalDebitNote();
            CopyTo(internationalNote);
            internationalNote.debitNote = debitNote;
            internationalNote.LoadDebitNote(debitNote);

            return internationalNote;
        }

        /// <inheritdoc/>
        public override void LoadOperations(IEnumerable<Operation> operations, bool issuing)
        {
            // The list is replaced and sorted by ascending id, so the last entry has the highest
            // id. Empty input leaves it empty and returns before any header field changes.
            allOperations.Clear();
            allOperations.AddRange(operations.OrderBy(o => o.Id));

            if (allOperations.Count == 0)
            {
                return;
            }

            var lastOperation = allOperations.Last();

            OperationNumber = lastOperation.Id;
            OperationType = lastOperation.OperationType;
            OperationDate = lastOperation.Date;
            // An already set partner is kept; otherwise it is the main partner of the last
            // operation's partner.
            if (PartnerId == null)
            {
                PartnerId = Partner.GetMainPartnerId(lastOperation.PartnerId);
            }

            foreach (Operation operation in allOperations)
            {
                // Details of every operation are loaded before LoadOperationInfo uses the list,
                // and detailsLoaded records that this was done.
                operation.LoadDetails(false);
            }

            LoadOperationInfo(lastOperation, allOperations);
            detailsLoaded = true;
        }

        /// <inheritdoc/>
        public override void Annul()
        {
            // A negative Number means the document was never numbered, so there is nothing to
            // annul.
            if (Number < 0)
            {
                return;
            }

            // The partner comes from the document or else from its stored operation; if neither
            // gives one, the method returns without annulling.
            long? partnerId = PartnerId ?? Operation.GetById(operationType, OperationNumber)?.PartnerId;

            if (partnerId == null)
            {
                return;
            }

            Annul(DocumentNumber, partnerId.Value, OperationType);
        }

        /// <summary>
        /// Annuls the debit note document with specified parameters
        /// </summary>
        /// <param name="noteNumber">Debit note document number</param>
        /// <param name="partnerId">Partner id</param>
        /// <param name="operationType">Associated operation type</param>
        public static void Annul(string noteNumber, long partnerId, OperationType operationType)
        {
            // For debit-note documents the localization sets of every issued document id under
            // this number are deleted first; noteNumber must parse as a long here. The document
            // row is then deleted under the main partner, and a log entry is added.
            if (operationType == OperationType.DebitNote)
            {
                foreach (long id in BusinessDomain.DataAccessProvider.GetIssuedDocumentIds(Convert.ToInt64(noteNumber)))
                {
                    LocalizationSet.DeleteForEntity<DebitNoteDocument>(id);
                }
            }

            BusinessDomain.DataAccessProvider.DeleteDocument(noteNumber, Partner.GetMainPartnerId(partnerId), DocumentType.Invoice, 
                                                             operationType, BusinessDomain.LoggedInUser.Id);

            // The log text differs: an invoice entry for debit notes, a receipt entry for any
            // other operation type.
            ApplicationLogEntry.AddNew(operationType == OperationType.DebitNote
                                           ? string.Format(Translator.GetString("annulDebitNoteInvoiceLogEntry"), noteNumber)
                                           : string.Format(Translator.GetString("annulDebitNoteReceiptLogEntry"), noteNumber));
        }

        /// <summary>
        /// Gets the debit note document with specified id
        /// </summary>
        /// <param name="id">Document id</param>
        public static DebitNoteDocument GetById(long id)
        {
            // Returns null when no document has this id; the note is attached only if it can still
            // be loaded, so the result may have no debitNote.
            DebitNoteDocument document = Configuration.DataProviderExtender.GetDebitNoteDocumentById<DebitNoteDocument>(id);

            if (document == null)
            {
                return null;
            }

            DebitNote debitNote = DebitNote.GetById(document.OperationNumber);

            if (debitNote != null)
            {
                document.LoadDebitNote(debitNote);
            }

            return document;
        }

        /// <summary>
        /// Gets the issued debit note document with specified document number
        /// </summary>
        /// <param name="number">Document number</param>
        public static DebitNoteDocument GetIssuedByNumber(long number)
        {
            // Same steps as GetById, but looks the document up by its number.
            DebitNoteDocument document = Configuration.DataProviderExtender.GetDebitNoteDocumentByNumber<DebitNoteDocument>(number);

            if (document == null)
            {
                return null;
            }

            DebitNote debitNote = DebitNote.GetById(document.OperationNumber);

            if (debitNote != null)
            {
                document.LoadDebitNote(debitNote);
            }

            return document;
        }

        /// <summary>
        /// Gets all issued Debit note documents with specified external number
        /// </summary>
        /// <param name="number">External number</param>
        public static DebitNoteDocument[] GetAllIssuedByExternalNumber(long number)
        {
            // No notes are loaded here, so the returned documents have no debitNote attached.
            return Configuration.DataProviderExtender.GetAllDebitNoteDocumentsByExternalNumber<DebitNoteDocument>(number);
        }

        /// <summary>
        /// Gets all issued debit note documents
        /// </summary>
        /// <param name="dataQuery">Data Query</param>
        /// <param name="getPurchaseTotal">True to populate the PurchaseTotal</param>
        public static IManageableListModel<DebitNoteDocument> GetAllIssued(DataQuery dataQuery, bool getPurchaseTotal = false)
        {
            // The partner-location filters are added to the caller's query through ref; issued
            // documents are those whose operation type is DebitNote.
            Operation.AddPartnerLocationFilters(ref dataQuery);

            return BusinessDomain.DataAccessProvider
                                 .GetAllDocuments<DebitNoteDocument>(dataQuery, DocumentType.Invoice, getPurchaseTotal, OperationType.DebitNote);
        }

        /// <summary>
        /// Gets all received debit note documents
        /// </summary>
        /// <param name="dataQuery">Data Query</param>
        /// <param name="getPurchaseTotal">True to populate the PurchaseTotal</param>
        public static IManageableListModel<DebitNoteDocument> GetAllReceived(DataQuery dataQuery, bool getPurchaseTotal = false)
        {
            // Received documents differ from GetAllIssued only by asking for the Purchase
            // operation type.
            Operation.AddPartnerLocationFilters(ref dataQuery);

            return BusinessDomain.DataAccessProvider
                                 .GetAllDocuments<DebitNoteDocument>(dataQuery, DocumentType.Invoice, getPurchaseTotal, OperationType.Purchase);
        }

        /// <inheritdoc/>
        public override Operation GetOperation()
        {
            // Purchase documents are rebuilt as a Purchase; any other type, DebitNote included, is
            // rebuilt as a DebitNote.
            return operationType == OperationType.Purchase
                       ? GetOperation<Purchase, PurchaseDetail>()
                       : GetOperation<DebitNote, DebitNoteDetail>();
        }
    }
}
