using System;
using Gtk;
using Warehouse.Business.Documents;
using Warehouse.Business.Exchange;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Presentation.Visualization
{
	/// <summary>
	/// A widget that shows the rows of a query's result (a chart, a table ...). The visualizers are
	/// add-ins at /Warehouse/Presentation/Visualization; each reads its own settings from the
	/// report's <see cref="VisualizerSettingsCollection"/>.
	/// </summary>
	[Mono.Addins.TypeExtensionPoint ("/Warehouse/Presentation/Visualization")]
	public abstract class DataQueryVisualizer : EventBox
	{
		public abstract event EventHandler Initialized;

		public abstract ITableListModel Model { get; }

		public abstract VisualizerSettingsBase CurrentSettings { get; }

		public abstract bool SupportsSumming { get; }

		public abstract bool SupportsPrinting { get; }

		public abstract bool SupportsExporting { get; }

		public abstract EntityActionsMenu ActionsMenu { get; }

		public abstract void Initialize (DataQueryResult query, VisualizerSettingsCollection settings, bool preserveSort = true);

		public abstract void SetFilter (string filter);

		public abstract void Refresh ();

		public abstract Report GetPrintData (Report reportObject);

		public abstract DataExchangeSet GetExportData (string title);

		public abstract void ShowTotals ();

		public abstract void HideTotals ();

		/// <summary>Whether the column at <paramref name="index"/> of the result is shown: the query hides none but those it names.</summary>
		public static bool CheckColumnVisible (DataQueryResult result, int index)
		{
			return !result.Query.HiddenColumns.Contains (index);
		}
	}

	/// <summary>
	/// A page of the visualizer settings: an add-in at /Warehouse/Presentation/VisualizationSettings
	/// that edits the settings of one kind of visualizer.
	/// </summary>
	[Mono.Addins.TypeExtensionPoint ("/Warehouse/Presentation/VisualizationSettings")]
	public abstract class VisualizerSettingsPageBase : EventBox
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

		public abstract Widget PageLabel { get; }

		public abstract Notebook NotebookWidget { get; }

		public abstract string VisualizerTypeName { get; }

		public abstract VisualizerSettingsBase CurrentSettings { get; }

		public abstract bool LoadSettings (DataQueryResult result, VisualizerSettingsCollection settings);

		public abstract bool SaveSettings (VisualizerSettingsCollection settings);

		/// <summary>A toggle button of <paramref name="width"/> pixels with the image over the text.</summary>
		protected static ToggleButton CreateNewImageButton (string text, Image image, int width)
		{
			var box = new VBox (false, 2);
			box.PackStart (image, false, false, 0);
			box.PackStart (new Label (text), false, false, 0);
			box.ShowAll ();
			var button = new ToggleButton { WidthRequest = width };
			button.Add (box);
			return button;
		}

		public static Widget CreateNewTabLabel (string text)
		{
			var label = new Label (text);
			label.Show ();
			return label;
		}
	}
}
