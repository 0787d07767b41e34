namespace Warehouse.Data
{
	/// <summary>A location the program has just saved for the first time.</summary>
	public class LocationAddedArgs : EventArgs
	{
		public LocationAddedArgs (long locationId)
		{
			LocationId = locationId;
		}

		public long LocationId { get; }
	}
}
