/*
 * Shows a single-column selection dialog of booking quantity multipliers and preselects the one
 * matching the value passed to the constructor. InitializeForm sets the icons and strings and then
 * calls InitializeGrid, which loads the key/value pairs from Booking.GetAllQuantityMultipliers and
 * binds them to the grid. The preselection is deferred until the grid has its model.
 */
using System.Collections.Generic;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Reporting;

internal sealed class QuantityMultiplierChooser : Choose<KeyValuePair<int, string>> {
    private readonly QuantityMultiplier value;

    public QuantityMultiplierChooser(QuantityMultiplier value) : base(DocumentChoiceType.Document) {
        this.value = value;
        Initialize();
    }

    protected override void InitializeForm() {
        base.InitializeForm();
        var dialogIcon = FormHelper.LoadImage("Warehouse.16.BookingQuantityMultiplier.png");
        dlgChoose.IconList = new[] {
            dialogIcon.Pixbuf,
            FormHelper.LoadImage("Warehouse.22.Qty.png").Pixbuf,
            FormHelper.LoadImage("Warehouse.24.Sales.QuantityMultiplier.png").Pixbuf
        };
        algDialogIcon.Add(dialogIcon);
        dialogIcon.Show();
        lblGridWidth.WidthRequest = 100;
        InitializeFormStrings();
        InitializeGrid();
    }

    protected override ReportFilterDateRange GetDateRangeFilter() {
        return null;
    }

    protected override void InitializeFormStrings() {
        base.InitializeFormStrings();
        dlgChoose.Title = Translator.GetString("Choose quantity multiplier");
    }

    protected override void InitializeGrid() {
        base.InitializeGrid();

        GetEntities();

        grid.ColumnController = new Warehouse.Component.ListView.ColumnController
        {
            new Warehouse.Component.ListView.Column(Translator.GetString("Quantity Multipliers"), "Value", 1.0, "Value") { MinWidth = 70 }
        };
        grid.Model = entities;
    }

    protected override void GetEntities() {
        // Value is the only filter property, so typing filters on the displayed text alone.
        entities = new BindingListModel<KeyValuePair<int, string>>(Booking.GetAllQuantityMultipliers());
        entities.FilterProperties.Add("Value");
        base.GetEntities();

        // A zero-delay timeout defers selection until after InitializeGrid has set grid.Model;
        // returning false makes it run only once.
        GLib.Timeout.Add(0, () => {
            // The multiplier is matched by its integer key; if no entry matches, nothing is
            // selected, but the grid still gets focus.
            var rowId = entities.IndexOf(o => o.Key == (int)value);
            if (rowId >= 0) {
                grid.Selection.Clear();
                grid.Selection.Select(rowId);
                grid.FocusRow(rowId, true);
            }

            grid.GrabFocus();
            return false;
        });
    }
}
