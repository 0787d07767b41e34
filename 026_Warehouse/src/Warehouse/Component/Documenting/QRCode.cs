using System;
using System.Xml.Linq;
using QRCoder;
using Warehouse.Business.Geometry;
using Warehouse.Component.Printing;

namespace Warehouse.Component.Documenting
{
	/// <summary>
	/// A QR code on a form, as wide as the room it is given and as high: of its Data, or of the value of
	/// the field it is bound to (SourceField), with the error correction level EccLevel. When there is
	/// nothing to encode it takes the size SetSizeOnError gives and draws DrawError instead.
	/// </summary>
	public class QRCode : FormDrawableObject
	{
		/// <summary>The size the object shows in while it can't draw its code.</summary>
		protected SizeD visSize;

		public string Data { get; set; } = string.Empty;
		public string SourceField { get; set; }
		public QRCodeGenerator.ECCLevel EccLevel { get; set; } = QRCodeGenerator.ECCLevel.M;

		public QRCode ()
		{
		}

		public QRCode (XElement element, BindableFieldsContainer fields) : base (element)
		{
			BindableFields = fields;
			Data = (string) element.Attribute ("data") ?? string.Empty;
			SourceField = (string) element.Attribute ("sourceField");
			if (Enum.TryParse ((string) element.Attribute ("eccLevel"), true, out QRCodeGenerator.ECCLevel level))
				EccLevel = level;
		}

		private string GetData ()
		{
			return string.IsNullOrEmpty (SourceField) ? Data : Convert.ToString (BindableFields? [SourceField]);
		}

		/// <summary>The code's modules, row by row; null when there is nothing to encode.</summary>
		private QRCodeData Encode ()
		{
			string data = GetData ();
			if (string.IsNullOrEmpty (data))
				return null;
			using (var generator = new QRCodeGenerator ())
				return generator.CreateQrCode (data, EccLevel);
		}

		protected virtual SizeD SetSizeOnError ()
		{
			return visSize = new SizeD ();
		}

		protected virtual void DrawError (PointD start)
		{
		}

		protected override SizeD CalculateContentSize (double width)
		{
			using (QRCodeData code = Encode ())
				return code == null ? SetSizeOnError () : visSize = new SizeD (width, width);
		}

		protected override void DrawContent (PointD start)
		{
			using (QRCodeData code = Encode ()) {
				if (code == null) {
					DrawError (start);
					return;
				}
				var cairo = DocumentHelper.DrawingProvider as DrawingProviderCairo;
				int modules = code.ModuleMatrix.Count;
				double module = Math.Min (ContentSize.Width, ContentSize.Height) / modules;
				for (int row = 0; row < modules; row++)
					for (int column = 0; column < modules; column++)
						if (code.ModuleMatrix [row] [column])
							cairo?.FillRectangle (new RectangleD (start.X + column * module, start.Y + row * module, module, module), Colors.Black);
			}
		}

		public override XElement GetXmlElement ()
		{
			XElement element = base.GetXmlElement ();
			element.SetAttributeValue ("data", string.IsNullOrEmpty (Data) ? null : Data);
			element.SetAttributeValue ("sourceField", string.IsNullOrEmpty (SourceField) ? null : SourceField);
			element.SetAttributeValue ("eccLevel", EccLevel);
			return element;
		}

		public override object Clone ()
		{
			QRCode clone = (QRCode) MemberwiseClone ();
			clone.Style = Style.Clone ();
			clone.AllocatedSize = new ObjectSize ();
			clone.Parent = null;
			return clone;
		}
	}
}
