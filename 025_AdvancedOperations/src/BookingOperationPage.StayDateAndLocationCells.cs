/*
 * Edits the arrival and departure date and time cells and the location type and location cells of
 * the booking grid, where each grid row is an entry of operation.AdditionalDetails. Key presses
 * and double-clicks go through GridNavigator, which either applies typed text through a setter
 * that returns success or opens a chooser dialog that applies its selection and moves on. Date and
 * location changes run inside RunInTransaction. After each change, RefreshBookingFields is called
 * with a callback that runs AdjustBookingProperties. The availability list for the location type
 * chooser is cached in AvailabilityModel and rebuilt only when the arrival or departure it was
 * built for changes.
 */
using System;
using System.Linq;
using Gdk;
using Gtk;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;

using Warehouse.AdvancedOperations.Business;
using Object = System.Object;

internal sealed partial class BookingOperationPage : WbpOperationWithPriceRules<Booking, BookingSaleDetail, BookingDetail>
{
    /// <summary>
    /// Edits the arrival date (for a booking detail)
    /// </summary>
    /// <param name="position">The position of the cell being edited</param>
    /// <param name="date">The date that will be entered in the cell</param>
    private void SetArrivalDate(CellPosition position, DateTime date)
    {
        var row = position;
        var dateValue = date;

        var allowed = RunInTransaction(
            () => {
                // An out-of-range row leaves the booking untouched and the transaction body simply
                // ends.
                if(row.Row < 0 || row.Row >= this.operation.AdditionalDetails.Count)
                {
                    return;
                }

                var bookingDetail = this.operation.AdditionalDetails[row.Row];

                // Price rules are reapplied only outside edit mode and only when the stored
                // arrival is unset or differs from the new date, so re-entering the same date does
                // not recalculate prices.
                var autoApplyPriceRules = !editMode && (bookingDetail.ArrivalDate == null || bookingDetail.ArrivalDate != dateValue);
                // The previous date must be read before it is overwritten below; an unset arrival
                // is passed on as DateTime.MinValue.
                var priceApplicationOldDate = bookingDetail.ArrivalDate ?? DateTime.MinValue;

                bookingDetail.ArrivalDate = dateValue;

                // Order matters: booking properties are adjusted first, then the sale details for
                // the profile, and price rules are reapplied last on the adjusted details.
                RefreshBookingFields(null, () => {
                    this.operation.AdjustBookingProperties();
                    return true;
                });

                this.operation.AdjustSaleDetails(this.bookingProfile, bookingDetail);

                if(autoApplyPriceRules)
                {
                    this.operation.ReapplyPriceRulesOnDateChanged(bookingDetail, priceApplicationOldDate);
                }
            });

        // When RunInTransaction reports false, the fields are refreshed without running any
        // adjustment.
        if(!allowed)
        {
            RefreshBookingFields(null, null);
        }
    }


    /// <summary>
    /// Picks an arrival date in a ChooseDate dialog, starting from the row's stored arrival when
    /// the cell was being edited, or otherwise from the typed text.
    /// </summary>
    private void ChooseArrivalDate(String value, bool edited)
    {
        DateTime initialDate;

        if(edited)
        {
            var cellValue = operation.AdditionalDetails[grid.EditedCell.Row].ArrivalDate;
            initialDate = cellValue ?? DateTime.MinValue;
        }
        else
        {
            initialDate = BusinessDomain.GetDateValue(value);
        }

        using(var dialog = new ChooseDate())
        {
            // DateTime.MinValue means no usable starting date, so the dialog keeps its own default
            // selection.
            if(initialDate != DateTime.MinValue)
            {
                dialog.Selection = initialDate;
            }

            // A cancelled dialog returns to editing the arrival cell of the same row instead of
            // moving on.
            if(dialog.Run() != ResponseType.Ok)
            {
                this.EditGridField(grid.EditedCell.Row, this.ArrivalColumn.Index);
                return;
            }

            this.SetArrivalDate(grid.EditedCell, dialog.Selection);

            // After a confirmed choice, editing advances to the next cell as if Return had been
            // pressed.
            GridNavigator.EditNext(this.ArrivalColumn.Index, grid.EditedCell.Row, Gdk.Key.Return);
        }
    }


