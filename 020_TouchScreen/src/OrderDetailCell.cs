/*
 * Draws one order line in a touch-screen list as up to three text blocks: the item name at the
 * top, an optional note or discount line, and the quantity, price and total along the bottom.
 * SetTextScale picks the fonts of three tiers, and MeasureHeight uses the same tiers to size a
 * row. Restaurant lines in a combo get a rounded gradient background coloured from the combo id.
 * Text that does not fit is shrunk or cut with an ellipsis.
 */
using System;

using Cairo;

using Gtk;

using Warehouse.Component;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Model;
using Color = Cairo.Color;

sealed class OrderDetailCell : Warehouse.Component.ListView.Cell
{
    /// <summary>
    /// Asked for the current operation while a combo row is drawn; a null provider or null result
    /// still lets the combo colouring apply.
    /// </summary>
    public Func<Operation> OperationProvider;
    /// <summary>
    /// Base combo colours, indexed in Render by ComboId modulo (Length - 1), with ComboId divided
    /// by that count giving the shade power.
    /// </summary>
    readonly ColorD[] colors = {
        new ColorD(144 / 255.0, 58 / 255.0, 56 / 255.0), // crvena
        new ColorD(116 / 255.0, 140 / 255.0, 65 / 255.0), // zelena
        new ColorD(95 / 255.0, 73 / 255.0, 121 / 255.0), // ljubicasta
        new ColorD(54 / 255.0, 129 / 255.0, 149 / 255.0),  // plava
        new ColorD(186 / 255.0, 112 / 255.0, 50 / 255.0) // narandzasta
    };

    /// <summary>
    /// Tiers: big for the item name, medium for the note line, small for the amount line. The
    /// defaults equal scale 5, and at scales 3 to 5 the small tier is larger than the medium one.
    /// </summary>
    PangoStyle.TextSize sizeBigFont = PangoStyle.TextSize.XXLarge;
    bool boldBigFont = true;
    PangoStyle.TextSize sizeMediumFont = PangoStyle.TextSize.Large;
    bool boldMediumFont = true;
    PangoStyle.TextSize sizeSmallFont = PangoStyle.TextSize.XLarge;
    bool boldSmallFont = true;

    public OrderDetailCell() : base(null)
    {
        this.comparer = new BasicComparer();
    }

    /// <summary>
    /// Lays out sample text in each tier on the caller's layout, which this overwrites, and sums
    /// the three line heights.
    /// </summary>
    public int MeasureHeight(Pango.Layout srcLayout)
    {
        srcLayout.SetMarkup(new PangoStyle { Size = sizeBigFont, Bold = boldBigFont }.GetMarkup("Enter"));
        srcLayout.GetPixelSize(out int tmpWidth, out int bigLineHeight);
        srcLayout.SetMarkup(new PangoStyle { Size = sizeMediumFont, Bold = boldMediumFont }.GetMarkup("Enter"));
        srcLayout.GetPixelSize(out tmpWidth, out int mediumLineHeight);
        srcLayout.SetMarkup(new PangoStyle { Size = sizeSmallFont, Bold = boldSmallFont }.GetMarkup("Enter"));
        srcLayout.GetPixelSize(out tmpWidth, out int smallLineHeight);

        // The extra 16 pixels cover the margins and gaps Render leaves around the blocks.
        return bigLineHeight + mediumLineHeight + smallLineHeight + 8 + 8;
    }

