/*
 * Adds a list-grid menu entry that opens a bill print preview for each selected booking. The entry
 * shows only when the user has the PartnerBooking right and the selection contains a booking, and
 * Execute checks that right again. For each booking the user picks the detail locations to
 * include. The booking's details are then cut down to those locations and passed to the print
 * preview. A failure on one booking shows an error and the loop goes on with the next.
 */
using Mono.Addins;
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using CRTranslator = Warehouse.AdvancedOperations.Resources.Strings;

[Extension("/Warehouse/Presentation/EntityMenuAction")]
internal sealed class BookingBillMenuAction : EntityMenuActionBase
{
    public override int Priority
    {
        get
        {
            return 1;
        }
    }

    public override string MenuLabel
    {
        get
        {
            return CRTranslator.BookingPrintPreview;
        }
    }

    public override bool AvailableForSelection(List<SourceItemId> o)
    {
        // Both conditions must hold, so a user without the right never sees the entry, even when
        // bookings are selected.
        return BusinessDomain.RestrictionTree.HasAccess(Warehouse.AdvancedOperations.Restrictions.PartnerBooking) && AnyBookingSelected(o);
    }

    public override EntityMenuActionResult Execute(List<SourceItemId> o, string feedbackLabel)
    {
        BusinessDomain.FeedbackProvider.TrackEvent(CategoriesStrings.ListGridMenu, MenuLabel, feedbackLabel);

        if (!BusinessDomain.RestrictionTree.HasAccess(Warehouse.AdvancedOperations.Restrictions.PartnerBooking))
        {
            return EntityMenuActionResult.NotPerformed;
        }

        // Read once, before the loop, so every booking in this run uses the same profile for its
        // printer name.
        var profile = BookingProfile.GetCurrent();

        void PrintPreview(Booking doc, List<long> locationId)
        {
            // Walks backwards so RemoveAt never shifts an index not yet visited; e.g. locations
            // [1,2,3] with [2] chosen removes index 2, then index 0, and leaves [2].
            for (var i = doc.Details.Count - 1; i >= 0; i--)
            {
                if (!locationId.Contains(doc.Details[i].LocationId))
                {
                    doc.Details.RemoveAt(i);
                }
            }

            var printer = profile.LocationSingleName;

            FormHelper.PrintPreviewObject(new BookingBill(BookingConfiguration.Addin.CombineDetailsWhenPrintingBill, doc, printer));
        }

        foreach (var doc in GetBookingsFromSelection(o))
        {
            try
            {
                var locationIds = BookingLocationChooser.ChooseBookingDetails(doc, null, null, true, false).Select(d => d.LocationId).ToList();

                // An empty choice skips this booking without printing and without an error.
                if (locationIds.Count==0)
                {
                    continue;
                }

                PrintPreview(doc, locationIds);
            }
            catch (Exception e)
            {
                // Catching here keeps one failing booking from stopping the rest; the action still
                // reports OperationCompleted afterwards.
                MessageError.ShowDialog(CRTranslator.FailedToPrintWhileLoadingFromServer, ErrorSeverity.Error, e);
            }
        }

        return EntityMenuActionResult.OperationCompleted;
    }
}
