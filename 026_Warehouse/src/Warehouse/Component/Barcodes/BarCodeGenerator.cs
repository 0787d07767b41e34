using System;
using System.Collections.Generic;
using System.Linq;
using Cairo;
using Pango;
using ZXing;
using ZXing.Common;
using ZXing.Datamatrix;
using ZXing.OneD;
using ZXing.QrCode;
using ZXing.QrCode.Internal;
using ZXing.Rendering;
using FormatException = System.FormatException;

namespace Warehouse.Component
{
	/// <summary>
	/// Builds the barcode image.
	/// </summary>
	public sealed class BarCodeGenerator
	{
		/// <summary>
		/// The only characters Code 39 validation lets through; anything else is reported back by
		/// name.
		/// </summary>
		private const string Code39Alphabet = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";

		// The resolution the settings are measured in.
		private const double Dpi = 96d;

		private readonly BarCodeSettings settings;

		/// <summary>
		/// Throws on a null settings object, so every later member can read it without a check.
		/// </summary>
		public BarCodeGenerator(BarCodeSettings settings)
		{
			this.settings = settings ?? throw new ArgumentNullException(nameof(settings));
		}

		/// <summary>
		/// Checks the data against the type.
		/// </summary>
		/// <param name="errorMessage">Why it is not right, if it is not. Nothing at all if it is.</param>
		public bool Validate(out string errorMessage)
		{
			// A null message means the data passed; any text is the reason it failed.
			errorMessage = Validate(settings.Type, settings.Data);
			return errorMessage == null;
		}

		/// <summary>
		/// Tries to make the barcode.
		/// </summary>
		/// <param name="errorMessage">Why it could not be made, if it could not. Nothing at all if it could.</param>
		public bool TestRender(out string errorMessage)
		{
			// Validation runs first, so the encoders only ever see data of a length and alphabet
			// they accept.
			if (!Validate(out errorMessage))
				return false;

			try
			{
				// Encoding without drawing surfaces the writer's own exceptions as a message
				// instead of a throw.
				if (IsMatrix(settings.Type)) EncodeMatrix();
				else Encode();
				return true;
			}
			catch (Exception e)
			{
				errorMessage = e.Message;
				return false;
			}
		}

		public static bool IsMatrix(BarCodeType type) => type == BarCodeType.QrCode || type == BarCodeType.DataMatrix;

		/// <summary>
		/// The encoding of the barcode, as one flag for every module of the bar.
		/// </summary>
		/// <param name="guards">Which of those modules belong to the guard bars - the taller ones the EAN family has.</param>
		/// <param name="quietModules">The white space the norm asks for, on each side of the bar.</param>
		public bool[] LinearModules(out bool[] guards, out int quietModules)
		{
			if (!Validate(out var error))
				throw new FormatException(error);

			if (IsMatrix(settings.Type))
				throw new InvalidOperationException("LinearModules is only for linear barcodes.");

			var modules = Encode();
			guards = Guards(modules.Length);
			quietModules = DefaultQuietZone(settings.Type);
			return modules;
		}

		/// <summary>
		/// The encoding of a QR Code or Data Matrix, as one flag for every module of the square.
		/// </summary>
		public bool[,] MatrixModules(out int quietModules)
		{
			if (!Validate(out var error))
				throw new FormatException(error);

			if (!IsMatrix(settings.Type))
				throw new InvalidOperationException("MatrixModules is only for matrix barcodes.");

			var matrix = EncodeMatrix();
			// Four modules of margin for QR Code and one for Data Matrix, the same values the
			// matrix image uses.
			quietModules = settings.Type == BarCodeType.QrCode ? 4 : 1;

			// The result is indexed row first, [y, x], while BitMatrix is indexed [x, y].
			var result = new bool[matrix.Height, matrix.Width];
			for (var y = 0; y < matrix.Height; y++)
				for (var x = 0; x < matrix.Width; x++)
					result[y, x] = matrix[x, y];

			return result;
		}

