/*
 * Binds an editor panel, loaded from a Glade layout, to a DesignTable so the user can choose
 * whether the table takes its rows from a bindable collection or has a fixed number of rows and
 * columns, and whether it has header and footer rows. Rebuild fills both combo boxes from the
 * component's bindable fields and then fires the radio toggles so the controls and the component
 * agree. After that, the toggle and change handlers write the user's choices back to the
 * component, and several of them skip writing while IsRebuilding is set. Refresh takes the
 * component's design-data lock and Detach releases it, so the two calls must be paired on the same
 * thread.
 */
using Glade;
using Gtk;
using Pango;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.DocumentDesigner;

/// <summary>
/// Editing tab for a DesignTable, plus three style tabs (header, body, footer) that it appends to
/// the owning notebook.
/// </summary>
internal sealed class TableEditorWidget : ComponentBinding<DesignTable>
{
	
	#region Fields

	/// <summary>
	/// Each style editor is created and shown in the constructor but only parented when
	/// AttachToNotebook runs.
	/// </summary>
	private readonly Label _headerTabLabel;
	private readonly StyleEditor _headerStylesPanel;
	private readonly Label _bodyTabLabel;
	private readonly StyleEditor _bodyStylesPanel;
	private readonly Label _footerTabLabel;
	private readonly StyleEditor _footerStylesPanel;

	#endregion

	#region Control Variables

	[Widget] private Gtk.Table tableTable;
	[Widget] private RadioButton rbnBoundTable;
	[Widget] private ComboBox cboBoundTable;
	[Widget] private Gtk.Alignment algBoundTable;
	[Widget] private RadioButton rbnDesignedColumns;
	[Widget] private Button btnDesignColumns;
	[Widget] private RadioButton rbnAutoColumns;
	[Widget] private RadioButton rbnStaticTable;
	[Widget] private Gtk.Alignment algStaticTable;
	[Widget] private Label lblSize;
	[Widget] private SpinButton spbColumns;
	[Widget] private SpinButton spbRows;
	[Widget] private HSeparator hspHeaderFooter;
	[Widget] private CheckButton chkHeader;
	[Widget] private RadioButton rbnNoFooter;
	[Widget] private RadioButton rbnHasFooter;
	[Widget] private RadioButton rbnBoundFooter;
	[Widget] private ComboBox cboBoundFooter;

	/// <summary>
	/// Rebuilt on every Rebuild; each pair holds an Enumerable("…") expression as Key and the raw
	/// bindable field name as Value.
	/// </summary>
	private List<KeyValuePair<string, string>> _boundTableSource;
	private List<KeyValuePair<string, string>> _boundFooterSource;

	#endregion

	#region Constructors

