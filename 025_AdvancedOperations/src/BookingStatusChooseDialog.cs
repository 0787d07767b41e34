/*
 * Shows a single-choice list of booking statuses and preselects the status given to the
 * constructor. The list comes from Translator.GetAllBlockingStatuses() as key/text pairs, and only
 * the text is shown and filtered. InitializeForm sets the icons and strings, then calls
 * InitializeGrid, which calls GetEntities before binding the grid. The preselection is queued on
 * the GLib main loop, so it runs after the current call chain has returned.
 */
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Reporting;
using GlibSchedules = GLib.Timeout;
using Warehouse.Component;
using Warehouse.Presentation.Dialogs;

sealed class BookingStatusChooseDialog : Choose<KeyValuePair<int, string>>
{
    readonly BookingStatus selection;
    
    //  Initialize
	public BookingStatusChooseDialog(BookingStatus selection)
        : base(DocumentChoiceType.Single)
	{
        // Stored before Initialize() runs, because the callback queued in GetEntities reads it.
        this.selection = selection;

        Initialize();
    }
	
	// Initialize the dialog UI
	protected override void InitializeForm()
    {
        base.InitializeForm();
        
		// Add images for functions
        var dialogImage = FormHelper.LoadLocalImage("wand_48.png");
        ((Gtk.Window)dlgChoose).IconList = new [] {
            dialogImage.Pixbuf,
            FormHelper.LoadLocalImage("wand_32.png").Pixbuf,
            FormHelper.LoadLocalImage("wand_128.png").Pixbuf
        };
        
        algDialogIcon.Add(dialogImage);
        dialogImage.Show();

        lblGridWidth.WidthRequest = 100;
        
        InitializeFormStrings();

        InitializeGrid();
    }
    
    // Date ranges to filter data
    protected override ReportFilterDateRange GetDateRangeFilter()
    {
        // The statuses come from fixed translated pairs, not dated records, so no date range is
        // offered.
        return null;
    }

    // Initialize localizable strings
	protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();

        ((Gtk.Window)dlgChoose).Title = Translator.GetString("Choose a booking status");
    }
    
    //  Initialize grid
	protected override void InitializeGrid()
    {
        base.InitializeGrid();

        GetEntities();

        // Initialize the grid and its event handlers
        grid.ColumnController = new Warehouse.Component.ListView.ColumnController {
            new Warehouse.Component.ListView.Column(Translator.GetString("Status"), "Value", 1, "Value") { MinWidth = 70 }
        };
        // Bound only after GetEntities has rebuilt entities, so the grid never shows the previous
        // list.
        grid.Model = entities;
    }
    
    //  Loads the data from the database
	protected override void GetEntities()
    {
        entities = new BindingListModel<KeyValuePair<int, string>>(Translator.GetAllBlockingStatuses(), true);
        // Filtering matches the status text ("Value"), not the numeric key.
        entities.FilterProperties.Add("Value");
        base.GetEntities();
        
        // Put the selection out of the function
        GlibSchedules.Add(0u, () => {
            // The enum is cast to int to compare it with the pair's Key. If the status is not in
            // the list, index is -1, nothing is selected, and the grid still takes focus.
            var index = entities.IndexOf(o => o.Key == (int)selection);
            if (index >= 0) {
                grid.Selection.Clear();
                grid.Selection.Select(index);
                grid.FocusRow(index, true);
            }

            grid.GrabFocus();
            // Returning false removes the timeout, so the callback runs only once.
            return false;
        });
    }
}
