/*
 * Holds the helper types behind the advanced operations main menu. DelegateCache supplies delegate
 * targets: captions, document and dialog factories, lookups and selectors. The closure classes
 * carry state for booking registration cards, booking bills, location filters and the purchase
 * cost recalculation. In the recalculation, FilterState holds the chosen locations, items and
 * dates plus an event that is set when its window is answered. RecalculationJob runs the
 * calculator and then sets Finished, and ProgressReporter passes messages and progress to the
 * window through ComponentHelper.Invoke. Some selector delegates are stored in DelegateCache
 * fields on first use and reused afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.AdvancedOperations.Business;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Entities;
using Warehouse.AdvancedOperations.Business.CRM;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documenting;
using Document = Warehouse.Business.Documents.Document;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.AdvancedOperations;
using Warehouse.AdvancedOperations.Presentation.Dialogs;
using Warehouse.AdvancedOperations.Presentation.Operations;

internal sealed partial class AdvancedOperationsMainMenuLauncher : IMenuLauncher {
    private sealed partial class DelegateCache {
        internal IEnumerable<KeyValuePair<string, string>> ActivityTypePairs() {
            // Gives one pair per CRM activity type: the id converted to text is the key, and the
            // name is the shown text.
            return CrmActivityTypeManager.GetAll().Select(o => new KeyValuePair<string, string>(o.Id.ToString(), o.Name));
        }

        internal string LocationPluralCaption() {
            BookingProfile profile = BookingProfile.GetCurrent();
            // The translated pattern receives the current booking profile's plural location name
            // as its argument.
            return string.Format(Translator.GetString(StringResolver.ResolveString(-1291006069), StringResolver.ResolveString(-1291006062)), profile.LocationPluralName);
        }

        internal string HintCaption() {
            return Translator.GetString(StringResolver.ResolveString(-1291005992));
        }

        internal string TitleCaption() {
            return Translator.GetString(StringResolver.ResolveString(-1291006145));
        }

        internal string SubtitleCaption() {
            return Translator.GetString(StringResolver.ResolveString(-1291006203));
        }

        internal string ConfirmCaption() {
            return Translator.GetString(StringResolver.ResolveString(-1291006104));
        }

        internal string CancelCaption() {
            return Translator.GetString(StringResolver.ResolveString(-1290941362));
        }

        internal string CloseCaption() {
            return Translator.GetString(StringResolver.ResolveString(-1290989054));
        }

        internal string RawCaption() {
            // Unlike the other captions, this text is returned without translation.
            return StringResolver.ResolveString(-1291006804);
        }

        internal bool HasChildDocumentsSale(Sale o) {
            // Any child document returned with the flag true makes this true.
            return o.GetAllChildDocuments(true).Count > 0;
        }

        internal double SalesOrderTotal(SalesOrder o) {
            return o.Total;
        }

        internal bool HasChildDocumentsPurchase(Purchase o) {
            return o.GetAllChildDocuments(true).Count > 0;
        }

        internal bool HasChildDocumentsPurchaseReturn(PurchaseReturn o) {
            return o.GetAllChildDocuments(true).Count > 0;
        }

        internal bool IsOperationPresent(Operation o) {
            return o != null;
        }

        internal string ReceiptCaption() {
            return Translator.GetString(StringResolver.ResolveString(-1291008872));
        }

        internal DocumentBase CreateWasteProtocol(Waste o) {
            return new WasteProtocol(o);
        }

        internal Invoice GetIssuedInvoice(Invoice o) {
            // Looks the invoice up again among issued invoices by its number.
            return Invoice.GetIssuedByNumber(o.Number);
        }

        internal bool IsInvoicePresent(Invoice o) {
            return o != null;
        }

        internal DialogBase CreateDocumentListDialog(Document[] o) {
            return new PrintMultipleWriteOffReceiptsDialog(o);
        }

        internal DocumentBase CreateReturnDocument(Return o) {
            return new ReturnDocument(o);
        }

        internal DialogBase CreateSecondaryDialog(Document[] o) {
            return new DocumentPrintDialog(o);
        }

        internal DocumentBase CreateOfferReceipt(Offer o) {
            return new OfferReceipt(o);
        }

        internal DocumentBase CreatePurchaseOrderReceipt(PurchaseOrder o) {
            return new PurchaseOrderReceipt(o);
        }

        internal DialogBase CreateTertiaryDialog(Document[] o) {
            return new DocumentsDialog(o);
        }

        internal DialogBase CreateQuaternaryDialog(Document[] o) {
            return new ConsignmentReturnPrintDialog(o);
        }

        internal DocumentBase CreateWarrantyCardDocument(WarrantyCard o) {
            return new WarrantyCardDocument(o);
        }

        internal long GetCrmActivityId(CrmActivity o) {
            return o.Id;
        }

        internal DocumentBase CreatePromotionReceipt(Promotion o) {
            return new PromotionReceipt(o);
        }

        internal DialogBase CreateQuinaryDialog(Document[] o) {
            return new PrintMultiplePriceChangeProtocolsDialog(o);
        }

        internal long GetBookingDetailLocationId(BookingDetail o) {
            return o.LocationId;
        }

        internal DocumentBase CreateBookingRegistrationCards(Booking o) {
            // The context carries the booking, so every card made for a detail also receives the
            // whole booking.
            BookingCardContext context = new BookingCardContext();
            context.Booking = o;
            var doc = new BookingRegistrationCards();
            // One card is made per guest found for each additional detail, and all cards go into a
            // single document.
            doc.RegistrationCards.AddRange(context.Booking.AdditionalDetails.SelectMany(context.BuildRegistrationCards));
            return doc;
        }

        internal Partner GetPartnerById(long o) {
            return Partner.Cache.GetById(o);
        }

        internal DebitNoteDocument GetDebitNoteDocument(DebitNote o) {
            return DebitNoteDocument.GetById(o.Id);
        }

        internal DebitNoteDocument GetDebitNoteDocumentAlt(DebitNote o) {
            // Performs the same lookup as GetDebitNoteDocument.
            return DebitNoteDocument.GetById(o.Id);
        }

        internal CreditNoteDocument GetCreditNoteDocument(CreditNote o) {
            return CreditNoteDocument.GetById(o.Id);
        }

        internal bool IsCreditNotePresent(CreditNoteDocument o) {
            return o != null;
        }

        internal IEnumerable<long> GetItemIdsForPartner(long o) {
            // Returns the ids of the items that Item.GetAll finds for the given id with the
            // RoomCalendar and Undefined item types. The id selector is created once and reused.
            return Item.GetAll(o, null, false, false, true, ItemType.RoomCalendar, ItemType.Undefined).Select(ItemIdSelector ?? (ItemIdSelector = Instance.GetItemId));
        }

        internal long GetItemId(Item o) {
            return o.Id;
        }

        internal long GetContainerValue8(Warehouse.Data.ObjectsContainer<long, long, double, double, double, long, string, long> o) {
            // Returns the eighth value of the container, its last long.
            return o.Value8;
        }

        internal Operation GetSameOperation(Operation o) {
            // Identity selector that returns the operation unchanged.
            return o;
        }

        internal DateTime GetOperationCreatedAt(Operation o) {
            return o.CreatedAt;
        }

        internal DateTime GetOperationDate(Operation o) {
            return o.Date;
        }
    }

    /// <summary>
    /// Captures one progress report, so the Gtk-thread callback applies the values as they were
    /// when reported.
    /// </summary>
    private sealed class ProgressUpdate {
        public double Progress;
        public string ProgressText;
        public ProgressReporter Host;

        internal void ApplyProgress() {
            // Runs on the Gtk thread, queued by ProgressReporter.SetProgress.
            Host.Dialog.Progress = Progress;
            Host.Dialog.ProgressText = ProgressText;
        }
    }

    private sealed class BookingCardContext {
        public Booking Booking;

        internal IEnumerable<BookingRegistrationCard> BuildRegistrationCards(BookingDetail detail) {
            BookingCardFactory factory = new BookingCardFactory();
            factory.Context = this;
            factory.Booking = detail;
            // Guest ids are turned into partners through the partner cache. Ids with no partner
            // are skipped, so a guest list of three ids with one unknown gives two cards.
            return factory.Booking.GuestsIds
                .Select(DelegateCache.Mapper36 ?? (DelegateCache.Mapper36 = DelegateCache.Instance.GetPartnerById))
                .Where(by => by != null)
                .Select(factory.CreateCard);
        }
    }

    /// <summary>Makes the registration card of a guest of one stay of the context's booking.</summary>
    private sealed class BookingCardFactory {
        public BookingCardContext Context;
        public BookingDetail Booking;

        internal BookingRegistrationCard CreateCard(Partner guest) {
            return new BookingRegistrationCard(Context.Booking, Booking, guest);
        }
    }

    private sealed class LocationFilter {
        public HashSet<long> ExcludedLocationIds;

        internal bool IsNotExcludedLocation(Operation o) {
            Transfer transfer = o as Transfer;
            // For a transfer the source location decides; for other operations their own location
            // decides. The result is true when that location is not excluded.
            return !ExcludedLocationIds.Contains(transfer != null ? transfer.SourceLocationId : o.LocationId);
        }
    }

    private sealed class LocationFilter2 {
        public HashSet<long> LocationIdSet;

        internal bool IsInLocationSet(Location o) {
            // Keeps the locations whose id is in the set.
            return LocationIdSet.Contains(o.Id);
        }
    }

    private sealed class BookingBillContext {
        public BookingProfile BookingProfile;

        internal DocumentBase BuildBookingBill(Booking o) {
            // The user picks booking details; their location ids become the set of locations to
            // bill. Picking none gives null and no bill.
            var locations = BookingLocationChooser.ChooseBookingDetails(o, null, null, true, false).Select(DelegateCache.Selector2 ?? (DelegateCache.Selector2 = DelegateCache.Instance.GetBookingDetailLocationId)).ToList();
            if (locations.Count == 0)
                return null;

            // Removes, in place from the booking, the details at locations that were not picked.
            // The loop walks backwards, so RemoveAt never shifts an index still to be visited.
            for (int i = o.Details.Count - 1; i >= 0; i--) {
                var d = o.Details[i];
                if (!locations.Contains(d.LocationId)) {
                    // A detail at a location that was not picked survives if its sale carries a
                    // keyed property naming a picked location. For example, with picked locations
                    // {5}, a detail at 7 whose sale property reads "5" is kept, and a detail at 9
                    // without a sale is removed.
                    if (d.SaleId > 0) {
                        var link = Sale<SaleDetail>.GetById(d.SaleId).Properties.FirstOrDefault(@in => @in.Key == StringResolver.ResolveString(-1290940790));
                        long positionLink;
                        // The value is parsed with the invariant culture and any number style. A
                        // blank or unparsable value means removal.
                        if (!string.IsNullOrWhiteSpace(link?.StringValue) && long.TryParse(link.StringValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out positionLink) && locations.Contains(positionLink)) {
                            continue;
                        }
                    }

                    o.Details.RemoveAt(i);
                }
            }

            // The bill combines details according to the booking configuration and uses the
            // profile's singular location name.
            return new BookingBill(BookingConfiguration.Addin.CombineDetailsWhenPrintingBill, o, BookingProfile.LocationSingleName);
        }
    }

    private sealed class MenuItemInfo {
        /// <summary>
        /// Carries the message and its reporter into the callback queued in SetMessage.
        /// </summary>
        public string Caption;
        public ProgressReporter Owner;
    }

    /// <summary>What the purchase cost recalculation is limited to; Closed is set when its progress window is answered (stopped).</summary>
    private sealed class FilterState {
        public HashSet<long> LocationIds;
        public HashSet<long> ItemIds;
        public DateTime? FromDate;
        public DateTime? ToDate;
        public System.Threading.ManualResetEvent Closed;

        internal void OnClosed(object o, Gtk.ResponseArgs args) {
            // Any response from the progress window sets the event, not only an explicit stop.
            Closed.Set();
        }
    }

    /// <summary>Hands the calculator's messages and progress, told on its own thread, to the progress window on the Gtk thread.</summary>
    private sealed class ProgressReporter {
        public FilterState Filter;
        public MessageProgress Dialog;

        internal void SetMessage(string message) {
            MenuItemInfo info = new MenuItemInfo { Caption = message, Owner = this };
            // The message is set on the Gtk thread; the caller's thread only queues it.
            Warehouse.Component.ComponentHelper.Invoke(() => info.Owner.Dialog.Message = info.Caption, false, false);
        }

        internal void SetProgress(double progress, string text) {
            ProgressUpdate update = new ProgressUpdate { Progress = progress, ProgressText = text, Host = this };
            Warehouse.Component.ComponentHelper.Invoke(update.ApplyProgress, false, false);
        }
    }

    /// <summary>The purchase cost recalculation run off the Gtk thread: Finished is set when it ends, however it ends.</summary>
    private sealed class RecalculationJob {
        public ProgressReporter Progress;
        public HashSet<long> LocationFilter;
        public System.Threading.ManualResetEvent Finished;
        public CostReCalculator Calculator;

        /// <summary>
        /// A line counts when its location is one the user may work at (no such locations: all) and
        /// one chosen, and its item is one of the chosen groups' (none chosen: all).
        /// </summary>
        internal bool MatchesFilter(OperationDetailSummary detail) {
            FilterState filter = Progress.Filter;
            // An empty set means no restriction at that stage. For example, with no allowed
            // locations, chosen locations {3}, and no item groups chosen, only lines at location 3
            // pass.
            return (LocationFilter.Count == 0 || LocationFilter.Contains(detail.LocationId))
                && (filter.LocationIds.Count == 0 || filter.LocationIds.Contains(detail.LocationId))
                && (filter.ItemIds.Count == 0 || filter.ItemIds.Contains(detail.ItemId));
        }

        internal void Recalculate() {
            try {
                // Passes the chosen date bounds, which may be null, directly to the calculator.
                Calculator.ReCalculate(Progress.Filter.FromDate, Progress.Filter.ToDate);
            } catch (Exception ex) {
                // Errors are logged and not rethrown, and Finished is still set in finally, so a
                // waiter on it is always released.
                ErrorHandling.LogException(ex);
            } finally {
                Finished.Set();
            }
        }
    }

    /// <summary>Whether the item availability rebuild was stopped from its progress window.</summary>
    private sealed class AvailabilityUpdateState {
        public bool Cancelled;

        internal void OnResponse(object o, Gtk.ResponseArgs args) {
            // Any response from the window, whatever its kind, marks the rebuild as cancelled.
            Cancelled = true;
        }
    }
}
