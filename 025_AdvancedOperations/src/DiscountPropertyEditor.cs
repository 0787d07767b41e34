/*
 * Adds an editable "Price" column to operation detail grids and turns each entered price into a
 * discount value on that row. The operation's price side chooses between PriceIn and PriceOut.
 * Initialize must run before GetColumn, because GetColumn reads the presenter. GetColumn must run
 * before any edit, because the key-press and edit-end handlers read the grid that GetColumn
 * stores.
 */
using System.Collections.Generic;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;
using Mono.Addins;

[Extension("/Warehouse/Presentation/OperationPropertyEditor")]
internal sealed class DiscountPropertyEditor : OperationPropertyEditor
{
    private WbpOperationBase presenter;
    private GridNavigator currentGrid;

    public DiscountPropertyEditor()
    {
    }

    public override bool AppliesToDetailsGrid
    {
        get
        {
            return true;
        }
    }

    public override string Key
    {
        get
        {
            return "percentDiscount";
        }
    }

    public override string Name
    {
        get
        {
            return Translator.GetString("Discount value");
        }
    }

    public override int Order
    {
        get
        {
            return 15;
        }
    }

    /// <summary>
    /// Promotions never get this column. For every other operation type it appears only when
    /// percent or value discounts are enabled in the configuration.
    /// </summary>
    public override bool CheckAvailableFor(OperationType o)
    {
        if (o == OperationType.Promotion)
            return false;

        return BusinessDomain.AppConfiguration.EnablePercentDiscounts ||
               BusinessDomain.AppConfiguration.EnableValueDiscounts;
    }

    public override void Initialize(WbpOperationBase o, List<Gtk.Button> registerKeyPressHandler)
    {
        presenter = o;
    }

    /// <summary>
    /// The column's cell binds to PriceIn or PriceOut, depending on the operation. Clicking a cell
    /// first evaluates the current column and then opens that cell for editing.
    /// </summary>
    public override Column GetColumn(GridNavigator o)
    {
        bool usePriceIn = presenter.Operation.GetUsePriceIn();
        currentGrid = o;
        var priceCell = new CellTextCurrency(usePriceIn ? "PriceIn" : "PriceOut",
                                           usePriceIn ? PriceType.PriceIn : PriceType.PriceOut)
        {
            IsEditable = true
        };

        var col = new Column(Translator.GetString("Price"), priceCell, 0.1)
        {
            MinWidth = 70
        };
        col.KeyPressEvent += OnColumnKeyPress;
        col.ButtonPressEvent += (s, e) =>
        {
            presenter.CurrentColumnEvaluate();
            presenter.EditGridCell(e.Cell.Row, e.Cell.Column);
        };
        col.CellEditEnd += OnColumnCellEditEnd;

        return col;
    }

    /// <summary>
    /// Returns false only for a negative price, and the edit is then rejected. A price equal to the
    /// row's current price is accepted but changes nothing. Any other price sets DiscountValue to
    /// quantity × (original price − entered price). For example, quantity 3, original 10 and
    /// entered 8 give 3 × (10 − 8) = 6.
    /// </summary>
    private bool OnValueChanging(CellPosition position, string r)
    {
        var d = (OperationDetail)currentGrid.Grid.Model[position.Row];
        bool usePriceIn = d.GetUsePriceIn();

        double result = Currency.ParseExpression(r, usePriceIn ? PriceType.PriceIn : PriceType.PriceOut);
        if (result < 0)
            return false;

        double current = usePriceIn ? d.PriceIn : d.PriceOut;
        if (Warehouse.Data.Number.IsEqualTo(result, current))
            return true;

        d.DiscountValue = d.Quantity * (usePriceIn ? d.OriginalPriceIn - result : d.OriginalPriceOut - result);
        return true;
    }

    private void OnColumnKeyPress(object o, CellKeyPressEventArgs e)
    {
        currentGrid.ColumnKeyPress(e, OnValueChanging, null);
    }

    private void OnColumnCellEditEnd(object o, CellEditEndEventArgs e)
    {
        // A null new value is passed on as an empty string, and the parse result decides whether
        // the edit is kept.
        e.Result = OnValueChanging(e.Cell, (e.NewValue ?? string.Empty).ToString());
    }
}
