/*
 * Shows a multiple-choice dialog listing location booking statuses, opened with one key to
 * preselect. The constructor stores that key before Initialize runs; InitializeForm sets the icons
 * and width, then builds the strings and grid; GetEntities loads the status pairs and schedules
 * SelectProperty to highlight the row whose key matches.
 */
using System.Collections.Generic;

using GLib;

using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Reporting;

internal sealed class BookingStatusChooser : Choose<KeyValuePair<int, string>>
{
    /// <summary>
    /// Key to preselect, matched against the Key of each status pair rather than against a row
    /// position.
    /// </summary>
    private readonly int stayId;

    public BookingStatusChooser(int id)
        : base(DocumentChoiceType.Multiple)
    {
        stayId = id;

        Initialize();
    }

    protected override void InitializeForm()
    {
        base.InitializeForm();

        // Kept apart from the three icons below because this widget is placed inside the dialog's
        // icon area, while those only lend their pixbufs to the window icon list.
        var image = FormHelper.LoadLocalImage(ImagesAe.Generic);

        var genericIcon = FormHelper.LoadLocalImage(ImagesAe.Generic);
        var roomIcon = FormHelper.LoadLocalImage(ImagesAe.Room11);
        var bookedIcon = FormHelper.LoadLocalImage(ImagesAe.Booked);

        dlgChoose.IconList = new[] { genericIcon.Pixbuf, roomIcon.Pixbuf, bookedIcon.Pixbuf };

        algDialogIcon.Add(image);
        image.Show();

        lblGridWidth.WidthRequest = 100;

        InitializeFormStrings();
        InitializeGrid();
    }

    protected override ReportFilterDateRange GetDateRangeFilter()
    {
        return null;
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();

        dlgChoose.Title = string.Format(Translator.GetString("Choosing {0}"), BookingProfile.GetCurrent().LocationsName);
    }

    protected override void InitializeGrid()
    {
        base.InitializeGrid();

        // Must run before the model is assigned below, because it creates the entities list that
        // grid.Model receives.
        GetEntities();
        grid.ColumnController = new ColumnController
            {
                new Column(string.Format(Translator.GetString("{0} name"),BookingProfile.GetCurrent().LocationSingleName), "Value", 1.0, "Value") { MinWidth = 70 },
            };

        grid.Model = entities;
    }

    protected override void GetEntities()
    {
        entities = new BindingListModel<KeyValuePair<int, string>>(LocationBookingStatusProperty.GetAllBase(), true);
        entities.FilterProperties.Add("Value");
        base.GetEntities();

        // A zero-interval timeout runs SelectProperty later from the main loop instead of in the
        // middle of building the grid.
        GLib.Timeout.Add(0, SelectProperty);
    }

    private bool SelectProperty()
    {
        // IndexOf gives -1 when no pair has the key, so nothing is selected in that case; for
        // example, if the matching pair sits at position 2, row 2 is selected and focused.
        var propery = ((IList<KeyValuePair<int, string>>)entities).IndexOf(o => o.Key == stayId);
        if (propery >= 0)
        {
            grid.Selection.Clear();
            grid.Selection.Select(propery);
            grid.FocusRow(propery);
        }
        grid.GrabFocus();
        // Returning false removes the timeout, so the selection runs only once.
        return false;
    }
}
