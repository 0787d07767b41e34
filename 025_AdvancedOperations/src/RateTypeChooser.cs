/*
 * Shows a multiple-choice dialog over a rate plan list supplied by the caller, with a name column
 * and a base rate column. The constructor only stores the list, and it becomes the grid model when
 * InitializeGrid runs from InitializeForm.
 */
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Reporting;

internal sealed class RateTypeChooser : Choose<RateTypeSettings>
{
    private readonly IManageableListModel<RateTypeSettings> rates;

    public RateTypeChooser(IManageableListModel<RateTypeSettings> rates)
        : base(DocumentChoiceType.Multiple)
    {
        this.rates = rates;

        Initialize();
    }

    protected override void InitializeForm()
    {
        base.InitializeForm();

        var image = FormHelper.LoadLocalImage(ImagesAe.Rates11);

        dlgChoose.Icon = image.Pixbuf;

        algDialogIcon.Add(image);
        image.Show();

        lblGridWidth.WidthRequest = 300;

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

        dlgChoose.Title = Translator.GetString("Choosing rate plans");
    }

    protected override void InitializeGrid()
    {
        base.InitializeGrid();

        // The caller's list object is used as the model itself, so the grid shows the same
        // instance the caller holds.
        entities = rates;

        // BaseRate is shown as currency under the sale price type, not as a raw number.
        grid.ColumnController = new ColumnController
            {
                new Column(Translator.GetString("Name"), "Name", 0.3, "Name") { MinWidth = 70 },
                new Column(Translator.GetString("Price"), new CellTextCurrency("BaseRate", PriceType.Sale), 0.3, "BaseRate") { MinWidth = 70 }
            };

        grid.Model = entities;
    }
}
