/*
 * Single-selection chooser that lists every QuickBarcodePrintSetup in a grid with one Name column.
 * The list can be filtered by name and has no date-range filter. InitializeForm sets the icons and
 * sizes, then builds the grid. InitializeGrid loads the entities before binding them as the grid
 * model.
 */
using System;
using System.Linq;
using Gtk;
using Warehouse.BarcodePrinter;
using Warehouse.BarcodePrinter.Entities;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Reporting;

internal sealed class QuickPrintSetupChooser : Choose<QuickBarcodePrintSetup>
{

	public QuickPrintSetupChooser() : base(DocumentChoiceType.Single)
	{
		Initialize();
	}
	protected override void InitializeForm()
	{
		base.InitializeForm();
		Image image = FormHelper.LoadImage("app-wbp-quick-printing");
		dlgChoose.IconList = new Gdk.Pixbuf[]
		{
			image.Pixbuf,
			FormHelper.LoadImage("app-wbp-quick-printing-16x16").Pixbuf,
			FormHelper.LoadImage("app-wbp-quick-printing-24x24").Pixbuf
		};
		algDialogIcon.Add(image);
		image.Show();
		lblGridWidth.WidthRequest = 400;
		lblGridHeight.HeightRequest = 200;
		InitializeFormStrings();
		InitializeGrid();
	}
	/// <summary>
	/// Returning null gives this chooser no date-range filter.
	/// </summary>
	protected override ReportFilterDateRange GetDateRangeFilter()
	{
		return null;
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();
        dlgChoose.Title = Translator.GetString("Print barcodes");
    }
    protected override void InitializeGrid()
    {
        base.InitializeGrid();
        // Entities must be loaded first, because they are assigned to the grid model at the end of
        // this method.
        GetEntities();
        grid.ColumnController = new Warehouse.Component.ListView.ColumnController
        {
            new Warehouse.Component.ListView.Column(Translator.GetString("Name"), "Name", 1.0, "Name")
            {
                MinWidth = 70
            }
        };
        grid.Model = entities;
    }
    protected override void GetEntities()
    {
        // Wraps all stored setups in a list model. The filter works on the Name property only.
        entities = new BindingListModel<QuickBarcodePrintSetup>(QuickBarcodePrintSetup.GetAll(), true);
        entities.FilterProperties.Add(new string[]
        {
            "Name"
        });
        base.GetEntities();
    }
}
