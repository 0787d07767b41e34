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
using Warehouse.Component.Documenting;

#region custom 8
/// <summary>
/// Предоставляет базовые возможности для EscPOS принтеров.
/// </summary>
/// <typeparam name="T">
/// Тип используемого коннектора.
/// </typeparam>
/// <remarks>
///	<para>В классе применяется технология Late Binding. Любые методы, кроме конструкторов, могут быть переопределены в классах-наследниках.</para>
/// <para><b>Соглашения по драйверам:</b></para>
/// <para>
///	Реализация драйвера работы с оборудованием в неуправляемом коде (статические и динамические библиотеки) не должна требовать для своей работы
///	наличия графического интерфейса.
///	</para>
/// </remarks>
sealed class EscPosBitmapPrinter<T> : EscPOSPrinter<T>, IDeviceSession<T>, IStatusCodes
	where T : DeviceConnector, new()
{
	#region Конструкторы
	/// <summary>
	/// Инициализирует экземпляр по умолчанию.
	/// </summary>
	public EscPosBitmapPrinter()
	{
	}
	#endregion

	#region Доп. свойства
	/// <summary>
	/// Информация о последней возникшей ошибке.
	/// </summary>
	public new ErrorState LastErrorState
	{
		get
		{
			return base.LastErrorState;
		}
	}

	/// <summary>
	/// Поток ввода-вывода для подключения к устройству.
	/// </summary>
	public new T Connector
	{
		get
		{
			return base.Connector;
		}
	}
	#endregion

	#region Методы

	/// <summary>
	/// Выполняет протяжку ленты.
	/// </summary>
	public override void PaperFeed()
	{
		base.PaperFeed();
	}

	/// <summary>
	/// Устанавливает соединение с устройством.
	/// </summary>
	public override void Connect(ConnectParametersCollection parameters)
	{
		base.Connect(parameters);
	}

	/// <summary>
	/// Удаляет все соединения с устройством.
	/// </summary>
	/// <remarks>
	/// В случае, если соединения нет, вызов этого метода не будет иметь никаких последствий.
	/// </remarks>
	public override void Disconnect()
	{
		base.Disconnect();
	}
	#endregion

	#region Печать графического документа

	public int? ErrorCode() => DocumentWidth;

	public int? DocumentWidth
	{
		get
		{
			return dotsPerLine;
		}
	}

	public int? StatusCode()
	{
		return 1000;
	}

	public void PrintDocument(Form form)
	{
		int pagesCount = 10; // предварительное значение
		for (int pageIndex = 0; pageIndex < pagesCount; pageIndex++)
		{
			// Unlike the PNG preview, there is no minimum width and no white background here.
			// Pixels the form does not draw stay transparent, and whether they print depends on
			// what IsDark returns for them.
			var imgTotal = new ImageSurface(Format.ARGB32, dotsPerLine, StatusCode().Value);
			using (var ctxTotal = new Cairo.Context(imgTotal))
			{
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
					// The height calculation matches the PNG preview printer: the whole document
					// height, less 1000 dots for each earlier page, capped at the strip height.
					height = actualHeight > 0 ? (int)actualHeight : StatusCode().Value;
					height -= StatusCode().Value * pageIndex;
					height = Math.Min(height, imgTotal.Height);
				}

				var imgPage = new ImageSurface(Format.ARGB32, imgTotal.Width, height);
				using (var ctxPage = new Cairo.Context(imgPage))
				{
					ctxPage.SetSourceSurface(imgTotal, 0, 0);
					ctxPage.Paint();
					// Each page is sent to the printer as its own bitmap as soon as it has been
					// drawn, so a long document prints as several consecutive strips.
					PrintNVImageArea(imgPage);
				}
				imgPage.HardDispose();
			}
			imgTotal.HardDispose();
		}
	}

	void PrintNVImageArea(ImageSurface surface)
	{
		if (surface == null)
			throw new HardwareErrorException(new ErrorState("Не указан логотип магазина.", HardwareErrorSeverity.Error));

		// The bitmap is packed row by row with one bit per pixel, so its length must be exactly
		// width times height.
		var bits = new System.Collections.BitArray(surface.Width * surface.Height);
		int position = 0;
		for (int y = 0; y < surface.Height; y++)
		{
			for (int x = 0; x < surface.Width; x++)
			{
				// A bit is set for pixels that are not dark, so the bit value is the inverse of
				// dark ink.
				if (!surface.GetPixel(x, y).IsDark())
				{
					bits[position] = true;
				}
				position++;
			}
		}

		PrintBitmap(bits, surface.Width, surface.Height, surface.Width);
	}

	#endregion

	#region Описание драйвера
	public override SerializableDictionary<string, object> GetAttributes()
	{
		return new SerializableDictionary<string, object>();
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[0];
	}
	#endregion
}
#endregion
