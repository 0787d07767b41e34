using System;
using System.Collections.Generic;
using System.Linq;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Presentation.Visualization;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// The settings of a report's visualizers: one tab a settings page registered at
	/// /Warehouse/Presentation/VisualizationSettings that can show the query result, opened on the
	/// visualizer the collection chose. On OK each page raises SavingSettings and then saves its
	/// settings into the collection, and the page shown chooses the visualizer.
	/// </summary>
	public class VisualizerSettingsDialog : DialogBase
	{
		readonly VisualizerSettingsCollection settings;
		readonly List<VisualizerSettingsPageBase> settingsPages;

		[Widget] protected Dialog dlgVisualizerSettings;
		[Widget] protected Notebook nbkPages;

		public override Dialog DialogControl
		{
			get { return dlgVisualizerSettings; }
		}

		/// <summary>The pages that loaded the settings, in the order of their tabs.</summary>
		public IEnumerable<VisualizerSettingsPageBase> SettingsPages
		{
			get { return settingsPages; }
		}

		public VisualizerSettingsDialog (DataQueryResult result, VisualizerSettingsCollection settings)
		{
			this.settings = settings;
			// A page that cannot show this result (LoadSettings is false) gets no tab.
			settingsPages = PresentationDomain.GetAddins<VisualizerSettingsPageBase> ("/Warehouse/Presentation/VisualizationSettings")
				.Where (page => page.LoadSettings (result, settings)).ToList ();
			Initialize ();
		}

		protected override void InitializeForm ()
		{
			FormHelper.LoadGladeXML ("Dialogs.VisualizerSettingsDialog.glade", "dlgVisualizerSettings").Autoconnect (this);
			dlgVisualizerSettings.Title = Translator.GetString ("Visualizer settings");
			foreach (VisualizerSettingsPageBase page in settingsPages) {
				Widget label = page.PageLabel;
				label.Show ();
				page.Show ();
				nbkPages.AppendPage (page, label);
			}
			string current = settings.GetSettings<CurrentVisualizerSettings> ()?.VisualizerTypeName;
			nbkPages.CurrentPage = Math.Max (0, settingsPages.FindIndex (page => page.VisualizerTypeName == current));
			base.InitializeForm ();
		}

		public override ResponseType Run ()
		{
			ResponseType response = base.Run ();
			if (response != ResponseType.Ok)
				return response;

			foreach (VisualizerSettingsPageBase page in settingsPages) {
				page.OnSavingSettings ();
				page.SaveSettings (settings);
			}
			if (settingsPages.Count > 0)
				settings.SetSettings (new CurrentVisualizerSettings (settingsPages [nbkPages.CurrentPage].VisualizerTypeName));
			return response;
		}
	}
}
