namespace Warehouse.Presentation.Visualization
{
	/// <summary>
	/// The visualizer a report is shown with, by its type's assembly-qualified name, kept beside
	/// the settings of each visualizer in a <see cref="VisualizerSettingsCollection"/>.
	/// </summary>
	public class CurrentVisualizerSettings : VisualizerSettingsBase
	{
		public CurrentVisualizerSettings (string visualizerTypeName)
		{
			VisualizerTypeName = visualizerTypeName;
		}

		public string VisualizerTypeName { get; }
	}
}
