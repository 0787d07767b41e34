using System;
using System.Xml.Linq;
using Warehouse.Business.Geometry;
using Warehouse.Component.Printing;

namespace Warehouse.Component.Documenting
{
	/// <summary>
	/// A barcode on a form, as wide as the room it is given: of Settings.Data, or of the value of the
	/// field it is bound to (SourceField), drawn by BarCodeGenerator's modules with its text where
	/// Settings.TextPosition asks. When the data can't be encoded it takes the size SetSizeOnError
	/// gives and draws DrawError instead.
	/// </summary>
	public class Barcode : FormDrawableObject
	{
		/// <summary>The size the object shows in while it can't draw its code.</summary>
		protected SizeD visSize;

		public BarCodeSettings Settings { get; private set; } = new BarCodeSettings ();
		public string SourceField { get; set; }

		public Barcode ()
		{
		}

		public Barcode (XElement element, BindableFieldsContainer fields) : base (element)
		{
			BindableFields = fields;
			SourceField = (string) element.Attribute ("sourceField");
			Settings.Data = (string) element.Attribute ("data") ?? Settings.Data;
			if (Enum.TryParse ((string) element.Attribute ("type"), true, out BarCodeType type))
				Settings.Type = type;
			if (Enum.TryParse ((string) element.Attribute ("textPosition"), true, out TextPosition position))
				Settings.TextPosition = position;
		}

		/// <summary>The settings with the bound field's value as their data.</summary>
		private BarCodeSettings GetSettings ()
		{
			if (string.IsNullOrEmpty (SourceField))
				return Settings;
			var settings = (BarCodeSettings) Settings.Clone ();
			settings.Data = Convert.ToString (BindableFields? [SourceField]);
			return settings;
		}

		protected virtual SizeD SetSizeOnError ()
		{
			return visSize = new SizeD ();
		}

		protected virtual void DrawError (PointD start)
		{
		}

		private double TextHeight (BarCodeSettings settings)
		{
			return settings.TextPosition == TextPosition.None || BarCodeGenerator.IsMatrix (settings.Type) ? 0 :
				DocumentHelper.DrawingProvider.MeasureString ("0", Font (settings)).Height;
		}

		private static ObjectFont Font (BarCodeSettings settings)
		{
			return new ObjectFont { Name = settings.FontName, Size = settings.FontSize };
		}

		protected override SizeD CalculateContentSize (double width)
		{
			BarCodeSettings settings = GetSettings ();
			if (!new BarCodeGenerator (settings).Validate (out _))
				return SetSizeOnError ();
			return visSize = BarCodeGenerator.IsMatrix (settings.Type) ? new SizeD (width, width) :
				new SizeD (width, settings.BarHeight + TextHeight (settings) * (settings.TextPosition == TextPosition.All ? 2 : 1));
		}

		protected override void DrawContent (PointD start)
		{
			BarCodeSettings settings = GetSettings ();
			var generator = new BarCodeGenerator (settings);
			if (!generator.Validate (out _)) {
				DrawError (start);
				return;
			}
			var cairo = DocumentHelper.DrawingProvider as DrawingProviderCairo;
			if (BarCodeGenerator.IsMatrix (settings.Type)) {
				bool [,] matrix = generator.MatrixModules (out int quiet);
				int rows = matrix.GetLength (0), columns = matrix.GetLength (1);
				double side = Math.Min (ContentSize.Width, ContentSize.Height) / (Math.Max (rows, columns) + 2 * quiet);
				for (int y = 0; y < rows; y++)
					for (int x = 0; x < columns; x++)
						if (matrix [y, x])
							cairo?.FillRectangle (new RectangleD (start.X + (x + quiet) * side, start.Y + (y + quiet) * side, side, side), Colors.Black);
				return;
			}
			bool [] modules = generator.LinearModules (out _, out int quietModules);
			double text = TextHeight (settings);
			double top = (settings.TextPosition & TextPosition.Top) != 0 ? text : 0;
			double bars = Math.Max (ContentSize.Height - text * (settings.TextPosition == TextPosition.All ? 2 : settings.TextPosition == TextPosition.None ? 0 : 1), 1);
			double module = ContentSize.Width / (modules.Length + 2 * quietModules);
			for (int i = 0; i < modules.Length; i++)
				if (modules [i])
					cairo?.FillRectangle (new RectangleD (start.X + (i + quietModules) * module, start.Y + top, module, bars), Colors.Black);
			string readable = BarCodeGenerator.HumanReadable (settings.Type, settings.Data);
			if (top > 0)
				DocumentHelper.DrawingProvider.DrawString (new RectangleD (start, new SizeD (ContentSize.Width, text)), readable, Colors.Black, Font (settings), TextTrimming.Character, HorizontalAlignment.Center, false, true);
			if ((settings.TextPosition & TextPosition.Bottom) != 0)
				DocumentHelper.DrawingProvider.DrawString (new RectangleD (new PointD (start.X, start.Y + top + bars), new SizeD (ContentSize.Width, text)), readable, Colors.Black, Font (settings), TextTrimming.Character, HorizontalAlignment.Center, false, true);
		}

		public override XElement GetXmlElement ()
		{
			XElement element = base.GetXmlElement ();
			element.SetAttributeValue ("type", Settings.Type);
			element.SetAttributeValue ("data", string.IsNullOrEmpty (SourceField) ? Settings.Data : null);
			element.SetAttributeValue ("sourceField", string.IsNullOrEmpty (SourceField) ? null : SourceField);
			element.SetAttributeValue ("textPosition", Settings.TextPosition);
			return element;
		}

		public override object Clone ()
		{
			Barcode clone = (Barcode) MemberwiseClone ();
			clone.Settings = (BarCodeSettings) Settings.Clone ();
			clone.Style = Style.Clone ();
			clone.AllocatedSize = new ObjectSize ();
			clone.Parent = null;
			return clone;
		}
	}
}
