/*
 * Adds a "Confirmation" entry to entity menus that builds a booking confirmation for each selected
 * booking and opens it in print preview. Both availability and execution check the
 * "PrintBookingConfirmation" permission. Execute repeats the check, so a call made without first
 * consulting availability still fails when access is missing.
 */
using System;
using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;

[Extension("/Warehouse/Presentation/EntityMenuAction")]
sealed class BookingConfirmationMenuAction : EntityMenuActionBase
{
	public BookingConfirmationMenuAction()
	{
	}

	public override int Priority => 0;
	public override string MenuLabel => Translator.GetString("Confirmation");
	public override bool AvailableForSelection(List<Warehouse.Data.SourceItemId> itemIds) => BusinessDomain.RestrictionTree.HasAccess("PrintBookingConfirmation") && AnyBookingSelected(itemIds);
	public override EntityMenuActionResult Execute(List<Warehouse.Data.SourceItemId> itemIds, string sourceWidget)
	{
		// The event is tracked before the permission check, so denied attempts are recorded too.
		BusinessDomain.FeedbackProvider.TrackEvent(FEEDBACK_CATEGORY, "Confirmation", sourceWidget);
		if(!BusinessDomain.RestrictionTree.HasAccess("PrintBookingConfirmation"))
			return EntityMenuActionResult.Failed;

		// Errors are caught per booking, so a failure shows a dialog and the loop moves on to the
		// next booking. The result is Succeeded even if every document failed.
		foreach(Booking booking in GetBookingsFromSelection(itemIds)) {
			try {
				FormHelper.PrintPreviewObject(new BookingConfirmation(BookingConfiguration.Addin.CombineDetailsWhenPrintingConfirmation, booking, BookingProfile.GetCurrent().LocationSingleName));
			} catch(Exception ex) {
				MessageError.ShowDialog(Translator.GetString("There was an error while generating the booking confirmation document"), ErrorSeverity.Error, ex, MessageButtons.Ok);
			}
		}
		return EntityMenuActionResult.Succeeded;
	}
}
