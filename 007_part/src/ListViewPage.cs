/*
 * Shows a collection passed to Apply as a read-only, two-column list inside a scrollable
 * container. The constructor builds the widgets once, so Apply only replaces the list's model.
 * Read returns a fresh instance of the option type and does not take anything from the list.
 */
using System;
using Warehouse.Business;
using Warehouse.Component.ListView;
using Warehouse.Data.Model;

internal sealed class ListViewPage : ConfigurableOption
{
	private ListView listView;

	public ListViewPage (Type optionType, string name) : base (optionType, name)
	{
		InitializeWidgets ();
	}

	#region METHODS

	private void InitializeWidgets ()
	{
		listView = new ListView { Name = LocalizedStrings.od (1678794240) };

		Gtk.ScrolledWindow scrolledWindow = new Gtk.ScrolledWindow
			{
				HscrollbarPolicy = Gtk.PolicyType.Automatic,
				VscrollbarPolicy = Gtk.PolicyType.Automatic
			};
		scrolledWindow.Add (listView);
		// Packing with expand and fill lets the scrolled list take the container's free space, and
		// the size requests set the smallest size at 160 by 100.
		container.PackStart (scrolledWindow, true, true, 1);
		container.HeightRequest = 100;
		container.WidthRequest = 160;
		scrolledWindow.Show ();
		listView.Show ();

		string firstColumnKey = LocalizedStrings.od (1678792732);
		string secondColumnKey = LocalizedStrings.od (1678790875);

		ColumnController columnController = new ColumnController ();
		// Each key is translated for the header text and is also passed as the column's other key
		// arguments; making the cell non-editable keeps the column display-only.
		Column firstColumn = new Column (Translator.GetString (firstColumnKey, null), firstColumnKey, 0.2, firstColumnKey) { MinWidth = 70 };
		firstColumn.ListCell.IsEditable = false;
		columnController.Add (firstColumn);

		Column secondColumn = new Column (Translator.GetString (secondColumnKey, null), secondColumnKey, 0.2, secondColumnKey) { MinWidth = 70 };
		secondColumn.ListCell.IsEditable = false;
		columnController.Add (secondColumn);

		listView.ColumnController = columnController;
		listView.AllowMultipleSelect = false;
		listView.CellsFucusable = true;
		listView.RulesHint = true;
		listView.SortColumnsHint = true;

		BuildLabel ();
	}

	public override void Apply (object value)
	{
		// The value must be enumerable, and each item becomes one row.
		listView.Model = new BindingListModel<object> (((System.Collections.IEnumerable) value).Cast<object> ());
	}

	public override object Read ()
	{
		// Uses the option type's parameterless constructor to build a new default instance.
		return Activator.CreateInstance (optionType);
	}

	#endregion
}
