using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Presentation.Visualization
{
	/// <summary>
	/// The settings of one visualizer of a report (a chart, a table ...). A setter that changes a
	/// value sets <see cref="isDirty"/>, so the report knows its settings changed.
	/// </summary>
	public abstract partial class VisualizerSettingsBase : ICloneable
	{
		protected bool isDirty;

		public bool UseCustomAutoRefresh { get; set; }

		public virtual object Clone ()
		{
			return MemberwiseClone ();
		}
	}

	/// <summary>One visualizer's settings inside a <see cref="VisualizerSettingsCollection"/>.</summary>
	public class VisualizerSettingsWraper : ICloneable
	{
		public VisualizerSettingsBase Settings { get; set; }

		public VisualizerSettingsWraper ()
		{
		}

		public VisualizerSettingsWraper (VisualizerSettingsBase settings)
		{
			Settings = settings;
		}

		public object Clone ()
		{
			return new VisualizerSettingsWraper ((VisualizerSettingsBase) Settings?.Clone ());
		}
	}

	/// <summary>
	/// The settings of a report's visualizers, one of each kind.
	/// </summary>
	public partial class VisualizerSettingsCollection : List<VisualizerSettingsWraper>, ICloneable
	{
		/// <summary>The settings of the kind <typeparamref name="T"/>, or null when there are none.</summary>
		public T GetSettings<T> () where T : VisualizerSettingsBase
		{
			return this.Select (wraper => wraper.Settings).OfType<T> ().FirstOrDefault ();
		}

		/// <summary>Keeps <paramref name="settings"/> in place of the settings of its kind.</summary>
		public void SetSettings (VisualizerSettingsBase settings)
		{
			RemoveAll (wraper => wraper.Settings != null && wraper.Settings.GetType () == settings.GetType ());
			Add (new VisualizerSettingsWraper (settings));
		}

		public object Clone ()
		{
			var clone = new VisualizerSettingsCollection ();
			clone.AddRange (this.Select (wraper => (VisualizerSettingsWraper) wraper.Clone ()));
			return clone;
		}
	}
}
