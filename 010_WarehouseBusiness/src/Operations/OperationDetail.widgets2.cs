using Warehouse.Business.Entities;

namespace Warehouse.Business.Operations
{
	public partial class OperationDetail
	{
		/// <summary>The measure unit of the line's item.</summary>
		public string MUnitName => Item?.MUnit;

		/// <summary>The sale price of one unit with its VAT.</summary>
		public double PriceOutPlusVAT => Currency.Round (PriceOut + VATOut, PriceType.Sale);
	}
}