    /// <summary>
    /// Scale 1 is all Small and not bold, 5 is the largest and all bold; any other value leaves the
    /// tiers unchanged. Heights from an earlier MeasureHeight call do not follow the change.
    /// </summary>
    public void SetTextScale(int style)
    {
        switch (style)
        {
            case 5:
                sizeBigFont = PangoStyle.TextSize.XXLarge;
                boldBigFont = true;
                sizeMediumFont = PangoStyle.TextSize.Large;
                boldMediumFont = true;
                sizeSmallFont = PangoStyle.TextSize.XLarge;
                boldSmallFont = true;
                break;

            case 4:
                sizeBigFont = PangoStyle.TextSize.XLarge;
                boldBigFont = true;
                sizeMediumFont = PangoStyle.TextSize.Medium;
                boldMediumFont = true;
                sizeSmallFont = PangoStyle.TextSize.Large;
                boldSmallFont = true;
                break;

            case 3:
                sizeBigFont = PangoStyle.TextSize.Large;
                boldBigFont = true;
                sizeMediumFont = PangoStyle.TextSize.Small;
                boldMediumFont = true;
                sizeSmallFont = PangoStyle.TextSize.Medium;
                boldSmallFont = true;
                break;

            case 2:
                sizeBigFont = PangoStyle.TextSize.Medium;
                boldBigFont = true;
                sizeMediumFont = PangoStyle.TextSize.Small;
                boldMediumFont = false;
                sizeSmallFont = PangoStyle.TextSize.Small;
                boldSmallFont = false;
                break;

            case 1:
                sizeBigFont = PangoStyle.TextSize.Small;
                boldBigFont = false;
                sizeMediumFont = PangoStyle.TextSize.Small;
                boldMediumFont = false;
                sizeSmallFont = PangoStyle.TextSize.Small;
                boldSmallFont = false;
                break;
        }
    }