    private void OnArrivalDateButton(object o, CellButtonEventArgs args)
    {
        // The column being edited is evaluated before editing switches to the clicked cell; if
        // that switch fails, nothing else happens.
        CurrentColumnEvaluate();

        if(!EditGridCell(args.Cell.Row, args.Cell.Column))
        {
            return;
        }

        // Only a double-click on an editable grid opens the value chooser; a single click just
        // starts editing.
        if(grid.DisableEdit || args.EventButton.Type != EventType.TwoButtonPress)
        {
            return;
        }

        var editedValue = grid.EditedCellValue;
        
        // The current cell value is passed as formatted date text, or as an empty string when the
        // cell holds no value.
        GridNavigator.ChooseCellValue(this.SetDateFromText, this.ChooseArrivalDate, editedValue != null ? BusinessDomain.GetFormattedDate((DateTime)editedValue) : String.Empty);
    }


    private void OnArrivalDateKeyPress(object o, CellKeyPressEventArgs args)
    {
        this.GridNavigator.ColumnKeyPress(args, this.SetDateFromText, this.ChooseArrivalDate);
    }


    /// <summary>
    /// Returns false for a row outside AdditionalDetails; otherwise the parsed time is added to
    /// today's date, so a value of 14 hours 30 minutes is stored as today at 14:30. Unlike the date
    /// setters, this runs outside a transaction.
    /// </summary>
    private bool SetArrivalTime(CellPosition position, string time)
    {
        if(position.Row < 0 || position.Row >= this.operation.AdditionalDetails.Count)
        {
            return false;
        }

        var actualValue = BusinessDomain.GetTimeValue(time);

        this.operation.AdditionalDetails[position.Row].ArrivalTime = DateTime.Today.Add(actualValue);

        RefreshBookingFields(null, () => {
            this.operation.AdjustBookingProperties();
            return true;
        });

        return true;
    }
    
    
    private void OnArrivalTimeButton(object o, CellButtonEventArgs args)
    {
        this.CurrentColumnEvaluate();
        // Time cells have no chooser, so any click only starts editing.
        this.EditGridCell(args.Cell.Row, args.Cell.Column);
    }

    
    private void OnArrivalTimeKeyPress(object o, CellKeyPressEventArgs args)
    {
        // Passing null as the chooser means only typed text can set the arrival time.
        this.GridNavigator.ColumnKeyPress(args, this.SetArrivalTime, null);
    }

    
    private bool SetDepartureDateFromText(CellPosition position, string date)
    {
        var dateValue = BusinessDomain.GetDateValue(date);

        // Text that parses to DateTime.MinValue is rejected, so the navigator treats the entry as
        // failed and the detail keeps its old departure.
        if(dateValue == DateTime.MinValue)
        {
            return false;
        }

        this.SetDepartureDate(position.Row, dateValue);
        return true;
    }

