using System;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Reporting;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.Visualization;
using Warehouse.Widgets;

namespace Warehouse.Dashboard
{
	/// <summary>
	/// A panel of the dashboard's grid: it runs its report, keeps the result in its entity's
	/// DataQueryResult and draws it with the visualizer its settings choose
	/// (<see cref="CurrentVisualizerSettings"/>). A panel given an upgrade tip shows the tip
	/// instead of its report.
	/// </summary>
	public class EntityPanel : PanelEntity<Entity>
	{
		private readonly string upgradeTip;
		private readonly Label title = new Label ();
		private readonly Alignment entityImage = new Alignment (0, 0.5f, 0, 0);
		private readonly Alignment actionImage = new Alignment (1, 0.5f, 0, 0);
		private readonly Alignment content = new Alignment (0.5f, 0.5f, 1, 1);
		private DataQueryVisualizer visualizer;

		public EntityPanel (Entity entity, string upgradeTip) : base (entity)
		{
			this.upgradeTip = upgradeTip;
			var header = new HBox (false, 2);
			header.PackStart (entityImage, false, false, 0);
			header.PackStart (title, true, true, 0);
			header.PackStart (actionImage, false, false, 0);
			var box = new VBox (false, 2);
			box.PackStart (header, false, false, 0);
			box.PackStart (content, true, true, 0);
			box.ShowAll ();
			Add (box);
			title.Text = entity.Name ?? string.Empty;
			if (upgradeTip != null)
				ShowMessage (upgradeTip);
		}

		public EntityPanel (Type reportType, object reportArguments, DataQuery query, VisualizerSettingsCollection settings, string title)
			: this (new Entity {
				Name = title,
				ReportTypeName = reportType.AssemblyQualifiedName,
				ReportArguments = reportArguments,
				DataQuery = query,
				VisualizerSettings = settings
			}, null)
		{
		}

		/// <summary>
		/// Runs the report when <paramref name="force"/> is set or no result is kept, and tells
		/// whether a result is there; a panel that shows an upgrade tip runs nothing.
		/// </summary>
		public bool EnsureDataQueryResult (bool force)
		{
			if (upgradeTip != null)
				return false;
			if (force || ButtonSettings.DataQueryResult == null) {
				Type reportType = System.Type.GetType (ButtonSettings.ReportTypeName, true);
				// an object[] of arguments is spread over the report's constructor, as the report filter does
				var report = ButtonSettings.ReportArguments is object [] arguments ?
					(ReportQueryBase) Activator.CreateInstance (reportType, arguments) :
					(ReportQueryBase) Activator.CreateInstance (reportType);
				ButtonSettings.DataQueryResult = report.ExecuteReport (ButtonSettings.DataQuery);
			}
			return ButtonSettings.DataQueryResult != null;
		}

		/// <summary>
		/// Brings the result (run again when <paramref name="force"/> is set) into the visualizer
		/// the settings choose; with <paramref name="clear"/> a new visualizer replaces the one
		/// drawn. With <paramref name="showErrors"/> an error of the report or of the drawing shows
		/// in the panel; without it, it reaches the caller.
		/// </summary>
		public void Update (bool force, bool clear = false, bool showErrors = false)
		{
			if (upgradeTip != null)
				return;
			title.Text = ButtonSettings.Name ?? string.Empty;
			try {
				EnsureDataQueryResult (force);
				string typeName = ButtonSettings.VisualizerSettings.GetSettings<CurrentVisualizerSettings> ()?.VisualizerTypeName;
				if (typeName == null)
					return;
				Type visualizerType = System.Type.GetType (typeName, true);
				if (clear || visualizer == null || visualizer.GetType () != visualizerType) {
					visualizer = (DataQueryVisualizer) Activator.CreateInstance (visualizerType);
					content.ReplaceChild (visualizer);
				}
				visualizer.Initialize (ButtonSettings.DataQueryResult, ButtonSettings.VisualizerSettings);
			} catch (Exception ex) when (showErrors) {
				ErrorHandling.LogException (ex);
				ShowMessage (ex.Message);
			}
		}

		private void ShowMessage (string text)
		{
			visualizer = null;
			content.ReplaceChild (new Label (text) { Wrap = true });
		}

		public override void SetEntityImage (Image img)
		{
			entityImage.ReplaceChild (img);
		}

		public override void SetActionImage (Image img)
		{
			actionImage.ReplaceChild (img);
		}
	}
}
