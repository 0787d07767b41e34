/*
 * Edits a LabelTemplate, or creates one when given null, through a name entry and four combo boxes
 * for a single-cell sheet and for the standard, promo and blank labels. The constructor fills the
 * combos from predefined and saved sheets and labels and preselects the template's current values.
 * BuildConfig copies the choices back, derives the pixel size from the sheet name and commits the
 * template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business;
using Warehouse.BarcodePrinter;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal sealed class SheetEditDialog : EditNew
{
    /// <summary>
    /// Null means add mode; BuildConfig then commits a new template instead of changing an existing
    /// one.
    /// </summary>
    private readonly LabelTemplate customConfig;
    private readonly Gtk.Entry txtName;
    private readonly Gtk.ComboBox cmbSheet;
    private readonly Gtk.ComboBox cmbStandardLabel;
    private readonly Gtk.ComboBox cmbPromoLabel;
    private readonly Gtk.ComboBox cmbBlankLabel;

    public SheetEditDialog(LabelTemplate customConfig)
    {
        this.customConfig = customConfig;

        this.dlgEditNew.Title = (customConfig == null)
            ? Translator.GetString("Add File")
            : Translator.GetString("Edit File");

        this.dlgEditNew.Icon = FormHelper.LoadImage("csFIS.ico").Pixbuf;

        // Rows 0 to 4 hold the five fields; the spacer label below is attached at row 5, which
        // adds a sixth row.
        Gtk.Table contents = new Gtk.Table(5, 2, false)
        {
            ColumnSpacing = 4,
            RowSpacing = 2
        };

        this.txtName = new Gtk.Entry { WidthChars = 30 };
        contents.Attach(new Gtk.Label(Translator.GetString("Name:")) { Xalign = 0 }, 0, 1, 0, 1, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);
        contents.Attach(this.txtName, 1, 2, 0, 1, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);

        var sheets = GetSheetOptions();
        this.cmbSheet = new Gtk.ComboBox();
        // Options are keyed by sheet name, so the preselected entry is the one whose key equals
        // the template's SheetName.
        this.cmbSheet.Load(sheets, "Key", "Value", customConfig?.SheetName, true);
        this.cmbSheet.SetEllipsize(Pango.EllipsizeMode.End);
        contents.Attach(new Gtk.Label(Translator.GetString("Sheet:")) { Xalign = 0 }, 0, 1, 1, 2, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);
        contents.Attach(this.cmbSheet, 1, 2, 1, 2, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);

        var labels = GetLabelOptions();
        this.cmbStandardLabel = new Gtk.ComboBox();
        this.cmbStandardLabel.Load(labels, "Key", "Value", customConfig?.StandardLabel, true);
        this.cmbStandardLabel.SetEllipsize(Pango.EllipsizeMode.End);
        contents.Attach(new Gtk.Label(Translator.GetString("Standard:")) { Xalign = 0 }, 0, 1, 2, 3, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);
        contents.Attach(this.cmbStandardLabel, 1, 2, 2, 3, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);

        this.cmbPromoLabel = new Gtk.ComboBox();
        this.cmbPromoLabel.Load(labels, "Key", "Value", customConfig?.PromoLabel, true);
        this.cmbPromoLabel.SetEllipsize(Pango.EllipsizeMode.End);
        contents.Attach(new Gtk.Label(Translator.GetString("Promo:")) { Xalign = 0 }, 0, 1, 3, 4, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);
        contents.Attach(this.cmbPromoLabel, 1, 2, 3, 4, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);

        this.cmbBlankLabel = new Gtk.ComboBox();
        this.cmbBlankLabel.Load(labels, "Key", "Value", customConfig?.BlankLabel, true);
        this.cmbBlankLabel.SetEllipsize(Pango.EllipsizeMode.End);
        contents.Attach(new Gtk.Label(Translator.GetString("Blank:")) { Xalign = 0 }, 0, 1, 4, 5, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);
        contents.Attach(this.cmbBlankLabel, 1, 2, 4, 5, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);

        // The empty 400-pixel-wide label in the extra row sets a minimum width for the field
        // column.
        contents.Attach(new Gtk.Label { WidthRequest = 400, HeightRequest = 1 }, 0, 2, 5, 6, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);

        contents.ShowAll();
        this.algContents.Add(contents);

        if (customConfig != null)
        {
            this.txtName.Text = customConfig.Name;
        }
    }

    /// <summary>
    /// Only single-cell sheets (one column, one row) are offered. Predefined sheets are shown as
    /// "group - name" and saved sheets as "Saved - name"; both use the bare name as the key, so a
    /// saved sheet with a predefined sheet's name has the same key.
    /// </summary>
    private static List<KeyValuePair<string, string>> GetSheetOptions()
    {
        var options = Sheet.PredefinedSheets.SelectMany(kvp => kvp.Value
            .Where(sheet => sheet.Columns == 1 && sheet.Rows == 1)
            .Select(sheet => new KeyValuePair<string, string>(sheet.Name, kvp.Key + " - " + sheet.Name)))
            .ToList();

        options.AddRange(Sheet.GetAll()
            .Where(sheet => sheet.Columns == 1 && sheet.Rows == 1)
            .Select(sheet => new KeyValuePair<string, string>(sheet.Name, Translator.GetString("Saved") + " - " + sheet.Name)));

        return options;
    }

    private static List<KeyValuePair<string, string>> GetLabelOptions()
    {
        // The empty key for "-None-" lets any label be left unset; BuildConfig stores it as an
        // empty string.
        var options = new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>(string.Empty, Translator.GetString("-None-", "controls-general"))
        };

        options.AddRange(BarcodeLabel.PredefinedLabels.SelectMany(kvp => kvp.Value
            .Select(label => new KeyValuePair<string, string>(label.Name, kvp.Key + " - " + label.Name))));

        options.AddRange(BarcodeLabel.GetAll().Select(label => new KeyValuePair<string, string>(
            label.Name,
            Translator.GetString("Saved") + " - " + label.Name)));

        return options;
    }

    /// <summary>
    /// Changes the passed template in place, or a new one in add mode; a selection that is missing
    /// or not a string becomes an empty string before the commit.
    /// </summary>
    public LabelTemplate BuildConfig()
    {
        LabelTemplate result = customConfig ?? new LabelTemplate();
        result.Name = txtName.Text.Trim();
        result.SheetName = cmbSheet.GetSelectedValue() as string ?? string.Empty;
        result.StandardLabel = cmbStandardLabel.GetSelectedValue() as string ?? string.Empty;
        result.PromoLabel = cmbPromoLabel.GetSelectedValue() as string ?? string.Empty;
        result.BlankLabel = cmbBlankLabel.GetSelectedValue() as string ?? string.Empty;

        // Example: a sheet named "ESL 212x104" gives PixelWidth 212 and PixelHeight 104; an empty
        // name keeps 296 by 128.
        ParsePixelDimensions(result.SheetName, out int width, out int height);
        result.PixelWidth = width;
        result.PixelHeight = height;

        result.CommitChanges();

        return result;
    }

    /// <summary>
    /// Starts from 296 by 128 and reads the first "digitsxdigits" run in the name. A number too
    /// large for int fails TryParse and keeps its default; for example, "99999999999x50" gives 296
    /// by 50.
    /// </summary>
    private static void ParsePixelDimensions(string sheetName, out int width, out int height)
    {
        width = 296;
        height = 128;

        if (string.IsNullOrEmpty(sheetName))
        {
            return;
        }

        System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(sheetName, @"(\d+)x(\d+)");

        if (!match.Success)
        {
            return;
        }

        if (int.TryParse(match.Groups[1].Value, out int parsedWidth))
        {
            width = parsedWidth;
        }

        if (int.TryParse(match.Groups[2].Value, out int parsedHeight))
        {
            height = parsedHeight;
        }
    }
}