	public TableEditorWidget()
	{
		// The [Widget] fields are read straight after this call, so the layout must be loaded
		// before anything else in the constructor.
		ComponentHelper.LoadLocalGlade(this, "dortavio.DocumentDesigner.Design.glade", "tableTable");
		
		_headerStylesPanel = new StyleEditor();
		_headerTabLabel = new Label
		{
			Xpad = 2
		};
		_headerTabLabel.SetText(Translator.GetString("Header"));
		_headerStylesPanel.GetRootWidget().Show();

		_bodyStylesPanel = new StyleEditor();
		_bodyTabLabel = new Label
		{
			Xpad = 2
		};
		_bodyTabLabel.SetText(Translator.GetString("Body"));
		_bodyStylesPanel.GetRootWidget().Show();

		_footerStylesPanel = new StyleEditor();
		_footerTabLabel = new Label
		{
			Xpad = 2
		};
		_footerTabLabel.SetText(Translator.GetString("Footer"));
		_footerStylesPanel.GetRootWidget().Show();

		// Labels are set before any handler is wired, so setting them fires none of the handlers
		// below.
		Trans();

		// Sensitivity is updated even during Rebuild; only the writes to the component below are
		// skipped then.
		rbnBoundTable.Toggled += (e, o) =>
		{
			UpdateTableSourceSelectionControls();
			if (IsRebuilding) return;
			if (rbnBoundTable.Active)
			{
				// Header and footer rows are regenerated so that they follow the newly selected
				// source table.
				if (cboBoundTable.Visible)
					GetComponent().SourceTable = (string) cboBoundTable.GetSelectedValue();

				if (GetComponent().HasHeader) GetComponent().RefreshHeader();

				if (GetComponent().SourceTableHasFooter) GetComponent().RefreshFooter();
			}
			else
			{
				// Switching to a static table drops the source, and auto columns have no data to
				// follow.
				GetComponent().SourceTable = string.Empty;
				// We're changing to static, so make the 
				// 'auto columns' radio not selected
				rbnDesignedColumns.Active = true;
			}
			// Both branches resync the spin buttons and the header/footer controls from the
			// component, and this can re-enter their own handlers.
			spbColumns.Value = GetComponent().Columns.Count;
			spbRows.Value = GetComponent().Rows.Count;
			chkHeader.Active = GetComponent().HasHeader;
			rbnHasFooter.Active = GetComponent().SourceTableHasFooter;
		};

		cboBoundTable.Changed += HandleBoundTableChanged;

		btnDesignColumns.Clicked += OnBtnDesignColumnsClicked;

		rbnAutoColumns.Toggled += OnRbnColumnsToggled;

		spbColumns.ValueChanged += OnSpbColumnsValueChanged;

		// Runs during Rebuild as well. Example: with 5 rows and a new value of 3, indexes 4 and 3
		// are removed; with a new value of 7, AddRows(7) is called with the target count.
		spbRows.ValueChanged += (sender, args) =>
		{
			// Clear out rows that are selected for trim
			for (var i = GetComponent().Rows.Count - 1; i >= spbRows.Value; i--)
				GetComponent().Rows.RemoveAt(i);
			
			if (spbRows.Value > GetComponent().Rows.Count)
				GetComponent().AddRows(spbRows.ValueAsInt);
		};

		chkHeader.Toggled += HandleHeaderToggled;

		rbnNoFooter.Toggled += HandleFooterSelectionChanged;
		rbnHasFooter.Toggled += HandleFooterSelectionChanged;
		rbnBoundFooter.Toggled += HandleFooterSelectionChanged;

		cboBoundFooter.Changed += HandleBoundFooterChanged;
	}

	#endregion

	#region Tab Panel Methods

	public override Widget GetWidget() => tableTable;

	/// <summary>
	/// A GTK widget can have only one parent, so each style panel is unparented first; this lets
	/// the panel be attached again to the same or another notebook.
	/// </summary>
	public override void AttachToNotebook(Notebook tab, int page)
	{
		base.AttachToNotebook(tab, page);
		_headerStylesPanel.GetRootWidget().Unparent();
		_bodyStylesPanel.GetRootWidget().Unparent();
		_footerStylesPanel.GetRootWidget().Unparent();
		tab.AppendPage(_headerStylesPanel.GetRootWidget(), _headerTabLabel);
		tab.AppendPage(_bodyStylesPanel.GetRootWidget(), _bodyTabLabel);
		tab.AppendPage(_footerStylesPanel.GetRootWidget(), _footerTabLabel);
		_headerStylesPanel.ShowStyle(GetComponent().HeaderStyle);
		_bodyStylesPanel.ShowStyle(GetComponent().ItemStyle);
		_footerStylesPanel.ShowStyle(GetComponent().FooterStyle);
	}

	#endregion

	#region Editing Panels

	public override void Refresh()
	{
		// The lock stays held until Detach. Monitor is reentrant, so each repeated Refresh on a
		// thread needs its own Detach.
		Monitor.Enter(GetComponent().DesignDataModificationLock);
		base.Refresh();
	}

	public override void Detach()
	{
		base.Detach();
		Monitor.Exit(GetComponent().DesignDataModificationLock);
	}

	#endregion

	#region Initialization

