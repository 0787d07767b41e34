/*
 * Edits the columns of a DesignTable in a dialog. A single-column grid lists the columns. Focusing
 * a row fills a notebook whose cell, header and footer tabs bind a TextBoxEditor and a StyleEditor
 * to that column's template text box and styles. Add, remove and move buttons change the column
 * list under the table's DesignDataModificationLock, then SelectRow reloads the grid and marks
 * modelChanged. The next value change from the owning TableEditorWidget then queues one
 * reallocation of the table. Handlers attached to the table, the form and the header text box are
 * detached in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Glade;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Component.ListView;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

sealed class TableColumnsDialog : DialogBase
{
	readonly DesignTable documentTable;
	readonly TableEditorWidget form;
	ListView grid;
	/// <summary>
	/// The model holds one pair per column: header text or null as Key, and the same text or a
	/// translated "new column" label as Value.
	/// </summary>
	BindingListModel <KeyValuePair <string, string>> model;

	[Widget]
	private Gtk.Dialog dlgEditTableColumns;
	[Widget]
	private Gtk.ScrolledWindow scwGrid;
	[Widget]
	private Gtk.Button btnAddColumn;
	[Widget]
	private Gtk.Button btnRemoveColumn;
	[Widget]
	private Gtk.Button btnMoveUp;
	[Widget]
	private Gtk.Button btnMoveDown;

	[Widget]
	private Gtk.Notebook nbkMain;
	[Widget]
	private Gtk.Label lblCellTab;
	[Widget]
	private Gtk.Label lblCellStyle;
	[Widget]
	private Gtk.Alignment algCellText;
	[Widget]
	private Gtk.Alignment algCellStyle;
	private TextBoxEditor cellText;
	private StyleEditor cellStyle;
	[Widget]
	private Gtk.Label lblHeaderTab;
	[Widget]
	private Gtk.Label lblHeaderStyle;
	[Widget]
	private Gtk.Alignment algHeaderText;
	[Widget]
	private Gtk.Alignment algHeaderStyle;
	private TextBoxEditor headerText;
	private StyleEditor headerStyle;
	[Widget]
	private Gtk.Label lblFooterTab;
	[Widget]
	private Gtk.Label lblFooterStyle;
	[Widget]
	private Gtk.Alignment algFooterText;
	[Widget]
	private Gtk.Alignment algFooterStyle;
	private TextBoxEditor footerText;
	private StyleEditor footerStyle;

	[Widget]
	private Gtk.Button btnClose;

	/// <summary>
	/// Set by SelectRow after any structural edit and cleared by Form_SelectionChanged once
	/// QueueAllocate has run.
	/// </summary>
	bool modelChanged;

	public TableColumnsDialog(DesignTable documentTable, TableEditorWidget form)
	{
		this.documentTable = documentTable;
		this.form = form;
		form.AddValueChanged (this.Form_SelectionChanged);
		this.Initialize();
	}

	public override string HelpFile
	{
		get { return "Designer/EditTableColumnsDialog.htm"; }
	}

	public override Gtk.Dialog DialogControl
	{
		get { return this.dlgEditTableColumns; }
	}

	protected override void InitializeForm()
	{
		ComponentHelper.LoadLocalGlade (this, "Document_Designer.Dialogs.EditTableColumnsDialog.glade", "dlgEditTableColumns");

		dlgEditTableColumns.Icon = FormHelper.LoadLocalImage ("Images.ListColumns.gif").Pixbuf;

		// move up
		btnMoveUp.SetChildImage (FormHelper.LoadImage ("Button.MoveUp.gif"));
		btnMoveUp.Clicked += delegate {
			// FocusedRow is negative when no row has focus. Row 0 cannot move higher, so both
			// cases do nothing.
			int i = grid.FocusedRow;
			if (i <= 0)
				return;
			lock (this.documentTable.DesignDataModificationLock) {
				var column = this.documentTable.Columns[i];
				this.documentTable.Columns.RemoveAt (i);
				this.documentTable.Columns.Insert (i - 1, column);
			}
			// SelectRow rebuilds the grid from the reordered columns, then focuses the moved
			// column at its new index.
			this.SelectRow (i - 1);
		};

		// move down
		btnMoveDown.SetChildImage (FormHelper.LoadImage ("Button.MoveDown.gif"));
		btnMoveDown.Clicked += this.BtnMoveDown_Clicked;

		// close
		btnClose.SetChildImage (FormHelper.LoadImage ("Button.Close.gif"));
		btnClose.Clicked += this.BtnClose_Clicked;

		base.InitializeForm ();
		this.InitializeFormStrings ();

		this.BuildColumnList ();

		// cell
		this.cellText = new TextBoxEditor ();
		this.algCellText.Add (this.cellText.GetWidget ());

		this.cellStyle = new StyleEditor ();
		this.algCellStyle.Add (this.cellStyle.GetRootWidget ());

		// header
		this.headerText = new TextBoxEditor ();
		this.algHeaderText.Add (this.headerText.GetWidget ());

		this.headerStyle = new StyleEditor ();
		this.algHeaderStyle.Add (this.headerStyle.GetRootWidget ());

		// footer
		this.footerText = new TextBoxEditor ();
		this.algFooterText.Add (this.footerText.GetWidget ());

		this.footerStyle = new StyleEditor ();
		this.algFooterStyle.Add (this.footerStyle.GetRootWidget ());

		// Template edits made elsewhere reach the open tabs through this event. Dispose detaches
		// it.
		this.documentTable.ColumnTemplateChanged += this.DocumentTable_ColumnDefinitionChanged;
	}

	protected override void InitializeFormStrings()
	{
		this.dlgEditTableColumns.Title = Translator.GetString ("EdtTblCols.Title");
		this.btnAddColumn.Label = Translator.GetString ("EdtTblCols.btnAddColumn.Label");
		this.btnAddColumn.Clicked += this.BtnAddColumn_Clicked;
		this.btnRemoveColumn.Label = Translator.GetString ("EdtTblCols.btnRemoveColumn.Label");
		this.btnRemoveColumn.Clicked += this.BtnRemoveColumn_Clicked;
		this.btnClose.SetChildLabelText (Translator.GetString ("EdtTblCols.btnClose.Label"));

		this.lblCellTab.SetText (Translator.GetString ("EdtTblCols.lblCellTab"));
		this.lblCellStyle.SetText (Translator.GetString ("EdtTblCols.lblStyle"));

		this.lblHeaderTab.SetText (Translator.GetString ("SectionRegion.Header"));
		this.lblHeaderStyle.SetText (Translator.GetString ("EdtTblCols.lblStyle"));

		this.lblFooterTab.SetText (Translator.GetString ("SectionRegion.Footer"));
		this.lblFooterStyle.SetText (Translator.GetString ("EdtTblCols.lblStyle"));

		base.InitializeFormStrings();
	}

	#region Grid

	private void BuildColumnList()
	{
		this.grid = new ListView {
			Name = "Document_Designer.Dialogs.EditTableColumnsDialog.grid",
		};
		this.scwGrid.Add(this.grid);
		this.grid.Show ();
		this.grid.AllowSelect = true;
		this.grid.AllowMultipleSelect = false;
		this.grid.CellsFucusable = false;
		this.grid.RulesHint = true;
		// Once the grid is realized, the first row is selected and focused, so the tabs show a
		// column when the dialog opens.
		this.grid.Realized += (s, e) => this.ResetGridSelection ();
		this.grid.CellFocusIn += (s, e) => {
			var i = this.grid.FocusedRow;
			// With no focused row the whole notebook is hidden. Otherwise each tab is bound to the
			// focused column's template and style.
			if (i < 0) {
				this.nbkMain.Visible = false;
				return;
			}
			this.nbkMain.Visible = true;
			var column = this.documentTable.Columns[i];
			this.CellChanged (column, false);
			this.cellStyle.ShowStyle (column.ItemStyle);
			this.HeaderChanged (column, false);
			this.headerStyle.ShowStyle (column.HeaderStyle);
			this.FooterChanged (column, false);
			this.footerStyle.ShowStyle (column.FooterStyle);
		};
		this.grid.GrabFocus ();
		this.grid.HeaderVisible = false;
		// The only column is bound to the model pair's Key member, with a minimum width of 70.
		this.grid.ColumnController = new ColumnController {
			new Column (string.Empty, "Key", 0.2, "Key") { MinWidth = 70 }
		};
		this.LoadGridData ();
	}

	private void LoadGridData()
	{
		// For example, a column whose header and item templates each hold one element, with a
		// TextBox header reading "Price", gives ("Price", "Price"). A column with two header
		// elements gives (null, the translated "new column" text).
		IEnumerable <KeyValuePair <string, string>> data = this.documentTable.Columns.Select (column => GetHeaderText (column)).Select (e => new KeyValuePair <string, string> (e, e ?? Translator.GetString ("EdtTblCols.NewColumn")));
		this.model = new BindingListModel <KeyValuePair <string, string>>(data, true);
		this.grid.Model = this.model;
		// The remove button is enabled only while more than one column exists.
		this.btnRemoveColumn.Sensitive = this.model.Count > 1;
	}

	private static string GetHeaderText(TableColumn column)
	{
		// Header text is used only for a column whose header and item templates each have exactly
		// one element and whose header is a TextBox. A null Text becomes the empty string.
		if ((column.HeaderTemplate == null) || (column.HeaderTemplate.Count != 1))
			return null;
		if ((column.ItemTemplate == null) || (column.ItemTemplate.Count != 1))
			return null;
		var header = column.HeaderTemplate[0] as TextBox;
		if (header == null)
			return null;
		return header.Text ?? string.Empty;
	}

	/// <summary>
	/// Called on realize. An empty model leaves nothing selected.
	/// </summary>
	private void ResetGridSelection()
	{
		this.grid.Selection.Clear ();
		if (this.grid.Model.Count <= 0)
			return;
		this.grid.Selection.Select (0);
		this.grid.FocusRow (0, true);
	}

	#endregion

	#region Control

	void CellChanged(TableColumn column, bool setText)
	{
		var valid = false;
		// The cell tab is shown only when the item template is a single TextBox. With setText
		// true, the editor is first set to null and then bound to the control again, which is what
		// template-change events request.
		if ((column.ItemTemplate != null) && (column.ItemTemplate.Count == 1)) {
			var ctrl = column.ItemTemplate[0] as TextBox;
			if (ctrl != null) {
				if (setText)
					this.cellText.SetComponent (null);
				this.cellText.SetComponent (ctrl);
				valid = true;
			}
		}
		// Notebook pages are addressed by position: 0 is cell, 1 is header, 2 is footer.
		this.nbkMain.GetNthPage (0).Visible = valid;
	}

	void HeaderChanged(TableColumn column, bool setText)
	{
		var valid = false;
		if ((column.HeaderTemplate != null) && (column.HeaderTemplate.Count == 1)) {
			var ctrl = column.HeaderTemplate[0] as TextBox;
			if (ctrl != null) {
				// The previous header text box is unsubscribed first, so only the text box
				// currently shown reloads the grid when its Text changes.
				if (this.headerText.GetComponent () != null) {
					this.headerText.GetComponent ().PropertyChanged -= this.HeaderText_PropertyChanged;
				}
				if (setText)
					this.headerText.SetComponent (null);
				this.headerText.SetComponent (ctrl);
				ctrl.PropertyChanged += this.HeaderText_PropertyChanged;
				valid = true;
			}
		}
		this.nbkMain.GetNthPage (1).Visible = valid;
	}

	void FooterChanged(TableColumn column, bool setText)
	{
		var valid = false;
		if ((column.FooterTemplate != null) && (column.FooterTemplate.Count == 1)) {
			var ctrl = column.FooterTemplate[0] as TextBox;
			if (ctrl != null) {
				if (setText)
					this.footerText.SetComponent (null);
				this.footerText.SetComponent (ctrl);
				valid = true;
			}
		}
		this.nbkMain.GetNthPage (2).Visible = valid;
	}

	#endregion

	#region Event Handlers

	private void DocumentTable_ColumnDefinitionChanged(object sender, TableRowEventArgs e)
	{
		var index = this.grid.FocusedRow;
		// Template changes are applied only when they concern the focused column. The row type
		// picks which of the three tabs is rebuilt.
		if (index != e.GetRowIndex ())
			return;
		var column = this.documentTable.Columns[index];
		switch (e.GetRowType ()) {
		case TableRowType.Item:
			this.CellChanged (column, true);
			break;
		case TableRowType.Header:
			this.HeaderChanged (column, true);
			break;
		case TableRowType.Footer:
			this.FooterChanged (column, true);
			break;
		}
	}

	private void HeaderText_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		// Header text is the grid's label, so a Text change reloads the list to keep names in
		// step.
		if (e.PropertyName == "Text") {
			this.LoadGridData ();
		}
	}

	private void BtnAddColumn_Clicked(object sender, EventArgs e)
	{
		var i = this.grid.FocusedRow;
		lock (this.documentTable.DesignDataModificationLock) {
			// AddColumns is given a count one above the current one, which appends the new
			// column at the end of the list.
			this.documentTable.AddColumns (this.documentTable.Columns.Count + 1, false);
			// set properties from previous column
			var column = this.documentTable.Columns[this.documentTable.Columns.Count - 1];
			// Styles and fonts are copied from the focused column by writing each to a string and
			// loading it, provided the focused column existed before the add.
			if (i >= 0 && i < this.documentTable.Columns.Count - 1) {
				var prevColumn = this.documentTable.Columns[i];
				column.HeaderStyle.LoadFromString (prevColumn.HeaderStyle.ToString ());
				column.ItemStyle.LoadFromString (prevColumn.ItemStyle.ToString ());
				column.FooterStyle.LoadFromString (prevColumn.FooterStyle.ToString ());
				column.HeaderFont.LoadFromString (prevColumn.HeaderFont.ToString ());
				column.ItemFont.LoadFromString (prevColumn.ItemFont.ToString ());
				column.FooterFont.LoadFromString (prevColumn.FooterFont.ToString ());
			}
			// For example, with 3 columns and row 0 focused: after the add there are 4, the new
			// one at index 3 takes row 0's styles and moves to index 1, and i becomes 1. With row
			// 2 focused, 3 is not below 3, so the column stays last and i becomes 3.
			if (i >= 0 && i + 1 < this.documentTable.Columns.Count - 1) {
				this.documentTable.Columns.RemoveAt (this.documentTable.Columns.Count - 1);
				this.documentTable.Columns.Insert (i + 1, column);
				++i;
			} else {
				i = this.documentTable.Columns.Count - 1;
			}
		}
		this.SelectRow (i);
	}

	private void BtnRemoveColumn_Clicked(object sender, EventArgs e)
	{
		var i = this.grid.FocusedRow;
		// No focus or row 0 returns early, so the first column is never removed here.
		if (i <= 0)
			return;
		lock (this.documentTable.DesignDataModificationLock) {
			this.documentTable.Columns.RemoveAt (i);
		}
		// The selection is clamped to the new last index. Removing index 3 of 4 columns selects
		// index 2.
		this.SelectRow (i > this.documentTable.Columns.Count - 1 ? this.documentTable.Columns.Count - 1 : i);
	}

	private void BtnMoveDown_Clicked(object sender, EventArgs e)
	{
		var i = this.grid.FocusedRow;
		// No focus, or the last row, has nowhere to move down to.
		if (i < 0 || i >= this.documentTable.Columns.Count - 1)
			return;
		lock (this.documentTable.DesignDataModificationLock) {
			var column = this.documentTable.Columns[i];
			this.documentTable.Columns.RemoveAt (i);
			this.documentTable.Columns.Insert (i + 1, column);
		}
		this.SelectRow (i + 1);
	}

	void SelectRow(int? rowIndex)
	{
		// modelChanged is raised before reloading so that the form's next value change triggers a
		// reallocation. A null index reloads without changing the selection.
		this.modelChanged = true;
		this.LoadGridData ();
		if (rowIndex == null)
			return;
		this.grid.Selection.Clear ();
		this.grid.Selection.Select (rowIndex.Value);
		this.grid.FocusRow (rowIndex.Value, true);
	}

	private void BtnClose_Clicked(object sender, EventArgs e)
	{
		this.dlgEditTableColumns.Respond (Gtk.ResponseType.Close);
	}

	private void Form_SelectionChanged(object sender, EventArgs e)
	{
		// The table is reallocated only once per batch of structural edits, and the grid is always
		// reloaded.
		if (this.modelChanged) {
			this.documentTable.QueueAllocate ();
			this.modelChanged = false;
		}
		this.LoadGridData ();
	}

	public override void Dispose()
	{
		base.Dispose();

		this.documentTable.ColumnTemplateChanged -= this.DocumentTable_ColumnDefinitionChanged;
		// Every text box in every header template is unsubscribed, which covers the one
		// HeaderChanged last bound.
		foreach (TableColumn column in this.documentTable.Columns) {
			foreach (TextBox tb in FormDrawableContainer.GetTextBoxes(column.HeaderTemplate)) {
				tb.PropertyChanged -= this.HeaderText_PropertyChanged;
			}
		}
		this.form.RemoveValueChanged (this.Form_SelectionChanged);
	}

	#endregion
}
