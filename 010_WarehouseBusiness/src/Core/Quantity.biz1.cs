namespace Warehouse.Business
{
	public static partial class Quantity
	{
		/// <summary>The quantity as it is shown, to the precision the settings give, without trailing zeros.</summary>
		public static string ToString (double value)
		{
			return Round (value).ToString ("#,0." + new string ('#', Math.Max (BusinessDomain.AppConfiguration.QuantityPrecision, 0)));
		}
	}
}
