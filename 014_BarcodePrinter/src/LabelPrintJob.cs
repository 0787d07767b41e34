using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Component.Printing;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using System;
using Warehouse.BarcodePrinter;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using System.Drawing.Printing;
using Warehouse.Business.Geometry;
using System.Drawing;
using System.Collections.Generic;

/// <summary>
/// Barcode sheet with items printing class.
/// </summary>
sealed class LabelPrintJob : IDisposable
{
	/// <summary>
	/// Form print document creator function.
	/// </summary>
	readonly Func<GtkFormPrintDocument> formPrintDocumentCreator;
	
	/// <summary>
	/// Printer to millimeter conversion factor.
	/// </summary>
	double PrinterToMMConversionFactor;
	
	/// <summary>
	/// Barcodes sheet settings.
	/// </summary>
	Sheet sheet;

	/// <summary>
	/// Barcode designer settings.
	/// </summary>
	BarcodeLabel barCode;
	/// <summary>
	/// Initializes a new instance of the <see cref="LabelPrintJob"/> class.
	/// </summary>
	/// <param name="creator">Printing document creator function.</param>
	/// <param name="sheetName">Name of selected barcodes sheet settings.</param>
	/// <param name="barCodeName">Name of selected barcodes settings.</param>
	public LabelPrintJob (Func<GtkFormPrintDocument> creator, string sheetName, string barCodeName)
	{
		formPrintDocumentCreator = creator;
		SetSheet (new Sheet (sheetName, true));
		// A saved label is looked up first and a predefined one only when no saved label has this
		// name.
		SetLabel (BarcodeLabel.GetByName(barCodeName) ?? BarcodeLabel.GetPredefinedByName(barCodeName));
	}

	/// <summary>
	/// Gets barcodes sheet settings.
	/// </summary>
	/// <returns>The sheet settings.</returns>
	public Sheet GetSheet ()
	{
		return sheet;
	}

	/// <summary>
	/// Sets barcodes sheet settings.
	/// </summary>
	/// <param name="value">The sheet settings.</param>
	public void SetSheet (Sheet value)
	{
		sheet = value;
	}

	/// <summary>
	/// Gets barcode designer settings.
	/// </summary>
	/// <returns>The barcode settings.</returns>
	public BarcodeLabel GetLabel ()
	{
		return barCode;
	}

	/// <summary>
	/// Sets barcode designer settings.
	/// </summary>
	/// <param name="value">The barcode settings.</param>
	public void SetLabel (BarcodeLabel value)
	{
		barCode = value;
	}
	
