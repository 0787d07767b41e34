namespace Warehouse.Business
{
	/// <summary>The kind of business the program is used for (ConfigurationHolder.BusinessType).</summary>
	public enum BusinessType
	{
		None,
		Restaurant,
		Hotel,
		ProductionHouse,
		PublicTransport,
		ParkingLot
	}
}
