/*
 * Defines the customer return document and its line type, registered through Mono.Addins. Commit
 * splits prepared payments into paid and received arrays, then saves the return in one
 * transaction. A new, memorized or pending-edit return gets a fresh id, which is copied to every
 * payment, while existing returns load their properties. After the save the items cache is
 * invalidated, and properties and payments are committed, flagged as completely returned when an
 * existing return has no quantity left. Cash payments with a negative id become outgoing cash book
 * entries. A sale signature is kept as JSON in a property, and the source sale and ECR receipt are
 * held in plain fields.
 */
using System;
using System.Collections.Generic;
using Mono.Addins;
using System.Linq;
using System.Data;
using Warehouse.Data;
using Warehouse.Business.Operations;
using Warehouse.Business.Entities;
using Warehouse.Business;
using Warehouse.Data.Model;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace Warehouse.AdvancedOperations.Business.Operations
{
    [Extension("/Warehouse/Business/Operations")]
    public class Return : OperationWithPropertiesBase<ReturnDetail>, IReceiptOperation, IAdditionalOperation, ISignedOperation
    {
        /// <summary>
        /// Cached copy of the signature property's deserialized value; null until it is read or
        /// set. It carries SnapshotInclude, unlike the two fields below.
        /// </summary>
        [SnapshotInclude]
        SaleSignature signature = null;

        /// <summary>
        /// Only stored and returned through SourceSale; nothing else in this class reads it.
        /// </summary>
        Sale sourceSale = null;
        /// <summary>
        /// Backs the IReceiptOperation Receipt property.
        /// </summary>
        ECRReceipt receipt;

        #region Ctor
        public Return()
        {
            operationType = OperationType.Return;
        }
        #endregion

        #region Props

        /// <summary>
        /// Ignored by both JSON and XML serializers, because its content already lives as text in
        /// the Signature property.
        /// </summary>
        [JsonIgnore, XmlIgnore]
        public SaleSignature Signature
        {
            get
            {
                // The stored text is parsed only while the cache is null. Once parsed, later reads
                // return the cached object.
                if (signature == null)
                {
                    var signatureStringValue = GetStringPropertyValue(Translations.Signature);
                    // Blank or missing text leaves the signature null.
                    if (!string.IsNullOrWhiteSpace(signatureStringValue))
                        try
                        {
                            // If deserialization throws, the exception is swallowed and null is
                            // returned, so the next read tries again.
                            signature = Newtonsoft.Json.JsonConvert.DeserializeObject<SaleSignature>(signatureStringValue);
                        }
                        catch { }
                }

                return signature;
            }            

            set
            {
                // A null value clears only the cached field. The stored property keeps its text,
                // so a later read deserializes it again.
                if (value != null)
                    SetPropertyValue(Translations.Signature, Newtonsoft.Json.JsonConvert.SerializeObject(value));

                signature = value;
            }
        }

        public override bool CanUseAdvancePayments
        {
            get
            {
                return true;
            }
        }

        public override bool CanUsePaymentsOwedToUs
        {
            get
            {
                return true;
            }
        }

        public override bool AllowCashReceiptReturn
        {
            get
            {
                return true;
            }
        }

        public override bool AllowRegisterCashExpense
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Plain holder; the shown code never loads it automatically.
        /// </summary>
        public Sale SourceSale
        {
            get
            {
                return sourceSale;
            }

            set
            {
                sourceSale = value;
            }
        }
        #endregion

        #region Methods

        #region Public
        public override void Commit()
        {
            // PreparePaymentsData returns the paid payments and fills receivedPayments via out;
            // the order of the two arrays is swapped when passed on.
            var paidPayments = PreparePaymentsData(false, out var receivedPayments);
            CommitWithPayments(receivedPayments, paidPayments);
        }

        void CommitWithPayments(Payment[] receivedPayments, Payment[] paidPayments)
        {
            // A pending edit accepted by RequestOperationEdit ends the call before any save.
            if (isPendingEdit && BusinessDomain.RequestOperationEdit(this))
                return;

            var transaction = new DbTransaction(BusinessDomain.DataAccessProvider);
            using (transaction)
            {
                // The snapshot is taken before id changes; each payment below is snapshotted
                // before its OperationId is overwritten.
                transaction.SnapshotObject(this);
                var operationIsMemorized = true;

                var state = State;
                // These three states take a new id and stamp it on every paid and received
                // payment. Any other state keeps its ids and loads all properties instead.
                if (state == OperationState.Memorized || state == OperationState.PendingEdit || state == OperationState.New)
                {
                    id = CreateNewId();

                    foreach (var payment in paidPayments)
                    {
                        transaction.SnapshotObject(payment);
                        payment.OperationId = Id;
                    }

                    foreach (var payment in receivedPayments)
                    {
                        transaction.SnapshotObject(payment);
                        payment.OperationId = Id;
                    }


                    operationIsMemorized = false;
                }
                else
                    LoadAllProperties();

                // Saved with the configuration's settings for restaurant orders, the items
                // management type, and negative availability.
                BusinessDomain.DataAccessProvider.AddUpdateOperation(
                    this,
                    details,
                    BusinessDomain.AppConfiguration.SubtractRestaurantOrdersFromAvailability,
                    BusinessDomain.AppConfiguration.ItemsManagementType,
                    BusinessDomain.AppConfiguration.AllowNegativeAvailability);

                // Invalidated right after the save, before properties and payments are committed,
                // so later item reads are not served from the old cache.
                InvalidateItemsCache();

                // True only for an already existing return whose details all have zero quantity.
                // It is false for any new return, and true for an existing one with an empty
                // details list, since All is true on an empty sequence.
                var completelyReturned = operationIsMemorized && details.All(a => Number.IsZero(a.Quantity));
                CommitProperties(true, completelyReturned);

                // Receives the same flags used for the property commit just above.
                CommitPayments(receivedPayments, paidPayments, operationIsMemorized, completelyReturned);                

                AfterOperationSaved(operationIsMemorized);

                transaction.Complete();
            }
        }

        #region CashBook

        protected override void UpdateCashBook(IEnumerable<Payment> paidPayments)
        {
            // Only cash payments with a negative Id become entries. Example: ids -3 (cash) and 7
            // (cash) give one entry, for -3. Each entry is booked as an outgoing RetailTrade
            // turnover at this return's location, with the cash-return description.
            var cashBookEntries = paidPayments.Where(a => a.Id < 0 && a.Type.BaseType == BasePaymentType.Cash).Select(a =>
                new CashBookEntry(a)
                {
                    PaymentDirection = TurnoverDirection.Outgo,
                    LocationId = LocationId,
                    TurnoverType = TurnoverType.RetailTrade,
                    DescriptionTemplate = Translator.GetString(Translations.Cash_return)
                }).ToArray();

            base.UpdateCashBook(cashBookEntries);
        }

        #endregion
        #endregion

        public static IManageableListModel<Return> GetAll()
        {
            // Runs the filtered overload with an empty query, so only the partner and location
            // filters apply.
            return GetAll(new DataQuery());
        }

        public static IManageableListModel<Return> GetAll(DataQuery dataQuery)
        {
            // Partner and location filters are added to the query before the provider builds the
            // list.
            AddPartnerLocationFilters(ref dataQuery, true, true);

            return BusinessDomain.DataAccessProvider.GetAllReturns<Return>(dataQuery);
        }

        public static Return GetById(long returnId)
        {
            // Null when no return has returnId; details load only for a found return.
            var returnDocument = BusinessDomain.DataAccessProvider.GetOperationWithPartnerById<Return>(OperationType.Return, returnId);
            if (returnDocument != null)
            {
                returnDocument.LoadDetails();
                returnDocument.IsDirty = false;
            }

            return returnDocument;
        }

        public static Return GetPending(long pId, long lId, Int64? refDocId)
        {
            // Looked up by pId and lId; refDocId is used only when loading the details.
            var @return = BusinessDomain.DataAccessProvider.GetPendingOperationWithPartner<Return>(OperationType.Return, pId, lId);
            if (@return != null)
            {
                @return.LoadDetails(refDocId: refDocId);
                @return.IsDirty = false;
            }

            return @return;
        }
        #endregion

        #region Interface IOperation
        public OperationType Type
        {
            get { return this.OperationType; }
        }

        public Operation GetByOperationId(long operationId)
        {
            return Return.GetById(operationId);
        }

        public Operation GetPendingOperation(long pId, long lId, Int64? refDocId)
        {
            return Return.GetPending(pId, lId, refDocId);
        }

        #region IReceiptOperation Members

        /// <summary>
        /// Excluded from JSON output; the receipt is held only in memory.
        /// </summary>
        [JsonIgnore]
        public ECRReceipt Receipt
        {
            get
            {
                return receipt;
            }

            set
            {
                receipt = value;
            }
        }
        #endregion
        #endregion
    }

    public class ReturnDetail : PriceOutOperationDetail
    {
        public ReturnDetail() : base()
        {
            // Positive sign, the opposite of PurchaseReturnDetail's -1. No lotId is set here, so
            // the base value stays.
            sign = 1;
        }

        /// <summary>
        /// this() sets the sign first, then Populate copies from the source detail.
        /// </summary>
        public ReturnDetail(OperationDetail detail, bool fullCopy) : this()
        {
            Populate(detail, fullCopy);
        }
    }
}