    /// <summary>
    /// Unlike SetArrivalDate, a departure change adjusts only the booking properties; sale details
    /// and price rules are left as they are.
    /// </summary>
    private void SetDepartureDate(int row, DateTime date)
    {
        var rowValue = row;
        var dateValue = date;

        var allowed = RunInTransaction(
            () => {
                if(rowValue < 0 || rowValue >= this.operation.AdditionalDetails.Count)
                {
                    return;
                }

                this.operation.AdditionalDetails[rowValue].DepartureDate = dateValue;

                RefreshBookingFields(null, () => {
                    this.operation.AdjustBookingProperties();
                    return true;
                });
            });

        if(!allowed)
        {
            RefreshBookingFields(null, null);
        }
    }

    
    private void ChooseDepartureDate(String value, bool edited)
    {
        DateTime initialDate;

        // Same flow as ChooseArrivalDate, applied to the departure column.
        if(edited)
        {
            var cellValue = operation.AdditionalDetails[grid.EditedCell.Row].DepartureDate;
            initialDate = cellValue ?? DateTime.MinValue;
        }
        else
        {
            initialDate = BusinessDomain.GetDateValue(value);
        }

        using(var dialog = new ChooseDate())
        {
            if(initialDate != DateTime.MinValue)
            {
                dialog.Selection = initialDate;
            }

            if(dialog.Run() != ResponseType.Ok)
            {
                this.EditGridField(grid.EditedCell.Row, this.DepartureColumn.Index);
                return;
            }

            this.SetDepartureDate(grid.EditedCell.Row, dialog.Selection);
            
            GridNavigator.EditNext(this.DepartureColumn.Index, grid.EditedCell.Row, Gdk.Key.Return);
        }
    }
    
    
    private void OnDepartureDateButton(object o, CellButtonEventArgs args)
    {
        this.CurrentColumnEvaluate();

        if(!this.EditGridCell(args.Cell.Row, args.Cell.Column))
        {
            return;
        }

        // As for arrival, only a double-click on an editable grid opens the date chooser.
        if(grid.DisableEdit || args.EventButton.Type != EventType.TwoButtonPress)
        {
            return;
        }

        var editedValue = grid.EditedCellValue;
        
        GridNavigator.ChooseCellValue(this.SetDepartureDateFromText, this.ChooseDepartureDate, editedValue != null ? BusinessDomain.GetFormattedDate((DateTime)editedValue) : String.Empty);
    }
    
    
    private void OnDepartureDateKeyPress(object o, CellKeyPressEventArgs args)
    {
        GridNavigator.ColumnKeyPress(args, this.SetDepartureDateFromText, this.ChooseDepartureDate);
    }

    
    /// <summary>
    /// Mirrors SetArrivalTime for departure: an out-of-range row yields false, and the time is
    /// stored on today's date.
    /// </summary>
    private bool SetDepartureTime(CellPosition position, string time)
    {
        if(position.Row < 0 || position.Row >= this.operation.AdditionalDetails.Count)
        {
            return false;
        }

        var actualValue = BusinessDomain.GetTimeValue(time);

        this.operation.AdditionalDetails[position.Row].DepartureTime = DateTime.Today.Add(actualValue);

        RefreshBookingFields(null, () => {
            this.operation.AdjustBookingProperties();
            return true;
        });

        return true;
    }
    
    
    private void OnDepartureTimeButton(object o, CellButtonEventArgs args)
    {
        this.CurrentColumnEvaluate();
        this.EditGridCell(args.Cell.Row, args.Cell.Column);
    }

    
    private void OnDepartureTimeKeyPress(object o, CellKeyPressEventArgs args)
    {
        // Only typed text can set the departure time, since no chooser is given.
        this.GridNavigator.ColumnKeyPress(args, this.SetDepartureTime, null);
    }
    

    private bool SetLocationByName(CellPosition position, string location)
    {
        // The barcode and quantity flags are cleared whenever a location type is entered by name.
        barcodeUsed = false;
        qttyHandled = false;

        var bookingDetail = this.operation.AdditionalDetails[position.Row];

        // Entering the name the row already has, while it holds a non-negative type id, counts as
        // success without starting a transaction.
        if(bookingDetail.LocationTypeId >= 0 && bookingDetail.LocationTypeName == location)
        {
            return true;
        }

        // The name is looked up in the location type cache, and the result, possibly null, is
        // handed on for evaluation.
        var locationTag = LocationsTag.Cache.GetByName(location);
        return this.SetLocation(position, locationTag);
    }       


    private bool SetLocation(CellPosition position, LocationsTag locationTag)
    {
        // The result reported by RunInTransaction is what tells the navigator whether the entry
        // was accepted.
        return this.RunInTransaction(
            () => this.EvaluateLocations(position, locationTag));
    }
    

    private IManageableListModel<BookingTypeAvailability> BuildAvailabilityModel()
    {
        // Dates default to those of the whole booking and are narrowed to the edited grid row, or
        // failing that to the edited row of the list view; the grid takes precedence.
        var arrivalDate = operation.Arrival;
        var departureDate = operation.Departure;

        if(this.grid.EditedCell.IsValid)
        {
            arrivalDate = this.operation.AdditionalDetails[this.grid.EditedCell.Row].Arrival;
            departureDate = this.operation.AdditionalDetails[this.grid.EditedCell.Row].Departure;
        }
        else if(this.listView.EditedCell.IsValid)
        {
            arrivalDate = this.operation.DetailsByType[this.listView.EditedCell.Row].Arrival;
            departureDate = this.operation.DetailsByType[this.listView.EditedCell.Row].Departure;
        }
        
        var source = this.AvailabilityModel;

        // The cached model is reused only while the dates match those it was built for; otherwise
        // it is rebuilt over the location type ids in the profile settings.
        if(source == null || arrivalDate != this.CachedArrival ||  departureDate != this.CachedDeparture)
        {
            source = this.operation.GetAllAvailableLocationTypes(
                this.bookingProfile.LocationTypesSettings.Select(x => x.LocationTypeId).ToArray(),
                arrivalDate, 
                departureDate);
            
            // Makes the chooser's list filterable by location type name.
            source.FilterProperties.Add("LocationTypeName");

            this.AvailabilityModel = source;
            this.CachedArrival = arrivalDate;
            this.CachedDeparture = departureDate;
        }

        return source;
    }
    

