using System.Linq;
using Newtonsoft.Json;

namespace Warehouse.Presentation.Visualization
{
	public abstract partial class VisualizerSettingsBase
	{
		/// <summary>Whether a setter changed a value since the settings were stored.</summary>
		[JsonIgnore]
		public bool IsDirty
		{
			get { return isDirty; }
			set { isDirty = value; }
		}
	}

	public partial class VisualizerSettingsCollection
	{
		/// <summary>Whether the settings of any visualizer changed; setting it sets it on each of them.</summary>
		public bool IsDirty
		{
			get { return this.Any (wraper => wraper.Settings != null && wraper.Settings.IsDirty); }
			set {
				foreach (VisualizerSettingsWraper wraper in this.Where (w => w.Settings != null))
					wraper.Settings.IsDirty = value;
			}
		}
	}
}
