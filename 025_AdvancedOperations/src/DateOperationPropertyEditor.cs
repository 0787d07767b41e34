/*
 * Base for operation property editors that let the user enter dates in details-grid cells, either
 * by typing or by picking from a ChooseDate dialog. Subclasses decide whether a time part is kept
 * and how a date is stored for a row, and they must assign Navigator. Initialize stores the
 * operation that the cell handlers use, so it must run before any cell event. Double-clicks and
 * key presses both go through the Navigator, with ParseCellDate handling typed text and
 * ChooseDateValue handling the picker.
 */
using System;
using System.Collections.Generic;
using Gdk;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Warehouse.Component;
using Warehouse.Business.Entities;

abstract class DateOperationPropertyEditor : OperationPropertyEditor
{
    private WbpOperationBase operationBase;
    /// <summary>
    /// Assigned by subclasses; every handler here dereferences it without a null check.
    /// </summary>
    protected GridNavigator Navigator;

    protected abstract bool UsesDateTime ();

    protected abstract void SetDateValue (int row, DateTime date);

    /// <summary>
    /// The current cell text is parsed as a date only. Cancelling puts the same cell back into edit
    /// mode. Confirming stores the picked date and moves on as if Return had been pressed.
    /// </summary>
    private void ChooseDateValue (string value, bool force)
    {
        var grid = Navigator.Grid;
        object cellValue = grid.EditedCellValue;
        var date = BusinessDomain.GetDateValue (cellValue == null ? string.Empty : cellValue.ToString ());
        using (var dialog = new ChooseDate ())
            {
				// MinValue means the cell held no parsable date, so the dialog keeps its own
				// default selection.
				if (date != DateTime.MinValue)
					dialog.Selection = date;
				if (dialog.Run () != Gtk.ResponseType.Ok)
					{
                        operationBase.EditGridCell (grid.EditedCell.Row, grid.EditedCell.Column);
						return;
					}
				SetDateValue (grid.EditedCell.Row, dialog.Selection);
				Navigator.EditNext (grid.EditedCell.Column, grid.EditedCell.Row, Gdk.Key.Return);
			}
	}

    protected void OnCellButtonClicked (object sender, CellButtonEventArgs args)
    {
        operationBase.CurrentColumnEvaluate ();
        if (!operationBase.EditGridCell (args.Cell.Row, args.Cell.Column))
            return;
        // A single click only starts editing; the chooser opens on a double-click and only when
        // editing is allowed.
        if (Navigator.Grid.DisableEdit || args.EventButton.Type != Gdk.EventType.TwoButtonPress)
            return;
        var cellValue = Navigator.Grid.EditedCellValue;
        Navigator.ChooseCellValue (ParseCellDate, ChooseDateValue, (cellValue == null ? null : cellValue.ToString ()) ?? string.Empty);
    }

    protected void OnCellKeyPressed (object sender, CellKeyPressEventArgs args)
    {
        Navigator.ColumnKeyPress (args, ParseCellDate, ChooseDateValue);
    }

    protected DateOperationPropertyEditor () : base ()
    {
    }

    protected WbpOperationBase GetOperation ()
    {
        return operationBase;
    }

    public override bool AppliesToDetailsGrid {
        get {
            return true;
          }
    }

    public override void Initialize (WbpOperationBase operation, List<Gtk.Button> buttons)
	{
        operationBase = operation;
	}

    protected string FormatDate (OperationProperty property)
    {
        // A null property, a missing value or MinValue all show as an empty cell.
        if (property == null || !property.DateValue.HasValue || property.DateValue == DateTime.MinValue)
            return string.Empty;
        try
        {
            var udate = UsesDateTime () ? BusinessDomain.GetFormattedDateTime (property.DateValue.Value) : BusinessDomain.GetFormattedDate (property.DateValue.Value);
             return udate;
        }
        catch
        {
            // A formatting exception yields a fixed resolved string instead of propagating.
            return StringResolver.ResolveString (-1290989695);
        }
    }

    protected bool ParseCellDate (CellPosition position, string text)
    {
        // Always reports success, so any typed text is accepted and stored as whatever the parser
        // returns.
        SetDateValue (position.Row, UsesDateTime () ? BusinessDomain.GetDateTimeValue (text) : BusinessDomain.GetDateValue (text));
        return true;
    }
}
