/*
 * Previews a waybill description in the UI. Each load hides the header and details and shows a
 * loading animation. It then builds the operation on a background task and schedules the display
 * step on the GLib main loop with a zero timeout, so labels, grid and visibility change only
 * there. EnsureDetails fetches a waybill's item details through the rs.ge connector when they are
 * missing. WaybillOperationPreview wraps the result in a WaybillOperation.
 */
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using Warehouse.Sync.Common.RsGe;

internal abstract class WaybillPreviewBase<OperationStaff, OperationStaffDetail> : PreviewOperation<OperationStaff, OperationStaffDetail> where OperationStaff : Operation<OperationStaffDetail> where OperationStaffDetail : OperationDetail, new()
{
    /// <summary>
    /// The constructor also starts one load with a null description, which shows an empty preview.
    /// </summary>
    public WaybillPreviewBase() => Initialize();
    void Initialize()
    {
        algLoading.Add(FormHelper.LoadAnimation("preview.invoice"));

        LoadWaybill(null);
    }
    /// <summary>
    /// The description is cast directly, so a non-null object of another type throws
    /// InvalidCastException.
    /// </summary>
    public override void LoadOperation(object operationDescription) => LoadWaybill((RsGeWaybillDescription)operationDescription);

    void LoadWaybill(RsGeWaybillDescription rsGeWaybillDescription)
    {
        algTop.Visible = false;
        vboDetails.Visible = false;
        algLoading.ShowAll();

        DataHelper.FireAndForget
        (() =>
        {
            LoadWaybillOperation(rsGeWaybillDescription);

            // A zero-delay timeout hands the UI work back to the main loop after the background
            // load finishes.
            GLib.Timeout.Add(0, () => ShowWaybillDetails(rsGeWaybillDescription));
        });
    }

    /// <summary>
    /// Returning false makes GLib remove the timeout source, so this runs once per load.
    /// </summary>
    bool ShowWaybillDetails(RsGeWaybillDescription rsGeWaybillDescription)
    {
        SetPartner();
        // A null description or a blank address hides the matching location row.
        if (rsGeWaybillDescription == null || string.IsNullOrWhiteSpace(rsGeWaybillDescription.StartAddress))
        {
            SrcLocationVisible = false;
        }
        else
        {
            SrcLocationVisible = true;
            GtkExtensions.SetText(lblSrcLocationValue, rsGeWaybillDescription.StartAddress);
        }
        if (rsGeWaybillDescription == null || string.IsNullOrWhiteSpace(rsGeWaybillDescription.EndAddress))
        {
            DstLocationVisible = false;
        }
        else
        {
            DstLocationVisible = true;
            GtkExtensions.SetText(lblDstLocationValue, rsGeWaybillDescription.EndAddress);
        }
        SetOperationTotalAndEditMode();
        InitializeGrid();
        BindGrid();
        algTop.Visible = true;
        vboDetails.Visible = true;
        algLoading.Visible = false;
        return false;
    }

    /// <summary>
    /// An empty override adds no purchase price column.
    /// </summary>
    protected override void InitializePurchasePriceColumn(ColumnController columnController)
    {
    }
    /// <summary>
    /// Binds the sale price column to the "SalePrice" property; WaybillOperationPreview binds
    /// "Price" instead.
    /// </summary>
    protected override void InitializeSalePriceColumn(ColumnController columnController)
    {
        var cellTextCurrency = new CellTextCurrency("SalePrice", PriceType.Sale);
        colSalePrice = new Column(Translator.GetString("Sale price"), cellTextCurrency, 0.1) { MinWidth = 70 };
        columnController.Add(colSalePrice);
    }

    /// <summary>
    /// Returns null for null input and returns the same instance when Details is already set.
    /// Otherwise it fetches the waybill by Id. With assign true, the fetched details are copied
    /// onto the given object and that object is returned; with assign false, the fetched object is
    /// returned. If the rs.ge run fails, an error dialog is shown and waybillDesc is still
    /// returned, which is a new, empty description unless the connector call had already replaced
    /// it.
    /// </summary>
    public static RsGeWaybillDescription EnsureDetails(RsGeWaybillDescription rsGeWaybillDescription, bool assign)
    {
        if (rsGeWaybillDescription == null) return null;
        if (rsGeWaybillDescription.Details != null) return rsGeWaybillDescription;

        var waybillDesc = new RsGeWaybillDescription();
        if (SharedDocumentExchange2.TryRunWithRsGe(connector =>
        {
            waybillDesc = connector.GetWaybillById(rsGeWaybillDescription.Id);
            if (assign)
            {
                rsGeWaybillDescription.Details = waybillDesc.Details;
                waybillDesc = rsGeWaybillDescription;
            }
        }, null))
        {
            return waybillDesc;
        }
        ComponentHelper.Invoke(() => MessageError.ShowDialog(Translator.GetString("Error has occurred while loading waybill items"), ErrorSeverity.Error, null, MessageButtons.OK), false, false);
        return waybillDesc;
    }

    protected abstract void LoadWaybillOperation(RsGeWaybillDescription rsGeWaybillDescription);
}
internal sealed class WaybillOperationPreview : WaybillPreviewBase<WaybillOperation, WaybillPriceOutDetail>
{
    protected override void LoadWaybillOperation(RsGeWaybillDescription rsGeWaybillDescription)
    {
        // A null description leaves no operation. Otherwise, assign true means the caller's
        // description gains the fetched Details.
        operation = rsGeWaybillDescription == null ? null : new WaybillOperation(EnsureDetails(rsGeWaybillDescription, true));
    }
    protected override void InitializePurchasePriceColumn(ColumnController columnController)
    {
    }
    protected override void InitializeSalePriceColumn(ColumnController columnController)
    {
        var cellTextCurrency = new CellTextCurrency("Price", PriceType.Sale);
        colSalePrice = new Column(Translator.GetString("Sale price"), cellTextCurrency, 0.1) { MinWidth = 70 };
        columnController.Add(colSalePrice);
    }
}
