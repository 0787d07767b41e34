/*
 * Keeps a booking as two linked lists: stays (additionalDetails of BookingDetail) and sale lines
 * (details of BookingSaleDetail), where each sale line stands for one billed day or hour plus any
 * package lines. AdjustBookingDetails and AdjustSaleDetails turn a stay's dates, rate and location
 * into those lines, attach profile packages and then reapply price rules on transient per-day
 * sales. Commit saves the booking and its stays in one transaction, regroups sale lines into Sale
 * operations, commits or annuls them and rebuilds the lines from the saved sales. Payments come
 * lazily from the linked sales and are cached in allPayments until AddSale or ReloadPayments
 * resets it. DetailsByType is a grouped view built on first read and kept in step through list and
 * property events, which EditingFromDetailByType suppresses while edits come from that view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Mono.Addins;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Entities;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using Warehouse.Data.Model;
using Newtonsoft.Json;
using BookingStatus = Warehouse.Data.BookingStatus;
// ReSharper disable ConditionIsAlwaysTrueOrFalse
// ReSharper disable InvokeAsExtensionMethod
// ReSharper disable ConvertIfStatementToConditionalTernaryExpression
// ReSharper disable RedundantLogicalConditionalExpressionOperand
// ReSharper disable ConditionalTernaryEqualBranch

namespace Warehouse.AdvancedOperations.Business.Operations
{
    [Extension("/Warehouse/Business/Operations")]
    public partial class Booking : OperationWithPropertiesBase<BookingSaleDetail, BookingDetail>, IReceiptOperation, IAdditionalOperation
    {
        #region Properties

        /// <summary>
        /// Cache behind AllPayments; null means not yet built. AddSale and ReloadPayments set it
        /// back to null so the next read collects payments again.
        /// </summary>
        List<Payment> allPayments;
        /// <summary>
        /// Backing field of AllSales; once it is non-null, AllPayments collects payments from these
        /// sales instead of querying payments by sale id.
        /// </summary>
        List<Sale> allSales;
        /// <summary>
        /// Backing field of Receipt, which LogCancelledOperation reads to append the fiscal bill
        /// description.
        /// </summary>
        ECRReceipt receipt;
        /// <summary>
        /// Grouped view of the stays; stays null until DetailsByType is first read, and is then
        /// updated only through DetailsByType_Changed.
        /// </summary>
        BindList<BookingDetailByType> detailsByType;

        public Booking()
        {
            // Every booking instance starts with the Booking operation type; Commit and LogChanges
            // branch on this value.
            operationType = OperationType.Booking;
        }

        [DbColumn(DataField.ChildLocationId, true)]
        public override long ChildLocationId { get => base.ChildLocationId; set => base.ChildLocationId = value; }
        [DbColumn(DataField.ReferenceDocumentId)]
        public override long ReferenceDocumentId { get => base.ReferenceDocumentId; set => base.ReferenceDocumentId = value; }
        /// <summary>
        /// Deleted bookings, and bookings whose sales are already loaded, take the payments of
        /// AllSales. Active bookings query payments per sale id from GetAllPossibleBookingIds
        /// instead. Any other state gets a fresh empty list that is not cached, so each read in
        /// that state repeats the state check.
        /// </summary>
        [JsonIgnore]
        public List<Payment> AllPayments
        {
            get
            {
                if (allPayments == null)
                {
                    var state = State;
                    if (state == OperationState.Deleted || allSales != null)
                        allPayments = AllSales.SelectMany(a => a.Payments).ToList();
                    else if (state == OperationState.Active)
                        allPayments = GetAllPossibleBookingIds()
                            .SelectMany(a => Payment.GetForOperation(new Sale { Id = a.Item1 })
                                .Select(payment =>
                                {
                                    // The second tuple value is an optional location stamped onto
                                    // the payment; when it is null the payment keeps the location
                                    // it was loaded with.
                                    if (a.Item2.HasValue)
                                        payment.LocationId = a.Item2.Value;
                                    return payment;
                                }))
                            .ToList();
                    else
                        return new List<Payment>();
                }

                return allPayments;
            }
        }
        [JsonIgnore]
        public double TotalPaid =>
            AllPayments.Where(a => a.Mode == PaymentMode.Income).Sum(a => a.Quantity);
        /// <summary>
        /// Expense payments make up the amount due, but only while the booking has at least one
        /// payment of any kind. Example: no payments gives TotalPlusVAT, while a single income
        /// payment of 50 and no expense gives 0.
        /// </summary>
        [JsonIgnore]
        public double TotalDue
        {
            get
            {
                var payments = AllPayments;
                return payments.Count > 0
                    ? payments.Where(a => a.Mode == PaymentMode.Expense).Sum(a => a.Quantity)
                    : TotalPlusVAT;
            }
        }
        /// <summary>
        /// Due minus paid. Example: due 300 and paid 120 gives 180; a negative value means more was
        /// paid than is due.
        /// </summary>
        [JsonIgnore]
        public double TotalDebt => TotalDue - TotalPaid;

        /// <summary>The first fault of the booking's stays against the profile's billing, Ok when they have none.</summary>
        public BookingEvaluationResult ProfileEvaluate(BookingProfile profile)
        {
            // Only stays with both dates are checked, and the first failing stay decides the
            // result. For each stay, a negative span is tested first, then a zero span, then a
            // span too short for the billing interval. Hourly means under one hour; daily means a
            // departure on the same calendar date as the arrival, or earlier. Example: daily stay
            // 14:00 to 20:00 on one day returns PeriodIsOverTheMaximum.
            foreach (var detail in additionalDetails.Where(d => d.Arrival.HasValue && d.Departure.HasValue))
            {
                var stay = detail.Departure.Value - detail.Arrival.Value;
                if (stay < TimeSpan.Zero)
                    return BookingEvaluationResult.DepartureBeforeArrival;
                if (stay == TimeSpan.Zero)
                    return BookingEvaluationResult.ArrivalAfterStay;
                if (profile.BillingInterval == BillingInterval.Hourly ? stay.TotalHours < 1 : detail.Departure.Value.Date <= detail.Arrival.Value.Date)
                    return BookingEvaluationResult.PeriodIsOverTheMaximum;
            }
            // Only unsaved bookings (negative id) get the past-arrival check: hourly compares the
            // full time with Now, daily compares the date with Today. A null Arrival makes either
            // comparison false, so it falls through to Ok.
            if (id < 0 && (profile.BillingInterval == BillingInterval.Hourly ? Arrival < BusinessDomain.Now : Arrival?.Date < BusinessDomain.Today))
                return BookingEvaluationResult.ArrivalBeforeCurrentTime;
            return BookingEvaluationResult.Ok;
        }
        /// <summary>
        /// Stored as a booking property rather than a column; the extra notification is raised only
        /// when SetPropertyValue returns true.
        /// </summary>
        [JsonIgnore]
        public DateTime? Arrival
        {
            get => GetDateTimePropertyValue(@"booking_arrival_time");
            set
            {
                if (SetPropertyValue(@"booking_arrival_time", value))
                    OnPropertyChanged("AdjustmentArrivalDateApplied");
            }
        }
        /// <summary>
        /// Same pattern as Arrival, with its own property key and notification name.
        /// </summary>
        [JsonIgnore]
        public DateTime? Departure
        {
            get => GetDateTimePropertyValue(@"booking_departure_time");
            set
            {
                if (SetPropertyValue(@"booking_departure_time", value))
                    OnPropertyChanged("AdjustmentDepartureDateApplied");
            }
        }
        public ECRReceipt Receipt { get => receipt; set => receipt = value; }
        /// <summary>
        /// Guard for LoadAdditionalDetails, which returns at once while this is true; clearing it
        /// through the public setter lets the next call query the stays again.
        /// </summary>
        protected bool additionalDetailsLoaded;
        public bool AdditionalDetailsLoaded { get => additionalDetailsLoaded; set => additionalDetailsLoaded = value; }
        /// <summary>
        /// On first read, builds one group per GetGroupKey value of the stays. It then subscribes
        /// to list changes and to every stay's PropertyChanged, so later edits reach
        /// DetailsByType_Changed. Removing the handler before adding it keeps a single
        /// subscription.
        /// </summary>
        [JsonIgnore]
        public BindList<BookingDetailByType> DetailsByType
        {
            get
            {
                if (detailsByType is null)
                {
                    detailsByType = new BindList<BookingDetailByType>(additionalDetails.GroupBy(BookingDetailByType.GetGroupKey).Select(a => new BookingDetailByType(this, a)));

                    additionalDetails.ListChanged -= DetailsByType_Changed;
                    additionalDetails.ListChanged += DetailsByType_Changed;
                    foreach (var detail in additionalDetails)
                        subscribeToDetailChange(detail);
                }

                return detailsByType;
            }
        }
        /// <summary>
        /// While true, DetailsByType_Changed ignores every list event;
        /// AdjustBookingDetails(profile, byType) sets it so its own inserts and removals are not
        /// counted a second time in the group it is already updating.
        /// </summary>
        [JsonIgnore]
        public bool EditingFromDetailByType { get; set; }
        [JsonIgnore]
        public bool OverrideOutOfServiceBlocks { get; set; }
        #endregion

        #region Code
        /// <summary>
        /// Mirrors one stay-list event into the grouped view. Only ItemAdded, ItemDeleted and
        /// ItemChanged are handled; any other change type, such as a reset or move, throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        void DetailsByType_Changed(object sender, ListChangedEventArgs e)
        {
            if (EditingFromDetailByType)
                return;

            BookingDetail detail;
            switch (e.ListChangedType)
            {
                // A new stay joins the group with the same key and raises its Quantity by one; if
                // no group matches, it starts a group of its own.
                case ListChangedType.ItemAdded:
                    detail = additionalDetails[e.NewIndex];
                    subscribeToDetailChange(detail);

                    var groupKey = BookingDetailByType.GetGroupKey(detail);
                    var detailByType = detailsByType.FirstOrDefault(a => a.GroupKey == groupKey);
                    if (detailByType != null)
                    {
                        detailByType.Details.Add(detail);
                        detailByType.Quantity++;
                    }
                    else
                        detailsByType.Add(new BookingDetailByType(this, detail));
                    break;

                // The index of a deleted item no longer points at it, so the event must be a
                // CustomListChangedEventArgs carrying DeletedObject. The stay leaves the first
                // group that holds it, and that group is dropped when its Quantity reaches zero.
                case ListChangedType.ItemDeleted:
                    detail = (BookingDetail)((CustomListChangedEventArgs)e).DeletedObject;
                    unsubscribeToDetailChange(detail);

                    foreach (var currentDetailByType in detailsByType)
                    {
                        if (!currentDetailByType.Details.Remove(detail))
                            continue;

                        currentDetailByType.Quantity--;
                        if (currentDetailByType.Quantity != 0)
                            break;

                        detailsByType.Remove(currentDetailByType);
                        break;
                    }
                    break;

                // A changed stay is taken out of whatever group holds it and re-added by its
                // recomputed key, so it can move between groups. Example: two stays in group A,
                // and one gets a new arrival; A drops from 2 to 1 and a new group B holds the
                // changed stay.
                case ListChangedType.ItemChanged:
                    detail = additionalDetails[e.NewIndex];
                    foreach (var currentDetailByType in detailsByType)
                    {
                        if (!currentDetailByType.Details.Remove(detail))
                            continue;

                        currentDetailByType.Quantity--;
                        if (currentDetailByType.Quantity != 0)
                            break;

                        detailsByType.Remove(currentDetailByType);
                        break;
                    }

                    groupKey = BookingDetailByType.GetGroupKey(detail);
                    detailByType = detailsByType.FirstOrDefault(a => a.GroupKey == groupKey);
                    if (detailByType != null)
                    {
                        detailByType.Details.Add(detail);
                        detailByType.Quantity++;
                    }
                    else
                        detailsByType.Add(new BookingDetailByType(this, detail));
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Removing before adding keeps exactly one handler, however often a stay is subscribed.
        /// </summary>
        private void subscribeToDetailChange(INotifyPropertyChanged detail)
        {
            detail.PropertyChanged -= Detail_PropertyChanged;
            detail.PropertyChanged += Detail_PropertyChanged;
        }

        private void unsubscribeToDetailChange(INotifyPropertyChanged detail)
        {
            detail.PropertyChanged -= Detail_PropertyChanged;
        }

        /// <summary>
        /// Only changes to dates, adjustment flags and guests can alter a stay's group key; these
        /// are replayed as ItemChanged at the stay's index so the regrouping logic above is reused.
        /// </summary>
        private void Detail_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!e.PropertyName.IsIn("AdjustmentArrivalDateApplied", "AdjustmentDepartureDateApplied", "Arrival", "Departure", "Guests"))
                return;

            var index = additionalDetails.IndexOf(sender);
            DetailsByType_Changed(null, new CustomListChangedEventArgs(ListChangedType.ItemChanged, index));
        }

        /// <summary>
        /// Without a profile, LogChanges falls back to BookingProfile.GetCurrent.
        /// </summary>
        public override void Commit()
        {
            Commit(null);
        }
        public void Commit(BookingProfile profile)
        {
            // When the booking is in a pending edit and RequestOperationEdit returns true, nothing
            // is saved here.
            if (isPendingEdit && BusinessDomain.RequestOperationEdit(this))
                return;

            // Every write below, including the sales, runs inside this ReadCommitted transaction;
            // paths that leave before Complete is called do not reach it.
            var transaction = new Warehouse.Data.DbTransaction(Warehouse.Business.BusinessDomain.DataAccessProvider, IsolationLevel.ReadCommitted);
            bool newOperation;
            try
            {
                transaction.SnapshotObject(this, false);
                // Changes are logged before new ids are assigned, so the stored version can still
                // be loaded by the current id for comparison.
                LogChanges(profile, false);
                // newOperation stays true for states other than New, Pending and Annulled, and
                // turns false for those three, which get a fresh id below.
                newOperation = true;
                switch (State)
                {
                    case OperationState.New:
                    case OperationState.Pending:
                    case OperationState.Annulled:
                        detailsLoaded = true;
                        // Operation type values above 1000 get id 0; others ask the data provider
                        // for a new operation id.
                        id = (int)operationType > 1000
                            ? 0L
                            : Warehouse.Business.BusinessDomain.DataAccessProvider.CreateNewOperationId(operationType, 0L, State);
                        newOperation = false;
                        // A zero reference document id is replaced by a random non-negative
                        // number. It is then stamped on every stay, used to filter stays when a
                        // deleted booking loads, and stamped on sale lines when a deleted booking
                        // commits.
                        if (referenceDocumentId == 0)
                            referenceDocumentId = new Random().Next();

                        // A booking without a location takes it from its first sale line.
                        if (locationId < 0 && details.Count > 0)
                            locationId = details[0].LocationId;

                        break;
                }

                if (referenceDocumentId != 0)
                {
                    foreach (var detail in additionalDetails)
                        detail.ReferenceDocumentId = referenceDocumentId;
                }

                // Properties are reloaded only when newOperation is true, so values already stored
                // are present before CommitProperties runs.
                if (newOperation)
                    this.LoadAllProperties();

                PrepareDetailsForSave();

                Configuration.DataProviderExtender.Provider.AddUpdateOperation(this, additionalDetails, BusinessDomain.AppConfiguration.SubtractRestaurantOrdersFromAvailability, ItemsManagementType.AveragePrice, false, DataField.OperationDetailReferenceId, true);

                // After the stays are written they may carry new ids, so each sale line is linked
                // to its stay again and takes the stay's current DetailId.
                foreach (var detail in details)
                {
                    detail.SetSourceDetail(additionalDetails);
                    detail.SourceDetailId = detail.SourceDetail?.DetailId;
                }

                this.CommitProperties(true, newOperation && additionalDetails.Sum(a => a.Quantity).IsZero(), null);

                // One Sale is built per group of sale lines. Active sales whose lines add up to
                // zero are annulled, and their receipt annulment is printed first. If that
                // printing returns false, Commit leaves without completing the transaction.
                var sales = getPendingAllSales();
                if (!Sale.PrintCashReceiptAnnulment(sales.Where(a => a.State == OperationState.Active && a.Details.Sum(b => b.Quantity).IsZero()).ToList()))
                    return;

                foreach (var sale in sales)
                {
                    if (sale.State == OperationState.Active && sale.Details.Sum(a => a.Quantity).IsZero())
                        sale.Annul();
                    else
                        sale.Commit();
                }

                // The lines are rebuilt from the committed sales, so ids assigned while saving
                // replace the in-memory lines.
                var newDetails = new List<BookingSaleDetail>();
                foreach (var saleDets in from sale in sales select sale.Details.Select(a => BookingSaleDetail.GetFromSaleDetail(sale, a, additionalDetails)))
                    newDetails.AddRange(saleDets);

                details.Clear();
                details.AddRange(newDetails);

                AfterOperationSaved(newOperation);

                transaction.Complete();
            }
            finally
            {
                transaction.Dispose();
            }
        }

        public override void LogChanges(bool cancellingOperation, bool logNewDetailChanges = true)
        {
            LogChanges(null, cancellingOperation, logNewDetailChanges);
        }

        /// <summary>
        /// Full change logging compares each stay with the stored booking and writes one
        /// application log entry per difference found.
        /// </summary>
        public void LogChanges(BookingProfile profile, bool cancellingOperation, bool logNewDetailChanges = true)
        {
            // Operation type values above 2000 skip all logging, corrections included.
            if ((int)operationType > 2000)
                return;

            // Corrections are logged whenever this method runs for other types, even when full
            // change logging is turned off below.
            base.LogCorrections(cancellingOperation);

            if (!BusinessDomain.AppConfiguration.LogAllChangesInOperations && !BusinessDomain.WorkflowManager.AlwaysLogAllChangesInOperations)
                return;

            var logs = new List<string>();
            var cancellationHeaderAdded = false;
            // The stored booking is loaded only for saved bookings (positive id); new bookings
            // have nothing to compare against.
            var op = id > 0 ? GetById(id) : null;
            profile ??= BookingProfile.GetCurrent();
            var operationTypeName = Translator.GetOperationTypeGlobalName(operationType);
            foreach (var newDetail in additionalDetails)
            {
                // Stays without an item are never logged; new stays (negative DetailId) are
                // skipped unless logNewDetailChanges is set.
                if (newDetail.ItemId < 0 || !logNewDetailChanges && newDetail.DetailId < 0)
                    continue;

                // A stay with zero quantity is logged as cancelled, and no field comparison is
                // made for it.
                if (newDetail.Quantity.IsZero())
                {   
                    logs.Add($"{bookingDetailDescription(newDetail, profile)}{Environment.NewLine}{Translator.GetString("OperationLogDetailCancelled", "Anulat")}{Environment.NewLine}");
                    continue;
                }

                // When a booking is cancelled, each new stay with an item is logged as cancelled,
                // under a header entry that is added only once.
                if (cancellingOperation && newDetail.ItemId > 0 && newDetail.DetailId < 0)
                {
                    if (!cancellationHeaderAdded)
                    {
                        logs.Add(string.Format(Translator.GetString("BookingAdditionalCancellationMessage"), operationTypeName));
                        cancellationHeaderAdded = true;
                    }

                    logs.Add($"{bookingDetailDescription(newDetail, profile)}{Environment.NewLine}{Translator.GetString("LogNewAdditionalCancelled", "Anulat")}{Environment.NewLine}");
                    continue;
                }

                // Saved stays are compared field by field with their stored version, and each
                // differing field adds its own entry. A stay missing from the stored booking adds
                // nothing.
                if (newDetail.DetailId >= 0 && op != null)
                {
                    var oldDetail = op.AdditionalDetails.FirstOrDefault(a => a.DetailId == newDetail.DetailId);
                    if (oldDetail != null)
                    {
                        if (oldDetail.Arrival != newDetail.Arrival)
                            logs.Add($"{bookingLogReference(newDetail, profile)}{Environment.NewLine}{string.Format(Translator.GetString("BookingLogChangedString"), Translator.GetString("LogNewBookingAdditionalArrival"), oldDetail.Arrival == null ? Translator.GetString("BookingLogEmptyDate") : Warehouse.Business.BusinessDomain.GetFormattedDateTime(oldDetail.Arrival.Value), newDetail.Arrival == null ? Translator.GetString("BookingLogEmptyDate") : Warehouse.Business.BusinessDomain.GetFormattedDateTime(newDetail.Arrival.Value))}");
                        if (oldDetail.Departure != newDetail.Departure)
                            logs.Add($"{bookingLogReference(newDetail, profile)}{Environment.NewLine}{string.Format(Translator.GetString("BookingLogChangedString"), Translator.GetString("LogNewBookingAdditionalDeparture"), oldDetail.Departure == null ? Translator.GetString("BookingLogEmptyDate") : Warehouse.Business.BusinessDomain.GetFormattedDateTime(oldDetail.Departure.Value), newDetail.Departure == null ? Translator.GetString("BookingLogEmptyDate") : Warehouse.Business.BusinessDomain.GetFormattedDateTime(newDetail.Departure.Value))}");
                        if (oldDetail.LocationId != newDetail.LocationId || oldDetail.LocationTypeId != newDetail.LocationTypeId)         
                            logs.Add($"{bookingDetailDescription(newDetail, profile)}{Environment.NewLine}{string.Format(Translator.GetString("BookingLogChangedString"), profile.LocationSingleName, bookingDetailLocationDetail(oldDetail, profile), bookingDetailLocationDetail(newDetail, profile))}");
                        if (oldDetail.Adults != newDetail.Adults)
                            logs.Add($"{bookingDetailDescription(newDetail, profile)}{Environment.NewLine}{string.Format(Translator.GetString("BookingLogChangedString"), Translator.GetString("LogNewBookingAdditionalAdults"), oldDetail.Adults, newDetail.Adults)}");
                        if (oldDetail.Children != newDetail.Children)
                            logs.Add($"{bookingDetailDescription(newDetail, profile)}{Environment.NewLine}{string.Format(Translator.GetString("BookingLogChangedString"), Translator.GetString("LogNewBookingAdditionalChildren"), oldDetail.Children, newDetail.Children)}");
                        // Guest changes are logged in both directions: ids only in the new list as
                        // added, ids only in the old list as cancelled. An unknown partner falls
                        // back to the empty-date text.
                        logs.AddRange(newDetail.GuestsIds.Where(a => !oldDetail.GuestsIds.Contains(a)).Select(a => $"{bookingDetailDescription(newDetail, profile)}{Environment.NewLine}{string.Format(Translator.GetString("LogNewBookingAdditionalGuestNew", "Nou: {0}"), Warehouse.Business.Entities.Partner.Cache.GetById(a)?.Name ?? Translator.GetString("BookingLogEmptyDate"))}"));
                        logs.AddRange(oldDetail.GuestsIds.Where(a => !newDetail.GuestsIds.Contains(a)).Select(a => $"{bookingDetailDescription(newDetail, profile)}{Environment.NewLine}{string.Format(Translator.GetString("LogNewBookingAdditionalGuestCancelled", "Anulat: {0}"), Warehouse.Business.Entities.Partner.Cache.GetById(a)?.Name ?? Translator.GetString("BookingLogEmptyDate"))}"));
                        if (oldDetail.RateTypeName != newDetail.RateTypeName)
                            logs.Add($"{bookingDetailDescription(newDetail, profile)}{Environment.NewLine}{string.Format(Translator.GetString("BookingLogChangedString"), Translator.GetString("BookingAdditionalRateTypeAssigned"), oldDetail.RateTypeName, newDetail.RateTypeName)}");

                        // The status dictionary is built only when the status changed; both
                        // statuses must appear in GetAllBookingStatuses(true), because the indexer
                        // is used to read their names.
                        if (oldDetail.BookingStatus != newDetail.BookingStatus)
                        {
                            var bookingStatuses = Translator.GetAllBookingStatuses(true).ToDictionary(a => (BookingStatus)a.Key, a => a.Value);
                            logs.Add($"{bookingDetailDescription(newDetail, profile)}{Environment.NewLine}{string.Format(Translator.GetString("BookingLogChangedString"), Translator.GetString("BookingAdditionalBookingStatus"), bookingStatuses[oldDetail.BookingStatus], bookingStatuses[newDetail.BookingStatus])}");
                        }
                    }
                }   
            }

            // Stays removed from the list are logged as cancelled when they have an item.
            logs.AddRange(RemovedAdditionalDetails.Where(a => a.ItemId > 0).Select(a => $"{bookingDetailDescription(a, profile)}{Environment.NewLine}{Translator.GetString("OperationLogDetailCancelled", "Anulat")}{Environment.NewLine}"));
            foreach (var log in logs)
            {
                ApplicationLogEntry.AddNew(log);
            }

            // Cancelling a new booking adds a cancellation entry only when it has a positive total
            // or a removed sale line with an item.
            if (cancellingOperation && State == OperationState.New && (this.TotalPlusVAT > 0.0 || RemovedDetails.Any(a => a.ItemId > 0)))
            {
                var oplog = LogCancelledOperation();
                ApplicationLogEntry.AddNew(oplog);
            }   
        }

        /// <summary>
        /// The argument is ignored, and false is always passed to the base.
        /// </summary>
        public override void AfterOperationSaved(bool removeAllEmptyDetails)
        {
            base.AfterOperationSaved(false);
        }

        /// <summary>
        /// The log prefix is the reference line followed by the formatted arrival and departure,
        /// each replaced by the empty-date text when missing.
        /// </summary>
        string bookingDetailDescription(BookingDetail a, BookingProfile profile) => $"{bookingLogReference(a, profile)}{Environment.NewLine}{string.Format(Translator.GetString("BookingLogDescriptionDate"), a.Arrival.HasValue ? Warehouse.Business.BusinessDomain.GetFormattedDateTime(a.Arrival.Value) : Translator.GetString("BookingLogEmptyDate"), a.Departure.HasValue ? Warehouse.Business.BusinessDomain.GetFormattedDateTime(a.Departure.Value) : Translator.GetString("BookingLogEmptyDate"))}";
        string bookingLogReference(BookingDetail a, BookingProfile profile) => string.Format(Translator.GetString("LogNewBookingReference"), id, bookingDetailLocationDetail(a, profile));
        /// <summary>
        /// Joins the location name and location type name, each labelled with the profile's
        /// singular caption and separated by " / ". Example: name 101 and type Double give
        /// "&lt;location caption&gt;: 101 / &lt;type caption&gt;: Double". With neither name
        /// present the result is null.
        /// </summary>
        static string bookingDetailLocationDetail(BookingDetail a, BookingProfile profile)
        {
            string locInfo = null;
            if (!string.IsNullOrWhiteSpace(a.LocationName))
                locInfo = $"{profile.LocationSingleName}: {a.LocationName}";

            if (!string.IsNullOrWhiteSpace(a.LocationTypeName))
            {
                if (!string.IsNullOrWhiteSpace(locInfo))
                    locInfo += " / ";
                locInfo += $"{profile.LocationTypeSingleName}: {a.LocationTypeName}";
            }

            return locInfo;
        }

        /// <summary>
        /// Each payment log writes the booking id, the amount formatted as currency and, for added
        /// payments, the payment type name.
        /// </summary>
        public void LogPaymentAdded(Payment payment)
        {
            ApplicationLogEntry.AddNew(string.Format(Translator.GetString("BookingLogPaymentAdded"), id, Currency.ToString(payment.Quantity), payment.Type.Name));
        }

        public void LogPaymentsDeleted(double amount)
        {
            ApplicationLogEntry.AddNew(string.Format(Warehouse.Business.Translator.GetString("BookingLogPaymentDeleted"), id, Currency.ToString(amount)));
        }

        public void LogAddDeposit(double amount)
        {
            ApplicationLogEntry.AddNew(string.Format(Warehouse.Business.Translator.GetString("BookingLogDepositAdded"), id, Currency.ToString(amount)));
        }

        /// <summary>
        /// Loads stays first without properties, then the booking properties, then every sale,
        /// converting its lines into booking sale lines linked to the stays. After that it loads
        /// properties, sorts the stays, and marks the booking clean and loaded. Returns at once
        /// when details are already loaded; loadCorrections is not used.
        /// </summary>
        protected override void LoadDetailsInternal(bool loadCorrections)
        {
            if (detailsLoaded)
                return;

            LoadAdditionalDetails(false);
            ReLoadAllProperties();

            var sales = AllSales;

            // With no sales, the existing sale lines are left as they are.
            if (sales.Count > 0)
            {
                var newDetails = new List<BookingSaleDetail>();
                foreach (var sale in sales)
                {
                    sale.LoadDetails();
                    newDetails.AddRange(sale.Details.Select(a => BookingSaleDetail.GetFromSaleDetail(sale, a, additionalDetails)));
                }
                details.Clear();
                details.AddRange(newDetails);
            }

            this.LoadAllProperties();
            loadBookingAdditionalDetailsProperties();
            OnDetailsLoaded();
            // The freshly loaded state counts as unchanged, so loading alone never makes the
            // booking dirty.
            IsDirty = false;
            detailsLoaded = true;
        }

        /// <summary>
        /// Queries the stays once per instance by booking id, location and users, then resolves
        /// their location and location type names from the caches.
        /// </summary>
        public void LoadAdditionalDetails(bool loadProperties)
        {
            if (additionalDetailsLoaded)
                return;

            var details = BusinessDomain.DataAccessProvider.GetOperationDetailsById<BookingDetail>(OperationType.Booking, id, null, locationId, null, userId, loggedUserId, BusinessDomain.AppConfiguration.ItemsManagementUseLots, false);
            // A deleted booking keeps only stays whose reference document id matches its own.
            if (State == OperationState.Deleted)
            {
                details = details.Where(a => a.ReferenceDocumentId == referenceDocumentId);
            }

            additionalDetails.Clear();
            additionalDetails.AddRange(details);
            if (loadProperties)
            {
                this.LoadAllProperties();
                loadBookingAdditionalDetailsProperties();
            }

            // Ids that are zero or negative are left without a name, so such stays keep whatever
            // name they were loaded with.
            foreach (var det in additionalDetails)
            {
                if (det.LocationId > 0)
                    det.LocationName = Warehouse.Business.Entities.Location.Cache.GetById(det.LocationId)?.Name;
                if (det.LocationTypeId > 0)
                    det.LocationTypeName = Warehouse.Business.Entities.LocationsTag.Cache.GetById(det.LocationTypeId.Value)?.Name;
            }

            IsDirty = false;
            additionalDetailsLoaded = true;
        }

        /// <summary>
        /// Sorts stays by arrival (stays without an arrival first, since null compares lowest) and
        /// then by DetailId. The same list instance is refilled, so its event subscribers stay
        /// attached.
        /// </summary>
        void loadBookingAdditionalDetailsProperties()
        {
            var sortedDetails = additionalDetails.OrderBy(a => a.Arrival).ThenBy(a => a.DetailId).ToList();
            additionalDetails.Clear();
            additionalDetails.AddRange(sortedDetails);
        }

        /// <summary>
        /// Properties are committed for stays, not sale lines; a stay with zero quantity is
        /// committed as annulled.
        /// </summary>
        protected override void CommitDetailProperties(bool trackChanges, bool annulling, Func<OperationDetail, OperationProperty, bool> trackDetailIdChange)
        {
            foreach (var detail in additionalDetails)
                detail.CommitProperties(this, trackChanges, detail.Quantity.IsZero(), trackDetailIdChange);
        }

        /// <summary>
        /// Requires at least one stay; an empty list throws on the index.
        /// </summary>
        protected override long GetFirstDetailId()
        {
            return additionalDetails[0].DetailId;
        }

        /// <summary>
        /// The fiscal bill description is appended only when Receipt was set and contains a unique
        /// sale number.
        /// </summary>
        protected override string LogCancelledOperation()
        {
            var receipt = Receipt;
            var additionalLogMessage = string.Empty;
            if (receipt?.CheckContainsUniqueSaleNumber() == true)
                additionalLogMessage += string.Format(Translator.GetString("LogInvoiceFiscalBillCancelled", "."), receipt.Description);

            return base.LogCancelledOperation() + additionalLogMessage;
        }

        /// <summary>
        /// Unlike LogCancelledOperation, this falls back to the first receipt stored for the
        /// booking when Receipt is not set.
        /// </summary>
        protected override string GetVoidOperationLogMessage()
        {
            var receipt = Receipt ?? ECRReceipt.GetForOperation(this).FirstOrDefault();
            var additionalLogMessage = string.Empty;
            if (receipt?.CheckContainsUniqueSaleNumber() == true)
                additionalLogMessage += Translator.GetString("LogInvoiceFiscalBillCancelled", ".") + receipt.Description;

            return base.GetVoidOperationLogMessage() + additionalLogMessage;
        }

        /// <summary>
        /// With one stay the booking copies its dates; with several it takes the earliest arrival
        /// and the latest departure, ignoring missing dates. Example: stays day 3 to 5 and day 4 to
        /// 8 give day 3 to 8. With no stays nothing changes.
        /// </summary>
        public void AdjustBookingProperties()
        {
            if (additionalDetails.Count == 1)
            {
                Arrival = additionalDetails[0].Arrival;
                Departure = additionalDetails[0].Departure;
            }
            else if (additionalDetails.Count > 1)
            {
                // DefaultIfEmpty yields a single null when no stay has the date, so Min and Max
                // then give null instead of throwing.
                Arrival = additionalDetails.Select(a => a.Arrival).Where(a => a.HasValue).DefaultIfEmpty().Min(a => a);
                Departure = additionalDetails.Select(a => a.Departure).Where(a => a.HasValue).DefaultIfEmpty().Max(a => a);
            }
        }

        public void AdjustBookingDetails(BookingProfile profile, DateTime? arrivalDate = null, TimeSpan? arrivalTime = null, DateTime? departureDate = null, TimeSpan? departureTime = null, int? stay = null, int? locations = null, bool isBlocking = false)
        {
            // Date and time together set the full arrival; a date alone sets midnight; a time
            // alone keeps the current arrival date with the new time, and stays null when there
            // was no arrival.
            if (arrivalDate.HasValue && arrivalTime.HasValue)
                Arrival = arrivalDate.Value.Add(arrivalTime.Value);
            else if (arrivalDate.HasValue)
                Arrival = arrivalDate.Value;
            else if (arrivalTime.HasValue)
                Arrival = Arrival?.Date.Add(arrivalTime.Value);

            if (departureDate.HasValue && departureTime.HasValue)
                Departure = departureDate.Value.Add(departureTime.Value);
            else if (departureDate.HasValue)
                Departure = departureDate.Value;
            else if (departureTime.HasValue)
                Departure = Departure?.Date.Add(departureTime.Value);

            // Holds Arrival after the updates above; the rest of the method derives Departure and
            // the stays from it.
            var roundedArrival = Arrival;
            var billingInterval = profile.BillingInterval;
            if (roundedArrival.HasValue)
            {
                // A given stay length sets Departure from the arrival. Daily: arrival date plus
                // that many days, keeping the previous departure time of day, else the passed
                // departure time, else midnight. Hourly: arrival plus that many hours. Example:
                // arrival day 1 at 14:00, stay 3, earlier departure at 11:00 gives day 4 at 11:00.
                if (stay.HasValue)
                {
                    switch (billingInterval)
                    {
                        case BillingInterval.Daily:
                            var depTime = Departure?.TimeOfDay;
                            Departure = roundedArrival.Value.Date.AddDays(stay.Value);

                            if (depTime is not null)
                                Departure = Departure.Value.Add(depTime.Value);
                            else if (departureTime is not null)
                                Departure = Departure.Value.Add(departureTime.Value);
                            break;

                        case BillingInterval.Hourly:
                            Departure = roundedArrival.Value.AddHours(stay.Value);
                            break;

                        default:
                            throw new ArgumentOutOfRangeException(nameof(profile.BillingInterval), billingInterval, null);
                    }
                }
                else if (Departure == null)
                {
                    // With no stay length and no departure, a default of one interval is used.
                    // Daily: next day at departureTime, or midnight. Hourly: departureTime on the
                    // arrival day when it is later than the arrival time, otherwise one hour after
                    // arrival.
                    switch (billingInterval)
                    {
                        case BillingInterval.Daily:
                            Departure = roundedArrival.Value.Date.AddDays(1);
                            if (departureTime.HasValue)
                                Departure = Departure.Value.Add(departureTime.Value);
                            break;

                        case BillingInterval.Hourly:
                            Departure = departureTime.HasValue && departureTime.Value > roundedArrival.Value.TimeOfDay
                                ? roundedArrival.Value.Date.Add(departureTime.Value)
                                : roundedArrival.Value.AddHours(1);
                            break;

                        default:
                            throw new ArgumentOutOfRangeException(nameof(profile.BillingInterval), billingInterval, null);
                    }
                }

                // actualStay is recomputed from the dates whenever Departure is known; otherwise
                // it keeps the passed stay length.
                var actualStay = stay;
                if (Departure.HasValue)
                {
                    // A departure earlier than the arrival is pulled up to the arrival, which
                    // makes the stay zero.
                    if (roundedArrival > Departure)
                        Departure = roundedArrival;

                    // Daily stays count calendar days between the dates; hourly stays count whole
                    // hours, truncated. Example: 10:00 to 12:30 gives 2.
                    switch (billingInterval)
                    {
                        case BillingInterval.Daily:
                            actualStay = (int)(Departure.Value.Date - roundedArrival.Value.Date).TotalDays;
                            break;

                        case BillingInterval.Hourly:
                            actualStay = (int)(Departure.Value - roundedArrival.Value).TotalHours;
                            break;

                        default:
                            throw new ArgumentOutOfRangeException(nameof(profile.BillingInterval), billingInterval, null);
                    }
                }

                // Stays are capped at 100 intervals. A daily departure reset by the cap lands at
                // midnight, dropping its time of day.
                if (actualStay > 100)
                {
                    actualStay = 100;

                    switch (billingInterval)
                    {
                        case BillingInterval.Daily:
                            Departure = roundedArrival.Value.Date.AddDays(actualStay.Value);
                            break;

                        case BillingInterval.Hourly:
                            Departure = roundedArrival.Value.AddHours(actualStay.Value);
                            break;

                        default:
                            throw new ArgumentOutOfRangeException(nameof(profile.BillingInterval), billingInterval, null);
                    }
                }
            }

            if (roundedArrival == null)
            {
                //if the arrival date was not set, but we have a detail in this booking, we compute the arrival as the 
                //minimum value of all the details' arrival values and the same for the departure date
                if (this.additionalDetails.Any(a => a.Arrival.HasValue))
                    roundedArrival = this.additionalDetails.Where(a => a.Arrival.HasValue).Min(a => a.Arrival.Value);
            }

            // Departure falls back to the latest departure among the stays, in the same way as the
            // arrival above.
            var departure = Departure;
            if (departure == null)
            {
                if (this.additionalDetails.Any(a => a.Departure.HasValue))
                    departure = this.additionalDetails.Where(a => a.Departure.HasValue).Max(a => a.Departure.Value);
            }

            // A stay takes a date only for the side the caller supplied: the arrival when an
            // arrival date or time was passed, the departure when a departure date, time or stay
            // length was passed. Only stays that changed get their sale lines recalculated.
            foreach (var detail in additionalDetails)
            {
                var changed = false;
                if (detail.Arrival != roundedArrival)
                {
                    if (arrivalDate.HasValue || arrivalTime.HasValue)
                    {
                        detail.Arrival = roundedArrival;
                        changed = true;
                    }
                }

                if (detail.Departure != departure)
                {
                    if (departureDate.HasValue || departureTime.HasValue || stay.HasValue)
                    {
                        detail.Departure = departure;
                        changed = true;
                    }
                }
                
                if (changed)
                    AdjustSaleDetails(profile, detail);
            }

            // Only stays with positive quantity count. The target defaults to that count, and to 1
            // when there are none.
            var count = additionalDetails.Count(a => a.Quantity > 0);
            if (locations == null && count > 0)
                locations = count;
            if (locations == null)
                locations = 1;

            // Missing stays are added with the booking dates, one adult, quantity 1 and the
            // booking partner as guest, and are made blocking when requested.
            for (var i = count; i < locations.Value; i++)
            {
                var detail = (BookingDetail)additionalDetails.AddNew();
                detail.Arrival = roundedArrival;
                detail.Departure = departure;
                detail.Adults = 1;
                detail.Quantity = 1;
                if (partnerId > 0)
                    detail.GuestsIds = [partnerId];

                if (isBlocking)
                    detail.MakeBlocking();

                AdjustSaleDetails(profile, detail);
                count++;
            }

            // Surplus stays are removed from the highest index down, so each removal leaves the
            // lower indexes valid. Saved stays stay in the list with zero quantity.
            for (var i = count - 1; i >= locations.Value; i--)
            {
                RemoveLocationDetail(profile, i);
            }
        }

        /// <summary>
        /// Brings the number of stays in one group up or down to the group's Quantity.
        /// </summary>
        public void AdjustBookingDetails(BookingProfile profile, BookingDetailByType byType)
        {
            var editingFromDetailsByType = EditingFromDetailByType;
            try
            {
                // List events are suppressed while the group is edited directly, and the earlier
                // flag value is restored in finally, so a nested call leaves the outer setting
                // intact.
                EditingFromDetailByType = true;
                for (var i = byType.Details.Count; i < byType.Quantity; i++)
                {
                    var lastDetail = byType.Details.LastOrDefault();
                    // New stays are inserted right after the group's last stay, or at the end of
                    // the list, so the group's stays stay together.
                    var index = lastDetail != null ? additionalDetails.IndexOf(lastDetail) + 1 : additionalDetails.Count;
                    var detail = new BookingDetail();
                    additionalDetails.Insert(index, detail);
                    // The list event that would normally subscribe the stay is suppressed, so the
                    // subscription is done here.
                    subscribeToDetailChange(detail);

                    detail.Arrival = byType.Arrival;
                    detail.Departure = byType.Departure;

                    if (byType.LocationType is not null)
                        detail.LocationTypeEvaluate(byType.LocationType);

                    detail.Adults = 1;
                    if (partnerId > 0)
                        detail.GuestsIds = [partnerId];

                    RateTypeEvaluate(profile, detail, byType.RateTypeName, byType.ItemId);
                    byType.Details.Add(detail);
                }

                // Surplus stays are taken from the end of the group; a stay that is no longer in
                // the list is only dropped from the group.
                for (var i = byType.Details.Count - 1; i >= byType.Quantity; i--)
                {
                    var detail = byType.Details[i];
                    byType.Details.RemoveAt(i);
                    var row = additionalDetails.IndexOf(detail);
                    if (row >= 0)
                        RemoveLocationDetail(profile, row);
                }

            }
            finally
            {
                EditingFromDetailByType = editingFromDetailsByType;
            }
        }

        /// <summary>
        /// An unsaved stay (DetailId zero or negative) is removed from the list. A saved stay
        /// remains with zero quantity, which LogChanges logs as cancelled and
        /// CommitDetailProperties commits as annulled. In both cases the zero quantity makes
        /// AdjustSaleDetails zero or drop the stay's sale lines.
        /// </summary>
        public void RemoveLocationDetail(BookingProfile profile, int row)
        {
            var detail = additionalDetails[row];
            if (detail.DetailId <= 0)
                additionalDetails.RemoveAt(row);

            detail.Quantity = 0;
            AdjustSaleDetails(profile, detail);

        }

        /// <summary>
        /// Does nothing when the stay's own RateTypeEvaluate returns false.
        /// </summary>
        public void RateTypeEvaluate(BookingProfile profile, BookingDetail detail, string rateTypeName, long rateTypeItemId)
        {
            var oldItemId = detail.ItemId;
            if (!detail.RateTypeEvaluate(rateTypeName, rateTypeItemId))
                return;

            // Lines of the old rate item that belong to this stay, or sit on its location, lose
            // their manual price and may take price rules on save, so the new rate is priced
            // afresh.
            foreach (var bookingSaleDetail in Details.Where(a => a.ItemId == oldItemId && (a.SourceDetail == detail || a.LocationId == detail.LocationId)))
            {
                bookingSaleDetail.ManualSalePrice = false;
                bookingSaleDetail.AllowPriceRuleApplyWhenSaved = true;
            }

            AdjustSaleDetails(profile, detail, oldItemId);

            // After recalculation the price-rule permission is cleared on every line, not only on
            // the lines set above.
            foreach (var bookingSaleDetail in Details)
            {
                bookingSaleDetail.AllowPriceRuleApplyWhenSaved = false;
            }

        }

        public void AdjustSaleDetails(BookingProfile profile, BookingDetailByType detail, long? oldItemId = null)
        {
            foreach (var det in detail.Details)
                AdjustSaleDetails(profile, det, oldItemId);
        }

        /// <summary>
        /// Rebuilds one stay's sale lines across its billing intervals. The method moves existing
        /// lines with the arrival, creates or zeroes rate lines per interval and attaches packages.
        /// It then reapplies price rules, and in a second pass subtracts package costs from the
        /// rate prices. Nothing happens until the stay has both dates.
        /// </summary>
        public void AdjustSaleDetails(BookingProfile profile, BookingDetail detail, long? oldItemId = null)
        {
            if (detail.Arrival is null || detail.Departure is null)
                return;

            // Every line linked to the stay takes its location, child-document lines included.
            foreach (var saleDetail in details.Where(a => a.SourceDetail == detail).ToArray())
            {
                saleDetail.LocationId = detail.LocationId;
                saleDetail.LocationName = detail.LocationName;
            }
            // Only lines without a child operation type count as rate and package lines for the
            // date range and the shift.
            var detailSaleDetails = details.Where(a => a.SourceDetail == detail && a.ChildOperationType == OperationProperty.ChildOperationType.None).ToList();
            var minDate = detailSaleDetails.Count > 0 ? detailSaleDetails.Min(a => a.SaleDate) : DateTime.MaxValue;
            var maxDate = detailSaleDetails.Count > 0 ? detailSaleDetails.Max(a => a.SaleDate) : DateTime.MinValue;
            var billingInterval = profile.BillingInterval;

            TimeSpan shift;
            DateTime start;
            DateTime finish;
            // Daily: the loop runs from the earlier of the arrival date and the first line date to
            // the later of the departure date and the last line date. A positive shift extends the
            // end by the same number of days. Example: lines on days 5 to 7 and a stay moved to
            // days 7 to 10 give shift +2, start day 5 and end day 12.
            switch (billingInterval)
            {
                case BillingInterval.Daily:
                    start = minDate > detail.Arrival.Value.Date ? detail.Arrival.Value.Date : minDate.Date;
                    shift = detail.Arrival.Value.Date - minDate;
                    finish = maxDate < detail.Departure.Value.Date ? detail.Departure.Value.Date : maxDate.Date;

                    if (shift.TotalDays > 0)
                        finish = finish.AddDays(shift.TotalDays);
                    break;

                // Hourly uses full times and does not extend the end. With no lines, minDate is
                // the maximum date, so the range is simply arrival to departure.
                case BillingInterval.Hourly:
                    start = minDate > detail.Arrival.Value ? detail.Arrival.Value : minDate;
                    shift = detail.Arrival.Value - minDate;
                    finish = maxDate < detail.Departure.Value ? detail.Departure.Value : maxDate;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(billingInterval), billingInterval, null);
            }

            // Existing lines move by the shift and keep their spacing, so moving a stay carries
            // its priced lines along instead of recreating them.
            foreach (var saleDetail in detailSaleDetails)
                saleDetail.SaleDate = saleDetail.SaleDate + shift;

            var existingItems = new List<BookingSaleDetail>();
            var removedDetails = new List<BookingSaleDetail>();
            var date = start;
            while (date <= finish)
            {
                // For each interval, the rate line is picked by current item, then by old item,
                // then by lines without an item. Each candidate must be unlinked or linked to this
                // stay.
                var detailsForDate = detailSaleDetails.Where(a => a.SaleDate == date).ToList();
                var bookingSaleDetail = detailsForDate.FirstOrDefault(a => a.ItemId == detail.ItemId && (a.SourceDetail == null || a.SourceDetail == detail)) ??
                        detailsForDate.FirstOrDefault(a => a.ItemId == oldItemId && (a.SourceDetail == null || a.SourceDetail == detail)) ??
                        detailsForDate.FirstOrDefault(a => a.ItemId < 0 && (a.SourceDetail == null || a.SourceDetail == detail));

                // Daily intervals run from the arrival date up to, but not including, the
                // departure date; hourly intervals run from the arrival up to, but not including,
                // the departure.
                var allowCalculatingPackage = false;
                switch (billingInterval)
                {
                    case BillingInterval.Daily:
                        allowCalculatingPackage = detail.Arrival.Value.Date <= date && detail.Departure.Value.Date > date;
                        break;

                    case BillingInterval.Hourly:
                        allowCalculatingPackage = detail.Arrival.Value <= date && date < detail.Departure.Value;
                        break;
                }

                // Inside the stay, with positive quantity and a passing status check, the rate
                // line is created or updated to quantity 1 with this stay's item, location and
                // link. A manual stay price is copied onto it.
                if (allowCalculatingPackage && detail.Quantity > 0 && CheckBookingDetailStatus(detail, bookingSaleDetail))
                {
                    if (bookingSaleDetail == null)
                    {
                        bookingSaleDetail = new BookingSaleDetail
                        {
                            SaleDate = date,
                        };
                        existingItems.Add(bookingSaleDetail);
                    }
                    bookingSaleDetail.EnableAutoCheckForEditing();
                    bookingSaleDetail.ItemEvaluate(new ItemEvaluateArgs { Item = Item.Cache.GetById(detail.ItemId) });
                    bookingSaleDetail.Quantity = 1;
                    bookingSaleDetail.LocationId = detail.LocationId;
                    bookingSaleDetail.LocationName = detail.LocationName;
                    bookingSaleDetail.SourceDetail = detail;
                    bookingSaleDetail.SourceDetailId = detail.DetailId;
                    if (detail.ManualSalePrice)
                    {
                        bookingSaleDetail.OriginalPriceOut = detail.OriginalPriceOut;
                        bookingSaleDetail.OriginalPriceOutBeforePackages = detail.OriginalPriceOut;
                        bookingSaleDetail.ManualSalePrice = true;
                    }

                    // Other lines for this date left at zero are restored to 1, so earlier zeroed
                    // package lines come back when the interval is billed again.
                    foreach (var existingDetail in detailsForDate)
                    {
                        if (existingDetail != bookingSaleDetail && existingDetail.Quantity.IsZero())
                            existingDetail.Quantity = 1;
                    }

                    AssignSaleDetailsPackages(profile, detail, bookingSaleDetail, bookingSaleDetail.SaleDate, detailsForDate, existingItems);
                    bookingSaleDetail.DisableAutoCheckForEditing();
                }
                else
                {
                    // Outside the stay, or for a zeroed stay, every line for the date is checked
                    // for editing. Unsaved lines are zeroed and dropped from the list. Saved lines
                    // of this stay's item, old item or link are zeroed but kept, so committing can
                    // annul them.
                    bookingSaleDetail?.EnableAutoCheckForEditing();
                    foreach (var existingDetail in detailsForDate)
                    {
                        if (bookingSaleDetail != null && existingDetail == bookingSaleDetail && bookingSaleDetail.DetailId > 0)
                            bookingSaleDetail.ItemEvaluate(new ItemEvaluateArgs { Item = Item.Cache.GetById(detail.ItemId) });

                        existingDetail.CheckEditingAllowed();
                        // Packages are still assigned for a zeroed rate line; its zero quantity
                        // makes every package quantity zero, which unlinks the package lines.
                        if (existingDetail.DetailId <= 0)
                        {
                            existingDetail.Quantity = 0;
                            removedDetails.Add(existingDetail);
                        }
                        else if (existingDetail.ItemId == detail.ItemId || existingDetail.ItemId == oldItemId || existingDetail.SourceDetail == detail)
                        {
                            existingDetail.Quantity = 0;
                        }
                    }

                    if (bookingSaleDetail is not null)
                    {
                        AssignSaleDetailsPackages(profile, detail, bookingSaleDetail, bookingSaleDetail.SaleDate, detailsForDate, existingItems);
                        bookingSaleDetail.DisableAutoCheckForEditing();
                    }

                    // In daily mode the departure date is outside the billed nights. Its packages
                    // are still assigned without a rate line, with quantity 1, so items meant for
                    // the departure date are billed.
                    if (billingInterval == BillingInterval.Daily && detail.DepartureDate > detail.ArrivalDate && detail.DepartureDate == date && CheckBookingDetailStatus(detail, null))
                        AssignSaleDetailsPackages(profile, detail, null, date, detailsForDate, existingItems);
                }

                switch (billingInterval)
                {
                    case BillingInterval.Daily:
                        date = date.AddDays(1);
                        break;

                    case BillingInterval.Hourly:
                        date = date.AddHours(1);
                        break;
                }
            }
            
            // The working list becomes all lines minus the dropped ones plus the new ones, sorted
            // by date and then SaleId.
            existingItems =
                details.Except(removedDetails).Union(existingItems).OrderBy(a => a.SaleDate).ThenBy(a => a.SaleId)
                    .ToList();
            details.Clear();
            details.AddRange(existingItems);

            // Price rules run before the second pass, because the package totals read there must
            // already be priced.
            reapplyPriceRules(detail);

            // The second pass walks the same range and, for each billed interval, recomputes the
            // rate price net of its package lines.
            date = start;
            while (date <= finish)
            {
                var existingItemsForDate = existingItems.Where(a => a.SaleDate == date).ToList();
                // This lookup differs from the first pass: it falls back to lines of the current
                // or old item on the stay's location, not only to lines linked to the stay.
                var bookingSaleDetail = existingItemsForDate.FirstOrDefault(a => a.ItemId == detail.ItemId && a.SourceDetail == detail) ??
                                        existingItemsForDate.FirstOrDefault(a => a.ItemId == detail.ItemId && a.LocationId == detail.LocationId) ??
                                        existingItemsForDate.FirstOrDefault(a => a.ItemId == oldItemId && a.LocationId == detail.LocationId);

                var allowCalculatingPackage = false;
                switch (billingInterval)
                {
                    case BillingInterval.Daily:
                        allowCalculatingPackage = detail.Arrival.Value.Date <= date && detail.Departure.Value.Date > date;
                        break;

                    case BillingInterval.Hourly:
                        allowCalculatingPackage = detail.Arrival <= date && date < detail.Departure;
                        break;
                }

                if (bookingSaleDetail != null && allowCalculatingPackage && detail.Quantity > 0 && CheckBookingDetailStatus(detail, bookingSaleDetail))
                {
                    lingBookingSaleDetailsPackages(profile, detail, bookingSaleDetail, existingItemsForDate);
                }

                switch (billingInterval)
                {
                    case BillingInterval.Daily:
                        date = date.AddDays(1);
                        break;

                    case BillingInterval.Hourly:
                        date = date.AddHours(1);
                        break;
                }
            }
        }

        /// <summary>
        /// Stays that are neither PaidInAdvance nor CheckedOut always pass. For those two statuses
        /// a line passes only when it already has an income payment, an ECR receipt or child
        /// documents. With no line the check fails, so no new lines are created for such stays.
        /// </summary>
        bool CheckBookingDetailStatus(BookingDetail detail, BookingSaleDetail saleDetail)
        {
            if (!detail.BookingStatus.IsIn(new[] { BookingStatus.PaidInAdvance, BookingStatus.CheckedOut }))
                return true;

            if (saleDetail != null)
            {
                if (AllPayments.Any(b => b.Mode == PaymentMode.Income && b.OperationId == saleDetail.SaleId) ||
                    ECRReceipt.Get(OperationType.Sale, saleDetail.SaleId).Count > 0)
                    return true;

                return saleDetail.GetAllChildDocuments(true).Count > 0;
            }
            return false;
        }

        /// <summary>
        /// Adds or updates package lines for one interval from the profile packages that apply to
        /// all rates or to this stay's item. When a package subtracts from the rate, it also
        /// adjusts the rate line's price.
        /// </summary>
        void AssignSaleDetailsPackages(BookingProfile profile, BookingDetail detail, BookingSaleDetail saleDetail, DateTime date, List<BookingSaleDetail> detailsForDate, List<BookingSaleDetail> existingItems)
        {
            var packages = profile.PackageSettings.Where(a => a.RateItemId is null || a.RateItemId == detail.ItemId).ToList();
            if (packages.Count == 0)
                return;

            // Subtraction happens only when there is a rate line that has no price-before-packages
            // yet. A line without a rate uses quantity 1.
            var subtractFromRate = saleDetail != null && saleDetail.OriginalPriceOutBeforePackages is null;
            var detailQuantity = saleDetail?.Quantity ?? 1;
            foreach (var package in packages)
            {
                var packagesTotal = 0.0;
                foreach (var packageItem in package.Items)
                {
                    // Daily packages are filtered by flags. On the arrival date an item needs
                    // ActiveDay, on the departure date it needs LastDayOfStay, and on any other
                    // date it needs FirstDayOfStay. Hourly packages are not filtered.
                    if (profile.BillingInterval == BillingInterval.Daily)
                    {
                        if (detail.ArrivalDate == date)
                        {
                            if ((packageItem.Application & BookingFolioItemApplication.ActiveDay) != BookingFolioItemApplication.ActiveDay)
                                continue;
                        }
                        else if (detail.DepartureDate == date)
                        {
                            if ((packageItem.Application & BookingFolioItemApplication.LastDayOfStay) != BookingFolioItemApplication.LastDayOfStay)
                                continue;
                        }
                        else if ((packageItem.Application & BookingFolioItemApplication.FirstDayOfStay) != BookingFolioItemApplication.FirstDayOfStay)
                            continue;
                    }

                    // One multiplies the rate quantity by the item quantity; PerAdult also
                    // multiplies by adults (1 when unset); PerChild by children (0 when unset).
                    // Example: rate quantity 1, item quantity 2 and 2 adults give 4; PerChild with
                    // no children gives 0.
                    double packageItemQuantity;
                    switch (packageItem.QuantityMultiplier)
                    {
                        case QuantityMultiplier.One:
                            packageItemQuantity = detailQuantity * packageItem.Quantity;
                            break;

                        case QuantityMultiplier.PerAdult:
                            packageItemQuantity = detailQuantity * packageItem.Quantity * (detail.Adults ?? 1L);
                            break;

                        case QuantityMultiplier.PerChild:
                            packageItemQuantity = detailQuantity * packageItem.Quantity * (detail.Children ?? 0L);
                            break;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    // An existing package line is reused when it has the package item and is
                    // unlinked or linked to this rate line.
                    var packageBookingSaleDetail = detailsForDate.FirstOrDefault(a => a.ItemId == packageItem.ItemId && (a.SourceSaleDetail == null || a.SourceSaleDetail == saleDetail));
                    // A zero quantity only detaches an existing package line from the rate line;
                    // its quantity and link to the stay are left as they are.
                    if (packageItemQuantity.IsZero())
                    {
                        if (packageBookingSaleDetail is not null)
                            packageBookingSaleDetail.SourceSaleDetail = null;
                    }
                    else
                    {
                        if (packageBookingSaleDetail is null)
                        {
                            packageBookingSaleDetail = new BookingSaleDetail
                            {
                                SaleDate = date
                            };
                            existingItems.Add(packageBookingSaleDetail);
                        }
                        packageBookingSaleDetail.EnableAutoCheckForEditing();
                        packageBookingSaleDetail.ItemEvaluate(new ItemEvaluateArgs
                        {
                            Item = Item.Cache.GetById(packageItem.ItemId)
                        });
                        packageBookingSaleDetail.Quantity = packageItemQuantity;
                        packageBookingSaleDetail.LocationId = detail.LocationId;
                        packageBookingSaleDetail.LocationName = detail.LocationName;
                        packageBookingSaleDetail.SourceDetail = detail;
                        packageBookingSaleDetail.SourceDetailId = detail.DetailId;
                        packageBookingSaleDetail.SourceSaleDetail = saleDetail;
                        packageBookingSaleDetail.DisableAutoCheckForEditing();
                        packagesTotal += packageBookingSaleDetail.Total;
                    }
                }

                // A saved rate line already holds its net price, so the gross is rebuilt: price 70
                // and packages 30 give price 70 and before-packages 100. An unsaved line is
                // reduced instead: 100 and packages 30 give price 70 and before-packages 100. The
                // price is reduced only while it stays above the package total.
                if (package.SubtractFromRate && subtractFromRate)
                {
                    var originalPrice = saleDetail.OriginalPriceOutBeforePackages ?? saleDetail.OriginalPriceOut;
                    if (saleDetail.DetailId > 0)
                    {
                        saleDetail.OriginalPriceOut = originalPrice;
                        saleDetail.OriginalPriceOutBeforePackages = originalPrice + packagesTotal;
                    }
                    else
                    {
                        if (originalPrice > packagesTotal)
                            saleDetail.OriginalPriceOut = originalPrice - packagesTotal;
                        if (originalPrice > 0)
                            saleDetail.OriginalPriceOutBeforePackages = originalPrice;
                    }

                }
            }
        }

        /// <summary>
        /// For each of the stay's per-day sales, quantity price-rule changes are undone line by
        /// line from the end, rules are applied again, and the results are written back into the
        /// lines.
        /// </summary>
        void reapplyPriceRules(BookingDetail detail)
        {
            foreach (var sale in GetAllSales(detail))
            {
                for (var i = sale.Details.Count - 1; i >= 0; i--)
                {
                    sale.Details[i].UndoPriceRuleChanges(sale, PriceGroup.Quantities, PriceGroup.Quantities);
                }
                PriceRule.ApplyBeforeOperationSaved(sale, null, false, null);
                updateBookingSaleDetails(sale, detail);
            }
        }

        /// <summary>
        /// Same undo-and-reapply cycle as reapplyPriceRules, with the old location passed to the
        /// rules; the confirmation callback simply runs the action.
        /// </summary>
        public void ReapplyPriceRulesOnLocationChanged(BookingDetail detail, Warehouse.Business.Entities.Location oldLocation)
        {
            foreach (var sale in GetAllSales(detail))
            {
                if (sale.Details.Count == 0)
                    continue;

                // Sales are left alone when no enabled price rule has a location tag or child
                // location tag condition.
                if (PriceRule.Cache.GetAll(false).Where(a => a.Enabled).SelectMany(a => a.Conditions).Where(a => a.Type.IsIn(new[] { PriceRuleCondition.ConditionType.LocationTag, PriceRuleCondition.ConditionType.ChildLocationTag })).ToList().Count == 0)
                    continue;

                for (var i = sale.Details.Count - 1; i >= 0; i--)
                {
                    sale.Details[i].UndoPriceRuleChanges(sale, PriceGroup.Quantities, PriceGroup.Quantities);
                }
                PriceRule.ReapplyOnLocationChanged(sale, oldLocation, new Action<string, Action>((a, d) => { d(); }), false);
                updateBookingSaleDetails(sale, detail);
            }
        }

        /// <summary>
        /// Applies the date-changed reapplication to every stay in the group.
        /// </summary>
        public void ReapplyPriceRulesOnDateChanged(BookingDetailByType detail, DateTime oldDate)
        {
            foreach (var det in detail.Details)
                ReapplyPriceRulesOnDateChanged(det, oldDate);
        }
        public void ReapplyPriceRulesOnDateChanged(BookingDetail detail, DateTime oldDate)
        {
            foreach (var sale in GetAllSales(detail))
            {
                if (sale.Details.Count == 0)
                    continue;

                // Only enabled rules with a Booking condition can react to a date change; without
                // any, the sale is left alone.
                if (PriceRule.Cache.GetAll(false).Where(a => a.Enabled).SelectMany(a => a.Conditions).Where(a => a.Type == PriceRuleCondition.ConditionType.Booking).ToList().Count == 0)
                    continue;

                for (var i = sale.Details.Count - 1; i >= 0; i--)
                {
                    sale.Details[i].UndoPriceRuleChanges(sale, PriceGroup.Quantities, PriceGroup.Quantities);
                }
                PriceRule.ReapplyOnDateChanged(sale, oldDate, (a, d) => d());
                updateBookingSaleDetails(sale, detail);
            }
        }

        /// <summary>
        /// Runs only for packages that subtract from the rate. It sums the totals of package lines
        /// linked to this rate line and sets the price to price-before-packages minus that sum.
        /// Example: before-packages 100 and package lines totalling 25 give 75; a price at or below
        /// the sum is left unchanged.
        /// </summary>
        void lingBookingSaleDetailsPackages(BookingProfile profile, BookingDetail detail, BookingSaleDetail saleDetail, List<BookingSaleDetail> items)
        {
            var packages = profile.PackageSettings.Where(a => (a.RateItemId is null || a.RateItemId == detail.ItemId) && a.SubtractFromRate).ToList();
            if (packages.Count == 0)
                return;

            foreach (var package in packages)
            {
                var totalPackagesCost = 0.0;
                foreach (var packageItem in package.Items)
                {
                    var packageDetail = items.FirstOrDefault(a => a.ItemId == packageItem.ItemId && a.SourceSaleDetail == saleDetail);
                    if (packageDetail is not null)
                        totalPackagesCost += packageDetail.Total;
                }

                var originalPrice = saleDetail.OriginalPriceOutBeforePackages ?? saleDetail.OriginalPriceOut;
                if (originalPrice > totalPackagesCost)
                    saleDetail.OriginalPriceOut = originalPrice - totalPackagesCost;

                if (originalPrice > 0)
                    saleDetail.OriginalPriceOutBeforePackages = originalPrice;
            }
        }

        /// <summary>
        /// Builds transient sales so price rules can run on a stay's lines; none of these sales is
        /// saved here.
        /// </summary>
        List<Operation<BookingSaleDetail>> GetAllSales(BookingDetail detail)
        {
            var sales = new List<Operation<BookingSaleDetail>>();

            // Lines are grouped by date and time, sale id and location, so each day or hour of
            // each sale becomes its own sale with the header copied from its first line.
            foreach (var saleDetailsGroup in details.Where(a => a.SourceDetail == detail).GroupBy(a => $"{a.SaleDate}_{a.SaleId}_{a.LocationId}"))
            {
                var sale = new Warehouse.Business.Operations.Sale<BookingSaleDetail>()
                {
                    PartnerId = partnerId,
                    OperationType = OperationType.Booking
                };
                sale.Details.AddRange(saleDetailsGroup);
                var saleDetail = sale.Details[0];
                sale.LocationId = saleDetail.LocationId;
                sale.Location = saleDetail.LocationName;
                // The stay's location type is passed under ArrivalClusterId so location-type rule
                // conditions can see it.
                sale.SetPropertyValue("ArrivalClusterId", detail.LocationTypeId);
                sale.Date = saleDetail.SaleDate;
                sale.Id = saleDetail.SaleId;
                sale.UserId = saleDetail.SaleUserId;
                sale.LoggedInUserId = saleDetail.SaleLoggedInUserId;
                sales.Add(sale);
            }

            return sales;
        }

        /// <summary>
        /// Turns the sale lines into Sale operations for Commit; a booking without a partner yields
        /// none.
        /// </summary>
        List<Sale> getPendingAllSales()
        {
            var sales = new List<Warehouse.Business.Operations.Sale>();
            if (partnerId <= 0)
                return sales;

            var state = State;
            // The stay id is part of the grouping key, so lines of different stays never share a
            // sale.
            foreach (var saleDets in details.GroupBy(a => $"{a.SaleDate}_{a.SaleId}_{a.LocationId}_{a.SourceDetail?.DetailId.ToString() ?? string.Empty}"))
            {
                var detsArr = saleDets.ToArray();
                var det = detsArr[0];
                // A deleted booking keeps only groups with a non-negative location and a linked
                // stay.
                if (state == OperationState.Deleted && !(det.LocationId >= 0 && det.SourceDetail != null))
                    continue;

                var sale = new Sale()
                {
                    PartnerId = partnerId,
                    LocationId = det.LocationId,
                    UserId = det.SaleUserId <= 0 ? userId : det.SaleUserId,
                    LoggedInUserId = det.SaleLoggedInUserId <= 0 ? loggedUserId : det.SaleLoggedInUserId,
                    Date = det.SaleDate.Date
                };
                // An existing sale keeps its id and its income payments from AllPayments, moved to
                // the sale's location. A new sale takes its state from the booking: Pending for a
                // booking in Correction, Annulled for a deleted booking.
                if (det.SaleId != 0)
                {
                    sale.Id = det.SaleId;
                    sale.Payments.AddRange(AllPayments.Where(a => a.Mode == PaymentMode.Income && a.OperationId == sale.Id));
                    foreach (var payment in sale.Payments)
                        payment.LocationId = sale.LocationId;
                }
                else
                {
                    switch (state)
                    {
                        case OperationState.Correction:
                            sale.SetState(OperationState.Pending);
                            break;

                        case OperationState.Deleted:
                            sale.SetState(OperationState.Annulled);
                            break;
                    }
                }

                sale.DetailsLoaded = true;
                // Lines are cloned as plain SaleDetail, so committing the sale does not alter the
                // booking's own lines.
                sale.Details.AddRange(detsArr.Select(a => a.Clone<SaleDetail>(false, true)));
                sale.LoadAllProperties();

                // Within an active booking, a loaded sale in Correction is reset to New before
                // saving.
                if (state == OperationState.Active && sale.State == OperationState.Correction)
                    sale.SetState(OperationState.New);

                if (state == OperationState.Deleted && referenceDocumentId != 0)
                {
                    foreach (var saleDetail in sale.Details)
                        saleDetail.ReferenceDocumentId = referenceDocumentId;
                }

                // Each sale line records the stay id under
                // ResponsiblePartnershipPricePolicyDetailId, taken from the group's first line.
                foreach (var saleDetail in sale.Details)
                    saleDetail.SetPropertyValue("ResponsiblePartnershipPricePolicyDetailId", det.SourceDetail?.DetailId);

                // A non-zero time of day is kept as SaleTime on a fixed base date, since Date
                // holds only the day.
                var time = det.SaleDate.TimeOfDay;
                if (time.TotalSeconds > 0)
                    sale.SetPropertyValue("SaleTime", new DateTime(2000, 1, 1).Add(time));

                sale.SetParentOperationPropertyValue(this, null);
                // The sale's own sale-type receipt is preferred; otherwise the booking's first
                // receipt is used.
                sale.Receipt = ECRReceipt.GetForOperation(sale).FirstOrDefault(a => a.ReceiptType == ECRReceiptType.Sale) ??
                                      ECRReceipt.GetForOperation(this).FirstOrDefault();

                // A child operation type on the line overrides the sale's, unless the line has
                // None.
                if (sale.ChildOperationType != det.ChildOperationType && det.ChildOperationType != OperationProperty.ChildOperationType.None)
                    sale.ChildOperationType = det.ChildOperationType;
                sales.Add(sale);
            }

            return sales;
        }

        /// <summary>
        /// Appends an already saved sale's lines to the booking, adds the sale to AllSales and logs
        /// it.
        /// </summary>
        public void AddSale(Sale sale)
        {
            var s = sale;
            // When external modification checks are on, the sale is reloaded by id, so its stored
            // lines are added instead of the passed ones.
            if (BusinessDomain.AppConfiguration.CheckForExternalModificationBeforeSave)
                s = Sale.GetById(s.Id);

            details.AddRange(s.Details.Select(a => BookingSaleDetail.GetFromSaleDetail(s, a, additionalDetails)));
            AllSales.Add(s);
            // Resets the payment cache so the next read includes the new sale's payments.
            allPayments = null;
            ApplicationLogEntry.AddNew(string.Format(Warehouse.Business.Translator.GetString("BookingLogSalesAdded"), s.Id, this.Id, Currency.ToString(s.TotalPlusVAT, PriceType.Sale)), loggedUserId);
        }

        /// <summary>
        /// Clears payments held by loaded sales and resets the cache, so the next AllPayments read
        /// gathers payments again.
        /// </summary>
        public void ReloadPayments()
        {
            if (allSales is not null)
            {
                foreach (var sale in allSales)
                    sale.Payments.Clear();
            }

            allPayments = null;
        }

        /// <summary>
        /// Writes a transient sale's header back into its lines and links them to the stay. It then
        /// replaces the lines of the same stay, sale id and date in the working list with the
        /// sale's lines, sorted by date and sale id.
        /// </summary>
        void updateBookingSaleDetails(Operation<BookingSaleDetail> sale, BookingDetail detail)
        {
            foreach (var saleDetail in sale.Details)
            {
                saleDetail.SaleId = sale.Id;
                saleDetail.SaleDate = sale.Date;
                saleDetail.LocationId = sale.LocationId;
                saleDetail.LocationName = sale.Location;
                saleDetail.SaleUserId = sale.UserId;
                saleDetail.SaleLoggedInUserId = sale.LoggedInUserId;
                saleDetail.SourceDetail = detail;
                saleDetail.SourceDetailId = detail.DetailId;
            }

            var newDetails = details
                .Where(a => a.SourceDetail != detail || a.SaleId != sale.Id || a.SaleDate != sale.Date)
                .Union(sale.Details)
                .OrderBy(a => a.SaleDate).ThenBy(a => a.SaleId)
                .ToList();
            details.Clear();
            details.AddRange(newDetails);
        }
        #endregion
        #region static methods
        /// <summary>
        /// With loadDetails every booking gets stays and sale lines; otherwise, with
        /// loadAdditionalDetails, it gets only stays plus properties. The string arguments are
        /// property keys fetched with the bookings.
        /// </summary>
        public static IManageableListModel<Booking> GetAll(long? locationId = null, long? customerId = null, long? userId = null, DateTime? from = null, DateTime? to = null, bool loadDetails = true, bool loadAdditionalDetails = true, bool? loadBlockings = null, int? resultsLimit = null)
        {
            var bookings = Configuration.DataProviderExtender.GetAllBookings<Booking>(locationId, customerId, userId, from, to, loadBlockings, resultsLimit, "booking_arrival_time", "booking_departure_time", "booking_adjustments");
            if (loadDetails)
            {
                foreach (var b in bookings)        
                    b.LoadDetails();
            }
            else if (loadAdditionalDetails)
            {
                foreach (var b in bookings)
                    b.LoadAdditionalDetails(true);
            }

            return bookings;
        }

        /// <summary>
        /// Returns null when no booking has the id; otherwise details are loaded before it is
        /// returned.
        /// </summary>
        public static Booking GetById(long bookingId)
        {
            var booking = BusinessDomain.DataAccessProvider.GetOperationWithPartnerById<Booking>(OperationType.Booking, bookingId);
            booking?.LoadDetails();

            return booking;
        }

        /// <summary>
        /// Collects the sale ids linked to this booking, for the payment lookup in AllPayments.
        /// </summary>
        Tuple<long, long?>[] GetAllPossibleBookingIds()
        {
            LoadAdditionalDetails(false);

            // Sale properties keyed BookingDetailId are searched by the ids of this booking's
            // stays, which are loaded first.
            var allProperties = OperationProperty.GetAll(OperationType.Sale, null, null, "BookingDetailId", intValues: additionalDetails.Select(a => a.DetailId).ToArray());
            // Walks backwards so RemoveAt does not shift entries still to be visited.
            for (var i = allProperties.Count - 1; i >= 0; i--)
            {
                var property = allProperties[i];
                if (!property.OperationDetailId.HasValue)
                    continue;

                // Properties with a positive detail id are dropped; properties without a detail id
                // are kept as found.
                if (property.OperationDetailId > 0)
                {
                    allProperties.RemoveAt(i);
                    continue;
                }

                // A negative detail id is negated to look up the owning document; the property is
                // kept, carrying that document id, only when the lookup finds one.
                var documentId = Operation.GetIdByDetailId(-property.OperationDetailId.Value, OperationType.Any);
                if (documentId > 0)
                {
                    property.OperationNumber = documentId;
                    continue;
                }

                allProperties.RemoveAt(i);
            }

            // Active bookings also pick up sales whose ReferenceDocumentId property holds this
            // booking's id.
            if (State == OperationState.Active)
                allProperties.AddRange(OperationProperty.GetAll(OperationType.Sale, null, null, "ReferenceDocumentId", intValues: new[] { id }));

            // Each entry is a sale id; the property's text value is the stay or booking it links
            // to, not a room, so no room is given and the payments keep the sale's room.
            // Duplicates are removed.
            return allProperties
                .Where(a => a.OperationNumber.HasValue)
                .Select(a => new Tuple<long, long?>(a.OperationNumber.Value, null))
                .Distinct().ToArray();
        }

        /// <summary>
        /// The search window falls back to the earliest stay arrival and the latest stay departure
        /// when the booking dates are missing.
        /// </summary>
        public IManageableListModel<Location> GetAllAvailableLocations(long[] locationTagIds)
        {
            var from = Arrival;
            if (!from.HasValue)
            {
                if (additionalDetails.Any(a => a.Arrival.HasValue))
                    from = additionalDetails.Where(a => a.Arrival.HasValue).Min(a => a.Arrival.Value);
            }
            var to = Departure;
            if (!to.HasValue)
            {
                if (additionalDetails.Any(a => a.Departure.HasValue))
                    to = additionalDetails.Where(a => a.Departure.HasValue).Max(a => a.Departure.Value);
            }
            return GetAllAvailableLocations(locationTagIds, from, to);
        }

        /// <summary>
        /// This booking's saved stays are skipped, so its own occupancy does not reduce the
        /// availability it is shown.
        /// </summary>
        public IManageableListModel<Location> GetAllAvailableLocations(long[] locationTagIds, DateTime? from, DateTime? to)
        {
            var skippedDetailIds = new HashSet<long>(additionalDetails.Where(a => a.DetailId > 0).Select(a => a.DetailId));
            return GetAllAvailableLocations(locationTagIds, from, to, skippedDetailIds);
        }

        public IManageableListModel<BookingTypeAvailability> GetAllAvailableLocationTypes(long[] locationTagIds)
        {
            var from = Arrival;
            if (!from.HasValue)
            {
                if (additionalDetails.Any(a => a.Arrival.HasValue))
                    from = additionalDetails.Where(a => a.Arrival.HasValue).Min(a => a.Arrival.Value);
            }
            var to = Departure;
            if (!to.HasValue)
            {
                if (additionalDetails.Any(a => a.Departure.HasValue))
                    to = additionalDetails.Where(a => a.Departure.HasValue).Max(a => a.Departure.Value);
            }
            return GetAllAvailableLocationTypes(locationTagIds, from, to);
        }

        public IManageableListModel<BookingTypeAvailability> GetAllAvailableLocationTypes(long[] locationTagIds, DateTime? from, DateTime? to)
        {
            var skippedDetailIds = new HashSet<long>(additionalDetails.Where(a => a.DetailId > 0).Select(a => a.DetailId));
            return GetAllAvailableLocationTypes(locationTagIds, from, to, skippedDetailIds);
        }

        /// <summary>
        /// Each location type's free count is its capacity minus its peak usage in the window. A
        /// type with no usage counts all locations with that tag. Unknown tag ids and types with no
        /// free places are left out.
        /// </summary>
        public static IManageableListModel<BookingTypeAvailability> GetAllAvailableLocationTypes(long[] locationTagIds, DateTime? from, DateTime? to, HashSet<long> skippedDetailIds)
        {
            var locationTypesUsage = GetLocationTypesUsage(locationTagIds, from, to, skippedDetailIds);

            var availableLocationTypes = new List<BookingTypeAvailability>();
            foreach (var locationType in locationTagIds.Select(LocationsTag.GetById).Where(a => a != null))
            {
                int count;
                // Example: capacity 10 and peak usage 7 give 3 free.
                if (locationTypesUsage.TryGetValue(locationType.Id, out var libraryItemUsage))
                    count = libraryItemUsage.MaxCapacity - libraryItemUsage.GetMaxUsage();
                else
                    count = Warehouse.Business.Entities.Location.GetCount(null, new[] { locationType.Id });

                if (count > 0)
                    availableLocationTypes.Add(new BookingTypeAvailability(locationType, count));
            }

            return new BindingListModel<BookingTypeAvailability>(availableLocationTypes);
        }

        public static IManageableListModel<BookingTypeDetailedAvailability> GetLocationTypesDetailedDailyAvailability(long[] locationTagIds, DateTime? from, DateTime? to)
        {
            // Both ends move to 23:00 of their day, and today is used when an end is missing.
            from = (from ?? Warehouse.Business.BusinessDomain.Today).Date.AddDays(1).AddHours(-1);
            to = (to ?? Warehouse.Business.BusinessDomain.Today).Date.AddDays(1).AddHours(-1);
            var availableLocationTypes = new List<BookingTypeDetailedAvailability>();

            // An end that is not later than the start gives an empty result.
            if (from < to)
            {
                var locationTypesUsage = GetLocationTypesUsage(locationTagIds, from, to, null);
                foreach (var locationType in locationTagIds.Select(LocationsTag.GetById).Where(a => a != null))
                {
                    locationTypesUsage.TryGetValue(locationType.Id, out var libraryItemUsage);
                    var maxCapacity = libraryItemUsage?.MaxCapacity ?? Warehouse.Business.Entities.Location.GetCount(null, new[] { locationType.Id });

                    var usagePerDay = new List<int>();
                    // One value per day, sampled at 23:00. Example: day 1 to day 4 samples days 1,
                    // 2 and 3, giving three values of capacity minus usage at each instant.
                    for (var time = from.Value; time < to; time = time.AddDays(1))
                        usagePerDay.Add(maxCapacity - (libraryItemUsage?.GetUsageAt(time) ?? 0));
                    availableLocationTypes.Add(new BookingTypeDetailedAvailability(locationType, usagePerDay));
                }
            }

            return new BindingListModel<BookingTypeDetailedAvailability>(availableLocationTypes);
        }
        #endregion
        #region staff

        /// <summary>
        /// Income payments only, limited to one location when locId is given, and rounded as
        /// currency.
        /// </summary>
        public double GetTotalPaid(long? locId)
        {
            return
                Warehouse.Business.Entities.Currency.Round(
                    AllPayments.Where(a => a.Mode == PaymentMode.Income && (!locId.HasValue || a.LocationId == locId))
                        .Sum(a => a.Quantity));
        }

        /// <summary>
        /// Expense payments only; unlike TotalDue, this has no fallback to the booking total when
        /// there are no payments.
        /// </summary>
        public double GetTotalDue(long? locId)
        {
            return
                Warehouse.Business.Entities.Currency.Round(
                    AllPayments.Where(a => a.Mode == PaymentMode.Expense && (!locId.HasValue || a.LocationId == locId))
                        .Sum(a => a.Quantity));
        }

        public double GetTotalDebt(long? locId)
        {
            return GetTotalDue(locId) - GetTotalPaid(locId);
        }

        /// <summary>
        /// Only stays in Reservation status qualify.
        /// </summary>
        public bool CanCheckOut(BookingDetail detail)
        {
            if (detail is null || detail.BookingStatus != BookingStatus.Reservation)
                return false;

            // A debt on the stay's location still allows check-out when the whole booking
            // balances. Example: location A owes 50 and location B is overpaid by 50, so the total
            // debt is zero.
            if (!GetTotalDebt(detail.LocationId).IsZero())
                return GetTotalDebt(null).IsZero();

            return true;
        }
        #endregion

        #region IOperation
        public OperationType Type => OperationType.Booking;
        public Warehouse.Business.Operations.Operation GetByOperationId(long operationId)
        {
            return GetById(operationId);
        }

        /// <summary>
        /// Finds the partner's pending booking for the location, loads its details with the
        /// reference document id, and marks it clean.
        /// </summary>
        public Warehouse.Business.Operations.Operation GetPendingOperation(long pId, long lId, long? refDocId)
        {
            var op = BusinessDomain.DataAccessProvider.GetPendingOperationWithPartner<Booking>(OperationType.Booking, pId, lId);
            if (op != null)
            {
                op.LoadDetails(false, refDocId);
                op.IsDirty = false;
            }

            return op;
        }

        /// <summary>
        /// Integer keys with translated captions for the three quantity multipliers.
        /// </summary>
        public static KeyValuePair<int, string>[] GetAllQuantityMultipliers()
        {
            return new[]
            {
                new KeyValuePair<int, string>(0, Translator.GetString("BookingQuantityMultiplierNone")),
                new KeyValuePair<int, string>(1, Translator.GetString("BookingQuantityMultiplierPerAdult")),
                new KeyValuePair<int, string>(2, Translator.GetString("BookingQuantityMultiplierPerChild")),
            };
        }

        public static KeyValuePair<BookingFolioItemApplication, string>[] GetAllFolioItemApplications()
        {
            return new[]
            {
                new KeyValuePair<BookingFolioItemApplication, string>(BookingFolioItemApplication.ActiveDay, Translator.GetString("BookingFolioItemApplicationActiveDay")),
                new KeyValuePair<BookingFolioItemApplication, string>(BookingFolioItemApplication.FirstDayOfStay, Translator.GetString("BookingFolioItemApplicationsFirstDay")),
                new KeyValuePair<BookingFolioItemApplication, string>(BookingFolioItemApplication.LastDayOfStay, Translator.GetString("BookingFolioItemApplicationsLastDay")),
            };
        }

        public static KeyValuePair<BookingFolioItemApplication, string>[] GetAllFolioItemApplicationsShort()
        {
            return new[]
            {
                new KeyValuePair<BookingFolioItemApplication, string>(BookingFolioItemApplication.ActiveDay, Warehouse.Business.Translator.GetString("BookingFolioItemApplicationActiveDayShort", "Ac.")),
                new KeyValuePair<BookingFolioItemApplication, string>(BookingFolioItemApplication.FirstDayOfStay, Warehouse.Business.Translator.GetString("BookingFolioItemApplicationsFirstDayShort", "1st D.")),
                new KeyValuePair<BookingFolioItemApplication, string>(BookingFolioItemApplication.LastDayOfStay, Warehouse.Business.Translator.GetString("BookingFolioItemApplicationsLastDayShort", "Last D.")),
            };
        }

        /// <summary>
        /// Reading DetailsByType builds the grouped view first when needed, so the new group is
        /// tracked from the start.
        /// </summary>
        public void AddNewDetailByType()
        {
            DetailsByType.AddNew();
        }

        /// <summary>
        /// A cached result is returned only when the caller asks for the cache.
        /// </summary>
        public override List<Warehouse.Business.Documents.DocumentDescription> GetAllChildDocuments(bool cache)
        {
            if (cache && allChildDocumentsCache != null)
                return allChildDocumentsCache;

            // Inactive bookings return an empty list and leave the cache untouched.
            if (State != OperationState.Active)
                return new List<Warehouse.Business.Documents.DocumentDescription>();

            var childDocs = AllSales.SelectMany(a => a.GetAllChildDocuments(cache)).ToList();

            if (cache)
                allChildDocumentsCache = childDocs;

            return childDocs;
        }
        #endregion

        /// <summary>
        /// Uses the same ArrivalClusterId key that GetAllSales sets on the per-day sales.
        /// </summary>
        public static void UpdateLocationTypeForLocations(Dictionary<long, long> locationsToLocationTypeIds) =>
            Configuration.DataProviderExtender.UpdateBookingLocationTypeForLocation(locationsToLocationTypeIds, "ArrivalClusterId");

        /// <summary>
        /// Tags booking deposit sales returned by a stored query with a ChildOperationType
        /// property. Value2 is compared with the default deposit item and Value3 is used as the
        /// sale id. A sale holding more than one such property is skipped; one existing property is
        /// updated only when its value differs, and otherwise a new property is created.
        /// </summary>
        public static void AssignChildOperationTypes(BookingProfile profile)
        {
            var defaultDepositItemId = profile.DefaultDepositItemId;
            var depositDiscountItemId = profile.DepositDiscountItemId;
            var values = BusinessDomain.DataAccessProvider
                .ExecuteArray<ObjectsContainer<long, long, long>>(
                    "GetRevisedBookingSaleOperations",
                    new[]
                    {
                        new DbParam("defaultDepositItemIds", defaultDepositItemId),
                        new DbParam("depositDiscountItemId", depositDiscountItemId),
                        new DbParam("revisedAt", new DateTime(2024, 1, 1)),
                    });

            foreach (var value in values)
            {
                var bdps = OperationProperty.GetAll(OperationType.Sale, value.Value3, null, "ChildOperationType");
                if (bdps.Count > 1)
                    continue;

                // The default deposit item marks the sale as the first deposit; any other item
                // marks it as a later deposit.
                var childOperationType = (long)(value.Value2 == defaultDepositItemId ? OperationProperty.ChildOperationType.BookingFirstDeposit : OperationProperty.ChildOperationType.BookingDepositsAfterFirst);
                if (bdps.Count > 0)
                {
                    var bdp = bdps[0];
                    if (bdp.IntValue != childOperationType)
                    {
                        bdp.IntValue = childOperationType;
                        bdp.CommitChanges();
                    }

                    continue;
                }

                var property = new OperationProperty()
                {
                    Key = "ChildOperationType",
                    OperationType = OperationType.Sale,
                    OperationNumber = value.Value3,
                    IntValue = childOperationType
                };
                property.CommitChanges();
            }
        }

        /// <summary>
        /// Splits one stay into two at splitDateTime and moves the sale lines from that point to
        /// the new stay. Example without times: a stay from day 1 to day 5 split on day 3 gives day
        /// 1 to 3 and day 3 to 5, and the lines of days 3 and 4 move.
        /// </summary>
        public BookingDetail SplitDetail(BookingDetail detailToSplit, DateTime splitDateTime, BookingProfile profile)
        {
            if (detailToSplit is null)
                throw new ArgumentNullException(nameof(detailToSplit));

            // The split point must lie strictly inside the stay; with a missing date the
            // comparison is false and no exception is thrown.
            if (splitDateTime <= detailToSplit.Arrival || splitDateTime >= detailToSplit.Departure)
                throw new ArgumentException("Cannot split between arrival and departure dates");

            // The new stay gets copies of the old stay's properties marked as new, plus its
            // location, item and quantity.
            var newDetail = AddNewAdditionalDetail();
            newDetail.Properties = detailToSplit.Properties.Select(a => (OperationProperty)a.Clone()).ToList();
            newDetail.SetPropertiesAsNew();
            newDetail.LocationId = detailToSplit.LocationId;
            newDetail.ItemId = detailToSplit.ItemId;
            newDetail.ItemName = detailToSplit.ItemName;
            newDetail.Quantity = detailToSplit.Quantity;
            newDetail.Arrival = splitDateTime;
            newDetail.Departure = detailToSplit.Departure;

            // With times enabled, the old stay leaves on the split date at the default departure
            // time and the new stay arrives that date at the default arrival time. A missing or
            // unparsable default leaves the old departure unchanged, or the new arrival at the
            // split time.
            if(profile.EnableArrivalAndDepartureTimes)
            {
                if (!string.IsNullOrEmpty(profile.DefaultDepartureTime))
                {
                    var newDetailDate = splitDateTime.Date;
                    if (TimeSpan.TryParse(profile.DefaultDepartureTime, out var defDepTime))
                        detailToSplit.Departure = newDetailDate.Add(defDepTime);
                }
                if (!string.IsNullOrEmpty(profile.DefaultArrivalTime))
                {
                    var newDetailDate = splitDateTime.Date;
                    if (TimeSpan.TryParse(profile.DefaultArrivalTime, out var defArrivalTime))
                        newDetail.Arrival = newDetailDate.Add(defArrivalTime);
                }
            }
            else
            {
                // Without times, both stays meet exactly at the split point.
                detailToSplit.Departure = splitDateTime;
            }

            // Lines dated on or after the split point go to the new stay; earlier lines are linked
            // to the old stay again.
            foreach (var bookingSaleDetail in details.Where(a => a.SourceDetail == detailToSplit).ToList())
            {
                if (bookingSaleDetail.SaleDate >= splitDateTime)
                {
                    bookingSaleDetail.SourceDetail = newDetail;
                    bookingSaleDetail.SourceDetailId = newDetail.DetailId;
                }
                else
                {
                    bookingSaleDetail.SourceDetail = detailToSplit;
                    bookingSaleDetail.SourceDetailId = detailToSplit.DetailId;
                }
            }

            return newDetail;
        }

        /// <summary>
        /// Merges the second stay into the first when the two are compatible and their dates lie
        /// within one day of each other.
        /// </summary>
        public bool MergeDetails(BookingDetail firstDetail, BookingDetail secondDetail, BookingProfile profile)
        {
            if (firstDetail is null)
                throw new ArgumentNullException(nameof(firstDetail));

            if (secondDetail is null)
                throw new ArgumentNullException(nameof(secondDetail));

            if(!AreDetailsCompatible(firstDetail, secondDetail, profile))
                return false;

            // A missing date gives double.MaxValue, which fails the one-day test. Example: the
            // first stay departs day 5 and the second arrives day 5, so the difference is 0 and
            // the first stay takes the second's departure.
            var firstDepDiff = firstDetail.Departure.HasValue && secondDetail.Arrival.HasValue ? (firstDetail.Departure.Value.Date - secondDetail.Arrival.Value.Date).TotalDays : double.MaxValue;
            var firstArrDiff = firstDetail.Arrival.HasValue && secondDetail.Departure.HasValue ? (secondDetail.Departure.Value.Date - firstDetail.Arrival.Value.Date).TotalDays : double.MaxValue;
            if (Math.Abs(firstDepDiff) <= 1)
                firstDetail.Departure = secondDetail.Departure;
            else if (Math.Abs(firstArrDiff) <= 1)
                firstDetail.Arrival = secondDetail.Arrival;
            else
                return false;

            // The second stay takes the first's location and rate before its lines move, so the
            // moved lines match the first stay.
            if (firstDetail.LocationId != secondDetail.LocationId)
            {
                secondDetail.LocationEvaluate(firstDetail.Location, profile);
                AdjustSaleDetails(profile, secondDetail);
            }
                
            if (firstDetail.ItemId != secondDetail.ItemId)
                RateTypeEvaluate(profile, secondDetail, firstDetail.RateTypeName, firstDetail.ItemId);

            // All lines of the second stay are linked to the first before the second stay is
            // removed.
            foreach (var bookingSaleDetail in this.details.Where(a => a.SourceDetail == secondDetail).ToList())
            {
                bookingSaleDetail.SourceDetail = firstDetail;
                bookingSaleDetail.SourceDetailId = firstDetail.DetailId;
            }

            // Removal deletes an unsaved second stay or zeroes a saved one; its lines have already
            // moved, so none are zeroed with it.
            RemoveLocationDetail(profile, additionalDetails.IndexOf(secondDetail));

            return true;
        }

        /// <summary>
        /// Two stays are compatible when both have positive location ids that resolve to locations
        /// whose replacement check passes, all four dates are set, and the stays touch or, for
        /// daily billing, overlap.
        /// </summary>
        public bool AreDetailsCompatible(BookingDetail firstDetail, BookingDetail secondDetail, BookingProfile profile)
        {
            if (firstDetail is null || secondDetail is null)
                return false;

            // A stay without a loaded Location is filled from the cache first; an id missing from
            // the cache makes the stays incompatible.
            if (firstDetail.LocationId <= 0 || secondDetail.LocationId <= 0)
                return false;

            if (firstDetail.Location is null)
            {
                var loc = Warehouse.Business.Entities.Location.Cache.GetById(firstDetail.LocationId);
                if (loc is null)
                    return false;

                firstDetail.LocationEvaluate(loc, profile);
            }
            if (secondDetail.Location is null)
            {
                var loc = Warehouse.Business.Entities.Location.Cache.GetById(secondDetail.LocationId);
                if (loc is null)
                    return false;

                secondDetail.LocationEvaluate(loc, profile);
            }

            if (!firstDetail.CheckLocationCanBeReplaced(firstDetail.Location, profile, out var _) || 
                !secondDetail.CheckLocationCanBeReplaced(secondDetail.Location, profile, out var _))
                return false;

            if (firstDetail.Arrival is null || firstDetail.Departure is null || secondDetail.Arrival is null || secondDetail.Departure is null)
                return false;

            // Hourly stays must meet exactly, one ending at the moment the other starts. A null
            // profile takes the daily path.
            if (profile?.BillingInterval == BillingInterval.Hourly)
            {
                var hourlyStay1 = (secondDetail.Arrival.Value - firstDetail.Departure.Value).TotalHours;
                var hourlyStay2 = (firstDetail.Arrival.Value - secondDetail.Departure.Value).TotalHours;

                return (hourlyStay1 == 0 || hourlyStay2 == 0);
            }

            var stay = (secondDetail.Arrival.Value.Date - firstDetail.Departure.Value.Date).TotalDays;
            var stay2 = (firstDetail.Arrival.Value.Date - secondDetail.Departure.Value.Date).TotalDays;
            // Daily stays are compatible when their times overlap, or when one's departure date
            // equals the other's arrival date. Example: day 1 to 3 and day 3 to 6 give a
            // difference of 0.
            var overlap = firstDetail.Arrival.Value < secondDetail.Departure.Value && firstDetail.Departure.Value > secondDetail.Arrival.Value;
            if (overlap)
            {
                // there is an overlap, allow merge
                return true;
            }
            return (stay == 0 || stay2 == 0);
        }
    }
}
