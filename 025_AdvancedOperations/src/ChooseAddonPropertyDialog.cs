/*
 * Shows a single-choice list of the item property editors the user may pick, leaving out those
 * whose type ids the caller passes in, and lets the caller read the chosen editor after the dialog
 * closes. The constructor fills the properties list before calling Initialize, because
 * InitializeForm builds the grid on a BindingListModel over that list. Once the grid is realized,
 * its first row is selected and focused. The arrow keys move the single selection, and activating
 * a row works like pressing OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Gtk;
using Glade;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Key = Gdk.Key;
using RowActivatedArgs = Warehouse.Data.RowActivatedArgs;

internal sealed class ChooseAddonPropertyDialog : DialogBase
{
	/// <summary>
	/// Each pair holds an editor and its Name. The grid's only column binds to "Value", so it shows
	/// the name, and GetSelectedProperty reads the editor back through "Key".
	/// </summary>
	private readonly List<KeyValuePair<ItemPropertyEditor, string>> properties;
	[Widget]
	private Dialog dlgChooseAddonProperty;
	[Widget]
	private ScrolledWindow scwGrid;
	[Widget]
	private Button btnOK;
	[Widget]
	private Button btnCancel;

	private ListView grid;

	public ChooseAddonPropertyDialog(HashSet<Guid> excludedTypeIds)
	{
		// Keeps only editors marked UserSelectable whose TypeId is not in excludedTypeIds. For
		// example, with three selectable editors and one of their type ids excluded, the list
		// holds two pairs.
		properties = (from editor in ItemPropertyEditor.GetAll()
		where editor.UserSelectable && !excludedTypeIds.Contains(editor.TypeId)
		select editor).Select((ItemPropertyEditor editor) => new KeyValuePair<ItemPropertyEditor, string>(editor, editor.Name)).ToList();
		Initialize();
	}

	public override Dialog DialogControl
	{
		get
		{
			return dlgChooseAddonProperty;
		}
	}

	public ItemPropertyEditor GetSelectedProperty()
	{
		// Looks up the row at FocusedRow in the grid's model and returns the "Key" member of that
		// pair, which is the editor itself.
		return (ItemPropertyEditor)((IListModel<KeyValuePair<ItemPropertyEditor, string>>)grid.Model)[grid.FocusedRow, "Key"];
	}

	protected override void InitializeForm()
	{
		ComponentHelper.LoadLocalGlade(this, "GeneralDialogs.glade", "dlgChooseAddonProperty");
		dlgChooseAddonProperty.Icon = FormHelper.LoadImage("OpenDocument.gif").Pixbuf;

		btnOK.SetChildImage(FormHelper.LoadImage("Small.Icons.OK.gif"));
		btnCancel.SetChildImage(FormHelper.LoadImage("Small.Icons.Cancel.gif"));
		// The grid is built before base.InitializeForm and the strings run, so it exists for
		// everything that follows.
		InitializeGrid();

		base.InitializeForm();
		InitializeFormStrings();
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();

		dlgChooseAddonProperty.Title = Translator.GetString("Choose Product Property");
		btnOK.SetChildLabelText(Translator.GetString("Select"));
		btnCancel.SetChildLabelText(Translator.GetString("_Cancel"));
	}

	private void InitializeGrid()
	{
		grid = new ListView
		{
			Name = "grdProperties"
		};
		scwGrid.Add(grid);
		grid.Show();
		grid.WidthRequest = 300;
		grid.HeightRequest = 200;

		ColumnController colums = new ColumnController
		{
			new Column(null, "Value", 0.2, null)
			{
				MinWidth = 70, 
				ListCell =
				{
					IsEditable = false
				}
			}
		};
		grid.ColumnController = colums;
		grid.Model = new BindingListModel<KeyValuePair<ItemPropertyEditor, string>>(properties);
		grid.AllowSelect = true;
		grid.AllowMultipleSelect = false;
		grid.CellsFucusable = false;
		grid.RulesHint = true;
		grid.HeaderVisible = false;
		grid.Realized += grid_Realized;
		// Up and Down quietly clear the selection and then select the neighbouring row, bounded by
		// 0 and Count - 1. On row 0, Up does nothing. Any other key returns without acting.
		grid.CellKeyPressEvent += delegate(object o, CellKeyPressEventArgs ea)
		{
			switch (ea.GdkKey)
			{
			case Key.Up:
			case Key.KP_Up:
				if (grid.FocusedRow > 0)
				{
					grid.Selection.QuietClear();
					grid.Selection.Select(grid.FocusedRow - 1);
				}
				break;
			case Key.Down:
			case Key.KP_Down:
				if (grid.FocusedRow < grid.Model.Count - 1)
				{
					grid.Selection.QuietClear();
					grid.Selection.Select(grid.FocusedRow + 1);
				}
				break;
			default:
				return;
			}
		};
		// A row activation goes through btnOK, so it ends in the same Ok response as the button.
		grid.RowActivated += delegate(object o, RowActivatedArgs ea)
		{
			btnOK.Click();
		};
	}

	private void FocusFirstRow()
	{
		grid.GrabFocus();
		// With an empty list the grid only takes focus, and no row is selected.
		if (properties.Count <= 0)
		{
			return;
		}
		grid.Selection.Select(0);
		grid.FocusRow(0, true);
	}

	private void btnOK_Clicked(object o, EventArgs ea)
	{
		dlgChooseAddonProperty.Respond(ResponseType.Ok);
	}

	private void btnCancel_Clicked(object o, EventArgs ea)
	{
		dlgChooseAddonProperty.Respond(ResponseType.Cancel);
	}

	/// <summary>
	/// Selecting row 0 waits until the grid is realized.
	/// </summary>
	private void grid_Realized(object o, EventArgs ea)
	{
		FocusFirstRow();
	}
}