		/// <summary>
		/// Draws the barcode, with the digits it carries printed under it.
		/// </summary>
		/// <param name="pangoLayout">
		/// The layout the digits are drawn with. It is the caller's to make.
		/// </param>
		public BarCodeImage GenerateImage(Layout pangoLayout)
		{
			if (!Validate(out var error))
				throw new FormatException(error);

			if (IsMatrix(settings.Type))
				return GenerateMatrixImage();

			var modules = Encode();
			var guards = Guards(modules.Length);

			// A module is never thinner than one pixel, however small the unit value.
			var moduleSize = Math.Max(ToPixels(settings.ModuleWidth), 1d);
			// A set quiet zone is turned into a count of whole modules: 10 pixels at a 3-pixel
			// module rounds to 3.
			var quietZone = settings.QuietZone > 0
				? Math.Round(ToPixels(settings.QuietZone) / moduleSize)
				: DefaultQuietZone(settings.Type);
			var offsetWidth = ToPixels(settings.OffsetWidth);
			var offsetHeight = ToPixels(settings.OffsetHeight);
			// Only the EAN and UPC lengths that Guards recognises get taller guard bars.
			var guardExtra = guards == null ? 0 : ToPixels(settings.GuardExtraHeight);

			var text = HumanReadable();

			var drawsTopText = (settings.TextPosition & TextPosition.Top) != 0;
			var drawsBottomText = (settings.TextPosition & TextPosition.Bottom) != 0;

			var textWidth = 0;
			var textHeight = 0;
			if ((drawsTopText || drawsBottomText) && pangoLayout != null)
			{
				pangoLayout.SetMarkup((string)new PangoStyle
				{
					Text = text,
					FontFamily = settings.FontName,
					ExactSize = settings.FontSize
				});

				pangoLayout.Ellipsize = EllipsizeMode.None;
				pangoLayout.Wrap = WrapMode.Char;
				// A width of -1 stops Pango from wrapping, so the text stays on one line and may
				// be wider than the bars.
				pangoLayout.Width = -1;

				pangoLayout.GetPixelSize(out textWidth, out textHeight);
			}

			var textBlock = (drawsTopText ? textHeight : 0) + (drawsBottomText ? textHeight : 0);
			// With a total height set, the bars get whatever is left after both offsets and the
			// text; 50 - 2*5 - 12 leaves 28.
			var bareHeight = settings.RequestedTotalHeight > 0
				? ToPixels(settings.RequestedTotalHeight) - offsetHeight * 2 - textBlock
				: ToPixels(settings.BarHeight);

			// A barcode with no bar to scan is no barcode at all, however the sizes came out.
			if (bareHeight < 5)
				bareHeight = 5;

			// The writer leaves out the white on either side - the quiet zone. It has to be drawn back
			// in, or the barcode cannot be scanned.
			var codeWidth = (modules.Length + quietZone * 2) * moduleSize;
			// The image takes the wider of the code and the text, so long text widens the image
			// and the code stays centred.
			var totalWidth = (int)Math.Ceiling(Math.Max(codeWidth, textWidth) + offsetWidth * 2);
			var totalHeight = (int)Math.Ceiling(offsetHeight * 2 + bareHeight + textBlock);

			var surface = new ImageSurface(Format.Argb32, totalWidth, totalHeight);

			using (var ctx = new Cairo.Context(surface))
			{
				ctx.SetSourceColor(settings.BackColor);
				ctx.Paint();

				// The quiet zone is only left blank, never painted, so the background colour is
				// what shows there.
				var left = (totalWidth - codeWidth) / 2 + quietZone * moduleSize;
				var topOfCode = offsetHeight + (drawsTopText ? textHeight : 0);

				ctx.SetSourceColor(settings.BarColor);

				for (var i = 0; i < modules.Length; i++)
				{
					if (!modules[i])
						continue;

					var barHeight = bareHeight + (guards != null && guards[i] ? guardExtra : 0);

					ctx.Rectangle(left + i * moduleSize, topOfCode, moduleSize, barHeight);
				}

				// All bars are filled in one pass, so the path holds every rectangle until here.
				ctx.Fill();

				if (textHeight > 0 && pangoLayout != null)
				{
					ctx.SetSourceColor(settings.FontColor);

					var textLeft = (totalWidth - textWidth) / 2d;

					if (drawsTopText)
					{
						ctx.MoveTo(textLeft, offsetHeight);
						CairoHelper.ShowLayout(ctx, pangoLayout);
					}

					if (drawsBottomText)
					{
						// The bottom text sits under the normal bars; guard bars stretch
						// guardExtra pixels down into it.
						ctx.MoveTo(textLeft, topOfCode + bareHeight);
						CairoHelper.ShowLayout(ctx, pangoLayout);
					}
				}
			}

			return new BarCodeImage
			{
				Surface = surface,
				Width = totalWidth,
				Height = totalHeight
			};
		}

