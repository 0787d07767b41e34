/*
 * Holds every choice that shapes a barcode: type, data, colours, sizes and text placement. Each
 * property setter goes through Set, which raises PropertyChanged only when the value really
 * changes. CopyFrom overwrites all fields at once and raises a single event, while Clone returns a
 * shallow copy with no listeners. BarCodeGenerator reads these values and turns the float sizes
 * into pixels.
 */
using System;
using System.ComponentModel;
using Cairo;

namespace Warehouse.Component
{
	/// <summary>
	/// Everything that decides what a barcode looks like.
	/// </summary>
	/// <remarks>
	/// Every size here is held in <see cref="Unit"/>s, and only changed into pixels at the last moment.
	/// </remarks>
	public class BarCodeSettings : ICloneable, INotifyPropertyChanged
	{
		/// <summary>
		/// The defaults pass validation as they stand, since Code 128 accepts any ASCII text and
		/// "12345" is plain ASCII.
		/// </summary>
		private BarCodeType type = BarCodeType.Code128;

		private string data = "12345";

		/// <summary>
		/// With Pixel, the generator uses every size unchanged; the other units are scaled at 96
		/// pixels per inch.
		/// </summary>
		private BarCodeUnit unit = BarCodeUnit.Pixel;

		/// <summary>
		/// Cairo colour channels run from 0 to 1, so this is white and the bars below are black.
		/// </summary>
		private Color backColor = new Color(1, 1, 1);

		private Color barColor = new Color(0, 0, 0);

		private float barHeight = 50;

		/// <summary>
		/// When above zero, the generator uses this instead of BarHeight. For a linear code in
		/// pixels with bottom text 10 px tall, the bar is 50 - 2 × 5 - 10 = 30 px, and anything
		/// under 5 is raised to 5.
		/// </summary>
		private float requestedTotalHeight = 50;

		private Color fontColor = new Color(0, 0, 0);

		/// <summary>
		/// Only the guard modules of EAN-13, EAN-8, UPC-A and UPC-E bars grow by this much.
		/// </summary>
		private float guardExtraHeight = 10;

		private float moduleWidth = 1;

		private float narrowWidth = 1;

		private float wideWidth = 3;

		private float offsetHeight = 5;

		private float offsetWidth = 5;

		/// <summary>
		/// Zero picks a default in modules for each type: 9 for the EAN and UPC family, 10 for
		/// other linear codes, 4 for QR Code and 1 for Data Matrix.
		/// </summary>
		private float quietZone = 0;

		private string fontName = "Verdana";

		private float fontSize = 8;

		private TextPosition textPosition = TextPosition.Bottom;

		private bool useChecksum = false;

		public event PropertyChangedEventHandler PropertyChanged;

		public BarCodeType Type
		{
			get => type; set => Set(ref type, value, nameof(Type));
		}

		public string Data
		{
			get => data; set => Set(ref data, value, nameof(Data));
		}

		public BarCodeUnit Unit
		{
			get => unit; set => Set(ref unit, value, nameof(Unit));
		}

		public Color BackColor
		{
			get => backColor; set => Set(ref backColor, value, nameof(BackColor));
		}

		public Color BarColor
		{
			get => barColor; set => Set(ref barColor, value, nameof(BarColor));
		}

		public float BarHeight
		{
			get => barHeight; set => Set(ref barHeight, value, nameof(BarHeight));
		}

		public float RequestedTotalHeight
		{
			get => requestedTotalHeight; set => Set(ref requestedTotalHeight, value, nameof(RequestedTotalHeight));
		}

		public Color FontColor
		{
			get => fontColor; set => Set(ref fontColor, value, nameof(FontColor));
		}
		public float GuardExtraHeight
		{
			get => guardExtraHeight; set => Set(ref guardExtraHeight, value, nameof(GuardExtraHeight));
		}

		public float ModuleWidth
		{
			get => moduleWidth; set => Set(ref moduleWidth, value, nameof(ModuleWidth));
		}

		public float NarrowWidth
		{
			get => narrowWidth; set => Set(ref narrowWidth, value, nameof(NarrowWidth));
		}

		public float WideWidth
		{
			get => wideWidth; set => Set(ref wideWidth, value, nameof(WideWidth));
		}

		public float OffsetHeight
		{
			get => offsetHeight; set => Set(ref offsetHeight, value, nameof(OffsetHeight));
		}

		public float OffsetWidth
		{
			get => offsetWidth; set => Set(ref offsetWidth, value, nameof(OffsetWidth));
		}

		public float QuietZone
		{
			get => quietZone; set => Set(ref quietZone, value, nameof(QuietZone));
		}

		public string FontName
		{
			get => fontName; set => Set(ref fontName, value, nameof(FontName));
		}

		public float FontSize
		{
			get => fontSize; set => Set(ref fontSize, value, nameof(FontSize));
		}

		public TextPosition TextPosition
		{
			get => textPosition; set => Set(ref textPosition, value, nameof(TextPosition));
		}

		public bool UseChecksum
		{
			get => useChecksum; set => Set(ref useChecksum, value, nameof(UseChecksum));
		}

		/// <summary>
		/// Takes over everything the other one holds.
		/// </summary>
		public void CopyFrom(BarCodeSettings other)
		{
			if (other == null || other == this)
				return;

			// Fields are written directly, bypassing Set, so no event fires per property.
			type = other.type;
			data = other.data;
			unit = other.unit;
			backColor = other.backColor;
			barColor = other.barColor;
			fontColor = other.fontColor;
			barHeight = other.barHeight;
			requestedTotalHeight = other.requestedTotalHeight;
			guardExtraHeight = other.guardExtraHeight;
			moduleWidth = other.moduleWidth;
			narrowWidth = other.narrowWidth;
			wideWidth = other.wideWidth;
			offsetHeight = other.offsetHeight;
			offsetWidth = other.offsetWidth;
			quietZone = other.quietZone;
			fontName = other.fontName;
			fontSize = other.fontSize;
			textPosition = other.textPosition;
			useChecksum = other.useChecksum;

			// One event with a null name stands for a change to every property.
			OnPropertyChanged(null);
		}

		public object Clone()
		{
			var copy = (BarCodeSettings)MemberwiseClone();
			// Without this, MemberwiseClone would copy the delegate, and changes to the copy would
			// reach the original's listeners.
			copy.PropertyChanged = null;
			return copy;
		}

		private void Set<T>(ref T field, T value, string name)
		{
			// An unchanged value raises nothing, so listeners only hear of real changes.
			if (Equals(field, value))
				return;

			field = value;
			OnPropertyChanged(name);
		}

		protected virtual void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
