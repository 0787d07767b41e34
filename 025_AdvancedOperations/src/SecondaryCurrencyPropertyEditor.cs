/*
 * Adds a details-grid column showing each line's purchase price in the secondary currency.
 * CheckAvailableFor hides it for promotions and when the secondary currency's id is 1. Initialize
 * must run before cells are formatted, because the formatter reads the stored document to choose
 * the price type.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;

[Extension("/Warehouse/Presentation/OperationPropertyEditor")]
internal sealed class SecondaryCurrencyPropertyEditor : OperationPropertyEditor
{
    private WbpOperationBase _document;

    public override bool AppliesToDetailsGrid => true;

    public override string Key => "PurchasePriceSecondaryCurrencyColumn";

    /// <summary>
    /// The header text built in GetColumn uses this same format, so both show the currency name.
    /// </summary>
    public override string Name => string.Format(Translator.GetString("{0} purchase price", StringResolver.ResolveString(-1290976323)), Currency.Secondary.Name);

    public override int Order => 26;

    public override bool CheckAvailableFor(OperationType operationType)
    {
        if (operationType == OperationType.Promotion)
            return false;

        return Currency.Secondary.Id != 1;
    }

    public override void Initialize(WbpOperationBase document, System.Collections.Generic.List<Gtk.Button> buttons)
    {
        _document = document;
    }

    public override Column GetColumn(GridNavigator navigator)
    {
        var priceCell = new CellText(string.Empty) { Alignment = Pango.Alignment.Right };
        priceCell.ObjectToStringRequest += PriceToString;

        var columnCreatedByWidget = new Column(string.Format(Translator.GetString("{0} purchase price", StringResolver.ResolveString(-1290976323)), Currency.Secondary.Name), priceCell, 0.1) { MinWidth = 70 };
        return columnCreatedByWidget;
    }

    private void PriceToString(object sender, TextRequestEventArgs e)
    {
        var item = (OperationDetail)e.Obj;
        var usePriceIn = _document.Operation.GetUsePriceIn();
        // Converts the line total times the line's currency rate from the base currency. It uses
        // the In price type when the operation asks for it and Purchase otherwise.
        e.Text = Currency.Secondary.ToStringFromBaseCurrency(item.Total * item.CurrencyRate, usePriceIn ? PriceType.In : PriceType.Purchase);
    }
}
