namespace Warehouse.Business
{
	/// <summary>
	/// How a distributed charge on a purchase is spread over the lines above it
	/// (ConfigurationHolder.DistributedChargeMethod); any other value spreads it by the lines' totals.
	/// </summary>
	public enum DistributedChargeMethods
	{
		/// <summary>The same share for each unit bought.</summary>
		QuantityDP = 1,
		/// <summary>A share for each line by its original unit price.</summary>
		QuantityP = 2
	}
}
