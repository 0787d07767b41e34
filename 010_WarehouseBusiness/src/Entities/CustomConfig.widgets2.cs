namespace Warehouse.Business.Entities
{
	public partial class CustomConfig
	{
		/// <summary>The workstation the settings are for, or null for every workstation.</summary>
		public long? WorkstationId { get; set; }
	}
}