		private BarCodeImage GenerateMatrixImage()
		{
			var matrix = EncodeMatrix();

			var modules = matrix.Height;
			var columns = matrix.Width;

			var quietZone = settings.QuietZone > 0
				? (int)Math.Round(ToPixels(settings.QuietZone) / Math.Max(ToPixels(settings.ModuleWidth), 1d))
				: (settings.Type == BarCodeType.QrCode ? 4 : 1);

			// A matrix code is square, and it is the height that is kept - the width follows from
			// it. A whole number of pixels across, so every module is a solid square of its own.
			double moduleSize;
			if (settings.RequestedTotalHeight > 0)
			{
				var totalSide = ToPixels(settings.RequestedTotalHeight);
				// The module is floored to whole pixels, so the image can come out smaller than
				// asked: 100 / (21 + 8) gives 3, a 87-pixel side.
				moduleSize = Math.Max(1d, Math.Floor(totalSide / (modules + quietZone * 2)));
			}
			else
			{
				// ModuleWidth is the width of one cell.
				moduleSize = Math.Max(ToPixels(settings.ModuleWidth), 1d);
			}

			var totalWidth = (int)Math.Ceiling((columns + quietZone * 2) * moduleSize);
			var totalHeight = (int)Math.Ceiling((modules + quietZone * 2) * moduleSize);

			var surface = new ImageSurface(Format.Argb32, totalWidth, totalHeight);

			using (var ctx = new Cairo.Context(surface))
			{
				ctx.SetSourceColor(settings.BackColor);
				ctx.Paint();

				ctx.SetSourceColor(settings.BarColor);

				// ZXing gives a matrix with (0, 0) in the top left corner, like the screen.
				for (var y = 0; y < modules; y++)
					for (var x = 0; x < columns; x++)
					{
						if (!matrix[x, y])
							continue;

						ctx.Rectangle((quietZone + x) * moduleSize, (quietZone + y) * moduleSize,
							moduleSize, moduleSize);
					}

				ctx.Fill();
			}

			return new BarCodeImage
			{
				Surface = surface,
				Width = totalWidth,
				Height = totalHeight
			};
		}

		private BitMatrix EncodeMatrix()
		{
			// MARGIN 0 makes ZXing return only the code; the quiet zone is added when it is drawn.
			var hints = new Dictionary<EncodeHintType, object>
			{
				[EncodeHintType.MARGIN] = 0,
				[EncodeHintType.CHARACTER_SET] = "UTF-8"
			};

			switch (settings.Type)
			{
				case BarCodeType.QrCode:
					hints[EncodeHintType.ERROR_CORRECTION] = ErrorCorrectionLevel.M;
					return new QRCodeWriter().encode(settings.Data, BarcodeFormat.QR_CODE, 0, 0, hints);

				case BarCodeType.DataMatrix:
					return new DataMatrixWriter().encode(settings.Data, BarcodeFormat.DATA_MATRIX, 0, 0, hints);

				default:
					throw new NotSupportedException(settings.Type.ToString());
			}
		}

