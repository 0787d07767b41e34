/*
 * Draws a license as a list-view cell with three text lines. The first shows the holder, the
 * second the license type under a label, and the third a coloured status under a second label.
 * Render lays these lines out top to bottom starting at y = 4, with 4 pixels between lines.
 * MeasureRowHeight gives the row height from a sample string, and both methods reuse _actualHeight
 * for the last measured height. Status comes from GetLicenseStatus; for a valid license it also
 * depends on the update date and the usage limits.
 */
using System;
using Cairo;
using Gtk;
using Pango;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Alignment = Pango.Alignment;
using Color = Warehouse.Component.ColorD;
using Res = Warehouse.Business.Resources.LicensingTexts;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;

internal sealed class LicenseListCell : Cell
{
    /// <summary>
    /// Pixel height of the most recently measured layout; every measurement overwrites it, so it
    /// only describes the line just measured.
    /// </summary>
    private int _actualHeight;
    /// <summary>
    /// Sample text whose pixel height stands for one line in MeasureRowHeight.
    /// </summary>
    private readonly string text = "Ag";

    public LicenseListCell(string id)
        : base(id)
    {
        comparer = new BasicComparer();
    }

    public override void Render(CellContext context, StateType state, CellPosition position)
    {
        // A cell bound to anything other than a License draws nothing.
        var license = boundObject as License;
        if (license == null)
            return;

        var backgroundStyle = parentColumn.ParentListView.QueryCellStyle(state, position);
        var y = 4;
        // Pango widths are in Pango units, so the pixel width minus 8 px of padding is scaled, and
        // any text longer than that is cut with an ellipsis at the end.
        context.Layout.Width = (int) ((context.Area.Width - 8) * Pango.Scale.PangoScale);
        context.Layout.FontDescription.Weight = Weight.Normal;
        context.Layout.Ellipsize = EllipsizeMode.End;
        context.Layout.Alignment = Alignment.Left;

        // Holder line: with neither user nor company a translated private-license placeholder is
        // shown; with both, "User (Company)"; otherwise whichever of the two is set.
        if (string.IsNullOrEmpty(license.Company) && string.IsNullOrEmpty(license.User))
        {
            var style = (PangoStyle) backgroundStyle.Clone();
            style.Italic = true;
            // Selected rows keep the selection style's colour; other rows grey the placeholder to
            // 119/255 on each channel.
            if (state != StateType.Selected)
                style.Color = new Color(119.0 / 255.0, 119.0 / 255.0, 119.0 / 255.0);
            context.Layout.SetMarkup(style.GetMarkup(Translator.GetString(Res.PrivateLicense)));
        }
        else if (!string.IsNullOrEmpty(license.Company) && !string.IsNullOrEmpty(license.User))
        {
            context.Layout.SetMarkup(backgroundStyle.GetMarkup(license.User + " (" + license.Company + ")"));
        }
        else if (!string.IsNullOrEmpty(license.Company))
        {
            context.Layout.SetMarkup(backgroundStyle.GetMarkup(license.Company));
        }
        else
        {
            context.Layout.SetMarkup(backgroundStyle.GetMarkup(license.User));
        }

        context.Layout.GetPixelSize(out _, out _actualHeight);
        context.Context.MoveTo(4.0, y);
        var color = context.Theme.Colors.GetWidgetColor(
            context.TextAsForeground ? GtkColorClass.Foreground : GtkColorClass.Text, state);
        // Insensitive cells draw at 30% opacity.
        color.A = context.Sensitive ? 1.0 : 0.3;
        context.Context.SetSourceRGBA(color.R, color.G, color.B, color.A);
        PangoCairoHelper.ShowLayout(context.Context, context.Layout);

        y += _actualHeight + 4;

        var boldHeader = (PangoStyle) backgroundStyle.Clone();
        boldHeader.Bold = false;

        context.Layout.SetMarkup(boldHeader.GetMarkup(Translator.GetString(Res.Label)));
        // Both labels are measured so the type and status values start in one column: x is the
        // wider label plus 4 px, and values are drawn at 4 + x. For example, labels of 40 and 52
        // px give x = 56, so values start at 60.
        context.Layout.GetPixelSize(out var width1, out _actualHeight);
        context.Layout.SetMarkup(boldHeader.GetMarkup(Translator.GetString(Res.Status)));
        context.Layout.GetPixelSize(out var width2, out _actualHeight);
        var x = System.Math.Max(width1, width2) + 4;

        // The label text is set again because the layout still holds the Status label from the
        // measurement above.
        context.Layout.SetMarkup(boldHeader.GetMarkup(Translator.GetString(Res.Label)));
        context.Context.MoveTo(4.0, y);
        PangoCairoHelper.ShowLayout(context.Context, context.Layout);
        context.Layout.SetMarkup(boldHeader.GetMarkup(license.Type));
        context.Context.MoveTo(4 + x, y);
        PangoCairoHelper.ShowLayout(context.Context, context.Layout);

        y += _actualHeight + 4;

        context.Layout.SetMarkup(boldHeader.GetMarkup(Translator.GetString(Res.Status)));
        context.Context.MoveTo(4.0, y);
        PangoCairoHelper.ShowLayout(context.Context, context.Layout);

        var style2 = (PangoStyle) backgroundStyle.Clone();
        style2.Bold = false;
        // Status colour is green only for a valid license with current updates and kept limits. It
        // is dark orange for lapsed updates and for code or validation errors, and red otherwise.
        // Selected rows keep the style's own colour.
        switch (license.GetLicenseStatus())
        {
            case LicenseStatus.Valid:
                Color statusColor;
                string statusText;
                // A null UpdatesUntil counts as today, which passes the check below.
                var value = license.UpdatesUntil ?? DateTime.Today;
                if (value < DateTime.Today)
                {
                    statusColor = Colors.DarkOrange;
                    statusText = Translator.GetString(Res.UpdatesNeeded);
                }
                else if (license.IsValidLicenseType() && !license.IsWithinLimits())
                {
                    statusColor = Colors.Red;
                    statusText = Translator.GetString(Res.LimitsExceeded);
                }
                else
                {
                    statusColor = Colors.Green;
                    statusText = Translator.GetString(Res.Valid);
                }

                if (state != StateType.Selected)
                    style2.Color = statusColor;

                context.Layout.SetMarkup(style2.GetMarkup(statusText));
                break;
            case LicenseStatus.OutdatedVersion:
                if (state != StateType.Selected)
                    style2.Color = Colors.Red;
                context.Layout.SetMarkup(style2.GetMarkup(Translator.GetString(Res.Outdated)));
                break;
            case LicenseStatus.Expired:
                if (state != StateType.Selected)
                    style2.Color = Colors.Red;
                context.Layout.SetMarkup(style2.GetMarkup(Translator.GetString(Res.Expired)));
                break;
            case LicenseStatus.Immature:
                if (state != StateType.Selected)
                    style2.Color = Colors.Red;
                context.Layout.SetMarkup(style2.GetMarkup(Translator.GetString(Res.NotValid)));
                break;
            case LicenseStatus.InvalidCode:
            case LicenseStatus.ValidationError:
                if (state != StateType.Selected)
                    style2.Color = Colors.DarkOrange;
                context.Layout.SetMarkup(style2.GetMarkup(Translator.GetString(Res.Erroneous)));
                break;
            case LicenseStatus.InvalidProduct:
                if (state != StateType.Selected)
                    style2.Color = Colors.Red;
                context.Layout.SetMarkup(style2.GetMarkup(Translator.GetString(Res.Unsupported)));
                break;
            // ChallengeCodeMissing, UnsupportedChallengeType and any other unlisted status end up
            // here.
            default:
                if (state != StateType.Selected)
                    style2.Color = Colors.Red;
                context.Layout.SetMarkup(style2.GetMarkup(Translator.GetString(Res.Invalid)));
                break;
        }

        context.Context.MoveTo(4 + x, y);
        PangoCairoHelper.ShowLayout(context.Context, context.Layout);
    }

    /// <summary>
    /// Row height is the sample's height in the base style, plus twice its height in the non-bold
    /// copy, plus 16 px of gaps. For example, 15 and 14 px give 15 + 28 + 16 = 59.
    /// </summary>
    public int MeasureRowHeight(Pango.Layout layout, PangoStyle baseStyle)
    {
        layout.SetMarkup(baseStyle.GetMarkup(text));
        layout.GetPixelSize(out _, out _actualHeight);
        var num = _actualHeight;
        var pangoStyle = (PangoStyle) baseStyle.Clone();
        pangoStyle.Bold = false;
        layout.SetMarkup(pangoStyle.GetMarkup(text));
        layout.GetPixelSize(out _, out _actualHeight);
        var value = num + _actualHeight * 2 + 16;
        return value;
    }
}
