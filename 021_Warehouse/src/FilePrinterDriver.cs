using System;
using System.Globalization;
using System.IO;
using Cairo;
using Path = System.IO.Path;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Component.Printing;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Presentation.Dialogs;

// Token: 0x0200008B RID: 139
internal sealed class FilePrinterDriver : IDeviceSession<EmptyDeviceConnector>, IStatusCodes
{
	// Token: 0x170000E7 RID: 231
	// (get) Token: 0x0600047A RID: 1146 RVA: 0x00002B30 File Offset: 0x00000D30
	public ErrorState LastErrorState
	{
		get
		{
			return this.lastState;
		}
	}

	// Token: 0x0600047F RID: 1151 RVA: 0x00002B3A File Offset: 0x00000D3A
	public string GetOutputDirectory()
	{
		return this.topFolder;
	}

	// Token: 0x06000480 RID: 1152 RVA: 0x00002B42 File Offset: 0x00000D42
	public void SetOutputDirectory(string value)
	{
		this.topFolder = value;
	}

	// Token: 0x06000481 RID: 1153 RVA: 0x00013D88 File Offset: 0x00011F88
	public int GetPrintWidth()
	{
		return this.paperWidth;
	}

	// Token: 0x06000482 RID: 1154 RVA: 0x00002B4B File Offset: 0x00000D4B
	public void SetPrintWidth(int value)
	{
		this.paperWidth = value;
	}

	// Token: 0x06000484 RID: 1156 RVA: 0x00002B56 File Offset: 0x00000D56
	public void PaperFeed()
	{
	}

	// Token: 0x06000485 RID: 1157 RVA: 0x00002B6F File Offset: 0x00000D6F
	public void Connect(ConnectParametersCollection parameters)
	{
	}

	// Token: 0x06000486 RID: 1158 RVA: 0x00002B79 File Offset: 0x00000D79
	public void Disconnect()
	{
	}

	// Token: 0x06000487 RID: 1159 RVA: 0x00013D90 File Offset: 0x00011F90
	public int? ErrorCode() => GetTextCharsPerLine();

	public EmptyDeviceConnector Connector => null;

	public int? GetTextCharsPerLine()
	{
		return new int?(this.GetPrintWidth());
	}

	// Token: 0x06000488 RID: 1160 RVA: 0x000022A6 File Offset: 0x000004A6
	public int? StatusCode()
	{
		return new int?(1000);
	}

	// Token: 0x06000489 RID: 1161 RVA: 0x00002B83 File Offset: 0x00000D83
	public int? GetLeftMargin()
	{
		return this.ltMargin;
	}

	// Token: 0x0600048A RID: 1162 RVA: 0x00002B8B File Offset: 0x00000D8B
	public void SetLeftMargin(int? value)
	{
		this.ltMargin = value;
	}

	// Token: 0x0600048B RID: 1163 RVA: 0x00002B93 File Offset: 0x00000D93
	public int? GetRightMargin()
	{
		return this.rbMargin;
	}

	// Token: 0x0600048C RID: 1164 RVA: 0x00002B9B File Offset: 0x00000D9B
	public void SetRightMargin(int? value)
	{
		this.rbMargin = value;
	}

