/*
 * Draws one date-column cell of an inventory forecast list. Each column's Tag holds its date. The
 * text comes from the row's forecast dictionary that matches the current DateColumnMode, and it is
 * formatted as a quantity or as currency. The mode is read through a delegate on each render, so
 * switching modes needs no new renderers. Weekend columns get a translucent grey background.
 */
using System;
using System.Collections.Generic;
using Warehouse.AdvancedOperations.Business.Planning;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Component.ListView;

internal sealed class ForecastCellText : CellText {
    /// <summary>
    /// Called on every render; when it is null the default mode is used.
    /// </summary>
    readonly Func<DateColumnMode> getMode;

    public ForecastCellText(Func<DateColumnMode> getMode) : base(null) {
        this.getMode = getMode;
        Alignment = Pango.Alignment.Right;
    }

    public override ListCellRenderMode SupportedRenderModes {
        get { return ListCellRenderMode.Background | ListCellRenderMode.Content; }
    }

    public override void RenderBackground(CellContext context, Gtk.StateType state, CellPosition position) {
        base.RenderBackground(context, state, position);
        // The column's Tag must hold a DateTime, or this cast throws.
        DateTime date = (DateTime) parentColumn.Tag;
        if (!Warehouse.Data.ArrayExtensions.IsIn(date.DayOfWeek, new[] { DayOfWeek.Saturday, DayOfWeek.Sunday }))
            return;

        CairoExtensions.SetColor(context.Context, new ColorD(0.08627450980392157, 0.08627450980392157, 0.08627450980392157, 0.1));
        // The shaded rectangle stops 2 pixels short of the right edge and 1 pixel short of the
        // bottom.
        context.Context.Rectangle(0, 0, context.Area.Width - 2, context.Area.Height - 1);
        context.Context.Fill();
    }

    public override string ObjectToString(CellPosition position, object value) {
        ItemInventoryForecast forecast = parentColumn.ParentListView.Model[position.Row] as ItemInventoryForecast;
        // Rows that are not forecasts fall back to the base cell text.
        if (forecast == null)
            return base.ObjectToString(position, value);

        DateTime date = (DateTime) parentColumn.Tag;
        DateColumnMode mode = getMode != null ? getMode() : default(DateColumnMode);
        Dictionary<DateTime, double> values;
        bool isAmount;
        switch (mode) {
            case DateColumnMode.SoldQuantity:
                values = forecast.CalculatedSoldQuantity;
                isAmount = false;
                break;
            case DateColumnMode.SoldAmount:
                values = forecast.CalculatedSoldAmount;
                isAmount = true;
                break;
            // Every other mode, including the default value, shows projected inventory.
            default:
                values = forecast.Inventory;
                isAmount = false;
                break;
        }

        double result;
        // A missing dictionary, or a date with no entry, shows a fixed string rather than zero.
        // For example, a column dated outside the forecast range shows that string.
        if (values == null || !values.TryGetValue(date, out result))
            return StringResolver.ResolveString(-1290940752);

        if (!isAmount)
            return Quantity.ToString(result);

        // Only SoldAmount is formatted as currency, using the default price type.
        return Currency.ToString(result, default(PriceType), null);
    }
}
