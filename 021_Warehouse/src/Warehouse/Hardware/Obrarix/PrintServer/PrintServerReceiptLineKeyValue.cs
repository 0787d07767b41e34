// ReSharper disable once CheckNamespace

namespace Warehouse.Hardware.Obrarix.PrintServer
{
	/// <summary>
	/// Receipt line that holds a key, a value and the separator meant to sit between them. All
	/// three strings are fixed by the constructor and stored without checks.
	/// </summary>
	public class PrintServerReceiptLineKeyValue: PrintServerReceiptLine
	{
		#region Private members

		private readonly string key;
		private readonly string value;
		private readonly string separator;

		#endregion

		#region Constructors

		public PrintServerReceiptLineKeyValue(string key, string value, string separator)
		{
			this.key = key;
			this.value = value;
			this.separator = separator;
		}

		#endregion

		public string Key => this.key;

		public string Value => this.value;

		public string Separator => this.separator;
	}
}
