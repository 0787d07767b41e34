/*
 * Adds an editable percent discount column to the operation details grid. The host calls
 * Initialize with the operation page and GetColumn with the grid navigator; both stored values are
 * needed when a cell is evaluated. Key presses and edit ends both go through _evaluateColumn,
 * which applies the parsed percent to the row and keeps it only when the operation page accepts
 * the resulting discount.
 */
using System.Collections.Generic;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;

[Extension ("/Warehouse/Presentation/OperationPropertyEditor")]
sealed class PercentDiscountPropertyEditor : OperationPropertyEditor
{
	WbpOperationBase _operation;
	GridNavigator _navigator;

	public PercentDiscountPropertyEditor ()
	{
	}

	public override bool AppliesToDetailsGrid {
		get {
			return true;
		}
	}

	public override string Key {
		get {
			return StringResolver.ResolveString (-1290993205);
		}
	}

	public override int Order {
		get {
			return 13;
		}
	}

	public override string Name {
		get {
			return Translator.GetString ("Disc. %");
		}
	}

	public override bool CheckAvailableFor (OperationType operationType)
	{
		// Shown for every operation type except stock migration, and only while percent discounts
		// are enabled.
		return operationType != OperationType.StockMigration && BusinessDomain.AppConfiguration.EnablePercentDiscounts;
	}

	public override void Initialize (WbpOperationBase operation, List<Button> buttons)
	{
		_operation = operation;
	}

	public override Column GetColumn (GridNavigator navigator)
	{
		// Stored for _evaluateColumn, which reads the row from this navigator's grid model, so
		// GetColumn must run before any cell is evaluated.
		this._navigator = navigator;

		CellTextPercent cell = new CellTextPercent (StringResolver.ResolveString (-1290993205)) { IsEditable = true };
		Column column = new Column (Translator.GetString ("Discount (5)"), cell, 0.1) { MinWidth = 70 };
		column.KeyPressEvent += _cellEvaluateKey;
		column.ButtonPressEvent += (id, as_) => {
			// Evaluates the column being edited before moving the edit to the clicked cell, so a
			// pending value is not lost.
			_operation.CurrentColumnEvaluate ();
			_operation.EditGridCell (as_.Cell.Row, as_.Cell.Column);
		};
		column.CellEditEnd += _cellEvaluate;
		return column;
	}

	bool _evaluateColumn (CellPosition position, string text)
	{
		OperationDetail operation = (OperationDetail)_navigator.Grid.Model [position.Row];
		// Saved so the previous percent can be restored if the operation page rejects the new
		// discount.
		double backup = operation.CumulativeDiscount5;
		operation.CumulativeDiscount5 = Percent.ParseExpression (text);
		// Marks the discount as entered by hand before reading Discount.
		operation.ManualDiscount = true;
		double newValue = operation.Discount;
		// CheckDiscountPercent may change newValue through ref; the value it leaves is the one
		// applied.
		if (_operation.CheckDiscountPercent (operation, ref newValue))
			operation.SetDiscount (newValue);
		else
		{
			// Es un caso especial: ManualDiscount tiene preferencia al calcular el descuento,
			// por eso hay que rechazar el cambio, porque si no sería equivalente a un mal valor
			// de ese campo.
			operation.CumulativeDiscount5 = backup;
		}
		// Returns true whether or not the value was accepted, so the edit always counts as
		// handled.
		return true;
	}

	void _cellEvaluateKey (object o, CellKeyPressEventArgs args)
	{
		_navigator.ColumnKeyPress (args, _evaluateColumn);
	}

	void _cellEvaluate (object o, CellEditEndEventArgs args)
	{
		// A null new value is treated as an empty string before parsing.
		args.Result = _evaluateColumn (args.Cell, (args.NewValue ?? string.Empty).ToString ());
	}
}
