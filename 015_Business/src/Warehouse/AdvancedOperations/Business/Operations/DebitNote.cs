/*
 * Models a debit note operation that can be loaded, committed, annulled and turned into a sale.
 * Its number is kept in two synced forms, numeric and formatted string, and the string is the
 * stored column. Committing resolves a price group, builds paid and debt payments and hands them
 * to the common commit; the cash-book step then records new cash payments and assigns a document
 * number if none is set. Annulment either recommits the cleared details and annuls linked
 * documents in one transaction, or annuls the documents and files an annul request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mono.Addins;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.AdvancedOperations.Business.Documents;

namespace Warehouse.AdvancedOperations.Business.Operations
{
	[Extension("/Warehouse/Business/Operations")]
    public partial class DebitNote : OperationWithPropertiesBase<DebitNoteDetail>, IAdditionalOperation
    {
        private long _number;
        private string _numberString;
        /// <summary>
        /// Fallback used by CommitChanges when no price group is passed; it can only be set from
        /// outside, never read.
        /// </summary>
        private PriceGroup? _commitPriceGroup;

        public DebitNote()
        {
            operationType = OperationType.DebitNote;
        }

        public long Number
        {
            get => _number;
            set {
                _number = value;
                // Values below 1 clear the string, so 0 or -5 give an empty number rather than a
                // formatted one.
                _numberString = value < 1 ? string.Empty : InvoiceBase.GetFormattedDocumentNumber(value);
            }
        }

        [DbColumn(DataField.InvoiceNumber)]
        public string NumberString {
            get => _numberString;
            set {
                _numberString = value;
                // A string that does not parse as a long leaves _number at 0, which UpdateCashBook
                // treats as having no number yet.
                long.TryParse(value, out _number);
            }
        }

        public PriceGroup? CommitPriceGroup {
            set => _commitPriceGroup = value;
        }

        [JsonIgnore, System.Xml.Serialization.XmlIgnore]
        public override DateTime CreatedAt {
            get {
                // With no details the note's own Date stands in; otherwise the earliest detail
                // creation time is used.
                if (details.Count <= 0) {
                    return Date;
                }
                return details.Min(a => a.CreatedAt);
            }
        }

        public override bool CanUsePaymentsOwedByUs => true;

        public override void Commit() => CommitChanges(GetPriceGroup(partnerId, locationId));

        public void CommitChanges(PriceGroup? priceGroup = null)
        {
            // An explicit argument wins; otherwise the group preset through CommitPriceGroup is
            // used, and with neither set the commit throws.
            if (!priceGroup.HasValue)
                priceGroup = _commitPriceGroup;

            if (!priceGroup.HasValue)
                throw new ArgumentNullException(nameof(priceGroup));

            Payment[] paidPayments = null, debtPayments = null;
            this.CreatePayments(ref paidPayments, ref debtPayments);
            this.CommitCommon(paidPayments, debtPayments, priceGroup.Value);
        }

        protected override void UpdateCashBook(IEnumerable<Payment> paidPayments)
        {
            // Only unsaved payments (negative Id) of cash base type become cash-book entries,
            // booked as credit at this note's location.
            var paymentEntries = paidPayments
                .Where(a => a.Id < 0 && a.Type.BaseType == BasePaymentType.Cash)
                .Select(a => new CashBookEntry(a)
                {
                    PaymentDirection = TurnoverDirection.Credit,
                    LocationId = LocationId,
                    TurnoverType = TurnoverType.DebitNote,
                    DescriptionTemplate = Translator.GetString("_Payment_Description", null),
                })
                .ToArray();
            // A note without a number takes the invoice-type document number for this operation,
            // so the cash-book entries carry it.
            if (_number == 0) {
                NumberString = InvoiceBase.GetDocumentNumberForOperation(
                    id,
                    partnerId,
                    DocumentType.Invoice,
                    operationType
                );
            }
            base.UpdateCashBook(paymentEntries, _number);
        }

        public Sale CreateSale(bool skipOldDetails)
        {
            var sale = CloneOperationBody<Sale>();
            sale.OperationType = OperationType.Sale;
            sale.Payments.AddRange(Payments);
            foreach (var detail in details) {
                // With skipOldDetails set, saved details (DetailId >= 0) are left out; new details
                // with zero quantity are always skipped.
                if (detail.DetailId >= 0 && skipOldDetails)
                    continue;

                // Avoid zero sum orders.
                if (detail.DetailId < 0 && Warehouse.Data.Number.IsZero(detail.Quantity))
                    continue;

                // Don't modify old sales
                sale.Details.Add(new SaleDetail(detail, false) { DetailId = -1 });
            }

            return sale;
        }

        public override void AppendDetail(OperationDetail detail, bool fullCopy)
            => details.Add(new DebitNoteDetail(detail, fullCopy));

        public override void Annul()
        {
            string canAnnulReason = null, requestReason = null;
            if (BusinessDomain.CanAnnulOperation(this, out canAnnulReason, out requestReason)) {
                LoadDetails();
                ClearDetails(true);
                // The recommit and the annulment of linked documents share one transaction, so
                // Complete is reached only if both succeed.
                using (var transaction = new DbTransaction(BusinessDomain.DataAccessProvider, IsolationLevel.ReadCommitted)) {
                    CommitChanges(GetPriceGroup(PartnerId, LocationId));
                    string documentNumber;
                    // Repeats until no document number is returned, annulling each linked
                    // invoice-type document in turn.
                    while ((documentNumber = InvoiceBase.GetDocumentNumberForOperation(id, partnerId, DocumentType.Invoice, operationType)) != null)
                        DebitNoteDocument.Annul(documentNumber, partnerId, operationType);
                    transaction.Complete();
                }
            }
            else if (requestReason != null) {
                // Annulment is not allowed directly here, but a request reason exists, so the
                // documents are annulled and a request is filed in one transaction.
                using (var transaction = new DbTransaction(BusinessDomain.DataAccessProvider, IsolationLevel.ReadCommitted)) {
                    string documentNumber;
                    while ((documentNumber = InvoiceBase.GetDocumentNumberForOperation(id, partnerId, DocumentType.Invoice, operationType)) != null)
                        DebitNoteDocument.Annul(documentNumber, partnerId, operationType);
                    BusinessDomain.RequestOperationAnnul(this);
                    transaction.Complete();
                }
            }
        }

        public static LazyListModel<DebitNote> GetAll(DataQuery dataQuery)
        {
            // Partner and location filters are added to the query before the notes are fetched
            // lazily.
            AddPartnerLocationFilters(ref dataQuery, true, true);
            return Configuration.DataProviderExtender.GetAllDebitNotes<DebitNote>(dataQuery);
        }

        public static DebitNote GetById(long noteId)
        {
            var note = BusinessDomain.DataAccessProvider.GetOperationWithPartnerById<DebitNote>(OperationType.DebitNote, noteId);
            if (note != null) {
                note.LoadDetails();
                // The flag is reset after loading so the freshly read note does not count as
                // changed.
                note.IsDirty = false;
            }
            return note;
        }

        public static DebitNote GetPending(long pId, long lId, long? refDocId)
        {
            var note = BusinessDomain.DataAccessProvider.GetPendingOperationWithPartner<DebitNote>(OperationType.DebitNote, pId, lId);
            if (note != null) {
                note.LoadDetails(false, refDocId);
                note.IsDirty = false;
            }

            return note;
        }

        /// <summary>
        /// These members implement IAdditionalOperation by delegating to the static lookups.
        /// </summary>
        public OperationType Type => OperationType;
        public Operation GetByOperationId(long operationId) => GetById(operationId);

        public Operation GetPendingOperation(long pId, long lId, long? refDocId) => GetPending(pId, lId, refDocId);
    }
}
