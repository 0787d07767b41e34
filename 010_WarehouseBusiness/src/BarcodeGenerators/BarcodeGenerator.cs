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
			// The digits are weighted 3 and 1 from the right, and the check digit makes the sum a multiple of 10.
			int sum = digits.Reverse ().Select ((c, i) => (c - '0') * (i % 2 == 0 ? 3 : 1)).Sum ();
			return digits + (10 - sum % 10) % 10;
		}
	}
}
