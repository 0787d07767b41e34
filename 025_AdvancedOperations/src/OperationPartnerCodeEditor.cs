/*
 * Adds a column to operation dialogs' details grid that shows, for each detail row, its item's
 * partner codes for the operation's partner, joined with commas. Initialize keeps the dialog.
 * GetColumn builds a text cell whose text handler reads that dialog's current operation each time
 * a cell is drawn. TryCustomAttachColumn places the column just before the unit column when one
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Mono.Addins;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;

[Extension("/Warehouse/Presentation/OperationPropertyEditor")]
internal sealed class OperationPartnerCodeEditor : OperationPropertyEditor
{
	/// <summary>
	/// Set by Initialize; the cell text handler dereferences it, so Initialize has to run before
	/// the grid draws any cell.
	/// </summary>
	private WbpOperationBase _operationDialog;

	public override bool AppliesToDetailsGrid => true;

	public override string Key => "partner_code";

	public override string Name => Translator.GetString("Partner Code");

	public override int Order => 4;

	public OperationPartnerCodeEditor()
	{
	}

	public override void Initialize(WbpOperationBase o, List<Button> topButtons)
	{
		_operationDialog = o;
	}

	public override Column GetColumn(GridNavigator o)
	{
		var cell = new CellText(string.Empty);
		cell.ObjectToStringRequest += CellOnObjectToStringRequest;

		return new Column(Translator.GetString("Product Code"), cell, 0.1)
		{
			MinWidth = 70
		};
	}

	public override bool TryCustomAttachColumn(ColumnController o, Column col)
	{
		// Finds the column bound to "unit"; inserting at its index puts this column directly in
		// front of it, and returning false leaves placement to the caller.
		int index = o.ToList().FindIndex(delegate (Column cl)
		{
			return cl.ListCell.PropertyName == "unit";
		});
		if (index < 0)
		{
			return false;
		}

		o.Insert(index, col);
		return true;
	}

	private void CellOnObjectToStringRequest(object sender, TextRequestEventArgs eventArgs)
	{
		var op = _operationDialog.Operation;
		var detail = (OperationDetail)eventArgs.Obj;
		// Loads the item from the cache when the detail has none, and stores it on the detail so
		// later draws reuse it.
		var item = detail.Item ?? (detail.Item = Warehouse.Business.Entities.Item.Cache.GetById(detail.ItemId));
		// Keeps only codes for the operation's partner and drops blank ones, so "A1", " ", "B2"
		// shows as "A1,B2"; a missing item shows empty text.
		eventArgs.Text = item != null
			? string.Join(",", item.Properties.OfType<Warehouse.Business.Entities.ItemPartnerCodeProperty>().Where(o => o.PartnerId == op.PartnerId).Select(o => o.StringValue).Where(o => !string.IsNullOrWhiteSpace(o)))
			: string.Empty;
	}
}
