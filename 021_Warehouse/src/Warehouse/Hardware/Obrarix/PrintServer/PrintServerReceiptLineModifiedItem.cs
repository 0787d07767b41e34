/*
 * Immutable receipt line for an item whose quantity or modifiers changed. It stores the new and
 * the old quantity and modifiers side by side, with the same unit, price, extra percent and tax
 * group fields as the plain item line. Everything is set once in the constructor and exposed
 * read-only.
 */
using Warehouse.Data;

// ReSharper disable once CheckNamespace

namespace Warehouse.Hardware.Obrarix.PrintServer
{
	public class PrintServerReceiptLineModifiedItem: PrintServerReceiptLine
	{
		#region Private members

		private readonly long itemId;
		private readonly double quantity;
		/// <summary>
		/// Keeping the old quantity lets a consumer compute the change. For example, quantity 3
		/// with an old quantity of 5 gives a difference of -2.
		/// </summary>
		private readonly double oldQuantity;
		private readonly string measUnit;
		private readonly double price;
		private readonly double extraPercent;
		private readonly FiscalPrinterTaxGroup taxGroup;
		private readonly string modifiers;
		/// <summary>
		/// This holds the modifiers string from before the change; it is compared against
		/// Modifiers.
		/// </summary>
		private readonly string oldModifiers;

		#endregion

		#region Constructors

		/// <summary>
		/// The quantity arguments come in new-then-old order and the modifier arguments likewise.
		/// Nothing is validated.
		/// </summary>
		public PrintServerReceiptLineModifiedItem(long itemId, double quantity, double oldQuantity, string measUnit, double price, double extraPercent, FiscalPrinterTaxGroup taxGroup, string modifiers, string oldModifiers)
		{
			this.itemId = itemId;
			this.quantity = quantity;
			this.oldQuantity = oldQuantity;
			this.measUnit = measUnit;
			this.price = price;
			this.extraPercent = extraPercent;
			this.taxGroup = taxGroup;
			this.modifiers = modifiers;
			this.oldModifiers = oldModifiers;
		}

		#endregion

		public long ItemId => this.itemId;

		public double Quantity => this.quantity;

		public double OldQuantity => this.oldQuantity;

		public string MeasUnit => this.measUnit;

		public double Price => this.price;

		public double ExtraPercent => this.extraPercent;

		public FiscalPrinterTaxGroup TaxGroup => this.taxGroup;

		public string Modifiers => this.modifiers;

		public string OldModifiers => this.oldModifiers;
	}
}
