namespace Warehouse.Business
{
	public static partial class Quantity
	{
		/// <summary>The quantity as the program writes it: to the quantity precision, without trailing zeros.</summary>
		public static string ToString (double value)
		{
			return Round (value).ToString ("0.############");
		}
	}
}
