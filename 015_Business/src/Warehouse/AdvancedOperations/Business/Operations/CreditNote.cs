/*
 * Credit notes that pay out and sign like receipts. The signature is kept as JSON in a string
 * property, and the document number is held as both a number and a string that stay in sync.
 * Commit splits payments into paid and unpaid before CommitInternal. The cash book hook turns new
 * cash payments into debit entries and fills in a missing number from the invoice-type document.
 * Annul either commits emptied details or raises an annul request, and in both cases annuls every
 * linked credit note document.
 */
namespace Warehouse.AdvancedOperations.Business.Operations {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Newtonsoft.Json;
    using Warehouse.Business;
    using Warehouse.Business.Entities;
    using Warehouse.Business.Documents;
    using Warehouse.Business.Operations;
    using Warehouse.Data;
    using Warehouse.Data.Model;
    using System.Xml.Serialization;
    using Warehouse.AdvancedOperations.Business.Documents;
    using Mono.Addins;

    [Extension("/Warehouse/Business/Operations")]
    public partial class CreditNote : OperationWithPropertiesBase<CreditNoteDetail>, IAdditionalOperation, IReceiptOperation, ISignedOperation {

        public CreditNote() {
            this.operationType = OperationType.CreditNote;
        }

        [SnapshotInclude]
        SaleSignature signature;
        [JsonIgnore, XmlIgnore]
        public SaleSignature Signature {
            // The JSON is read only while the cached value is null; a parse failure is swallowed
            // and leaves null, so the next get tries again.
            get {
                if (this.signature == null) {
                    string json = this.GetStringPropertyValue("Signature");
                    if (!String.IsNullOrWhiteSpace(json)) {
                        try {
                            this.signature = JsonConvert.DeserializeObject<SaleSignature>(json);
                        }
                        catch { }
                    }
                }
                return this.signature;
            }
            set {
                // A non-null value is serialized into the property; null clears only the cached
                // field, so the next get reads the stored JSON again.
                if (value != null) {
                    SetPropertyValue("Signature", JsonConvert.SerializeObject(value), true);
                }
                this.signature = value;
            }
        }

        private long number;
        public long Number {
            get { return this.number; }
            set {
                this.number = value;
                // Values below 1 give an empty string; other values are formatted by InvoiceBase.
                this.numberString = value < 1 ? String.Empty : InvoiceBase.GetFormattedDocumentNumber(value);
            }
        }

        private string numberString;
        [DbColumn(DataField.OperationDocumentNo)]
        public string NumberString {
            get { return this.numberString; }
            set {
                this.numberString = value;
                // TryParse writes 0 on failure, so "42" gives 42 while empty or non-numeric text
                // gives 0.
                Int64.TryParse(value, out this.number);
            }
        }

        Sale sourceSale;
        public Sale SourceSale {
            get { return this.sourceSale; }
            set { this.sourceSale = value; }
        }

        ECRReceipt receipt;
        public ECRReceipt Receipt {
            get { return this.receipt; }
            set { this.receipt = value; }
        }

        public override bool CanUsePaymentsOwedToUs {
            get { return true; }
        }

        public override bool AllowCashReceipt {
            get { return true; }
        }

        public override void Commit() {
            Payment[] paidPayments, unpaidPayments;

            CreatePayments(out paidPayments, out unpaidPayments);

            CommitInternal(paidPayments, unpaidPayments);
        }

        protected override void UpdateCashBook(IEnumerable<Payment> paidPayments) {
            // Only cash-type payments with a negative Id become entries, each a debit carrying
            // this note's location and turnover type.
            var entries = paidPayments
                .Where(a => a.Id < 0 && a.Type.BaseType == BasePaymentType.Cash)
                .Select(a => new CashBookEntry(a) {
                    PaymentDirection = TurnoverDirection.Debit,
                    LocationId = this.LocationId,
                    TurnoverType = TurnoverType.CreditNote,
                    DescriptionTemplate = Translator.GetString("Credit Note")
                })
                .ToArray();

            // With no number yet, NumberString takes the number of the invoice-type document and
            // parses it into number, which base.UpdateCashBook then uses.
            if (this.number == 0) {
                this.NumberString = InvoiceBase.GetDocumentNumberForOperation(this.id, this.partnerId, DocumentType.Invoice, this.operationType);
            }


            base.UpdateCashBook(entries, this.number);
        }

