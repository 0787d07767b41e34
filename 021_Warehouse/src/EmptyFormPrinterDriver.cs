using Warehouse.Business.Geometry;
using System;

using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Hardware;

/// <summary>
/// Печать документов форм на принтере чеков.
/// </summary>
sealed class EmptyFormPrinterDriver : IDeviceSession<EmptyDeviceConnector>, IStatusCodes
{
	/// <summary>
	/// Состояние соединения по последней ошибке.
	/// </summary>
	readonly ErrorState lastErrorState = new ErrorState();

	bool theDefaultPrinter;

	string printerName;

	int? customPaperWidth;

	int? pageMarginsLeft;

	int? pageMarginsTop;

	/// <summary>
	/// Построение экземпляра класса.
	/// </summary>
	public EmptyFormPrinterDriver()
	{
	}

	/// <summary>
	/// Последнее состояние ошибки.
	/// </summary>
	public ErrorState LastErrorState
	{
		get
		{
			return this.lastErrorState;
		}
	}

	/// <summary>
	/// Определяет, используется ли принтер, принятый по умолчанию.
	/// </summary>
	/// <returns>True, если используется принтер по умолчанию</returns>
	public bool GetUseDefaultPrinter()
	{
		return theDefaultPrinter;
	}

	public void SetUseDefaultPrinter(bool value)
	{
		theDefaultPrinter = value;
	}

	/// <summary>
	/// Получает заданное имя принтера.
	/// </summary>
	/// <returns>Имя принтера.</returns>
	public string GetPrinterName()
	{
		return printerName;
	}

	public void SetPrinterName(string value)
	{
		printerName = value;
	}

	/// <summary>
	/// Ширина страницы ленты принтера в точках.
	/// </summary>
	public int? CustomPaperWidth
	{
		get
		{
			return customPaperWidth;
		}
	}

	public void SetCustomPaperWidth(int? value)
	{
		customPaperWidth = value;
	}

	/// <summary>
	/// Высота страницы ленты принтера в точках.
	/// </summary>
	public int? StatusCode()
	{
		return 1000;
	}

	public int? ErrorCode() => CustomPaperWidth;

	public EmptyDeviceConnector Connector => null;

	/// <summary>
	/// Левый отступ страницы ленты принтера в точках.
	/// </summary>
	public int? GetPrinterMarginLeft()
	{
		return pageMarginsLeft;
	}

	public void SetPrinterMarginLeft(int? value)
	{
		pageMarginsLeft = value;
	}

	/// <summary>
	/// Верхний отступ страницы ленты принтера в точках.
	/// </summary>
	public int? GetPrinterMarginTop()
	{
		return pageMarginsTop;
	}

	public void SetPrinterMarginTop(int? value)
	{
		pageMarginsTop = value;
	}

	public void Connect(ConnectParametersCollection parameters)
	{
	}

	public void Disconnect()
	{
	}

