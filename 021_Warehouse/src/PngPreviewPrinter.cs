using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Component;
using Cairo;
using Path = System.IO.Path;
using Warehouse.Component.Documenting;

#region custom 6
// **********************************************************************
/// <summary>
/// Драйвер для печати изображений посредством Cairo.
/// </summary>
sealed class PngPreviewPrinter : IDeviceSession<EmptyDeviceConnector>, IStatusCodes
{
	string destPath;
	readonly ErrorState lastErrorState = new ErrorState();
	int width = 384;

	public PngPreviewPrinter()
	{
	}

	/// <summary>
	/// Информация о последней возникшей ошибке.
	/// </summary>
	public ErrorState LastErrorState
	{
		get
		{
			return lastErrorState;
		}
	}

	/// <summary>
	/// Поток ввода-вывода для подключения к устройству.
	/// </summary>
	public EmptyDeviceConnector Connector
	{
		get
		{
			// There is no connector, so callers must not rely on this property.
			return null;
		}
	}

	public string GetOutputDirectory()
	{
		return destPath;
	}

	public void SetOutputDirectory(string value)
	{
		destPath = value;
	}

	/// <summary>
	/// Длина выводимого документа.
	/// </summary>
	public int GetDotsPerLine()
	{
		return width;
	}

	public void SetDotsPerLine(int value)
	{
		width = value;
	}

	public void PaperFeed()
	{
	}

	public void Connect(ConnectParametersCollection parameters)
	{
	}

	public void Disconnect()
	{
	}

	public int? ErrorCode() => DocumentWidth;

	public int? DocumentWidth
	{
		get
		{
			return GetDotsPerLine();
		}
	}

	public int? StatusCode()
	{
		return 1000;
	}

	public void PrintDocument(Form form)
	{
		int pagesCount = 10; // предварительное значение
		// The 192-dot minimum applies only to the preview images, while GetDotsPerLine still
		// returns the width that was set.
		int surfaceWidth = Math.Max(192, width);
		int lastFileNumber = 0;
		// The loop bound starts at a provisional 10 and is replaced on the first page by
		// form.GetPageRows(), so the real page count is known only after the form has been given
		// the page size.
		for (int pageIndex = 0; pageIndex < pagesCount; pageIndex++)
		{
			// Each page is rendered onto a strip whose height is the value of StatusCode(), 1000
			// dots, and whose width is at least 192 dots even if a smaller width was set.
			var imgTotal = new ImageSurface(Format.ARGB32, surfaceWidth, StatusCode().Value);
			using (var ctxTotal = new Cairo.Context(imgTotal))
			{
				ctxTotal.SetColor(Colors.White);
				ctxTotal.Rectangle(0, 0, imgTotal.Width, imgTotal.Height);
				ctxTotal.Fill();

				int height;
				using (var layout = PangoCairoHelper.CreateLayout(ctxTotal))
				using (var drawHelper = new Warehouse.Component.Printing.DrawingProviderCairo(ctxTotal, layout))
				{
					if (pageIndex == 0)
					{
						form.PageWidth = imgTotal.Width;
						form.PageHeight = imgTotal.Height;
						pagesCount = form.GetPageRows();
					}
					form.Draw(pageIndex, new Warehouse.Business.Geometry.PointD());
					double actualHeight = form.AllocatedSize.HeightValue;
					// AllocatedSize is the height of the whole document, so the offset of earlier
					// pages is subtracted. Example: a 2400-dot form on page index 2 leaves 2400 -
					// 2000 = 400 dots.
					height = actualHeight > 0 ? (int)actualHeight : StatusCode().Value;
					height -= StatusCode().Value * pageIndex;
					// Capping at the strip height keeps every page except the last at exactly 1000
					// dots. A drawing shorter than the offset leaves zero or a negative height for
					// the page surface.
					height = Math.Min(height, imgTotal.Height);
				}

				try
				{
					if (!Directory.Exists(destPath))
						Directory.CreateDirectory(destPath);

					// Existing files are scanned only while the counter is still zero, so new
					// previews are numbered after the highest number already in the folder and do
					// not overwrite earlier previews.
					if (lastFileNumber == 0)
						foreach (string file in Directory.GetFiles(destPath, StringDecoder.GetString(442659037)))
						{
							int tmp;
							// The number is read from five characters starting at position 8 of
							// the file name. Names that do not parse are skipped; a name shorter
							// than 13 characters makes Substring throw, which the catch below
							// logs.
							if (int.TryParse(Path.GetFileName(file).Substring(8, 5), out tmp) && tmp > lastFileNumber)
								lastFileNumber = tmp;
						}

					var imgPage = new ImageSurface(Format.ARGB32, imgTotal.Width, height);
					using (var ctxPage = new Cairo.Context(imgPage))
					{
						ctxPage.SetSourceSurface(imgTotal, 0, 0);
						ctxPage.Paint();
						// Example: with 00041 as the highest existing number, page index 0 is
						// saved as 00042 and page index 1 as 00043.
						string number = (lastFileNumber + pageIndex + 1).ToString(CultureInfo.InvariantCulture).PadLeft(5, '0');
						imgPage.WriteToPng(Path.Combine(destPath, String.Format(StringDecoder.GetString(442659061), number)));
					}

					imgPage.HardDispose();
				}
				catch (Exception ex)
				{
					ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
				}
			}
			// The full-height strip is released only after the page copy has been written from it.
			imgTotal.HardDispose();
		}
	}
}
#endregion