		private bool[] Encode()
		{
			var data = settings.Data;

			switch (settings.Type)
			{
				case BarCodeType.Code39:
					return new Code39Writer().encode(data);

				case BarCodeType.Ean8:
					return new EAN8Writer().encode(data);

				case BarCodeType.Ean13:
					return new EAN13Writer().encode(data);

				case BarCodeType.Upca:

					// UPC-A is EAN-13 with a 0 in front of it, and so the full set of thirteen digits
					// is wanted from the writer.
					return new EAN13Writer().encode("0" + data);

				case BarCodeType.Upce:
					return new UPCEWriter().encode(data);

				case BarCodeType.Interleaved25:
					return new ITFWriter().encode(data);

				case BarCodeType.Code128:
					return new Code128Writer().encode(data);

				default:
					// Standard 2 of 5 and POSTNET have no encoder in ZXing, and no writer either.
					throw new NotSupportedException(string.Format(Warehouse.Business.Translator.GetString(
						"The barcode type {0} is not supported.",
						null), settings.Type));
			}
		}

		/// <summary>
		/// A count of modules, used only when no quiet zone is set.
		/// </summary>
		private static int DefaultQuietZone(BarCodeType type)
		{
			switch (type)
			{
				case BarCodeType.Ean13:
				case BarCodeType.Ean8:
				case BarCodeType.Upca:
				case BarCodeType.Upce:
					return 9;

				default:
					return 10;
			}
		}

		// Where the guard bars of the thirteen-, eight- and six-digit family are, counted in modules.
		private bool[] Guards(int length)
		{
			int[][] ranges;

			switch (settings.Type)
			{
				case BarCodeType.Ean13:
				case BarCodeType.Upca:
					// Any other length means the writer's layout is not the one these ranges
					// describe, so no guards are marked.
					if (length != 95) return null;
					// Start, centre and end guards of the 95-module EAN-13 layout, ends inclusive.
					ranges = new[] { new[] { 0, 2 }, new[] { 45, 49 }, new[] { 92, 94 } };
					break;

				case BarCodeType.Ean8:
					if (length != 67) return null;
					ranges = new[] { new[] { 0, 2 }, new[] { 31, 35 }, new[] { 64, 66 } };
					break;

				case BarCodeType.Upce:
					if (length != 51) return null;
					ranges = new[] { new[] { 0, 2 }, new[] { 45, 50 } };
					break;

				default:
					return null;
			}

			var guards = new bool[length];

			foreach (var range in ranges)
				for (var i = range[0]; i <= range[1]; i++)
					guards[i] = true;

			return guards;
		}

		/// <summary>
		/// The data, as the digits the barcode stands for - with the check digit added, when there is one.
		/// </summary>
		private string HumanReadable() => HumanReadable(settings.Type, settings.Data);

		/// <summary>
		/// The data, as the digits the barcode stands for - with the check digit added, when there is one.
		/// </summary>
		public static string HumanReadable(BarCodeType type, string value)
		{
			// A null value is treated as empty and comes back as an empty string.
			value = value ?? string.Empty;

			switch (type)
			{
				// ZXing adds the check digit to the bars, so the digits printed with them get it too.
				case BarCodeType.Ean13:
					return WithCheckDigit(value, 12);

				case BarCodeType.Ean8:
					return WithCheckDigit(value, 7);

				case BarCodeType.Upca:
					return WithCheckDigit(value, 11);

				default:
					return value;
			}
		}

		private static string WithCheckDigit(string digits, int lengthWithoutCheck)
		{
			// Data that already carries its check digit, or has the wrong length, is returned
			// unchanged.
			if (digits.Length != lengthWithoutCheck)
				return digits;

			return digits + ModuloTenCheckDigit(digits);
		}

