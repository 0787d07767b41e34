using System;

namespace Warehouse.Presentation.Visualization
{
	public abstract partial class VisualizerSettingsPageBase
	{
		/// <summary>
		/// Raised by the settings dialog just before the page's settings are saved, so a handler can
		/// still change CurrentSettings.
		/// </summary>
		public event EventHandler SavingSettings;

		internal void OnSavingSettings ()
		{
			SavingSettings?.Invoke (this, EventArgs.Empty);
		}
	}
}
