/*
 * Lets the user browse, filter and edit the translated strings of one locale at a time, held in a
 * TranslationCatalogSet, and save, export or import them. InitializeForm builds the grid,
 * LoadLanguages picks the starting locale, and LoadCatalog loads it and fills the grid through
 * RebuildModel; the status combo, filter entry and language combo then drive that model again.
 * Selecting a row copies its text into the detail editor through SelectRow, and edits made in the
 * editor or in the grid cell go back into the row, with the loadingRow and loadingCombo flags
 * keeping programmatic updates from counting as user edits. Saving checks the placeholders of
 * changed rows, writes through SaveDelta, and refreshes the application's strings only when the
 * edited locale is the one in use, while closing asks before discarding unsaved changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Gdk;
using GLib;
using Gtk;
using JetBrains.Annotations;
using UI = Gtk.Builder.ObjectAttribute;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Business;
using Warehouse.Business.Localization;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Presentation;
using Warehouse.Presentation.OS;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// Translation editor dialog (Tools/Translations in the main menu of those
	/// applications that have the feature).
	/// </summary>
	public class EditTranslations: DialogBase
	{
		#region StatusFilter values

		/// <summary>
		/// Keys stored as the values of the status combo; RebuildModel maps the last three to a
		/// status, and any other key, StatusAll included, keeps every row.
		/// </summary>
		const string StatusAll = "all";
		const string StatusUntranslated = "untranslated";
		const string StatusChanged = "changed";
		const string StatusObsolete = "obsolete";

		#endregion

		#region UI component declarations

		[UI] private Dialog dlgEditTranslations = null;
		[UI] private Label lblLanguage = null;
		[UI] private ComboBox cboLanguage = null;
		[UI] private Label lblFilter = null;
		[UI] private Entry txtFilter = null;
		[UI] private Label lblStatusFilter = null;
		[UI] private ComboBox cboStatus = null;
		[UI] private ScrolledWindow scwGrid = null;
		[UI] private Label lblSource = null;
		[UI] private TextView txtTranslation = null;
		[UI] private Label lblValidation = null;
		[UI] private Button btnCopySource = null;
		[UI] private Button btnRevert = null;
		[UI] private Label lblCounts = null;
		[UI] private Button btnImport = null;
		[UI] private Button btnExport = null;
		[UI] private Button btnSave = null;
		[UI] private Button btnClose = null;

		#endregion
		#region Private fields

		/// <summary>
		/// Built in code by InitializeGrid and placed inside scwGrid, unlike the builder-loaded
		/// widgets above.
		/// </summary>
		private ListView grid;
		private TranslationCatalogSet catalog;
		/// <summary>
		/// Row shown in the detail area; null when nothing is selected, which also disables the
		/// editor.
		/// </summary>
		private TranslationRow selectedRow;
		/// <summary>
		/// True while SelectRow writes into the editor buffer, so txtTranslation_Changed does not
		/// copy that text back into the row.
		/// </summary>
		private bool loadingRow;
		/// <summary>
		/// True while a combo is filled or reset in code; RebuildModel and cboLanguage_Changed
		/// ignore their events during that time.
		/// </summary>
		private bool loadingCombo;
		/// <summary>
		/// Folder-style name (lowercase, underscores) of the locale whose catalog is being edited.
		/// </summary>
		private string currentLocale;
		/// <summary>
		/// Locale the application resolved when the dialog opened; set only in LoadLanguages and
		/// compared with currentLocale by IsActiveLocale.
		/// </summary>
		private string activeLocale;
		/// <summary>
		/// Folder remembered across export and import so both choosers start where the user last
		/// was.
		/// </summary>
		private string lastFolder;

		#endregion
		#region Constructors

		public EditTranslations()
		{
			Initialize();
		}

		#endregion

		#region Public properties

		public override Gtk.Dialog DialogControl => dlgEditTranslations;

		#endregion

		#region Initializers

		protected override void InitializeForm()
		{
			// The [UI] fields stay null until the builder file is loaded, so this must run before
			// any widget is touched.
			FormHelper.LoadGlade(this, "Dialogs.EditTranslations.ui", "dlgEditTranslations");
			
			btnSave.SetChildImage(FormHelper.LoadImage("Save.png", 24, 24));
			btnExport.SetChildImage(FormHelper.LoadImage("Export.png", 24, 24));
			btnImport.SetChildImage(FormHelper.LoadImage("Import.png", 24, 24));
			btnClose.SetChildImage(FormHelper.LoadImage("Cancel.png", 24, 24));

			// The grid is created before InitializeFormStrings, which assigns its column headers
			// only when it exists.
			InitializeGrid();

			base.InitializeForm();
			
			InitializeFormStrings();

			txtFilter.Changed += txtFilter_Changed;
			txtFilter.KeyPressEvent += txtFilter_KeyPressEvent;
			txtTranslation.Buffer.Changed += txtTranslation_Changed;
			txtTranslation.KeyPressEvent += txtTranslation_KeyPressEvent;
			// Switching the status filter rebuilds the model; while InitializeFormStrings refills
			// this combo, loadingCombo stops the rebuild.
			cboStatus.Changed += (sender, args) => RebuildModel();

			// LoadLanguages must come first because it settles currentLocale, which LoadCatalog
			// then loads.
			LoadLanguages();
			LoadCatalog(currentLocale);

			// Hooked only after the initial language selection, so filling the combo cannot
			// trigger a second catalog load.
			cboLanguage.Changed += cboLanguage_Changed;

			dlgEditTranslations.Realized += (sender, args) => txtFilter.GrabFocus();
		}

		protected override void InitializeFormStrings()
		{
			dlgEditTranslations.Title = Translator.GetString("Translations");
			lblLanguage.SetText(Translator.GetString("Language:"));
			lblFilter.SetText(Translator.GetString("Filter:"));
			lblStatusFilter.SetText(Translator.GetString("Show:"));
			lblSource.SetText(string.Empty);
			lblValidation.SetText(string.Empty);
			btnCopySource.SetChildLabelText(Translator.GetString("Copy Source"));
			btnRevert.SetChildLabelText(Translator.GetString("Revert"));
			btnSave.SetChildLabelText(Translator.GetString("Save and Apply"));
			btnExport.SetChildLabelText(Translator.GetString("Export..."));
			btnImport.SetChildLabelText(Translator.GetString("Import..."));
			btnClose.SetChildLabelText(Translator.GetString("Close"));

			// Keeps the chosen status across a relabelling of the combo; before the combo has a
			// model, or while it is being filled, it falls back to showing all rows.
			var current = !this.loadingCombo && cboStatus.Model != null ? (string) cboStatus.GetSelectedValue() ?? StatusAll : StatusAll;
			this.loadingCombo = true;
			cboStatus.Load(new Dictionary<string, string>
			{
				{ StatusAll, Translator.GetString("All") },
				{ StatusUntranslated, Translator.GetString("Untranslated") },
				{ StatusChanged, Translator.GetString("Changed") },
				{ StatusObsolete, Translator.GetString("Obsolete") }
			}, "Key", "Value", current);
			this.loadingCombo = false;

			if (grid != null)
			{
				// Indexes follow the column order set in InitializeGrid.
				var cc = grid.ColumnController;

				cc[0].HeaderText = Translator.GetString("Context");
				cc[1].HeaderText = Translator.GetString("Source");
				cc[2].HeaderText = Translator.GetString("Translation");
				cc[3].HeaderText = Translator.GetString("Status");
				cc[4].HeaderText = Translator.GetString("Reference");
			}

			if (catalog != null)
			{
				// Status texts are recomputed so the status column follows the UI language after a
				// save refreshes the translations.
				foreach (var row in catalog.Rows)
				{
					row.StatusText = GetStatusText(row.Status);
				}
				UpdateCounts();
			}
		}

		/// <summary>
		/// Overridden is labelled "Changed" to match the status filter; any status not listed,
		/// including Untranslated, falls to the default label.
		/// </summary>
		private static string GetStatusText(TranslationStatus status)
		{
			switch (status)
			{
				case TranslationStatus.Translated: return Translator.GetString("Translated");
				case TranslationStatus.Inherited: return Translator.GetString("Inherited");
				case TranslationStatus.Overridden: return Translator.GetString("Changed");
				case TranslationStatus.Obsolete: return Translator.GetString("Obsolete");
				default: return Translator.GetString("Untranslated");
			}
		}

		private void InitializeGrid()
		{
			// Width fractions add up to 1.0 (0.12 + 0.32 + 0.32 + 0.1 + 0.14); only the
			// Translation column, index 2, is editable, and the status column binds to the display
			// string StatusText.
			var cc = new ColumnController
			{
				new Column(string.Empty, "Context", 0.12, "Context")
				{
					MinWidth = 60
				},
				new Column(string.Empty, "Source", 0.32, "Source")
				{
					MinWidth = 150
				},
				new Column(string.Empty, new CellText("Translation"){ IsEditable = true }, 0.32, "Translation")
				{
					MinWidth = 150
				},
				new Column(string.Empty, "StatusText", 0.1, "StatusText")
				{
					MinWidth = 70
				},
				new Column(string.Empty, "Reference", 0.14, "Reference")
				{
					MinWidth = 80
				}
			};
			// Mouse and keyboard handlers are attached only to the editable Translation column.
			cc[2].ButtonPressEvent += columnTranslation_ButtonPressEvent;
			cc[2].KeyPressEvent += columnTranslation_KeyPressEvent;

			this.grid = new ListView
			{
				Name = "gridTranslations",
				ColumnController = cc,
				AllowMultipleSelect = false,
				EnableAutoFilter = true,
				CellsFucusable = true,
				RulesHint = true
			};
			this.grid.Selection.Changed += grid_SelectionChanged;
			this.grid.RowActivated += grid_RowActivated;
			// Colours each row by its status; see grid_CellStyleProvider.
			this.grid.CellStyleProvider = grid_CellStyleProvider;
			this.scwGrid.Add(this.grid);
			this.grid.Show();
		}

		#endregion
		#region Grid model

		/// <summary>
		/// Rebuilds the grid model from the current catalog and the selected status filter.
		/// The text typed in the filter is preserved.
		/// </summary>
		private void RebuildModel()
		{
			// Nothing to show before a catalog is loaded, and rebuilding while a combo is being
			// filled would work from a half-set selection.
			if (catalog == null || loadingCombo)
				return;

			// No selection counts as StatusAll, which matches none of the cases below and keeps
			// every row.
			var filter = (string) cboStatus.GetSelectedValue() ?? StatusAll;
			IEnumerable<TranslationRow> rows = catalog.Rows;
			switch (filter)
			{
				case StatusUntranslated:
					rows = rows.Where(r => r.Status == TranslationStatus.Untranslated);
					break;
				case StatusChanged:
					rows = rows.Where(r => r.Status == TranslationStatus.Overridden);
					break;
				case StatusObsolete:
					rows = rows.Where(r => r.Status == TranslationStatus.Obsolete);
					break;
			}

			// ToList fixes the filtered set, so a row whose status changes while shown stays
			// visible until the next rebuild; for example, translating a row under the
			// Untranslated filter does not remove it.
			var model = new BindingListModel<TranslationRow>(rows.ToList(), true);
			// The text filter searches context, source and translation, but not the status or
			// reference columns.
			model.FilterProperties.Add("Context");
			model.FilterProperties.Add("Source");
			model.FilterProperties.Add("Translation");
			grid.Model = model;
			// A new model starts unfiltered, so the text still in the filter box is applied again.
			if (!string.IsNullOrEmpty(txtFilter.Text))
				grid.SetAutoFilter(txtFilter.Text, false);
			// The previous selection may not be in the new model, so the detail area is cleared.
			SelectRow(null);
			UpdateCounts();
		}

		private void UpdateCounts()
		{
			if (catalog == null)
				return;

			// Translated, inherited and changed rows all count as done; with 100 translated, 20
			// inherited and 5 changed the label reports 125 translated while still listing 5
			// changed separately, and obsolete rows are not counted as done.
			var counts = catalog.Counts();
			var done = counts[TranslationStatus.Translated] + counts[TranslationStatus.Inherited] + counts[TranslationStatus.Overridden];
			// The total is the whole catalog, not the rows the current filters leave in the grid.
			var text = string.Format(Translator.GetString("{0} strings: {1} translated, {2} untranslated, {3} changed, {4} obsolete"),
				catalog.Rows.Count, done, counts[TranslationStatus.Untranslated], counts[TranslationStatus.Overridden], counts[TranslationStatus.Obsolete]);
			if (catalog.IsDirty)
				text += " — " + Translator.GetString("unsaved changes");
			lblCounts.SetText(text);
		}

		/// <summary>
		/// Use different styles for the different translation states of each row.
		/// </summary>
		private void grid_CellStyleProvider(object sender, CellStyleQueryEventArgs args)
		{
			// The style applies to every cell of the row; Translated and Inherited rows keep the
			// default style.
			var row = RowAt(args.Cell.Row);
			if (row == null)
				return;

			switch (row.Status)
			{
				case TranslationStatus.Untranslated:
					args.Style = new PangoStyle { Color = Colors.Red };
					break;
				case TranslationStatus.Overridden:
					args.Style = new PangoStyle { Color = Colors.Blue };
					break;
				case TranslationStatus.Obsolete:
					args.Style = new PangoStyle { Color = Colors.DimGray };
					break;
			}
		}

		private TranslationRow RowAt(int index)
		{
			// Out-of-range indexes, such as -1 for no row, give null instead of throwing.
			return grid.Model == null || index < 0 || index >= grid.Model.Count
				? null
				: grid.Model[index] as TranslationRow;
		}

		private void grid_SelectionChanged(object sender, EventArgs e)
		{
			// Multiple selection is off, so only the first selected index matters.
			SelectRow(grid.Selection.Count > 0 ? RowAt(grid.Selection[0]) : null);
		}

		private void grid_RowActivated(object o, Warehouse.Data.RowActivatedArgs args)
		{
			SelectRow(RowAt(args.Row));
			// Activating a row sends the user straight to the translation editor.
			txtTranslation.GrabFocus();
		}

		/// <summary>
		/// Shows the source and translation of <paramref name="row"/> in the detail area.
		/// </summary>
		private void SelectRow(TranslationRow row)
		{
			selectedRow = row;
			// Set before touching the buffer and cleared in finally, so the early return for a
			// null row also resets it.
			loadingRow = true;
			try
			{
				if (row == null)
				{
					lblSource.SetText(string.Empty);
					txtTranslation.Buffer.Text = string.Empty;
					txtTranslation.Sensitive = false;
					lblValidation.SetText(string.Empty);
					return;
				}
				txtTranslation.Sensitive = true;
				// A context is shown as a bracketed prefix, for example "[Menu] Save"; with an
				// empty context only the source is shown.
				lblSource.SetText(row.Context.Length == 0 ? row.Source : "[" + row.Context + "] " + row.Source);
				txtTranslation.Buffer.Text = row.Translation;
				ShowValidation(row, row.Translation);
			}
			finally
			{
				loadingRow = false;
			}
		}

		private void ShowValidation(TranslationRow row, string text)
		{
			if (row == null)
			{
				lblValidation.Markup = string.Empty;
				return;
			}

			string expected, actual;
			// A false result means the placeholders differ and shows a red error listing the
			// expected ones; a true result with a non-null actual text shows an orange warning;
			// otherwise the label is cleared, and both texts are escaped because they go into
			// Pango markup.
			if (!TranslationCatalogSet.Validate(row.Source, text, out expected, out actual))
				lblValidation.Markup = "<span foreground=\"red\">" + Markup.EscapeText(Translator.GetString("The placeholders do not match the source") + ": " + expected) + "</span>";
			else if (actual != null)
				lblValidation.Markup = "<span foreground=\"orange\">" + Markup.EscapeText(Translator.GetString("Check") + ": " + actual) + "</span>";
			else
				lblValidation.Markup = string.Empty;
		}

		private void txtTranslation_Changed(object sender, EventArgs e)
		{
			// Ignores buffer changes made by SelectRow and changes with no row to write to.
			if (loadingRow || selectedRow == null)
				return;

			var text = txtTranslation.Buffer.Text;
			// Each keystroke is written into the row, so the grid, colours and counts follow the
			// typing.
			selectedRow.Translation = text;
			ShowValidation(selectedRow, text);
			grid.QueueDraw();
			UpdateCounts();
		}

		/// <summary>
		/// Connected before the default handler so Ctrl+Enter is seen before the TextView inserts a
		/// newline; setting RetVal stops that insertion.
		/// </summary>
		[GLib.ConnectBefore]
		private void txtTranslation_KeyPressEvent(object o, KeyPressEventArgs args)
		{
			// Ctrl+Enter accepts the edit and moves to the next string.
			if ((args.Event.Key != Gdk.Key.Return && args.Event.Key != Gdk.Key.KP_Enter) || (args.Event.State & ModifierType.ControlMask) == 0)
				return;

			// With row 4 selected the next index is 5, and with no selection it is 0; at the last
			// row nothing moves, but the key is still consumed.
			var index = grid.Selection.Count > 0 ? grid.Selection[0] + 1 : 0;
			if (grid.Model != null && index < grid.Model.Count)
			{
				grid.FocusRow(index);
				grid.Selection.Clear();
				// Selecting the row raises grid_SelectionChanged, which loads that row into the
				// editor.
				grid.Selection.Select(index);
				grid.ScrollToV(index);
			}
			args.RetVal = true;
		}

		private void txtFilter_Changed(object sender, EventArgs e)
		{
			// Filters live as the user types.
			grid.AutoFilterValue = txtFilter.Text;
		}

		/// <summary>
		/// Moves the focus from the filter box to the grid, selecting the first row.
		/// </summary>
		private void txtFilter_KeyPressEvent(object o, KeyPressEventArgs args)
		{
			// Only Down moves the focus, and only when the grid has rows to select.
			if (args.Event.Key != Gdk.Key.Down || grid.Model == null || grid.Model.Count == 0)
				return;

			grid.GrabFocus();
			grid.FocusRow(0);
			grid.Selection.Clear();
			grid.Selection.Select(0);
			args.RetVal = true;
		}

		#endregion
		#region Grid translation editing

		/// <summary>
		/// Lets a row of the translation column be edited with a double click.
		/// </summary>
		private void columnTranslation_ButtonPressEvent(object sender, CellButtonPressEventArgs args)
		{
			// Single clicks keep their normal selection behaviour; only a double click opens the
			// cell editor.
			if (args.EventButton.Type == Gdk.EventType.TwoButtonPress)
				EditGridCell(args);
		}

		/// <summary>
		/// Lets a row of the translation column be edited with the keyboard:
		/// Enter starts the edition, <c>Tab</c> accepts the edit and moves to the
		/// next string, and <c>Escape</c> cancels it.
		/// </summary>
		private void columnTranslation_KeyPressEvent(object sender, CellKeyPressEventArgs args)
		{
			// A null entry means no cell is being edited, so Enter or F2 starts an edit and other
			// keys are left to the grid.
			if (args.Entry == null)
			{
				if (args.GdkKey == Gdk.Key.Return || args.GdkKey == Gdk.Key.KP_Enter || args.GdkKey == Gdk.Key.F2)
				{
					EditGridCell(args);
					args.MarkAsHandled();
				}
				return;
			}

			switch (args.GdkKey)
			{
				case Gdk.Key.Tab:
					// The current text is committed first; if the next row is past the end,
					// EditGridCell does nothing.
					grid.EndCellEdit(args.Entry.Text);
					// Edits the translation of the next row
					EditGridCell(new CellEventArgs(args.Cell.Column, args.Cell.Row + 1));
					break;
				case Gdk.Key.Return:
				case Gdk.Key.KP_Enter:
					grid.EndCellEdit(args.Entry.Text);
					break;
				case Gdk.Key.Escape:
					grid.CancelCellEdit();
					break;
			}
		}

		private void EditGridCell(CellEventArgs args)
		{
			// Skips the cell already being edited and rows outside the model, such as the row
			// after the last one.
			if (grid.EditedCell != args.Cell && args.Cell.Row >= 0 && grid.Model != null && args.Cell.Row < grid.Model.Count)
				grid.BeginCellEdit(new CellEventArgs(args.Cell.Column, args.Cell.Row));
		}

		#endregion
		#region Language selection

		private void LoadLanguages()
		{
			var configuration = BusinessDomain.AppConfiguration;
			// Uses the thread's UI culture when system localization is on or no localization is
			// configured.
			var current = configuration.UseSystemLocalization || string.IsNullOrWhiteSpace(configuration.Localization)
				? System.Threading.Thread.CurrentThread.CurrentUICulture.Name
				: configuration.Localization;
			// Culture names become folder names, for example "pt-BR" becomes "pt_br".
			currentLocale = ToFolderName(current);

			var languages = new Dictionary<string, string>();
			// Locales mapping to the same folder name are listed once, the first one found
			// supplying the label, e.g. a capitalised native name followed by " (pt_br)".
			foreach (var locale in ComponentHelper.GetAvailableLocales(configuration.LocalePackageFileName, StoragePaths.LocaleFolder))
			{
				var name = ToFolderName(locale.Name);
				if (!languages.ContainsKey(name))
				{
					var nativeName = locale.NativeName;
					languages.Add(name, char.ToUpper(nativeName[0]) + nativeName.Substring(1) + " (" + name + ")");
				}
			}
			// An unavailable locale falls back to its neutral part, so "de_at" becomes "de" if
			// that exists, else to the first listed locale, else to "en".
			if (!languages.ContainsKey(currentLocale))
			{
				var neutral = this.currentLocale.Split('_')[0];
				this.currentLocale = languages.ContainsKey(neutral) ? neutral : languages.Keys.FirstOrDefault() ?? "en";
			}
			// Fixed here for the life of the dialog; later language changes alter only
			// currentLocale.
			activeLocale = currentLocale;

			loadingCombo = true;
			cboLanguage.Load(languages, "Key", "Value", currentLocale);
			loadingCombo = false;
		}

		private static string ToFolderName(string cultureName)
		{
			// Null becomes "en" so a missing culture name still yields a usable folder name.
			return (cultureName ?? "en").Replace('-', '_').ToLowerInvariant();
		}

		private void LoadCatalog(string locale)
		{
			// Set before loading so currentLocale and the loaded catalog name the same locale.
			currentLocale = locale;
			catalog = TranslationCatalogSet.Load(locale,
				BusinessDomain.AppConfiguration.LocalePackageFileName);
			foreach (var row in catalog.Rows)
			{
				row.StatusText = GetStatusText(row.Status);
			}
			// Keeps the status column in step when any row's status changes later; each loaded
			// catalog gets its own handler.
			catalog.RowChanged += (sender, row) => row.StatusText = GetStatusText(row.Status);
			RebuildModel();
		}

		private void cboLanguage_Changed(object sender, EventArgs e)
		{
			if (loadingCombo)
				return;

			var locale = (string) cboLanguage.GetSelectedValue();
			// Reselecting the language already loaded does nothing.
			if (string.IsNullOrEmpty(locale) || locale == currentLocale)
				return;

			if (!ConfirmDiscard())
			{
				// If the user keeps the changes, the combo is put back to the current locale
				// without raising another change.
				loadingCombo = true;
				cboLanguage.SetSelection(currentLocale);
				loadingCombo = false;
				return;
			}
			LoadCatalog(locale);
		}

		/// <summary>
		/// Ordinal comparison of the folder-style names, both built by ToFolderName.
		/// </summary>
		private bool IsActiveLocale => string.Equals(currentLocale, activeLocale, StringComparison.Ordinal);

		private bool ConfirmDiscard()
		{
			// A clean catalog needs no prompt.
			if (catalog == null || !catalog.IsDirty)
				return true;

			// Only Yes discards; No or dismissing the dialog keeps the changes.
			return (int) Message.ShowDialog(Translator.GetString("Translations"), string.Empty,
				Translator.GetString("There are unsaved translation changes. Discard them?"),
				"Question.png", MessageButtons.NoYes) == (int) ResponseType.Yes;
		}

		#endregion
		#region Event callbacks

		/// <summary>
		/// Discards the unsaved changes when the dialog is closed.
		/// </summary>
		protected override void OnClosing()
		{
			base.OnClosing();
			// Reloading drops the unsaved edits from the catalog, so they are not kept after the
			// dialog closes.
			if (catalog != null && catalog.IsDirty)
				catalog.Reload();
		}

		[UsedImplicitly]
		protected void btnSave_Clicked(object o, EventArgs args)
		{
			// A cell still being edited in the grid is committed first so its text is validated
			// and saved.
			if (grid.EditedCell.IsValid)
				grid.EndCellEdit(grid.EditedCellValue);

			// Changed strings must have the same placeholders as their source.
			var invalid = catalog.Rows.Where(r => r.IsChanged && !TranslationCatalogSet.Validate(r.Source, r.Translation, out _, out _)).Take(5).ToList();
			// Any invalid row blocks the whole save, and at most five are listed so the message
			// stays short.
			if (invalid.Count > 0)
			{
				MessageError.ShowDialog(Translator.GetString("Some translations do not have the same placeholders as their source:")
					+ "\n\n" + string.Join("\n", invalid.Select(r => r.Source)),
					ErrorSeverity.Warning);
				return;
			}

			try
			{
				// On failure the method returns before refreshing anything, so the catalog's
				// unsaved state is shown as before.
				catalog.SaveDelta();
			}
			catch (Exception ex)
			{
				MessageError.ShowDialog(Translator.GetString("The translations could not be saved."),
					ErrorSeverity.Error, ex);
				return;
			}

			// Only the locale in use gets its strings refreshed at once, through the main form
			// when there is one or by reloading the catalogs otherwise, and this dialog is
			// relabelled afterwards.
			if (IsActiveLocale)
			{
				PresentationDomain.MainForm?.RefreshTranslations();
				if (PresentationDomain.MainForm == null)
					Translator.ReloadCatalogs();
				InitializeFormStrings();
			}
			else
			{
				Message.ShowDialog(Translator.GetString("Translations"), string.Empty,
					Translator.GetString("The translations were saved. They will be visible when that language is selected in the settings."),
					"Info.png", MessageButtons.OK);
			}
			// Counts and colours are redrawn after either branch.
			UpdateCounts();
			grid.QueueDraw();
		}

		[UsedImplicitly]
		protected void btnExport_Clicked(object o, EventArgs args)
		{
			string folder = null;
			// A false return means the chooser was cancelled.
			if (!PresentationDomain.OSIntegration.ChooseFolder(Translator.GetString("Choose Export Folder"), lastFolder, ref folder))
				return;

			lastFolder = folder;
			try
			{
				// Export returns the destination path, and the message names the locale folder the
				// user should copy.
				var destination = catalog.Export(folder);
				Message.ShowDialog(Translator.GetString("Translations"), string.Empty,
					string.Format(Translator.GetString("The full catalog was exported to:\n{0}\n\nCopy the \"{1}\" folder into \"locale\" of the application sources to ship it with the next version."),
					destination, catalog.Locale),
					"Info.png", MessageButtons.OK);
			}
			catch (Exception ex)
			{
				MessageError.ShowDialog(Translator.GetString("The translations could not be exported."),
					ErrorSeverity.Error, ex);
			}
		}

		[UsedImplicitly]
		protected void btnImport_Clicked(object o, EventArgs args)
		{
			string fileName;
			var pofilter = new FileChooserFilter
			{
				Name = Translator.GetString("Translation files"),
				FileMasks = new string[] { "*.po" }
			};
			if (!PresentationDomain.OSIntegration.ChooseFileForOpen(Translator.GetString("Import Translations"),
				lastFolder, out fileName, new FileChooserFilter[] { pofilter }))
				return;

			// The folder of the chosen file is remembered for the next chooser.
			lastFolder = Path.GetDirectoryName(fileName);
			try
			{
				var result = catalog.Import(fileName);
				// Imported strings can change statuses, so the model is rebuilt with the current
				// status and text filters.
				RebuildModel();
				Message.ShowDialog(Translator.GetString("Translations"), string.Empty,
					string.Format(Translator.GetString("{0} translations imported, {1} already identical, {2} unknown strings ignored."),
					result.Applied, result.Unchanged, result.Unknown),
					"Info.png", MessageButtons.OK);
			}
			catch (Exception ex)
			{
				MessageError.ShowDialog(Translator.GetString("The translations could not be imported."),
					ErrorSeverity.Error, ex);
			}
		}

		[UsedImplicitly]
		protected void btnCopySource_Clicked(object o, EventArgs args)
		{
			if (selectedRow == null)
				return;
			// Setting the buffer raises txtTranslation_Changed, which writes the source into the
			// row as a normal edit.
			txtTranslation.Buffer.Text = selectedRow.Source;
		}

		[UsedImplicitly]
		protected void btnRevert_Clicked(object o, EventArgs args)
		{
			if (selectedRow == null)
				return;

			// SelectRow reloads the reverted text with loadingRow set, so the buffer update is not
			// written back as an edit.
			catalog.Revert(selectedRow);
			SelectRow(selectedRow);
			grid.QueueDraw();
			UpdateCounts();
		}

		[UsedImplicitly]
		protected void btnClose_Clicked(object o, EventArgs args)
		{
			// While a grid cell is being edited, Close only cancels that edit; a second press
			// closes the dialog.
			if (grid.EditedCell.IsValid)
			{
				grid.CancelCellEdit();
				return;
			}
			if (!ConfirmDiscard())
				return;

			// Reached only when there are no unsaved changes or the user agreed to discard them.
			dlgEditTranslations.Respond(ResponseType.Close);
		}

		#endregion
	}
}
