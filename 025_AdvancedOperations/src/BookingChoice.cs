/*
 * Shows a booking chooser on top of ChooseOperation, loading bookings for an optional client and
 * date range and listing their dates and main client. GetEntities moves the dates given to the
 * constructor into the date range filter once, then passes that filter's OperationDate bounds
 * straight to Booking.GetAll. The OK and Annul handlers first call HasBookingValidInvoice, which
 * can show dialogs and set canSendInvoice and the read-only flag before the base handler runs.
 * IsWarningAccepted reports canSendInvoice afterwards.
 */
using Gdk;
using Gtk;
using System;
using System.Linq;
using Warehouse.AdvancedOperations.Business;
using Warehouse.AdvancedOperations.Business.Bookings;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using Warehouse.Presentation.Reporting;
using static Warehouse.Business.Reporting.FilterDateRange;
using Component = Warehouse.Component;

internal sealed class BookingChoice : ChooseOperation<Booking>
{
    private readonly long? idClient;
    /// <summary>
    /// Initial filter dates from the constructor; GetEntities consumes them on its first run and
    /// then sets both to null.
    /// </summary>
    private DateTime? fromDate;
    private DateTime? toDate;
    /// <summary>
    /// Reset to false on each OK or Annul check, and set true only when the user answers Yes to the
    /// verify question.
    /// </summary>
    private bool canSendInvoice;

    public BookingChoice(DocumentChoiceType objectType, long? idClient = null, DateTime? filterFromDate = null,
        DateTime? filterToDate = null) : base(true, objectType, OperationType.Booking, true)
    {

        this.idClient = idClient;
        // The dates are not applied here; they wait until the filter controls exist and
        // GetEntities runs.
        fromDate = filterFromDate;
        toDate = filterToDate;

    }

    public bool IsWarningAccepted()
    {
        return canSendInvoice;
    }

    public override string HelpFile => "adv_booking.htm";

    public override string EditPermissionKey => "Edit - BookingRoomsView";

    protected override string GetQueryStateKey(DocumentChoiceType objectType)
    {
        return string.Format("AdvOps_BookingsChooseDocument_{0}", objectType);
    }

    protected override Gtk.Image GetSmallIcon()
    {
        return FormHelper.LoadLocalImage("booking-24.png");
    }

    protected override Gtk.Image GetIcon()
    {
        return FormHelper.LoadLocalImage("booking-32.png");
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();

        dlgChoose.Title = Translator.GetString("Booking and guest registration");
    }

    protected override void GetEntities()
    {
        // reservation start and end dates are special - since a reservation can be spread across multiple dates,
        // checking if the reservation start or end date is within the filtered period is actually checkign if they overlap.
        // to avoid having to write special-case SQL for this, we will remove the date range filter from the normal filtering mechanism,
        // and provide the values directly to Booking.GetAll

        if (fromDate != null || toDate != null)

        {
            // The handler is detached while the initial range is set, so this change made in code
            // does not raise the filter-changed event during loading.
            reportFilterDateRange.FilterChanged -= OnReportFilterDateRangeOnFilterChanged;
            reportFilterDateRange.SetDataFilter(new DataFilter {Values = new object[] {fromDate, toDate, default(DateRanges)}});
            reportFilterDateRange.FilterChanged += OnReportFilterDateRangeOnFilterChanged;
            // Clearing the dates lets later reloads use whatever range the user has set, instead
            // of the constructor's dates again.
            fromDate = null;
            toDate = null;
        }

        // Looks for the filter on OperationDate; if there is none, dateFilter is null and both
        // bounds go to Booking.GetAll as null. Values[0] and Values[1] hold from and to, in the
        // order set above.
        DataFilter dateFilter = GetFilter().Filters.FirstOrDefault(_ => _.FilteredFields.Any(f => f == DataField.OperationDate));

        entities = Booking.GetAll(idClient, from: (DateTime?)dateFilter?.Values[0], to: (DateTime?)dateFilter?.Values[1]);

        base.GetEntities();

        // Adds MainPartnerName to the entity list's filter properties, matching the Client column
        // added below.
        entities.FilterProperties.Add(new[] { "MainPartnerName" });
    }

    protected override void AddDateColumn(Component.ListView.ColumnController columnController)
    {
        // With daily billing the columns show dates only; with any other interval they also show
        // times.
        if (BookingProfile.GetCurrent().BillingInterval == BillingInterval.Daily)
        {
            columnController.Add(
                new Component.ListView.Column(Translator.GetString("DateFrom"),
                    new Component.ListView.CellTextDate("DateFrom"), 0.1, "DateFrom") {MinWidth = 80});

            columnController.Add(
                new Component.ListView.Column(Translator.GetString("DateTo"),
                    new Component.ListView.CellTextDate("DateTo"), 0.1, "DateTo") {MinWidth = 80});
        }
        else
        {
            columnController.Add(
                new Component.ListView.Column(Translator.GetString("DateFrom"),
                    new Component.ListView.CellTextDateTime("DateFrom"), 0.1, "DateFrom") {MinWidth = 80});

            columnController.Add(
                new Component.ListView.Column(Translator.GetString("DateTo"),
                    new Component.ListView.CellTextDateTime("DateTo"), 0.1, "DateTo") {MinWidth = 80});
        }
    }

