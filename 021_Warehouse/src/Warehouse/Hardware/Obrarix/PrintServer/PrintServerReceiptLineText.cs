// ReSharper disable once CheckNamespace

namespace Warehouse.Hardware.Obrarix.PrintServer
{
	/// <summary>
	/// Receipt line holding one free-text string, fixed at construction and stored without checks,
	/// so a null text is kept as given.
	/// </summary>
	public class PrintServerReceiptLineText : PrintServerReceiptLine
	{
		#region Private members

		private readonly string text;

		#endregion

		#region Constructors

		public PrintServerReceiptLineText(string text)
		{
			this.text = text;
		}

		#endregion

		public string Text => this.text;
	}
}