        public override void AppendDetail(OperationDetail detail, bool fullCopy) {
            this.details.Add(new CreditNoteDetail(detail, fullCopy));
        }

        public override void Annul() {
            string errorMessage, warningMessage = null, documentNumber;

            // When annulling is allowed, details are cleared and committed, and every linked
            // document is annulled in the same transaction. Each loop ends only when the lookup
            // returns null, so CreditNoteDocument.Annul must stop that number from being returned.
            // With an error and no warning, nothing happens.
            if (BusinessDomain.CanAnnulOperation(this, out errorMessage, out warningMessage)) {
                this.LoadDetails(false);
                this.ClearDetails(true);
                using (var ts = new DbTransaction(BusinessDomain.DataAccessProvider, System.Data.IsolationLevel.ReadCommitted)) {
                    this.Commit();
                    while ((documentNumber = InvoiceBase.GetDocumentNumberForOperation(this.id, this.partnerId, DocumentType.Invoice, this.operationType)) != null) {
                        CreditNoteDocument.Annul(documentNumber, this.partnerId, this.operationType);
                    }
                    ts.Complete();
                }
            } else if (warningMessage != null) {
                // With only a warning, nothing is committed; the documents are annulled and an
                // annul request is raised.
                using (var transaction = new DbTransaction(BusinessDomain.DataAccessProvider, System.Data.IsolationLevel.ReadCommitted)) {
                    while ((documentNumber = InvoiceBase.GetDocumentNumberForOperation(this.id, this.partnerId, DocumentType.Invoice, this.operationType)) != null) {
                        CreditNoteDocument.Annul(documentNumber, this.partnerId, this.operationType);
                    }
                    BusinessDomain.RequestOperationAnnul(this);
                    transaction.Complete();
                }
            }
        }

        /// <summary>
        /// Get all Credit Notes
        /// </summary>
        public static LazyListModel<CreditNote> GetAll(DataQuery dataQuery) {
            // Partner and location filters are added to the query before it reaches the extender.
            AddPartnerLocationFilters(ref dataQuery, true, true);
            return Configuration.DataProviderExtender.GetAllCreditNotes<CreditNote>(dataQuery);
        }

        public static CreditNote GetById(long noteId) {
            CreditNote creditNote = BusinessDomain.DataAccessProvider.GetOperationWithPartnerById<CreditNote>(OperationType.CreditNote, noteId);
            if (creditNote != null) {
                creditNote.LoadDetails(false);
                creditNote.IsDirty = false;
            }
            return creditNote;
        }

        public static CreditNote GetPending(long pId, long lId, long? refDocId) {
            CreditNote creditNote = BusinessDomain.DataAccessProvider.GetPendingOperationWithPartner<CreditNote>(OperationType.CreditNote, pId, lId);
            if (creditNote != null) {
                creditNote.LoadDetails(false, refDocId);
                creditNote.IsDirty = false;
            }
            return creditNote;
        }

        public OperationType Type {
            get { return this.OperationType; }
        }

        public Operation GetByOperationId(long operationId) {
            return GetById(operationId);
        }

        public Operation GetPendingOperation(long pId, long lId, long? refDocId) {
            return GetPending(pId, lId, refDocId);
        }
    }

    /// <summary>
    /// Credit note line with sign 1, filled through Populate by the copy constructor that
    /// AppendDetail uses.
    /// </summary>
    public class CreditNoteDetail : PriceOutOperationDetail {

        public CreditNoteDetail() {
            this.sign = 1;
        }

        public CreditNoteDetail(OperationDetail detail, bool fullCopy) : this() {
            this.Populate(detail, fullCopy);
        }
    }
}