	/// <summary>
	/// Setting Active alone fires toggled only when the state changes. Toggle() emits the signal
	/// again, so the handlers run even when the radio was already active.
	/// </summary>
	public override void Rebuild()
	{
		// The combos are reloaded from the current bindable fields before any selection is
		// restored.
		CreateTableSourceComboBoxContent();
		
		cboBoundTable.Load(_boundTableSource, "Value", "Key", true);
		cboBoundTable.SetEllipsize(EllipsizeMode.End);
		
		cboBoundFooter.Load(_boundFooterSource, "Value", "Key", true);
		cboBoundFooter.SetEllipsize(EllipsizeMode.End);

		// Initialize the UI to match the current configurations.
		if (string.IsNullOrEmpty(GetComponent().SourceTable))
		{
			rbnStaticTable.Active = true;
			rbnStaticTable.Toggle();
		}
		else
		{
			cboBoundTable.SetSelection(GetComponent().SourceTable);
			rbnBoundTable.Active = true;
			rbnBoundTable.Toggle();
		}

		if (GetComponent().AutoColumns) 
			rbnAutoColumns.Active = true;
		else 
			rbnDesignedColumns.Active = true;
		
		rbnAutoColumns.Toggle(); // Simply setting the value won't set up the columns.

		spbRows.Value = GetComponent().Rows.Count;
		spbColumns.Value = GetComponent().Columns.Count;
		
		chkHeader.Active = GetComponent().HasHeader;

		// The footer radios are set before Toggle(), so HandleFooterSelectionChanged sees the
		// final state. During rebuild it only refreshes sensitivity.
		rbnHasFooter.Active = GetComponent().SourceTableHasFooter;

		// NOTE: If a footer source is included, it wins over rbnHasFooter.
		if (GetComponent().SourceTableHasFooter && !string.IsNullOrEmpty(GetComponent().SourceTableHasFooterSource))
		{
			rbnBoundFooter.Active = true;
			cboBoundFooter.SetSelection(GetComponent().SourceTableHasFooterSource);
		}
		rbnHasFooter.Toggle(); // This instructs the rest of the controls on the tab.
	}
	
	/// <summary>
	/// Strings are excluded even though string is IEnumerable, so a text field is never offered as
	/// a row source. Only bool fields are offered as footer conditions.
	/// </summary>
	private void CreateTableSourceComboBoxContent()
	{
		_boundTableSource = new List<KeyValuePair<string, string>>();
		_boundFooterSource = new List<KeyValuePair<string, string>>();

		foreach (KeyValuePair<string, object> kvp in GetComponent().BindableFields)
		{
			// table is being bound
			if (kvp.Value is DataTable || (!(kvp.Value is string) && kvp.Value is System.Collections.IEnumerable))
			{
				string key = kvp.Key;
				_boundTableSource.Add(new KeyValuePair<string, string>($"Enumerable(\"{key.ToFirstUpper()}\")", key));
			}

			// boolean value is all that will be considered for footer
			if (kvp.Value is bool)
				_boundFooterSource.Add(new KeyValuePair<string, string>($"Enumerable(\"{kvp.Key}\")", kvp.Key));
		} 
	}
	
	/// <summary>
	/// The header and footer controls exist only for bound tables. The footer-field radio is
	/// enabled only if some bool field exists, and its combo only while that radio is chosen.
	/// </summary>
	private void UpdateTableSourceSelectionControls()
	{
		var isBound = rbnBoundTable.Active;
		cboBoundTable.Sensitive = isBound;
		algBoundTable.Sensitive = isBound;
		algStaticTable.Sensitive = !isBound;

		hspHeaderFooter.Visible = isBound;
		chkHeader.Visible = isBound;
		rbnNoFooter.Visible = isBound;
		rbnHasFooter.Visible = isBound;
		rbnBoundFooter.Visible = isBound;
		cboBoundFooter.Visible = isBound;

		// For a static table the footer controls are hidden, so their sensitivity is left as it
		// is.
		if (!isBound) return;

		rbnBoundFooter.Sensitive = _boundFooterSource.Count > 0;
		cboBoundFooter.Sensitive = _boundFooterSource.Count > 0 && rbnBoundFooter.Active;
	}

	#endregion

	#region Event Handlers

