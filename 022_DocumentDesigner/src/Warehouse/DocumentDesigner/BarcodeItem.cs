/*
 * Barcode element for the document designer that always carries sample data valid for its barcode
 * type, so a new or loaded barcode has something to render. SetBarcodeType swaps in the sample for
 * the new type unless CustomData is set. When rendering fails, SetSizeOnError and DrawError show a
 * bold, red, translated error message in place of the symbol: the first sizes it and the second
 * draws it. Clone runs with DocumentHelper.FormObjectCreator temporarily set to a
 * FormObjectFactory through DesignScope.
 */
using System.Collections.Generic;
using System.Xml.Linq;

using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Data;

namespace Warehouse.DocumentDesigner
{

	sealed class BarcodeItem : Component.Documenting.Barcode, IDocumentPage
	{
		/// <summary>
		/// Sample data keyed by type; the dictionary indexer throws KeyNotFoundException for any
		/// BarCodeType without an entry here, so every type the designer offers needs one.
		/// </summary>
		readonly IDictionary<BarCodeType, string> DefaultData = new Dictionary<BarCodeType, string>
		{
			[BarCodeType.Code128] = "1234567890",
			[BarCodeType.Interleaved25] = "1234567890",
			[BarCodeType.Upce] = "01234565",
			[BarCodeType.Upca] = "071508999651",
			[BarCodeType.Ean13] = "8495447000611",
			[BarCodeType.Ean8] = "96385074",
			[BarCodeType.Code39] = DataHelper.ProductName.ToUpper(),
			[BarCodeType.QrCode] = "TEST SOLRENEX-SYSTEM",
			[BarCodeType.DataMatrix] = DataHelper.ProductName.ToUpper(),
			[BarCodeType.Standard25] = "1234567890",
			[BarCodeType.PostNet] = "1234567890"
		};

		public BarcodeItem()
		{
			Settings.Data = DefaultData[Settings.Type];
		}

		public BarcodeItem(XElement e, BindableFieldsContainer o)
			: base(e, o)
		{
			Settings.Data = DefaultData[Settings.Type];
		}

		public bool CustomData { get; set; }

		public void SetBarcodeType(BarCodeType e)
		{
			// With CustomData set, the current data is kept as is, even if it does not suit the
			// new type.
			if (!CustomData)
			{
				Settings.Data = DefaultData[e];
			}

			Settings.Type = e;
		}

		protected override SizeD SetSizeOnError()
		{
			base.SetSizeOnError();

			string errorText = Translator.GetString("ID_ERROR_PARAMETROS_CODIGO_BARRAS");

			ObjectFont font = new ObjectFont
			{
				Size = 14,
				Bold = true
			};

			SizeD measure = DocumentHelper.DrawingProvider.MeasureString(errorText, font);

			// Stores the size in visSize as well as returning it, because DrawError lays out from
			// visSize; a measured 120×16 text gives 120×36.
			return visSize = new SizeD(measure.Width, measure.Height + 20);
		}

		protected override void DrawError(PointD pBegin)
		{
			base.DrawError(pBegin);

			string errorText = Translator.GetString("ID_ERROR_PARAMETROS_CODIGO_BARRAS");

			// The text rectangle starts half the stored height minus 10 below pBegin, so with a
			// visSize height of 36 it begins 8 units down.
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

		public string Name => Translator.GetString("ID_CODIGO_BARRAS");

		public IPageView View()
		{
			return new BarCodeEditor();
		}

		public override object Clone()
		{
			// The using block puts the previous creator back even if base.Clone throws.
			using (new DesignScope())
			{
				return base.Clone();
			}
		}
	}
}
