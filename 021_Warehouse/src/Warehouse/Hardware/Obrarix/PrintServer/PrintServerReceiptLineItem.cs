/*
 * Immutable receipt line for a sold item: item id, quantity, unit, price, extra percent, tax group
 * and a modifiers string. All values are set once by the constructor and exposed through read-only
 * properties. It derives from PrintServerReceiptLine, so it can appear in a receipt's Lines list
 * as well as in Details.
 */
using Warehouse.Data;

// ReSharper disable once CheckNamespace

namespace Warehouse.Hardware.Obrarix.PrintServer
{
	public class PrintServerReceiptLineItem: PrintServerReceiptLine
	{
		#region Private members

		private readonly long itemId;
		private readonly double quantity;
		private readonly string measUnit;
		private readonly double price;
		private readonly double extraPercent;
		private readonly FiscalPrinterTaxGroup taxGroup;
		/// <summary>
		/// Modifiers is a single string, stored exactly as passed in.
		/// </summary>
		private readonly string modifiers;

		#endregion

		#region Constructors

		/// <summary>
		/// No values are checked, so null strings and zero or negative numbers are stored as given.
		/// </summary>
		public PrintServerReceiptLineItem(long itemId, double quantity, string measUnit, double price, double extraPercent, FiscalPrinterTaxGroup taxGroup, string modifiers)
		{
			this.itemId = itemId;
			this.quantity = quantity;
			this.measUnit = measUnit;
			this.price = price;
			this.extraPercent = extraPercent;
			this.taxGroup = taxGroup;
			this.modifiers = modifiers;
		}

		#endregion

		public long ItemId => this.itemId;

		public double Quantity => this.quantity;

		public string MeasUnit => this.measUnit;

		public double Price => this.price;

		public double ExtraPercent => this.extraPercent;

		public FiscalPrinterTaxGroup TaxGroup => this.taxGroup;

		public string Modifiers => this.modifiers;
	}
}