    private void ChooseLocation(String value, bool edited)
    {
        LocationsTag type = null;

        // Without the AFTBookingEdit right no chooser is shown, only an error message, and type
        // stays null.
        if(BusinessDomain.RestrictionTree.HasAccess("AFTBookingEdit"))
        {
            using(var form = new BookingTypeChooseDialog(this.BuildAvailabilityModel(), this.bookingProfile))
            {
                var response = form.Run();

                if(response == ResponseType.Ok)
                {
                    type = form.SelectedItem.Type;
                }
            }
        }
        else
        {
            MessageError.ShowDialog(
                Str.ToFirstUpper(String.Format(Translator.GetString("Accommodation '{0}' cannot be found", "Smještaj '{0}' nije pronađen"), this.bookingProfile.LocationSingleName, value)));
        }

        // Editing advances only when a type was chosen and applied; a cancelled dialog, missing
        // rights or a rejected type all return to editing the location cell.
        if(type != null && this.SetLocation(this.grid.EditedCell, type))
        {
            GridNavigator.EditNext(this.LocationColumn.Index, this.grid.EditedCell.Row, Gdk.Key.Return);
        }
        else
        {
            this.EditGridField(this.grid.EditedCell.Row, this.LocationColumn.Index);
        }
    }


    protected void OnCellButtonPressed(Object o, CellButtonEventArgs args)
    {
        // Clicking the cell already being edited ends editing; any other cell is evaluated and
        // editing moves to it.
        if(this.grid.EditedCell != args.Cell)
        {
            this.CurrentColumnEvaluate();
            this.EditGridCell(args.Cell.Row, args.Cell.Column);
        }
        else
        {
            EditGridCell(-1, -1);
        }

        if(grid.DisableEdit || args.EventButton.Type != EventType.TwoButtonPress)
        {
            return;
        }

        // A double-click opens the location type chooser seeded with the cell's current text.
        GridNavigator.ChooseCellValue(this.SetLocationByName, this.ChooseLocation, (this.grid.EditedCellValue != null ? this.grid.EditedCellValue.ToString() : String.Empty));
    }


    private void OnLocationKeyPress(object o, CellKeyPressEventArgs args)
    {
        this.GridNavigator.ColumnKeyPress(args, this.SetLocationByName, this.ChooseLocation);
    }


    private bool SetLocationByText(CellPosition position, string text)
    {
        // The barcode and quantity flags are cleared here too, before any lookup.
        this.barcodeUsed = false;
        this.qttyHandled = false;
        
        var detail = this.operation.AdditionalDetails[position.Row];

        // The same location name on a row with a non-negative location id is accepted without
        // change.
        if(detail.LocationId >= 0 && detail.LocationName == text)
        {
            return true;
        }

        // A row with no location (id -1, empty name) but a positive type id is accepted as is,
        // whatever text was entered.
        if(detail.LocationId == -1 && detail.LocationName == String.Empty && detail.LocationTypeId > default(Int64))
        {
            return true;
        }

        // The text is tried first as a cached location name, then as a location code.
        var location = Location.Cache.GetByName(text) ?? Location.GetByCode(text); 

        if(location != null)
        {
            // A location already used by another row is rejected, as is one that is not among the
            // available locations for the profile's types.
            if(this.operation.AdditionalDetails.Any(x => x != detail && x.LocationId == location.Id))
            {
                return false;
            }

            if(this.operation.GetAllAvailableLocations(this.bookingProfile.LocationTypesSettings.Select(x => x.LocationTypeId).ToArray()).All(x => x.Id != location.Id))
            {
                return false;
            }
        }

        // A text that matched no location reaches ApplyLocationValue as null.
        return this.ApplyLocationValue(position, location);
    }
}