    public override void Render(Warehouse.Component.ListView.CellContext context, StateType state, Warehouse.Component.ListView.CellPosition pos)
    {
        // Rows that are not OperationDetail stay empty; only a RestaurantOrderDetail can get combo
        // styling.
        var operationDetail = boundObject as OperationDetail;
        if (operationDetail == null)
            return;

        var restaurantItem = boundObject as RestaurantOrderDetail;

        uint paddingLeft = 4;
        Color color = context.Theme.Colors.GetWidgetColor(context.TextAsForeground ? Warehouse.Component.ListView.GtkColorClass.Foreground : Warehouse.Component.ListView.GtkColorClass.Text, state);

        if (restaurantItem != null && restaurantItem.ComboId > 0)
        {
            // provjerava da li su stavka i komponenta u razlicitim skladistima
            Operation operation = OperationProvider?.Invoke();
            if (operation == null || operation.ChildLocationId > 0)
            {
                // Combo components are indented 20 pixels, which also narrows the text layout
                // below.
                if (restaurantItem.ComboSetId > 0)
                    paddingLeft += 20;

                if (state != StateType.Selected)
                {
                    // For ComboId 6 this picks colors[6 % 4] = colors[2] with shade power 6 / 4 =
                    // 1; no background or border is painted in the selected state.
                    ColorD comboColorD = colors[restaurantItem.ComboId % (colors.Length - 1)];
                    int colorShadePower = (int)(restaurantItem.ComboId / (colors.Length - 1));
                    Color mainColor = comboColorD.ToCairoColor();
                    if (restaurantItem.ComboSetId > 0 || colorShadePower > 0)
                        mainColor = mainColor.ColorShade(1 + ((1 + colorShadePower) * 0.35));

                    if (restaurantItem.ComboSetId == 0)
                    {
                        double mainHue = 0, mainSaturation = 0, mainBrightness = 0;
                        ((ColorD)mainColor).GetHsb(ref mainHue, ref mainSaturation, ref mainBrightness);

                        // On a combo header darker than 0.8 brightness the text turns white.
                        if (mainBrightness < 0.8)
                            color = Colors.White.ToCairoColor();
                    }

                    // endColor sits at both ends; only headers add the main colour at 40% of the
                    // height.
                    Color endColor = mainColor.ColorShade(1.12);

                    using (var bgGradient = new Cairo.LinearGradient(0, 0, 0, context.Area.Height))
                    {
                        bgGradient.AddColorStop(0, endColor);
                        if (restaurantItem.ComboSetId == 0)
                            bgGradient.AddColorStop(0.4, mainColor);

                        bgGradient.AddColorStop(1, endColor);

                        context.Context.SetSource(bgGradient);
                        context.Context.RoundedRectangle(0, 0, context.Area.Width, context.Area.Height, context.Theme.CornerRadius, CairoCorners.Bottom | CairoCorners.Top, true);
                        context.Context.Fill();
                    }

                    ColorD bgGradientBorderColorD = comboColorD.ColorShade(0.85);
                    context.Context.LineWidth = 1;
                    context.Context.SetSourceRGBA(bgGradientBorderColorD.R, bgGradientBorderColorD.G, bgGradientBorderColorD.B, bgGradientBorderColorD.A);
                    // The 0.5 offset and 1-pixel shrink centre the 1-pixel stroke on pixel rows,
                    // so it stays sharp and inside the cell.
                    context.Context.RoundedRectangle(0.5, 0.5, context.Area.Width - 1, context.Area.Height - 1, context.Theme.CornerRadius, CairoCorners.Bottom | CairoCorners.Top, true);
                    context.Context.Stroke();
                }
            }
        }

        // Pango widths are in Pango units: the area width minus the left padding and a 4-pixel
        // right margin, times PangoScale.
        context.Layout.Width = (int)((context.Area.Width - paddingLeft - 4) * Pango.Scale.PangoScale);
        context.Layout.FontDescription.Weight = Pango.Weight.Normal;

        color.A = context.Sensitive ? 1.0 : 0.3;
        context.Context.SetSourceRGBA(color.R, color.G, color.B, color.A);

        context.Layout.Alignment = Pango.Alignment.Right;
        // Size, bold and strikethrough are set on a clone, not on the queried style; a zero
        // quantity is struck through.
        PangoStyle style = (PangoStyle)parentColumn.ParentListView.QueryCellStyle(state, pos).Clone();
        style.Size = sizeSmallFont;
        style.Bold = boldSmallFont;

        if (Number.IsZero(operationDetail.Quantity))
            style.Strikethrough = true;

        int layoutWidth = context.Layout.Width;
        // Width -1 turns off wrapping, so GetPixelSize reports the natural width for the fit
        // checks; the real width is restored afterwards.
        context.Layout.Width = -1;

        string priceString = Currency.ToString(operationDetail.PriceOutPlusVAT), totalString = Currency.ToString(operationDetail.TotalPlusVAT);
        if (operationDetail.ItemId < 0)
            priceString = totalString = "amount";
        // Quantity 1 shows just the total. Otherwise it tries 1.25 x price = total, then quantity
        // with unit name x total if that is too wide, then the total alone. A negative ItemId
        // shows the text amount in place of both prices.
        string amountText = Number.IsEqualTo(operationDetail.Quantity, 1.0) ? totalString : string.Format("{0:0.#####} x {1} = {2}", operationDetail.Quantity, priceString, totalString);
        context.Layout.SetMarkup(style.GetMarkup(amountText));
        context.Layout.GetPixelSize(out int width, out int height);
        if ((width * Pango.Scale.PangoScale) >= layoutWidth && !Number.IsEqualTo(operationDetail.Quantity, 1.0))
        {
            amountText = string.Format("{0:0.#####} {1} x {2}", operationDetail.Quantity, operationDetail.MUnitName, totalString);
            context.Layout.SetMarkup(style.GetMarkup(amountText));
            context.Layout.GetPixelSize(out width, out height);
            if ((width * Pango.Scale.PangoScale) >= layoutWidth)
            {
                amountText = totalString;
                context.Layout.SetMarkup(style.GetMarkup(amountText));
                context.Layout.GetPixelSize(out width, out height);
            }
        }
        context.Layout.Width = layoutWidth;

        // The amount line sits 4 pixels above the bottom; yPos then tracks the top of the lowest
        // block drawn.
        int yPos = context.Area.Height - height - 4;
        context.Context.MoveTo(paddingLeft, yPos);
        PangoCairoHelper.ShowLayout(context.Context, context.Layout);

        if (!string.IsNullOrEmpty(operationDetail.Note) || !Number.IsZero(operationDetail.Discount))
        {
            string noteText;
            // Discount is shown negated as a percent, with a leading plus when it is negative;
            // with a note too, the text is discount - note.
            if (!string.IsNullOrEmpty(operationDetail.Note) && !Number.IsZero(operationDetail.Discount))
                noteText = $"{(operationDetail.Discount < 0 ? "+" : string.Empty)}{Warehouse.Business.Percent.ToString(-operationDetail.Discount)} - {operationDetail.Note}";
            else if (!string.IsNullOrEmpty(operationDetail.Note))
                noteText = operationDetail.Note;
            else
                noteText = $"{(operationDetail.Discount < 0 ? "+" : string.Empty)}{Warehouse.Business.Percent.ToString(-operationDetail.Discount)}";
            context.Layout.Alignment = Pango.Alignment.Left;
            style.Size = sizeMediumFont;
            style.Bold = boldMediumFont;
            context.Layout.SetMarkup(style.GetMarkup(noteText));
            // A wrapping note is cut to the longest prefix that fits one line with an ellipsis. A
            // binary search over the prefix length finds it.
            if (context.Layout.LineCount > 1)
            {
                int from = 0, to = noteText.Length;
                string foundText = String.Empty;

                // For a 20-character note the first try keeps 10; if it fits the search moves to
                // 11..20, otherwise to 0..9. If even the bare ellipsis wraps, the line is drawn
                // empty.
                while (from < to)
                {
                    int mid = (to + from) / 2; // center
                    string attemptString = noteText.Substring(0, mid) + "...";
                    context.Layout.SetMarkup(style.GetMarkup(attemptString));
                    if (context.Layout.LineCount < 2)
                    {
                        from = mid + 1;
                        foundText = attemptString;
                    }
                    else
                        to = mid - 1;
                }

                context.Layout.SetMarkup(style.GetMarkup(foundText));
            }

            int noteLayoutHeight;
            context.Layout.GetPixelSize(out width, out noteLayoutHeight);
            yPos -= noteLayoutHeight + 4;
            context.Context.MoveTo(paddingLeft, yPos);
            PangoCairoHelper.ShowLayout(context.Context, context.Layout);
        }

        style.Size = sizeBigFont;
        style.Bold = boldBigFont;

        context.Layout.Wrap = Pango.WrapMode.WordChar;
        context.Layout.Alignment = Pango.Alignment.Left;
        string itemName = string.IsNullOrWhiteSpace(operationDetail.ItemName) ? "amount" : operationDetail.ItemName;
        context.Layout.SetMarkup(style.GetMarkup(itemName));
        context.Layout.GetPixelSize(out width, out height);
        // The name starts at y 4 and must end 4 pixels above the lowest block, hence yPos - 8.
        int cellEmptySpace = yPos - 8;
        // Only a name that wraps is fitted; a one-line name is drawn as is. The font first steps
        // down one size at a time while above Medium.
        if (context.Layout.LineCount > 1)
            while (height > cellEmptySpace)
            {
                if (style.Size > PangoStyle.TextSize.Medium)
                {
                    style.Size--;

                    context.Layout.SetMarkup(style.GetMarkup(itemName));
                    context.Layout.GetPixelSize(out width, out height);
                    continue;
                }

                // At Medium or below, the same binary search keeps the longest prefix with an
                // ellipsis whose height fits.
                int from = 0, to = itemName.Length;
                string foundText = String.Empty;
                int selectedLineHeight = height;

                while (from < to)
                {
                    int mid = (to + from) / 2; // center
                    string attemptString = itemName.Substring(0, mid) + "...";
                    context.Layout.SetMarkup(style.GetMarkup(attemptString));
                    context.Layout.GetPixelSize(out width, out height);
                    if (height <= cellEmptySpace)
                    {
                        from = mid + 1;
                        foundText = attemptString;
                        selectedLineHeight = height;
                    }
                    else
                        to = mid - 1;
                }

                // When nothing fits, height keeps its old value; growing the limit by one pixel
                // each pass ends the outer loop.
                if (foundText == String.Empty)
                    cellEmptySpace += 1;

                height = selectedLineHeight;
                context.Layout.SetMarkup(style.GetMarkup(foundText));
            }

        context.Context.MoveTo(paddingLeft, 4);
        PangoCairoHelper.ShowLayout(context.Context, context.Layout);
    }
}