	/// <summary>
	/// Печатает документ формы на принтере.
	/// </summary>
	/// <param name="form">Документ.</param>
	public void PrintDocument(Warehouse.Component.Documenting.Form form)
	{
		Warehouse.Component.ComponentHelper.Invoke(
			delegate {
				try
				{
					Cairo.ImageSurface surface = new Cairo.ImageSurface(Cairo.Format.ARGB32, 1, 1);
					// Page width is the paper width (384 dots when unset) minus the left and top
					// margins, floored at 1. Example: 576 wide with margins 20 and 10 gives 546.
					int pageWidth = Math.Max(
						1,
						(this.customPaperWidth ?? 384)
						- (this.pageMarginsLeft ?? 0)
						- (this.pageMarginsTop ?? 0));
					int pageHeight;
					using (Cairo.Context context = new Cairo.Context(surface))
					using (Pango.Layout pl = Warehouse.Component.PangoCairoHelper.CreateLayout(context))
					using (Warehouse.Component.Printing.DrawingProviderCairo drawingProvider = new Warehouse.Component.Printing.DrawingProviderCairo(context, pl))
					{
						form.PageWidth = pageWidth;
						// The form is laid out against a fixed tall height (the StatusCode value,
						// 1000) so Draw can measure how much height the content really takes.
						form.PageHeight = this.StatusCode().Value;

						// INFO: evaluating the actual height.
						form.Draw(0, new Warehouse.Business.Geometry.PointD());
						double rawHeight = form.AllocatedSize.HeightValue;
						// A non-positive measured height falls back to 1000, so the paper height
						// is never zero or negative.
						pageHeight = rawHeight > 0 ? (int)rawHeight : this.StatusCode().Value;
					}
					// The 1x1 surface exists only to back the measuring context and is disposed
					// before the real print starts.
					surface.HardDispose(0);

					// The margins, page size and layout are reset and requeued so the print
					// document recalculates the form for the real page.
					form.PageMargins.Top = int.MaxValue;
					form.PageMargins.Bottom = int.MaxValue;
					form.PageMargins.Left = int.MaxValue;
					form.PageMargins.Right = int.MaxValue;
					form.PageWidth = -1;
					form.PageHeight = -1;
					form.QueueCalculateDown(true);
					form.QueueAllocateDown(true);
					form.QueueRedistributeDown();

					// HACK: setting actual margins AFTER calculation.
					if (this.pageMarginsLeft == null && this.pageMarginsTop == null)
					{
						form.PrinterMargins = new Warehouse.Business.Geometry.MarginsI(0, 0, 0, 0, UnitType.Pixel);
					}
					else
					{
						form.PrinterMargins = new Warehouse.Business.Geometry.MarginsI(
							this.pageMarginsLeft ?? 0,
							this.pageMarginsTop ?? 0,
							0,
							0,
							UnitType.Pixel);
					}

					// Native Windows printing needs both the Win32 platform and the configuration
					// switch; every other case goes through GTK printing.
					if (PlatformHelper.Platform == PlatformTypes.Win32 && BusinessDomain.AppConfiguration.UseNativeReceiptPrinting)
					{
						new Warehouse.Component.Printing.NativeWindowsPrintDocument(form)
						{
							// A null printer name makes the print document use the system default
							// printer.
							PrinterName = theDefaultPrinter ? null : this.printerName,
							UseFullPage = this.pageMarginsLeft == null && this.pageMarginsTop == null,
							CustomPaperWidth = this.customPaperWidth,
							CustomPaperHeight = pageHeight,
							CustomPageWidth = pageWidth,
						}.Print();
					}
					else
					{
						using (Warehouse.Component.Printing.GtkFormPrintDocument printDocument = new Warehouse.Component.Printing.GtkFormPrintDocument(form))
						{
							printDocument.SetPrinterSettings(theDefaultPrinter ? null : this.printerName);
							// With no margins configured, the full page is used, matching
							// UseFullPage in the native branch.
							if (this.pageMarginsLeft == null && this.pageMarginsTop == null)
							{
								printDocument.UseFullPage = true;
							}
							// Without a configured width only the height is forced, so the printer
							// keeps its own paper width.
							if (this.customPaperWidth.HasValue)
							{
								printDocument.SetCustomPaperSize(this.customPaperWidth.Value, pageHeight, Gtk.Unit.Pixel);
							}
							else
							{
								printDocument.SetCustomPaperHeight(pageHeight, Gtk.Unit.Pixel);
							}
							printDocument.SetCustomPageSize(pageWidth, pageHeight);
							printDocument.Run(Gtk.PrintOperationAction.Print);
						}
					}
				}
				catch (Exception ex)
				{
					Warehouse.Presentation.Dialogs.MessageError.ShowDialog(
						Translator.GetString("Printer is not found.", null),
						ErrorSeverity.Critical,
						ex);
				}
			},
			false,
			false);
	}

	/// <summary>
	/// Подача бумаги; ничего не делает.
	/// </summary>
	public void PaperFeed()
	{
	}
}
