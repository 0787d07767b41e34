/*
 * QR code element for the document designer. New items get a fixed default text, and loaded items
 * whose data is empty or whitespace get the same default. When rendering fails, it measures and
 * draws a bold, red, translated error message instead of the code, keeping the size in visSize for
 * DrawError. Its page view is a QrCodeDataEditor, and Clone runs inside a DesignScope.
 */
using System.Xml.Linq;

using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Component.Documenting;

namespace Warehouse.DocumentDesigner
{

	sealed class QRCodeItem : QRCode, IDocumentPage
	{

		public QRCodeItem() => Data = "http://www.comauerp.eu";

		public QRCodeItem(XElement e, BindableFieldsContainer o)
			: base(e, o)
		{
			// Only blank data is replaced, so loaded content is kept.
			if (string.IsNullOrWhiteSpace(Data))
			{
				Data = "http://www.comauerp.eu";
			}
		}

		protected override SizeD SetSizeOnError()
		{
			base.SetSizeOnError();

			string errorText = Translator.GetString("ID_ERROR_PARAMETROS_QR");

			ObjectFont font = new ObjectFont
			{
				Size = 14,
				Bold = true
			};

			SizeD measure = DocumentHelper.DrawingProvider.MeasureString(errorText, font);

			// A measured 120×16 text gives visSize 120×36, and DrawError then starts the text 8
			// units below pBegin.
			return visSize = new SizeD(measure.Width, measure.Height + 20);
		}

		protected override void DrawError(PointD pBegin)
		{
			base.DrawError(pBegin);

			string errorText = Translator.GetString("ID_ERROR_PARAMETROS_QR");

			RectangleD drawingRect = new RectangleD(
				new PointD(pBegin.X, pBegin.Y + visSize.Height / 2 - 10),
				visSize);

			ObjectFont font = new ObjectFont
			{
				Size = 14,
				Bold = true
			};

			DocumentHelper.DrawingProvider.DrawString(
				drawingRect, errorText, Colors.Red, font,
				TextTrimming.Character,
				Component.Documenting.HorizontalAlignment.Center, true, true);
		}

		public string Name => Translator.GetString("ID_CODIGO_QR");

		public IPageView View()
		{
			return new QrCodeDataEditor();
		}

		public override object Clone()
		{
			using (new DesignScope())
			{
				return base.Clone();
			}
		}
	}
}
