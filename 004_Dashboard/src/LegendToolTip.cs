/*
 * Tooltip content laid out as a vertical stack of rows inside a frame with 4-pixel padding and an
 * outward shadow. Callers clear it, then add bold text rows and colour-swatch rows, and the
 * padding above the stack depends on which kinds were added.
 */
using System;
using Cairo;
using Gtk;
using Warehouse.Component;

sealed class LegendToolTip : CustomToolTip
{
    private readonly VBox rows;
    private readonly Alignment padding;

    public LegendToolTip(Container parent) : base(parent)
    {
        rows = new VBox(false, 2);
        rows.Show();

        padding = new Alignment(0, 0, 1, 1);
        padding.TopPadding = 4;
        padding.LeftPadding = 4;
        padding.RightPadding = 4;
        padding.BottomPadding = 4;
        padding.Add(rows);
        padding.Show();

        Frame frame = new Frame
        {
            Shadow = ShadowType.Out,
        };
        frame.Add(padding);
        frame.Show();

        BorderWidth = 0;
        Add(frame);
    }

    public void Clear()
    {
        // Removes children from the front one at a time until none remain, then restores the top
        // padding that a text row removes.
        while (rows.Children.Length > 0)
        {
            rows.Remove(rows.Children[0]);
        }
        padding.TopPadding = 4;
    }

    public void AddTextRow(String text)
    {
        rows.PackStart(CreateTextRow(text), false, true, 0);
        // A text row drops the top padding to 0, while colour rows leave it alone, so after Clear
        // only a stack holding a text row loses the gap above it.
        padding.TopPadding = 0;
    }

    public void AddColorRow(Color color, String text)
    {
        rows.PackStart(CreateColorRow(color, text), false, true, 0);
    }

    private static Widget CreateTextRow(String text)
    {
        Label label = new Label()
        {
            Markup = (string)new PangoStyle() { Bold = true, Text = text }
        };
        label.Show();
        return label;
    }

    private static Widget CreateColorRow(Color color, String text)
    {
        // An EventBox has its own window, so ModifyBg paints it as an 8×8 colour square; the
        // Viewport adds an etched border, and the outer EventBox is what the row packs, with
        // expand off.
        EventBox swatch = new EventBox();
        swatch.ModifyBg(StateType.Normal, color.ToGDKColor());
        swatch.WidthRequest = 8;
        swatch.HeightRequest = 8;
        swatch.Show();

        Viewport swatchFrame = new Viewport
        {
            ShadowType = ShadowType.EtchedOut
        };
        swatchFrame.Add(swatch);
        swatchFrame.Show();

        EventBox swatchHolder = new EventBox();
        swatchHolder.Add(swatchFrame);
        swatchHolder.Show();

        Label label = new Label
        {
            Xalign = 0,
            Text = text,
        };
        label.Show();

        HBox row = new HBox(false, 4);
        row.PackStart(swatchHolder, false, true, 0);
        row.PackStart(label, true, true, 0);
        row.Show();

        return row;
    }
}