		private static int ModuloTenCheckDigit(string digits)
		{
			var sum = 0;

			for (var i = 0; i < digits.Length; i++)
			{
				var digit = digits[digits.Length - 1 - i] - '0';

				// The digits go right to left, 3 then 1 then 3 ...
				sum += (i % 2 == 0) ? digit * 3 : digit;
			}

			// The outer % 10 turns a remainder of 0 into 0 and not 10. For 400638133393 the sum is
			// 80, so the digit is 0.
			return (10 - sum % 10) % 10;
		}

		private double ToPixels(float value)
		{
			switch (settings.Unit)
			{
				case BarCodeUnit.Millimeter:
					// 10 mm at 96 dpi is 10 * 96 / 25.4, about 37.8 pixels.
					return value * Dpi / 25.4;

				case BarCodeUnit.Centimeter:
					return value * Dpi / 2.54;

				case BarCodeUnit.Inch:
					return value * Dpi;

				default:
					return value;
			}
		}

		private static string Validate(BarCodeType type, string value)
		{
			if (string.IsNullOrEmpty(value))
				return Warehouse.Business.Translator.GetString("There is nothing to put in the barcode.", null);

			switch (type)
			{
				case BarCodeType.Code39:
					{
						// Code 39 is case sensitive here: lowercase letters are reported as
						// invalid.
						var invalid = value.Where(c => Code39Alphabet.IndexOf(c) < 0).Distinct().ToArray();

						return invalid.Length == 0
							? null
							: string.Format(Warehouse.Business.Translator.GetString(
								"Code 39 carries digits, capital letters and the signs - . space $ / + % and nothing else. Remove: {0}",
								null), string.Join(" ", invalid));
					}

				case BarCodeType.Code128:
					// Any character above 0x7F fails, so one accented letter rejects the whole
					// value.
					if (!value.All(c => c <= 0x7f))
						return Warehouse.Business.Translator.GetString(
							"Code 128 only carries plain ASCII: no accents and no letters outside the English alphabet.", null);

					return null;

				case BarCodeType.Ean13:
					return Digits(value, 12, 13, "EAN-13");

				case BarCodeType.Ean8:
					return Digits(value, 7, 8, "EAN-8");

				case BarCodeType.Upca:
					return Digits(value, 11, 12, "UPC-A");

				case BarCodeType.Upce:
					return Digits(value, 7, 8, "UPC-E");

				case BarCodeType.Interleaved25:

					if (!value.All(char.IsDigit))
						return Warehouse.Business.Translator.GetString("ITF only carries digits.", null);

					if (value.Length % 2 != 0)
						return Warehouse.Business.Translator.GetString(
							"ITF needs an even number of digits, because it encodes them in pairs.", null);

					return null;

				case BarCodeType.Standard25:
				case BarCodeType.PostNet:

					// There is no renderer for these in the toolkit this project is built on, and so
					// there is nothing to draw them with.
					return string.Format(Warehouse.Business.Translator.GetString(
						"The barcode type {0} is not supported.",
						null), type);

				default:
					return null;
			}
		}

		private static string Digits(string value, int withoutCheck, int withCheck, string name)
		{
			if (!value.All(char.IsDigit))
				return string.Format(Warehouse.Business.Translator.GetString("{0} only carries digits.", null), name);

			if (value.Length != withoutCheck && value.Length != withCheck)
				return string.Format(Warehouse.Business.Translator.GetString(
					"{0} needs {1} digits, or {2} if the check digit is left out.",
					null), name, withCheck, withoutCheck);

			// Only the full-length form is checked; the short form gets its check digit from the
			// writer.
			if (value.Length == withCheck && name != "UPC-E")
			{
				var expected = ModuloTenCheckDigit(value.Substring(0, withoutCheck));
				var given = value[withCheck - 1] - '0';

				// UPC-E is the one family whose check digit is not worked out like this - it is read
				// out of the code itself - so for it no check is made.
				if (expected != given)
					return string.Format(Warehouse.Business.Translator.GetString(
						"The check digit of this {0} is {1} and it should be {2}. Leave it out and it is worked out on its own.",
						null), name, given, expected);
			}

			return null;
		}
	}
}
