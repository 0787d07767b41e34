namespace Warehouse.Component.ListView
{
	/// <summary>An item's quantity, shown with the program's quantity rounding.</summary>
	public class CellTextItemQuantity : CellTextNumber
	{
		public CellTextItemQuantity (string propertyName)
			: base (propertyName)
		{
		}

		public override string ObjectToString (CellPosition position, object value)
		{
			return value is double quantity ? Warehouse.Business.Quantity.ToString (quantity) : base.ObjectToString (position, value);
		}
	}
}
