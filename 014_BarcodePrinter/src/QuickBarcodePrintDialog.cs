/*
 * Builds the add/edit dialog for a quick barcode print setup, with label, sheet and printer combo
 * boxes in a three-row table. Labels and sheets combine predefined entries, shown under their
 * group key, with custom entries shown under "Custom Labels". Preselection comes from the setup
 * being edited. For a new setup it comes from the last used label and sheet and from the
 * configured or default printer. CollectSetup writes the selections back into the edited setup, or
 * into a new one when none was passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.BarcodePrinter;
using Warehouse.BarcodePrinter.Entities;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Component.Printing;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

sealed class QuickBarcodePrintDialog : EditNew
{
	/// <summary>
	/// The setup being edited; null means a new setup is being added, and this also chooses the
	/// dialog title.
	/// </summary>
	private readonly QuickBarcodePrintSetup original;
	private readonly Gtk.ComboBox cbLabelToPrint;
	private readonly Gtk.ComboBox cbSheetToPrint;
	private readonly Gtk.ComboBox cbPrinterToPrint;

	public QuickBarcodePrintDialog(QuickBarcodePrintSetup original)
	{
		this.original = original;
		dlgEditNew.Title = original == null ? Translator.GetString("Add new GS1 print setup") : Translator.GetString("Edit GS1 print setup");
		dlgEditNew.Icon = FormHelper.LoadImage("Warehouse.Action.Print.gif").Pixbuf;
		var table = new Gtk.Table(1, 1, false) { ColumnSpacing = 4, RowSpacing = 2 };

		// Each pair holds a label's name and a group/name path; for example, predefined label "A"
		// in group "G" gives ("A", "G/A"), and a custom label "B" gives ("B", "Custom Labels/B").
		var allLabelsWithFixed = BarcodeLabel.PredefinedLabels.SelectMany(pred =>
			pred.Value.Select(label => new KeyValuePair<string, string>(label.Name, pred.Key + "/" + label.Name)))
			.Concat(BarcodeLabel.GetAll().Select(o =>
			new KeyValuePair<string, string>(o.Name, Translator.GetString("Custom Labels") + "/" + o.Name))).ToList();
		cbLabelToPrint = new Gtk.ComboBox();
		// Without an original setup, the last used label from the add-in config is preselected.
		cbLabelToPrint.Load(allLabelsWithFixed, null, null, original?.LabelName ?? BarcodePrinterConfig.Addin.LastLabel);
		cbLabelToPrint.SetEllipsize(Pango.EllipsizeMode.End);
		table.Attach(new Gtk.Label(Translator.GetString("Label:")) { Xalign = 0 }, 0, 1, 0, 1, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);
		table.Attach(cbLabelToPrint, 1, 2, 0, 1, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);

		var allSheetsWithFixed = Sheet.PredefinedSheets.SelectMany(pred =>
			pred.Value.Select(sheet => new KeyValuePair<string, string>(sheet.Name, pred.Key + "/" + sheet.Name)))
			.Concat(Sheet.GetAll().Select(o =>
			new KeyValuePair<string, string>(o.Name, Translator.GetString("Custom Labels") + "/" + o.Name))).ToList();
		cbSheetToPrint = new Gtk.ComboBox();
		// Sheets follow the same pattern as labels, with the last used sheet preselected for a new
		// setup.
		cbSheetToPrint.Load(allSheetsWithFixed, null, null, original?.SheetName ?? BarcodePrinterConfig.Addin.LastSheet);
		cbSheetToPrint.SetEllipsize(Pango.EllipsizeMode.End);
		table.Attach(new Gtk.Label(Translator.GetString("Sheet:")) { Xalign = 0 }, 0, 1, 1, 2, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);
		table.Attach(cbSheetToPrint, 1, 2, 1, 2, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);

		// A blank or whitespace configured printer falls back to the system default printer name.
		var defaultPrinter = string.IsNullOrWhiteSpace(BarcodePrinterConfig.Addin.BarcodePrinter) ?
			PrinterHelper.GetDefaultPrinterName() : BarcodePrinterConfig.Addin.BarcodePrinter;
		cbPrinterToPrint = new Gtk.ComboBox();
		var fixedInstalledPrinters = PrinterHelper.GetAllInstalledPrinters();
		cbPrinterToPrint.Load(fixedInstalledPrinters, null, null, original?.PrinterName ?? defaultPrinter);
		cbPrinterToPrint.SetEllipsize(Pango.EllipsizeMode.End);
		table.Attach(new Gtk.Label(Translator.GetString("Printer:")) { Xalign = 0 }, 0, 1, 2, 3, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);
		table.Attach(cbPrinterToPrint, 1, 2, 2, 3, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);

		// An invisible label spanning both columns in a fourth row gives the table a width of at
		// least 400.
		table.Attach(new Gtk.Label() { WidthRequest = 400, HeightRequest = 1 }, 0, 2, 3, 4, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);

		table.ShowAll();
		algContents.Add(table);
	}

	public QuickBarcodePrintSetup CollectSetup()
	{
		// When editing, the original object is changed in place and returned, so the caller gets
		// back the same instance it passed in.
		var editedItem = original ?? new QuickBarcodePrintSetup();
		// Each field takes the selected value of its combo box, cast to string.
		editedItem.LabelName = (string)GtkExtensions.GetSelectedValue(cbLabelToPrint);
		editedItem.SheetName = (string)GtkExtensions.GetSelectedValue(cbSheetToPrint);
		editedItem.PrinterName = (string)GtkExtensions.GetSelectedValue(cbPrinterToPrint);
		return editedItem;
	}
}
