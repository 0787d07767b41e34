using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Warehouse.Presentation.Visualization
{
	/// <summary>
	/// The settings of one visualizer of a report (a chart, a table ...). A setter that changes a
	/// value sets <see cref="isDirty"/>, so the report knows its settings changed.
	/// </summary>
	public abstract class VisualizerSettingsBase : ICloneable
	{
		protected bool isDirty;

		public bool UseCustomAutoRefresh { get; set; }

		/// <summary>The refresh interval in milliseconds used when UseCustomAutoRefresh is set.</summary>
		public int CustomAutoRefreshInterval { get; set; }

		/// <summary>Whether a setter changed a value since the settings were stored.</summary>
		[JsonIgnore]
		public bool IsDirty
		{
			get { return isDirty; }
			set { isDirty = value; }
		}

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
	public class VisualizerSettingsCollection : List<VisualizerSettingsWraper>, ICloneable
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

		/// <summary>Whether the settings of any visualizer changed; setting it sets it on each of them.</summary>
		public bool IsDirty
		{
			get { return this.Any (wraper => wraper.Settings != null && wraper.Settings.IsDirty); }
			set {
				foreach (VisualizerSettingsWraper wraper in this.Where (w => w.Settings != null))
					wraper.Settings.IsDirty = value;
			}
		}

		public object Clone ()
		{
			var clone = new VisualizerSettingsCollection ();
			clone.AddRange (this.Select (wraper => (VisualizerSettingsWraper) wraper.Clone ()));
			return clone;
		}
	}
}