	// Token: 0x0600048D RID: 1165 RVA: 0x00013DA8 File Offset: 0x00011FA8
	public void PrintDocument(Form form)
	{
		ComponentHelper.Invoke(delegate
		{
			try
			{
				if (!Directory.Exists(this.topFolder))
				{
					Directory.CreateDirectory(this.topFolder);
				}
				// Stays 0 when the folder has no matching files, so the first export is numbered
				// 00001.
				int lastFileNumber = 0;
				foreach (string path in Directory.GetFiles(this.topFolder, "*.prn"))
				{
					string fileName = Path.GetFileName(path);
					int fileNumber;
					// Only names of at least 17 characters whose five characters from index 12
					// parse as an integer count, e.g. "FileStReport00007.prn" gives 7; other .prn
					// files are ignored.
					if (fileName.Length >= 17 && int.TryParse(fileName.Substring(12, 5), out fileNumber) && fileNumber > lastFileNumber)
					{
						lastFileNumber = fileNumber;
					}
				}
				// Paper width is never below 192, even if a smaller print width was set.
				int paperPixelWidth = Math.Max(192, this.paperWidth);
				// Printable width is paper width minus both margins, floored at 1; e.g. 384 - 20 -
				// 20 = 344, and missing margins count as 0.
				int printableWidth = Math.Max(1, paperPixelWidth - this.ltMargin.GetValueOrDefault() - this.rbMargin.GetValueOrDefault());
				int pageHeight;
				// A 1x1 surface is enough here because this pass only measures the form's height
				// and nothing from it is kept.
				ImageSurface imageSurface = new ImageSurface(Format.ARGB32, 1, 1);
				using (Context context = new Context(imageSurface))
				{
					using (Pango.Layout layout = PangoCairoHelper.CreateLayout(context))
					{
						using (DrawingProviderCairo drawingProviderCairo = new DrawingProviderCairo(context, layout))
						{
							form.PageWidth = (float)printableWidth;
							// The status code value of 1000 doubles as the page height for
							// measuring and as the fallback height when the form reports none.
							form.PageHeight = (float)this.StatusCode().Value;
							form.Draw(0, default(Warehouse.Business.Geometry.PointD));
							double heightValue = form.AllocatedSize.HeightValue;
							// A zero or negative measured height falls back to 1000.
							pageHeight = ((heightValue > 0.0) ? ((int)heightValue) : this.StatusCode().Value);
						}
					}
				}
				CairoExtensions.HardDispose(imageSurface, 0U);
				// The measuring pass leaves layout state on the form, so margins and page size are
				// reset and layout is queued again before the real export.
				form.PageMargins.Top = int.MaxValue;
				form.PageMargins.Bottom = int.MaxValue;
				form.PageMargins.Left = int.MaxValue;
				form.PageMargins.Right = int.MaxValue;
				form.PageWidth = -1f;
				form.PageHeight = -1f;
				form.QueueCalculateDown(true);
				form.QueueAllocateDown(true);
				form.QueueRedistributeDown();
				// With no margins set at all, zero margins and UseFullPage are used; if either is
				// set, a missing one counts as 0.
				if (this.ltMargin == null && this.rbMargin == null)
				{
					form.PrinterMargins = new MarginsI(0, 0, 0, 0, UnitType.Pixel);
				}
				else
				{
					form.PrinterMargins = new MarginsI(this.ltMargin.GetValueOrDefault(), this.rbMargin.GetValueOrDefault(), 0, 0, UnitType.Pixel);
				}
				using (GtkFormPrintDocument gtkFormPrintDocument = new GtkFormPrintDocument(form))
				{
					gtkFormPrintDocument.SetPrinterSettings(null);
					if (this.ltMargin == null && this.rbMargin == null)
					{
						gtkFormPrintDocument.UseFullPage = true;
					}
					// Paper size is the pixel size divided by 1.3899, e.g. 384 / 1.3899 ≈ 276.3,
					// while the page size stays in raw pixels.
					gtkFormPrintDocument.SetCustomPaperSize((double)paperPixelWidth / 1.3899, (double)pageHeight / 1.3899, Unit.Pixel);
					gtkFormPrintDocument.SetCustomPageSize(printableWidth, pageHeight);
					// The next number is the highest found plus one, padded to five digits, e.g. 7
					// becomes "FileStReport00008.prn".
					gtkFormPrintDocument.ExportFilename = Path.Combine(this.topFolder, string.Format("FileStReport{0}.prn", (lastFileNumber + 1).ToString(CultureInfo.InvariantCulture).PadLeft(5, '0')));
					gtkFormPrintDocument.Run(PrintOperationAction.Export);
				}
			}
			catch (Exception exception)
			{
				MessageError.ShowDialog(Translator.GetString("Error", null), ErrorSeverity.Error, exception, MessageButtons.Ok);
			}
		}, false, false);
	}

	// Token: 0x040001AD RID: 429
	private string topFolder;

	// Token: 0x040001AE RID: 430
	private int paperWidth = 384;

	// Token: 0x040001AF RID: 431
	private int? ltMargin = null;

	// Token: 0x040001B0 RID: 432
	private int? rbMargin = null;

	// Token: 0x040001B1 RID: 433
	private readonly ErrorState lastState = new ErrorState();
}