	private void HandleBoundTableChanged(object sender, EventArgs args)
	{
		if(IsRebuilding) return;
		// ReSharper disable once PossibleNullReferenceException
		GetComponent().SourceTable = (string) cboBoundTable.GetSelectedValue();
	}

	/// <summary>
	/// The dialog edits the component directly and is disposed once Run returns.
	/// </summary>
	private void OnBtnDesignColumnsClicked(object sender, EventArgs args)
	{
		using (var dialog = new TableColumnsDialog(GetComponent(), this))
			dialog.Run();
	}
	
	/// <summary>
	/// Hooked only to rbnAutoColumns, but a radio in a group also fires toggled when it is switched
	/// off, so this runs for either choice.
	/// </summary>
	private void OnRbnColumnsToggled(object sender, EventArgs args)
	{
		GetComponent().AutoColumns = rbnAutoColumns.Active;
		chkHeader.Active = GetComponent().HasHeader;
		rbnHasFooter.Active = GetComponent().SourceTableHasFooter;
		// -1 is safe here because OnSpbColumnsValueChanged returns early while AutoColumns is set,
		// so no columns are trimmed.
		spbColumns.Value = GetComponent().AutoColumns ? -1 : GetComponent().Columns.Count; // When changing to 'designed', the columns are removed.
		UpdateTableSourceSelectionControls();
	}

	/// <summary>
	/// Example: going from 4 to 2 columns removes column indexes 3 and 2, then cells 3 and 2 of
	/// every row container, header and footer included. Growing calls AddColumns with the target
	/// count.
	/// </summary>
	private void OnSpbColumnsValueChanged(object sender, EventArgs eventArgs)
	{
		if (GetComponent().AutoColumns) 
			return;

		// Clear out columns that are selected for trim, 
		// including those actually in the table
		for (int i = GetComponent().Columns.Count - 1; i >= spbColumns.Value; i--)
			GetComponent().Columns.RemoveAt(i);

		// Clean out any extra cells in the rows, 
		// including any header and/or footer rows
		foreach (var row in GetComponent().Children.OfType<FormDrawableContainer>())
			for (int i = row.Children.Count - 1; i >= spbColumns.Value; i--)
				row.Children.RemoveAt(i);

		if (spbColumns.Value > GetComponent().Columns.Count)
			GetComponent().AddColumns(spbColumns.ValueAsInt, true);
	}

	/// <summary>
	/// The equality guard stops the code that copies HasHeader into chkHeader from triggering a
	/// second header refresh.
	/// </summary>
	private void HandleHeaderToggled(object sender, EventArgs args)
	{
		if (GetComponent().HasHeader == chkHeader.Active) return;
		GetComponent().HasHeader = chkHeader.Active;
		
		if (chkHeader.Active)
			GetComponent().RefreshHeader();
	}

	/// <summary>
	/// Wired to all three footer radios, so it runs for the radio switched off as well as the one
	/// switched on.
	/// </summary>
	private void HandleFooterSelectionChanged(object sender, EventArgs args)
	{
		UpdateTableSourceSelectionControls();
		if (IsRebuilding) return;
		UpdateFooterSource();
	}

	private void HandleBoundFooterChanged(object sender, EventArgs args)
	{
		if(IsRebuilding) return;
		UpdateFooterSource();
	}
	
