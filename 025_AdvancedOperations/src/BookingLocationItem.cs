/*
 * Defines a booking-sheet row labelled with the translated "Pending Payments" text, and a menu
 * action that prints guest registration cards for the selected bookings. The row puts that label
 * in either its location name or its location type name, depending on the configured sheet view.
 * It keeps whatever booking list is assigned to it and reports its constructor index as its sheet
 * id. The action checks access to booking documents, builds one card per cached guest of each
 * booking detail, and opens one print preview per booking.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.AdvancedOperations.Business.Resources;
using Warehouse.AdvancedOperations.Presentation.Dialogs;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

#endregion

internal sealed class BookingLocationItem : OperationPageBase
{
    private List<Booking> currentBookings;
    private readonly long index;
    private readonly string locationName = string.Empty;
    private readonly string locationTypeName = string.Empty;

    public BookingLocationItem(int index, BookingConfiguration bookingConfiguration, BookingProfile profile)
    {
        // Only the Locations and LocationAndLocationType views put the label into the location
        // name. Every other view puts it into the location type name, so exactly one of the two
        // names stays empty.
        if ( bookingConfiguration.BookingSheetViewType.IsIn(BookingSheetViewType.Locations, BookingSheetViewType.LocationAndLocationType) )
            locationName = Translator.GetString("Pending Payments");
        else
            locationTypeName = Translator.GetString("Pending Payments");

        // The int index is widened into the long field that GetSheetId returns.
        this.index = index;
    }

    #region Properties

    public override string LocationName => locationName;

    public override string LocationTypeName => locationTypeName;

    /// <summary>
    /// The status is fixed at 4, and the setter discards whatever is assigned, so no caller can
    /// change it.
    /// </summary>
    public override int LocationStatus
    {
        get => 4;
        set { }
    }

    #endregion

    public List<Booking> GetBookings()
    {
        return currentBookings;
    }

    public void SetBookings(List<Booking> value)
    {
        currentBookings = value;
    }

    public long GetSheetId()
    {
        return index;
    }

    /// <summary>
    /// This replaces the stored list reference rather than merging, so a later call drops the
    /// bookings assigned earlier.
    /// </summary>
    public override void AssignBookings(List<Booking> bookings)
    {
        SetBookings(bookings);
    }
}

[Mono.Addins.Extension("/Warehouse/Presentation/EntityMenuAction")]
internal sealed class PrintBookingRegistrationCardsAction : EntityMenuActionBase
{
    #region Overrides of EntityMenuActionBase

    public override int Priority => 2;

    public override string MenuLabel => Translator.GetString("Registration Cards");

    /// <summary>
    /// The entry is offered only when the user may access booking documents and AnyBookingSelected
    /// reports a booking in the selection.
    /// </summary>
    public override bool AvailableForSelection(List<SourceItemId> selection)
    {
        return BusinessDomain.RestrictionTree.HasAccess(RestrictedResources.BookingDocuments) && AnyBookingSelected(selection);
    }

    public override EntityMenuActionResult Execute(List<SourceItemId> selection, string origin)
    {
        BusinessDomain.FeedbackProvider.TrackEvent(FEEDBACK_CATEGORY, "Registration Cards", origin);

        // Access is checked again at execution time. The feedback event above is recorded even
        // when this check fails.
        if ( BusinessDomain.RestrictionTree.HasAccess(RestrictedResources.BookingDocuments) == false )
            return EntityMenuActionResult.Nothing;

        foreach ( var entity in GetBookingsFromSelection(selection) )
        {
            try
            {
                var registrationCards = new BookingRegistrationCards();
                // Each additional detail's guest ids are looked up in the partner cache, and ids
                // with no cached partner are skipped. For example, a booking with details of two
                // guests and one guest, where one id is missing from the cache, yields two cards.
                registrationCards.RegistrationCards.AddRange(
                    entity.AdditionalDetails.SelectMany(detail => ( detail.GuestsIds.Select(Partner.Cache.GetById).Where(partner => partner != null) ).Select(partner => new BookingRegistrationCard(entity, detail, partner))));

                FormHelper.PrintPreviewObject(registrationCards, null, null);
            }
            catch ( Exception e )
            {
                // A failure for one booking shows this error and the loop moves on to the next
                // booking. The method still returns Success afterwards.
                MessageError.ShowDialog(Translator.GetString("An error occurred printing the registration cards"),
                                        ErrorSeverity.Important, e);
            }
        }

        return EntityMenuActionResult.Success;
    }

    #endregion
}
