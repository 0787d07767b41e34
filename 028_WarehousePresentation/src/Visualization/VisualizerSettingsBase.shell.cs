namespace Warehouse.Presentation.Visualization
{
	public abstract partial class VisualizerSettingsBase
	{
		/// <summary>The refresh interval in milliseconds used when UseCustomAutoRefresh is set.</summary>
		public int CustomAutoRefreshInterval { get; set; }
	}
}
