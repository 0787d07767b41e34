using System;
using System.Collections.Generic;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;

/// <summary>
/// Base of the details-grid columns that keep a value on each line's properties under
/// <see cref="OperationPropertyEditor.Key"/>: the text typed in the cell is saved on the line, and
/// where the editor allows dates (<see cref="CanEditDate"/>) a double click or the choose key opens
/// the date chooser, whose date the editor stores through <see cref="SetDateValue"/>.
/// </summary>
abstract class PropertyEditor : OperationPropertyEditor
{
	/// <summary>The navigator of the grid the column was made for (set in GetColumn).</summary>
	protected GridNavigator navigator;
	WbpOperationBase page;

	public override bool AppliesToDetailsGrid => true;

	public override void Initialize (WbpOperationBase operation, List<Button> buttons)
	{
		page = operation;
	}

	/// <summary>The operation page the editor's column is on.</summary>
	protected WbpOperationBase GetNavigator ()
	{
		return page;
	}

	protected abstract bool CanEditDate ();

	protected abstract void SetDateValue (int row, DateTime value);

	/// <summary>The text a line's property shows: its date where it holds one, else its text.</summary>
	protected string GetObjPropText (OperationProperty property)
	{
		if (property?.DateValue is DateTime date)
			return BusinessDomain.GetFormattedDate (date);
		return property?.StringValue ?? string.Empty;
	}

	/// <summary>Saves the text typed in the cell on its line, a date where dates are edited and the text is one; always accepted.</summary>
	protected bool ValidateAndSave (CellPosition cell, string text)
	{
		if (cell.Row < 0 || cell.Row >= navigator.Grid.Model.Count)
			return false;
		DateTime date = CanEditDate () ? BusinessDomain.GetDateValue (text) : DateTime.MinValue;
		if (date != DateTime.MinValue)
			SetDateValue (cell.Row, date);
		else
			((OperationDetail) navigator.Grid.Model [cell.Row]).SetPropertyValue (Key, text);
		return true;
	}

	protected void ValidateInput (object sender, CellKeyPressEventArgs args)
	{
		navigator.ColumnKeyPress (args, ValidateAndSave, CanEditDate () ? ChooseDate : (Action<string, bool>) null);
	}

	/// <summary>A click starts editing the cell; a double click on a date cell opens the date chooser.</summary>
	protected void BeginEdit (object sender, CellButtonPressEventArgs args)
	{
		if (page != null) {
			page.CurrentColumnEvaluate ();
			if (!page.EditGridCell (args.Cell.Row, args.Cell.Column))
				return;
		}
		if (CanEditDate () && !navigator.Grid.DisableEdit && args.EventButton != null && args.EventButton.Type == Gdk.EventType.TwoButtonPress)
			navigator.ChooseCellValue (ValidateAndSave, ChooseDate, Convert.ToString (navigator.Grid.EditedCellValue) ?? string.Empty);
	}

	void ChooseDate (string text, bool valid)
	{
		ListView grid = navigator.Grid;
		CellPosition cell = grid.EditedCell;
		using (var dialog = new ChooseDate ()) {
			DateTime date = BusinessDomain.GetDateValue (text ?? string.Empty);
			if (date != DateTime.MinValue)
				dialog.Selection = date;
			if (dialog.Run () != ResponseType.Ok)
				return;
			SetDateValue (cell.Row, dialog.Selection);
			navigator.EditNext (cell.Column, cell.Row, Gdk.Key.Return);
		}
	}
}
