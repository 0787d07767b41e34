using System.Globalization;
using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>Percentages (discounts, rates) as the user reads them.</summary>
	public static class Percent
	{
		/// <summary>The value with up to two decimals and a percent sign, e.g. 12.5 gives "12.5%".</summary>
		public static string ToString (double value)
		{
			return Number.Round (value, 2).ToString ("0.##", CultureInfo.CurrentCulture) + "%";
		}
	}
}
