/*
 * Adds an editable transferred-lot column to an operation's details grid and keeps each detail's
 * TransferredLot property in step with it. When the grid asks for a cell's text, the detail's
 * property is looked up; if OperationRules.IsDetailFilteredOut approves the detail, the property
 * is created if missing and filled from the lot that OperationRules.GetLot resolves. Typed edits
 * and finished in-place edits both end in OnCellEdited, which writes the new text back to the
 * detail in the grid's model. Initialize must supply the editor and GetColumn the grid before any
 * text request or edit uses them.
 */
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;
using Warehouse.Data;

[Extension ("/Warehouse/Presentation/OperationPropertyEditor")]
sealed class LotNameEditor: OperationPropertyEditor
{
	/// <summary>
	/// Set by Initialize; its Operation is passed to the lot rules and it drives cell editing when
	/// a cell is clicked.
	/// </summary>
	WbpOperationBase editor;
	/// <summary>
	/// Stored by GetColumn so that OnCellEdited can find the edited row's detail in the grid model.
	/// </summary>
	GridNavigator grid;
	/// <summary>
	/// Starts at -1 and is then replaced by the source location id from each GetLot call, so every
	/// filter check sees the value from the previous lookup.
	/// </summary>
	long itemIdForHighlight = -1;

	public override bool AppliesToDetailsGrid {
		get { return true; }
	}

	public override string Key {
		get { return Transfer.PropertyKeys.TransferredLot; }
	}

	public override string Name {
		get { return Translator.GetString (Transfer.PropertyKeys.TransferredLot); }
	}

	public override int Order {
		get { return 16; }
	}

	public override bool CheckAvailableFor (OperationType operationType)
	{
		if (operationType == OperationType.DocumentedDisposal)
			return false;

		// The column is offered only while the configuration does not allow item lot names;
		// documented disposals never get it.
		return !BusinessDomain.AppConfiguration.AllowItemLotName;
	}

	public override void Initialize (WbpOperationBase editor, List<Button> buttons)
	{
		this.editor = editor;
	}

	public override Warehouse.Component.ListView.Column GetColumn (GridNavigator grid)
	{
		this.grid = grid;

		// The same handler answers both display and edit text, so an edit opens with the text
		// already shown in the cell.
		var cell = new CellText (string.Empty) { IsEditable = true };
		cell.ObjectToStringRequest += CellOperationDetailObjectToStringRequest;
		cell.ObjectToEditStringRequest += CellOperationDetailObjectToStringRequest;

		var column = new Warehouse.Component.ListView.Column (
			Translator.GetString (Transfer.PropertyKeys.TransferredLot),
			cell,
			0.1) {
				MinWidth = 70
			};
		column.KeyPressEvent += OperationDetailLotKeyPress;
		// Evaluates the column that currently has focus before opening an in-place editor on the
		// clicked cell.
		column.ButtonPressEvent += (sender, e) => {
			this.editor.CurrentColumnEvaluate ();
			this.editor.EditGridCell (e.Cell.Row, e.Cell.Column);
		};
		column.CellEditEnd += OperationDetailLotEditEnd;

		return column;
	}

	void CellOperationDetailObjectToStringRequest (object sender, TextRequestEventArgs e)
	{
		var detail = (OperationDetail)e.Obj;

		OperationProperty property = detail.Properties.FirstOrDefault (o => o.Key == Transfer.PropertyKeys.TransferredLot);

		// Only approved details get a property created and refreshed; others show whatever
		// StringValue they already hold, or empty text if they have none.
		if (OperationRules.IsDetailFilteredOut (detail, property, editor, itemIdForHighlight)) {
			if (property == null) {
				property = new OperationProperty { Key = Transfer.PropertyKeys.TransferredLot  };
				detail.Properties.Add (property);
			}

			UpdateLotPropertyStringValue (detail, property);
		}

		e.Text = property?.StringValue ?? string.Empty;
	}

	void UpdateLotPropertyStringValue (OperationDetail detail, OperationProperty property)
	{
		// Besides the lot, GetLot hands back the source location id through its out parameter.
		Lot lot = OperationRules.GetLot (detail, editor?.Operation, out long sourceLocationId);
		property.IntValue = detail.ItemId;
		itemIdForHighlight = sourceLocationId;
	
		// A missing lot or a default-named lot leaves StringValue untouched, so a newly created
		// property stays empty and its cell shows empty text.
		if (lot != null && !Lot.IsDefaultLot (lot.Name)) {
			property.StringValue = lot.Name;
		}
	}

	bool OnCellEdited (CellPosition cell, string newValue)
	{
		// The cell's row number indexes the grid model directly, so the model's rows must be
		// OperationDetail objects.
		OperationDetail detail = (OperationDetail)grid.Grid.Model [cell.Row];
		// A null value is stored as an empty string, so clearing a cell never leaves a null lot
		// name.
		detail.SetPropertyValue (Transfer.PropertyKeys.TransferredLot, newValue ?? string.Empty);
		return true;
	}

	void OperationDetailLotKeyPress (object sender, CellKeyPressEventArgs e)
	{
		grid.ColumnKeyPress (e, OnCellEdited);
	}

	/// <summary>
	/// Not editable when the editor asks the column to become read-only.
	/// </summary>
	public override void OnSetReadOnly (Warehouse.Component.ListView.Column column)
	{
		column.ListCell.IsEditable = false;
	}

	void OperationDetailLotEditEnd (object sender, CellEditEndEventArgs e)
	{
		// A null edit result becomes empty text before it is stored; the returned true is reported
		// back as the edit result.
		e.Result = OnCellEdited (e.Cell, (e.NewValue ?? string.Empty).ToString ());
	}
}
