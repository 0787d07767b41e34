using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// The settings dialog: one tab a page registered at /Warehouse/Presentation/Settings, in the
	/// order of their priority, then the Operations tab of the operations' settings rows. Ok stores every page; a page that refuses keeps the dialog open
	/// on it. The search box shows the page of the first setting whose text holds what is typed.
	/// </summary>
	public class Settings : DialogBase
	{
		readonly Dialog dlgSettings;
		readonly Notebook nbkMain = new Notebook { Name = "nbkMain", Scrollable = true };
		readonly Entry txtSearch = new Entry { Name = "txtSearch" };
		readonly List<SettingsPage> pages;
		/// <summary>The rows of the Operations page (add-ins at /Warehouse/Presentation/SettingsOperationsWidget), after the other pages.</summary>
		readonly List<SettingsOperationsWidget> operationsWidgets;
		readonly VBox vbxOperations = new VBox (false, 4) { Name = "vbxOperations", BorderWidth = 6 };
		readonly List<KeyValuePair<Widget, string>> searchIndex = new List<KeyValuePair<Widget, string>> ();

		public override Dialog DialogControl
		{
			get { return dlgSettings; }
		}

		public Settings ()
		{
			pages = PresentationDomain.GetAddins<SettingsPage> ("/Warehouse/Presentation/Settings").OrderBy (page => page.Priority).ToList ();
			dlgSettings = new Dialog { Name = "dlgSettings", Title = Translator.GetString ("Settings"), BorderWidth = 6 };
			dlgSettings.SetDefaultSize (700, 500);
			dlgSettings.VBox.PackStart (txtSearch, false, true, 2);
			dlgSettings.VBox.PackStart (nbkMain, true, true, 2);
			txtSearch.Changed += txtSearch_Changed;
			dlgSettings.AddButton (Translator.GetString ("Cancel"), ResponseType.Cancel).Name = "btnCancel";
			// Not a response button: the dialog answers only when every page has stored its settings.
			var btnOK = new Button (Translator.GetString ("OK")) { Name = "btnOK" };
			btnOK.Clicked += btnOK_Clicked;
			dlgSettings.ActionArea.PackStart (btnOK);

			foreach (SettingsPage page in pages.ToList ()) {
				nbkMain.AppendPage (page, new Label (page.PageTitle));
				bool loaded = false;
				// No other workstation is chosen: the pages show the settings this one uses. A page
				// that fails to load is logged and left out, as an add-in that fails.
				PresentationDomain.RunAddin (() => {
					page.InitializeStrings (this);
					page.LoadSettings (BusinessDomain.AppConfiguration, null);
					loaded = true;
				});
				if (loaded)
					continue;
				nbkMain.RemovePage (nbkMain.PageNum (page));
				pages.Remove (page);
			}
			operationsWidgets = PresentationDomain.GetAddins<SettingsOperationsWidget> ("/Warehouse/Presentation/SettingsOperationsWidget").OrderBy (row => row.Priority).ToList ();
			foreach (SettingsOperationsWidget row in operationsWidgets.ToList ()) {
				bool loaded = false;
				PresentationDomain.RunAddin (() => {
					row.InitializeStrings (this);
					row.LoadSettings ((ConfigurationProvider) BusinessDomain.AppConfiguration);
					loaded = true;
				});
				if (loaded)
					vbxOperations.PackStart (row.Widget, false, true, 0);
				else
					operationsWidgets.Remove (row);
			}
			if (operationsWidgets.Count > 0)
				nbkMain.AppendPage (vbxOperations, new Label (Translator.GetString ("Operations")));
			dlgSettings.VBox.ShowAll ();
			dlgSettings.ActionArea.ShowAll ();
			Initialize ();
		}

		/// <summary>Shows the page of type <paramref name="pageType"/>.</summary>
		public void SelectPage (Type pageType)
		{
			int index = pages.FindIndex (page => page.GetType () == pageType);
			if (index >= 0)
				nbkMain.CurrentPage = index;
		}

		/// <summary>
		/// Lets the search find <paramref name="widget"/> by <paramref name="text"/>, or by the
		/// texts of its labels and buttons when no text is given.
		/// </summary>
		public void AddToSearchIndex (Widget widget, string text = null)
		{
			searchIndex.Add (new KeyValuePair<Widget, string> (widget, text ?? string.Join (" ", Texts (widget))));
		}

		/// <summary>Sets <paramref name="button"/>'s label to <paramref name="text"/> and lets the search find it.</summary>
		public void AddToSearchIndexAndSetLabel (Button button, string text)
		{
			button.Label = text;
			AddToSearchIndex (button, text);
		}

		static IEnumerable<string> Texts (Widget widget)
		{
			if (widget is Label label)
				yield return label.Text;
			else if (widget is Button button && button.Label != null)
				yield return button.Label;
			if (widget is Container container)
				foreach (string text in container.Children.SelectMany (Texts))
					yield return text;
		}

		void txtSearch_Changed (object sender, EventArgs e)
		{
			string query = txtSearch.Text.Trim ();
			if (query.Length == 0)
				return;
			foreach (KeyValuePair<Widget, string> entry in searchIndex.Where (entry => entry.Value.IndexOf (query, StringComparison.CurrentCultureIgnoreCase) >= 0)) {
				int index = pages.FindIndex (page => entry.Key == page || entry.Key.IsAncestor (page));
				if (index < 0)
					continue;
				nbkMain.CurrentPage = index;
				return;
			}
		}

		void btnOK_Clicked (object sender, EventArgs e)
		{
			foreach (SettingsPage page in pages) {
				if (page.SaveSettings (BusinessDomain.AppConfiguration))
					continue;
				nbkMain.CurrentPage = pages.IndexOf (page);
				return;
			}
			foreach (SettingsOperationsWidget row in operationsWidgets) {
				// a row that fails is logged, as an add-in that fails, and the others are stored
				bool refused = false;
				PresentationDomain.RunAddin (() => refused = !row.SaveSettings ((ConfigurationProvider) BusinessDomain.AppConfiguration));
				if (!refused)
					continue;
				nbkMain.CurrentPage = nbkMain.PageNum (vbxOperations);
				return;
			}
			dlgSettings.Respond (ResponseType.Ok);
		}
	}
}
