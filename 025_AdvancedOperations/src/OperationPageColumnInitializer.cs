using System;
using System.Collections.Generic;
using System.Linq;

using Gtk;
using Item = Warehouse.Business.Entities.Item;

using Mono.Addins;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;

// This is a cell initializer addin that catches a click on the N column of an operation's
// grid. It allows the user to select an alternative measure unit for the currently selected
// item, if such exist, recalculates the price and measure ratio, and puts the new unit
// into the detail.
[Extension("/Warehouse/Presentation/WbpOperationBase/InitializeColumn")]
sealed class OperationPageColumnInitializer: IOperationPageColumnInitializer {
	/// <summary>
	/// Keyed by column so the click handler can find the page, grid and which grid (second or
	/// first) it belongs to; entries are removed in Deinitialize.
	/// </summary>
	readonly Dictionary<Warehouse.Component.ListView.Column, ObjectsContainer<WbpOperationBase, ListView, bool>> listItemCellButton = new Dictionary<Warehouse.Component.ListView.Column, ObjectsContainer<WbpOperationBase, ListView, bool>>();

	public OperationPageColumnInitializer() {}

	public void Initialize(WbpOperationBase page, ListView listView, Column column, bool isSecond) {
		if (column.ListCell.PropertyName != "ItemNumberListCell")
			return;
		
		listItemCellButton[column] = new ObjectsContainer<WbpOperationBase, ListView, bool>(page, listView, isSecond);

		// Unsubscribing first keeps a column that is initialized twice from firing the handler
		// twice.
		column.ButtonPressEvent -= listItemCellButton_ButtonPressEvent;
		column.ButtonPressEvent += listItemCellButton_ButtonPressEvent;
	}

	public void Deinitialize(ListView listView) {
		if (listView == null) return;
		// Removes the handler from every column of the grid, not only the item number column, so
		// unhandled columns are harmless no-ops.
		foreach (Column c in listView.ColumnController) {
			c.ButtonPressEvent -= listItemCellButton_ButtonPressEvent;
			listItemCellButton.Remove(c);
		}
	}

	void listItemCellButton_ButtonPressEvent(object o, CellButtonEventArgs e) {
		ObjectsContainer<WbpOperationBase, ListView, bool> v;
		if (!listItemCellButton.TryGetValue((Warehouse.Component.ListView.Column)o, out v))
			return;

		var page = v.Value1;
		var listView = v.Value2;
		bool isSecond = v.Value3;

		// A click on a cell other than the one being edited evaluates and closes the open editor
		// first.
		if (listView.EditedCell != e.Cell) {
			page.CurrentColumnEvaluate();
			listView.CancelCellEdit();
		}
		
		// When you are editing a grid operation controller item colum, and then click the N button, the
		// current cell editor is not getting saved, instead it just loses focus. This option fixes that.
		if (isSecond)
			page.EditSecondGridCell(-1, -1);
		else
			page.EditGridCell(-1, -1);

		// Only a double click on an editable grid opens the unit chooser; single clicks stop here
		// after the edit is committed.
		if (listView.DisableEdit || e.EventButton.Type != Gdk.EventType.TwoButtonPress)
			return;

		// check the add-on license
		if (!LicensedItemTypeManager.CheckAddonLicense(true))
			return;
		
		var operationDetails = isSecond
			// ReSharper disable PossibleMultipleEnumeration -- This enumeration is evaluated only once by calling the conversion below
			? page.Operation.AdditionalDetailsBase.ToList()
			: page.Operation.DetailsBase.ToList();

		int row = e.Cell.Row;

		// The clicked row can be past the last detail, such as an empty new row; there is nothing
		// to reprice then.
		if (operationDetails.Count - 1 < row)
			return;

		var operationDetail = operationDetails[row];
		// ReSharper restore PossibleMultipleEnumeration

		var item = Item.Cache.GetById(operationDetail.ItemId);
		if (item == null || !item.HasAddonUnitItems)
			return;
		
		var currentUnit = operationDetail.MUnitName;
		
		var list = item.GetPresentations().Where(o => o.IsAddonUnitItem).ToList();
		
		if (list.Count == 0)
			return;

		Item selectedItem;
		using (var dialogWindow = new ChooseMeasUnitDialog(item, list.ToArray(), currentUnit, operationDetail.MeasureRatio)) {
			if (dialogWindow.Run() != ResponseType.Ok)
				return;
			
			selectedItem = dialogWindow.GetSelectedItem();
		}
			
		// Scales the original price to the new unit. Example: price 10 at ratio 1, new unit ratio
		// 12 gives 10 * 12 / 1 = 120.
		var coefficient = operationDetail.OriginalPriceIn * selectedItem.MUnitRatio / operationDetail.MeasureRatio;
		
		// The coefficient is computed before the item evaluation, which may replace the detail's
		// ratio and price.
		if (isSecond)
			page.SecondItemColumnEvaluate(row, selectedItem, true);
		else
			page.ItemColumnEvaluate(row, selectedItem, true);
		operationDetail.OriginalPriceInEvaluate(coefficient);
	}
}
