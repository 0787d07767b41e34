using System.IO;
using System.Linq;
using Warehouse.Component;

namespace Warehouse.Business.BarcodeGenerators
{
	/// <summary>
	/// Makes the barcode an item without one gets, from the item's code: for the EAN and UPC-A
	/// types the code's digits padded with zeros on the left and their check digit, for the
	/// others the code itself.
	/// </summary>
	public static class BarcodeGenerator
	{
		public static string Generate (BarCodeType type, string code)
		{
			int length = type == BarCodeType.Ean13 ? 12 : type == BarCodeType.Ean8 ? 7 : type == BarCodeType.Upca ? 11 : 0;
			code = (code ?? string.Empty).Trim ();
			if (length == 0)
				return code;
			if (code.Length == 0 || code.Length > length || !code.All (char.IsDigit))
				throw new InvalidDataException (string.Format (Translator.GetString ("No {0} barcode can be made of the code \"{1}\"."), type, code));

			string digits = code.PadLeft (length, '0');
			return digits + CheckDigit (digits);
		}

		/// <summary>Whether the code is a global trade item number (UPC-A, EAN-13 or GTIN-14): 12 to 14 digits, the last their check digit.</summary>
		public static bool IsValidGlobalBarcode (string code)
		{
			return HasCheckDigit (code, 12, 14);
		}

		public static bool IsValidEan8Barcode (string code)
		{
			return HasCheckDigit (code, 8, 8);
		}

		static bool HasCheckDigit (string code, int minLength, int maxLength)
		{
			code = code?.Trim () ?? string.Empty;
			if (code.Length < minLength || code.Length > maxLength || !code.All (char.IsDigit))
				return false;
			return CheckDigit (code.Substring (0, code.Length - 1)) == code [code.Length - 1] - '0';
		}

		/// <summary>The digits are weighted 3 and 1 from the right, and the check digit makes the sum a multiple of 10.</summary>
		static int CheckDigit (string digits)
		{
			int sum = digits.Reverse ().Select ((c, i) => (c - '0') * (i % 2 == 0 ? 3 : 1)).Sum ();
			return (10 - sum % 10) % 10;
		}
	}
}