	/// <summary>
	/// Prints form with barcodes from sale documents.
	/// </summary>
	/// <param name="sale">Sale document.</param>
	/// <param name="printer">Printer name.</param>
	public void PrintSaleLabels (Sale sale, string printer)
	{
		GtkFormPrintDocument document = formPrintDocumentCreator();

		SetDocumentSettings(printer, document);

		int index = 0;
		List<PriceListItem> codes = new List<PriceListItem>();

		// A missing price property gives a null group, which is passed through to every
		// PriceListItem.
		var priceGroup = sale.GetIntPropertyValue(PropertyIds.PRICE);
		PriceGroup? selectedGroup = priceGroup == null ? null : (PriceGroup?)priceGroup.Value;
		foreach (SaleDetail d in sale.Details)
		{
			// Pattern barcodes are replaced with real codes on the item itself, so the change
			// persists after printing.
			d.Item.BarCode = d.Item.GetRealBarCodeFromPattern(d.Item.BarCode);
			d.Item.BarCode2 = d.Item.GetRealBarCodeFromPattern(d.Item.BarCode2);
			d.Item.BarCode3 = d.Item.GetRealBarCodeFromPattern(d.Item.BarCode3);

			// One label is produced per unit; a fractional quantity rounds up, for example 2.5
			// gives 3 labels.
			for (int i = 0; i < d.Quantity; i++)
			{
				codes.Add (new PriceListItem (d, selectedGroup));
			}
		}
		int pageWidth, pageHeight, pageRowPadding, pageColumnPadding;
		// In landscape, rows and columns swap roles, so the grid width comes from Rows and the
		// paddings are swapped to match.
		if(document.FormToPrint.PaperOrientation.IsIn(PaperOrientation.Landscape, PaperOrientation.LandscapeReversed))
		{
			pageWidth = GetSheet().Rows;
			pageHeight = GetSheet().Columns;
			pageRowPadding = GetSheet().RowPadding;
			pageColumnPadding = GetSheet().ColumnPadding;
		}
		else
		{
			pageWidth = GetSheet().Columns;
			pageHeight = GetSheet().Rows;
			pageRowPadding = GetSheet().ColumnPadding;
			pageColumnPadding = GetSheet().RowPadding;
		}
		GetLabel().LoadAttachments(document.FormToPrint);

		BindList<FormObject> formToPrintChildren = document.FormToPrint.Children;
		while (index < codes.Count)
		{
			// A page break is inserted before every table except the first, so each table fills
			// one sheet page.
			if (formToPrintChildren.Count > 0)
			{
				formToPrintChildren.Add(new Section
				{
					SectionType = Section.Appearance.PageBreak
				});
			}
			Table table = new Table();
			table.Style.Border = 0f;
			table.Style.InnerHorizontalBorder = table.Style.InnerVerticalBorder = 0f;
			// Paddings are converted with the factor computed in SetDocumentSettings, so that
			// method must run first.
			table.Style.InnerHSpacing = (float)(pageRowPadding * PrinterToMMConversionFactor);
			table.Style.InnerVSpacing = (float)(pageColumnPadding * PrinterToMMConversionFactor);

			for (int row = 0; row < pageHeight; row++)
			{
				TableRow tr = new TableRow();
				tr.Style.AllowHBreak = true;
				tr.Style.AllowVBreak = true;
				for (int column = 0; column < pageWidth; column++)
				{
					// Once all labels are placed, the partial row and table are flushed and the
					// method returns; the outer loop never ends otherwise.
					if (index >= codes.Count)
					{
						if (tr.Children.Count > 0)
							table.Children.Add(tr);

						if (table.Children.Count > 0)
							formToPrintChildren.Add(table);

						return;
					}
					Form barForm;
					VBox labelBox;
					using (barForm = new Form(GetLabel().Template, new BindableFieldsContainer(codes[index++])))
					{
						ObjectStyle style = (ObjectStyle)barForm.Style.Clone();
						// The cell content is shrunk by twice the spacing and the start offset so
						// the label fits the computed cell size.
						style.Width = GetLabel().Size.Width - 2 * style.Spacing - style.XStart;
						style.Height = GetLabel().Size.Height - 2 * style.Spacing - style.YStart;
						style.HFill = false;
						style.VFill = false;
						labelBox = new VBox {Style = style};
						// Children are moved into the VBox and cleared from the form so disposing
						// the form does not affect them.
						labelBox.Children.AddRange(barForm.Children);
						barForm.Children.Clear();
					}

					TableCell cell = new TableCell();
					cell.Style.AllowHBreak = true;
					cell.Style.AllowVBreak = true;
					cell.Style.HPadding = 0f;
					cell.Style.VPadding = 0f;
					cell.Template.Add(labelBox);
					tr.Children.Add(cell);
				}
				table.Children.Add(tr);
			}
			formToPrintChildren.Add(table);
		}
	}
	
	/// <summary>
	/// Creates barcode form for item.
	/// </summary>
	/// <param name="item">Item to get data for barcode.</param>
	public Form CreateDetailForm (SaleDetail item)
	{
		if (item == null)
		{
			return null;
		}

		Item i = item.Item;
		i.BarCode = i.GetRealBarCodeFromPattern(i.BarCode);
		i.BarCode2 = i.GetRealBarCodeFromPattern(i.BarCode2);
		i.BarCode3 = i.GetRealBarCodeFromPattern(i.BarCode3);

		return new Form (GetLabel().Template, new BindableFieldsContainer (new PriceListItem (item, null)));
	}