	/// <summary>
	/// The chosen footer radio decides the case. Turning the footer off removes the footer row and
	/// clears the field. A fixed footer clears the field and builds the row once. A field-driven
	/// footer stores the selected bool field and sets that field to true in BindableFields when the
	/// key exists.
	/// </summary>
	private void UpdateFooterSource()
	{
		// Returning when no footer exists keeps Rows.Remove from being handed a footer that was
		// never created.
		if (rbnNoFooter.Active)
		{
			if (!GetComponent().SourceTableHasFooter) return;
			GetComponent().Rows.Remove(GetComponent().Footer);
			GetComponent().SourceTableHasFooterSource = string.Empty;
			GetComponent().SourceTableHasFooter = false;
			GetComponent().Footer = null; // this is a normal TableRow but maintained separately
		}
		else if (rbnHasFooter.Active)
		{
			GetComponent().SourceTableHasFooterSource = string.Empty;
			// Returning when a footer already exists keeps RefreshFooter from running again when
			// only the field source changed.
			if (GetComponent().SourceTableHasFooter) return;
			GetComponent().SourceTableHasFooter = true;
			GetComponent().RefreshFooter();
		}
		else
		{
			// A footer field already chosen is kept while the combo still shows it; choosing a
			// different field in the combo replaces the stored one.
			if (!string.IsNullOrEmpty(GetComponent().SourceTableHasFooterSource) &&
				GetComponent().SourceTableHasFooterSource == (string) cboBoundFooter.GetSelectedValue()) 
				return;
			GetComponent().SourceTableHasFooterSource = (string) cboBoundFooter.GetSelectedValue();
			if (GetComponent().BindableFields.ContainsKey(GetComponent().SourceTableHasFooterSource))
				GetComponent().BindableFields[GetComponent().SourceTableHasFooterSource] = true;
			GetComponent().SourceTableHasFooter = true;
		}
	}

	/// <summary>
	/// Any property change on the table or on one of its three row styles restyles every row.
	/// </summary>
	private void OnStyleChange(object sender, PropertyChangedEventArgs e)
	{
		GetComponent().RefreshRowStyles();
	}

	#endregion

	#region Overrides

	public override DesignTable GetComponent()
	{
		return base.GetComponent();
	}

	/// <summary>
	/// Removing before adding keeps e from being attached twice to any style when this is called
	/// repeatedly.
	/// </summary>
	public override void SubscribePropertyChanged(object s, PropertyChangedEventHandler e)
	{
		if (GetComponent() != null)
		{
			GetComponent().HeaderStyle.PropertyChanged -= e;
			GetComponent().ItemStyle.PropertyChanged -= e;
			GetComponent().FooterStyle.PropertyChanged -= e;
		}
		base.SubscribePropertyChanged(s, e);
		if (GetComponent() != null)
		{
			GetComponent().HeaderStyle.PropertyChanged += e;
			GetComponent().ItemStyle.PropertyChanged += e;
			GetComponent().FooterStyle.PropertyChanged += e;
		}
	}
	
	/// <summary>
	/// Handlers are removed from the old component before the swap and added to the new one, so
	/// styles that are no longer shown do not trigger refreshes. A null component leaves nothing
	/// hooked.
	/// </summary>
	public override void SetComponent(DesignTable obj)
	{
		if (GetComponent() != null)
		{
			((FormObject)GetComponent()).Style.PropertyChanged -= OnStyleChange;
			GetComponent().HeaderStyle.PropertyChanged -= OnStyleChange;
			GetComponent().ItemStyle.PropertyChanged -= OnStyleChange;
			GetComponent().FooterStyle.PropertyChanged -= OnStyleChange;
		}
		base.SetComponent(obj);
		if (GetComponent() == null) return;
		((FormObject)GetComponent()).Style.PropertyChanged += OnStyleChange;
		GetComponent().HeaderStyle.PropertyChanged += OnStyleChange;
		GetComponent().ItemStyle.PropertyChanged += OnStyleChange;
		GetComponent().FooterStyle.PropertyChanged += OnStyleChange;
	}

	/// <summary>
	/// Every label goes through the translator.
	/// </summary>
	private void Trans()
	{
		rbnBoundTable.Label = Translator.GetString("Loaded through a function or business method");
		rbnDesignedColumns.Label = Translator.GetString("Manual Columns layout (easier to make headers & footers)");
		rbnAutoColumns.Label = Translator.GetString("Single column - columns will match data source");
		btnDesignColumns.Label = Translator.GetString("values: Columns &Widths");
		rbnStaticTable.Label = Translator.GetString("Statically allocated (easier if not designed with data)");
		lblSize.SetText(Translator.GetString("Size by &values:"));
		chkHeader.Label = Translator.GetString("Has &header row");
		rbnNoFooter.Label = Translator.GetString("No footer row");
		rbnHasFooter.Label = Translator.GetString("Footer row always added to the bottom");
		rbnBoundFooter.Label = Translator.GetString("Add footer by boolean field");
	}
	#endregion

}