    protected override void AddPartnerColumn(Component.ListView.ColumnController columnController)
    {
        columnController.Add(new Component.ListView.Column(
            Translator.GetString("Client"), "MainPartnerName", 0.2, "MainPartnerName") {MinWidth = 70});
    }

    /// <summary>
    /// Left empty so the booking list gets no location column.
    /// </summary>
    protected override void AddLocationColumn(Component.ListView.ColumnController columnController)
    {
    }

    protected override void btnOK_Clicked(object sender, EventArgs e)
    {
        // Goes on when the check passes, or when it fails but inverseReadOnly came back true. For
        // example, an invoiced booking where the invoice message sets the flag opens read-only.
        if (!HasBookingValidInvoice(false, out bool inverseReadOnly) && !inverseReadOnly)
        {
            return;
        }

        // False whenever the check returned true, so a normal edit is not read-only.
        readOnlyView = inverseReadOnly;

        base.btnOK_Clicked(sender, e);
    }

    protected override void btnAnnul_Clicked(object sender, EventArgs e)
    {
        if (!HasBookingValidInvoice(true, out bool inverseReadOnly) && !inverseReadOnly)
        {
            return;
        }

        readOnlyView = inverseReadOnly;

        base.btnAnnul_Clicked(sender, e);
    }

    protected override string GetAnnulTitle()
    {
        return Translator.GetString("Annul booking");
    }

    protected override string GetAnnulQuestion()
    {
        return Translator.GetString("Are you sure that you want to annul this booking?");
    }

    protected override string GetAnnulMultipleTitle()
    {
        return Translator.GetString("Annul multiple bookings");
    }

    protected override string GetAnnulMultipleQuestion(int entityCount)
    {
        return string.Format(Translator.GetString("Are you sure that you want to annul following {0} bookings?"),
            entityCount);
    }

    protected override bool GetPreviewVisible()
    {
        return Addin.ShowBookingPreview;
    }

    protected override void SetPreviewVisible(bool value)
    {
        Addin.ShowBookingPreview = value;
    }

    protected override PreviewOperation GetPreviewWidget()
    {
        return new BookingPreviewOperation();
    }

    /// <summary>
    /// Returns true when the action may go ahead as usual. It returns false after showing an error
    /// or an invoice message, and the out flag tells the caller whether to go on read-only.
    /// </summary>
    private bool HasBookingValidInvoice(bool isAnnulRequest, out bool canUpdateNotAnnulled)
    {
        canUpdateNotAnnulled = false;
        canSendInvoice = false;

        // Adding or copying skips all invoice checks; an annul request is still checked.
        if (!isAnnulRequest && choiceType.IsIn(DocumentChoiceType.Add, DocumentChoiceType.Copy))
        {
            return true;
        }

        if (choiceType == DocumentChoiceType.Edit)
        {
            // Counts distinct main partners across the selection. Two bookings whose partners map
            // to different main partners give 2, and the edit is refused.
            int partnerClientsOnSelectedItems = SelectedItems.Select(_ => Partner.GetMainPartnerId(_.PartnerId)).Distinct().Count();

            if (partnerClientsOnSelectedItems > 1)
            {
                MessageError.ShowDialog(Translator.GetString("It is not possible to managge different clients reservations at the same time."));
                grid.GrabFocus();
                return false;
            }
        }

        if (isAnnulRequest || choiceType == DocumentChoiceType.Edit)
        {
            // Getting the sale operation made from booking: SelectedItems
            Sale sale = SelectedItems.SelectMany(_ => _.AllSales.Where(s => s.GetAllChildDocuments(true).Count > 0)).FirstOrDefault();

            if (sale != null)
            {
                if (choiceType == DocumentChoiceType.Edit)
                {
                    // Asked when an edited booking has an invoice; a Yes is what
                    // IsWarningAccepted returns afterwards.
                    canSendInvoice = Message.ShowQuestionDialog(
                        Translator.GetString("Do you want to verify?"),
                        Translator.GetString("Invoice has already been created for the booking."),
                        string.Empty,
                        "warehouse-verify-document", MessageButtons.YesNo) == ResponseType.Yes;
                }

                // The first child document supplies the number shown in the invoice message.
                var doc = sale.GetAllChildDocuments(true)[0];

                // This may set canUpdateNotAnnulled through the ref argument. Since the method
                // then returns false, the caller goes on only if that flag became true.
                FormHelper.ShowMessageHasInvoice(SelectedItems.First(_ => _.AllSales.Any(b => b == sale)), doc.Number, "booking", ref canUpdateNotAnnulled, isAnnulRequest, this.choiceType);

                return false;
            }
        }

        return true;
    }
}