	void SetDocumentSettings (string printer, GtkFormPrintDocument document)
	{
        ClearDocument(document);
		
        // The sheet's margins are the page setup's, so the form itself has none, and the page size
        // is made unbounded so that the print document sets it to the printable page.
        document.FormToPrint.PageMargins = new MarginsI(0, 0, 0, 0);
		document.FormToPrint.PageWidth = document.FormToPrint.PageHeight = float.MaxValue;
		
		document.SetPrinterSettings (printer);
		
		MarginsI printerMargins = GetSheet().Margins;
		
		
		PaperSize size = GetSheet().PaperSize;
		
		PaperOrientation orientation = GetSheet().PageOrientation;
		
		document.FormToPrint.PaperOrientation = orientation;
		// Orientation is set on the form, the default page setup and the print settings so all
		// three agree.
		document.DefaultPageSetup.Orientation = (Gtk.PageOrientation)orientation;
		document.PrintSettings.Orientation = (Gtk.PageOrientation)orientation;
		
		document.SetDefaultMargins (printerMargins.Left, printerMargins.Right, printerMargins.Top, printerMargins.Bottom,
			printerMargins.UnitType == UnitType.Millimeters ? Gtk.Unit.Mm : Gtk.Unit.Pixel);
		
		document.SetCustomPaperSize(
			size.Width,
			size.Height, Gtk.Unit.Mm);

		// The form is drawn in points (the print context's units), so the factor gives the points
		// of one millimetre of the paper.
		double printerPaperWidth = document.DefaultPageSetup.GetPaperWidth(Gtk.Unit.Points);

		double sheetWidth;
		double sheetHeight;
		if (orientation.IsIn(PaperOrientation.Landscape, PaperOrientation.LandscapeReversed))
		{
			PrinterToMMConversionFactor = printerPaperWidth / size.Height;
			sheetHeight = document.DefaultPageSetup.GetPageHeight(Gtk.Unit.Mm);
			sheetWidth = document.DefaultPageSetup.GetPageWidth(Gtk.Unit.Mm);
		}
		else
		{
			PrinterToMMConversionFactor = printerPaperWidth / size.Width;
			sheetHeight = document.DefaultPageSetup.GetPageWidth(Gtk.Unit.Mm);
			sheetWidth = document.DefaultPageSetup.GetPageHeight(Gtk.Unit.Mm);
		}
		
		// Each label takes an equal share of the page after the gaps; for example 200 mm across 3
		// columns with 5 mm padding gives (200 - 10) / 3 = 63.3 mm.
		double labelWidth = (sheetHeight - (GetSheet().Columns - 1) * GetSheet().ColumnPadding) / GetSheet().Columns;
		double labelHeight = (sheetWidth - (GetSheet().Rows - 1) * GetSheet().RowPadding) / GetSheet().Rows;

		// Sizes are floored so that the labels of a row never add up to more than the page.
		GetLabel().Size = new SizeF ((float)Math.Floor (labelWidth * PrinterToMMConversionFactor), (float)Math.Floor (labelHeight * PrinterToMMConversionFactor));
		if(orientation.IsIn(PaperOrientation.Landscape, PaperOrientation.LandscapeReversed))
		{
			// In landscape the computed size is swapped so width and height follow the rotated
			// page.
			GetLabel().Size = new SizeF (GetLabel().Size.Height, GetLabel().Size.Width);
		}
	}

	public void Dispose()
	{
		// Dispose cleans a document newly obtained from the creator function, not the one used for
		// printing.
		ClearDocument(formPrintDocumentCreator());
	}
	
	void ClearDocument(GtkFormPrintDocument document)
	{
		document.FormToPrint.Cleanup();
	}
}
