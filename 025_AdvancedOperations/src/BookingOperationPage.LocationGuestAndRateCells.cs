/*
 * Handles cell editing in the booking grid for the location, adult count, children, guest and rate
 * type columns, acting on the detail in `operation.AdditionalDetails` at the edited row. Typed
 * values and dialog choices go through `GridNavigator`, which calls the setters here; the setters
 * run their changes through `RunInTransaction` and cancel the cell edit when the change does not
 * apply. Location and rate type lists are built as filterable `BindingListModel` instances.
 * `GetLocationsModel` caches its list in `itemModel` by stay dates, and `GetRateTypesModel` keeps
 * its list in `rateTypeModel` once built.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Gdk;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data.DataBinding;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;

internal sealed partial class BookingOperationPage: WbpOperationWithPriceRules<Booking, BookingSaleDetail, BookingDetail>
{
    #region LocationEdition
    bool ApplyLocationValue(CellPosition cell, Location location)
    {
        var change = new LocationCellChange { Cell = cell, Owner = this, NewLocation = location, LocationChanged = false };
        // The non-short-circuit `&` always runs the transaction, then reports success only if it
        // succeeded and `LocationChanged` was set by `ChangeLocation`.
        return RunInTransaction(change.ChangeLocation) & change.LocationChanged;
    }

    IManageableListModel<BookingLocation3> GetLocationsModel()
    {
        // The defaults are the whole operation's dates; a valid edited cell replaces them with
        // that row's own arrival and departure.
        var min = operation.Arrival;
        var max = operation.Departure;

        if (grid.EditedCell.IsValid)
        {
            min = operation.AdditionalDetails[grid.EditedCell.Row].Arrival;
            max = operation.AdditionalDetails[grid.EditedCell.Row].Departure;
        }

        // The cached list is reused only while the date range is the same as when it was built, so
        // moving to a row with other dates rebuilds it.
        if (itemModel != null && cachedArrival == min && cachedDeparture == max) return itemModel;

        itemModel = BuildLocationsModel();

        cachedArrival = min;
        cachedDeparture = max;

        return itemModel;
    }


    IManageableListModel<BookingLocation3> BuildLocationsModel()
    {
        var arrival = operation.Arrival;
        var dep = operation.Departure;
        if (grid.EditedCell.IsValid)
        {
            arrival = operation.AdditionalDetails[grid.EditedCell.Row].Arrival;
            dep = operation.AdditionalDetails[grid.EditedCell.Row].Departure;
        }
        var context = new LocationQueryContext { ToDate = arrival, FromDate = dep };
        // This indexes by the edited row directly, so it relies on a valid edited cell.
        var detail = operation.AdditionalDetails[grid.EditedCell.Row];

        // A row with a positive location type asks only for that type; otherwise every location
        // type set in the booking profile is mapped to its type tag id for the query.
        var locationsII = operation.GetAllAvailableLocations(detail.LocationTypeId.HasValue && detail.LocationTypeId > 0 ? new[] { detail.LocationTypeId.Value } : bookingProfile.LocationTypesSettings.Select(DelegateCache.DefaultInstance.GetTypeTagIdForRate).ToArray(), arrival, dep);
        // Locations already used by details that `IsInStayRange` accepts are excluded, so a
        // location cannot be offered twice for overlapping stays.
        context.ExcludedLocationIds = new HashSet<long>(operation.AdditionalDetails.Where(context.IsInStayRange).Select(DelegateCache.DefaultInstance.GetLocationId).Distinct());
        var res = new BindingListModel<BookingLocation3>(locationsII.Where(context.IsLocationAvailable).Select(o => new BookingLocation3(o)), true);
        res.FilterProperties.Add(StringResolver.ResolveString(-1290938434), StringResolver.ResolveString(-1290938453));

        return res;
    }


    void ChooseLocation2(string title, bool singleUse)
    {
        BookingLocation3[] locations = null;

        if (BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1291023813)))
        {
            // A fresh list is built on each call, bypassing the cache in `GetLocationsModel`.
            var dataSource = BuildLocationsModel();
            if (dataSource.Count > 0)
            {
                using (var selector = new BookingLocationChooser(dataSource, bookingProfile, false, false))
                    if (selector.Run() == Gtk.ResponseType.Ok) locations = selector.SelectedItems.ToArray();
            }
            else MessageError.ShowDialog(
                string.Format(Translator.GetString(StringResolver.ResolveString(-1291023746), StringResolver.ResolveString(-1290941646)),
                bookingProfile.LocationSingleName, title), ErrorSeverity.Error, null, MessageButtons.OK);
        }
        else MessageError.ShowDialog(
            Str.ToFirstUpper(string.Format(Translator.GetString(StringResolver.ResolveString(-1291023787), StringResolver.ResolveString(-1290941646)),
             bookingProfile.LocationSingleName, title)), ErrorSeverity.Error, null, MessageButtons.OK);

        // Only the first chosen location is applied. On success editing moves to the next cell; on
        // cancel, an empty list, no access or a failed change, the location cell is edited again.
        if (locations != null && locations.Length > 0 && ApplyLocationValue(grid.EditedCell, locations[0]))
        {
            this.GridNavigator.EditNext(LocationColumn2.Index, grid.EditedCell.Row, Key.Return);
        }
        else EditGridField(grid.EditedCell.Row, LocationColumn2.Index);
    }
    #endregion

    #region LocationCellEvents
    protected void OnLocationCellButton(object sender, CellButtonEventArgs e)
    {
        // Clicking another cell evaluates the current column and starts editing the clicked one;
        // clicking the cell being edited ends editing.
        if (grid.EditedCell != e.Cell)
        {
            CurrentColumnEvaluate();
            EditGridCell(e.Cell.Row, e.Cell.Column);
        }
        else EditGridCell(-1, -1);

        // A double click, when editing is allowed, opens the chooser seeded with the current cell
        // text.
        if (!grid.DisableEdit && e.EventButton.Type == EventType.TwoButtonPress)

            GridNavigator.ChooseCellValue(SetLocationByText, ChooseLocation2, grid.EditedCellValue?.ToString() ?? String.Empty);
    }

    void OnLocationKeyPress2(object o, CellKeyPressEventArgs e) =>
        GridNavigator.ColumnKeyPress(e, SetLocationByText, ChooseLocation2);
    #endregion 

    #region Adults

    bool TrySetAdultsCount(CellPosition cell, string value)
    {
        int row = cell.Row;

        // The text is parsed as a numeric expression and floored, so "2.7" gives 2 and "-0.5"
        // gives -1.
        return TrySetAdultsCount(ref row, (long)Math.Floor(Number.ParseExpression(value)));
    }

    bool TrySetAdultsCount(ref int index, long value)
    {
        var detail = operation.AdditionalDetails[index];
        var context = new AdultsCountContext { Owner = this, AdultCount = value, Detail = detail };
        // An unchanged count is not rerun; it returns false and cancels the edit like a failed
        // change.
        if (detail.Adults != value && RunInTransaction(context.SetAdults)) return true;
        grid.CancelCellEdit();
        return false;
    }

    void OnAdultsCellButton(object sender, CellButtonEventArgs e)
    {
        CurrentColumnEvaluate();
        EditGridCell(e.Cell.Row, e.Cell.Column);
    }

    void OnAdultsKeyPress(object o, CellKeyPressEventArgs e) =>
        GridNavigator.ColumnKeyPress(e, TrySetAdultsCount, null);
    #endregion

    #region Children

    bool TrySetChildrenCount(CellPosition cell, string value)
    {
        int row = cell.Row;

        // Parsed and floored the same way as the adult count.
        return TrySetChildrenCount(ref row, (long)Math.Floor(Number.ParseExpression(value)));
    }

    bool TrySetChildrenCount(ref int index, long value)
    {
        var detail = operation.AdditionalDetails[index];
        var context = new ChildrenCountContext { Owner = this, ChildId = value, Detail = detail };
        // Unlike the adult count, the change runs even when the value is unchanged.
        if (RunInTransaction(context.ApplyChildLink)) return true;
        grid.CancelCellEdit();
        return false;
    }

    void OnChildrenCellButton(object sender, CellButtonEventArgs e)
    {
        CurrentColumnEvaluate();
        EditGridCell(e.Cell.Row, e.Cell.Column);
    }

    void OnChildrenKeyPress(object o, CellKeyPressEventArgs e) =>
        GridNavigator.ColumnKeyPress(e, TrySetChildrenCount, null);
    #endregion

    #region Guest
    void ChooseGuests(CellPosition cell)
    {
        // Without access the method returns before moving to the next cell.
        if (!BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1291023813))) return;
        Partner[] partners = null;

        var detail = operation.AdditionalDetails[cell.Row];
        // The chooser starts from the row's current guest ids and its adult and children counts.
        using (var selector = new PartnerChooser(detail.GuestsIds, detail.Adults, detail.Children))
            if (selector.Run() == Gtk.ResponseType.Ok) partners = selector.SelectedItems.ToArray();
        // A confirmed choice replaces the guest list with the chosen partners' ids; a cancel
        // leaves it as it was. Either way editing moves on.
        if (partners != null) detail.GuestsIds = partners.Select(id => id.Id).ToArray();
        GridNavigator.EditNext(guestsColumn.Index, cell.Row, Key.Return);
    }

    void OnGuestsCellButton(object sender, CellButtonEventArgs e)
    {
        // The guests cell is never text-edited: leaving another cell evaluates it and cancels the
        // edit, and only a double click opens the chooser.
        if (grid.EditedCell != e.Cell)
        {
            CurrentColumnEvaluate();
            grid.CancelCellEdit();
        }

        if (!grid.DisableEdit && e.EventButton.Type == EventType.TwoButtonPress)
            ChooseGuests(e.Cell);
    }
    #endregion

    #region RateType
    bool TrySetRateTypeByName(CellPosition cell, string value)
    {
        string name = value;
        // Both flags are cleared before any early return, so they are reset even when the name is
        // unchanged.
        barcodeUsed = false;
        qttyHandled = false;
        // Re-entering the current name counts as success and skips evaluation.
        if (operation.AdditionalDetails[cell.Row].RateTypeName == name) return true;
        // An unknown name gives null, which `TrySetRateType` turns into false.
        var rt = bookingProfile.RateTypesSettings.FirstOrDefault(id => id.Name == name);
        return TrySetRateType(cell, rt);
    }

    bool TrySetRateType(CellPosition cell, RateTypeSettings rateType)
    {
        if (rateType == null) return false;
        // The workflow manager can veto the change before the detail is touched.
        if (!BusinessDomain.WorkflowManager.OnSaleItemEvaluating(operation)) return false;
        var detail = operation.AdditionalDetails[cell.Row];
        return ApplyRateType(detail, rateType);
    }

    bool ApplyRateType(BookingDetail o, RateTypeSettings rateType)
    {
        var detail = o;
        var rt = rateType;
        // Asked before the rate evaluation, which runs in a transaction; a failure cancels the
        // cell edit.
        ConfirmRemoveConstantPrice(detail);
        if (RunInTransaction(() => operation.RateTypeEvaluate(bookingProfile, detail, rt.Name, rt.ItemId))) return true;
        grid.CancelCellEdit();
        return false;
    }

    IManageableListModel<RateTypeSettings> GetRateTypesModel()
    {
        var dataSource = rateTypeModel;
        // Built once from the profile settings and reused on later calls.
        if (dataSource != null) return dataSource;
        rateTypeModel = dataSource = new BindingListModel<RateTypeSettings>(bookingProfile.RateTypesSettings.ToArray(), true);
        dataSource.FilterProperties.Add(StringResolver.ResolveString(-1290938453));
        return dataSource;
    }

    void ChooseRateType(string title, bool plus)
    {
        var context = new RateTypeBaseRateApplier { page = this };
        var detail = operation.AdditionalDetails[grid.EditedCell.Row];
        context.rateTypeId = detail.LocationTypeId;
        RateTypeSettings selected = null;
        // Unlike `GetRateTypesModel`, a new list is built each time, with every setting passed
        // through `ApplyBaseRate` for the row's location type.
        var dataSource = new BindingListModel<RateTypeSettings>(bookingProfile.RateTypesSettings.Select(context.ApplyBaseRate).ToArray(), true);
        dataSource.FilterProperties.Add(StringResolver.ResolveString(-1290938453));
        using (var selector = new RateTypeChooser(dataSource))
            if (selector.Run() == Gtk.ResponseType.Ok) selected = selector.SelectedItem;
        // Success moves on with Tab; a cancel or a failed change returns to editing the rate type
        // cell.
        if (selected != null && TrySetRateType(grid.EditedCell, selected))
        {
            GridNavigator.EditNext(RateTypeColumn.Index, grid.EditedCell.Row, Key.Tab);
        }
        else EditGridField(grid.EditedCell.Row, RateTypeColumn.Index);
    }
    #endregion
}
