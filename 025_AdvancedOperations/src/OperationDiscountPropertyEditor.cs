/*
 * Adds an editable percentage column keyed "OperationSubsidiaryCosts#Value" to operation detail
 * grids. The panel is captured in Initialize and the navigator in GetColumn. Key presses and
 * finished edits both go through OnCellValueEvaluate, which writes the parsed percent into the
 * row's CumulativeDiscount3 and lets the panel validate the resulting discount. Clicking a cell
 * evaluates the current column before moving editing to the clicked cell.
 */
using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;

[Extension("/Warehouse/Presentation/OperationPropertyEditor")]
sealed class OperationDiscountPropertyEditor : OperationPropertyEditor
{
	WbpOperationBase _panel;
	GridNavigator _navigator;

	public OperationDiscountPropertyEditor() : base() { }

	public override bool AppliesToDetailsGrid => true;
	public override string Key => "OperationSubsidiaryCosts#Value";
	public override string Name => Translator.GetString("Transport subsidiary costs (%)");
	public override int Order => 11;

	public override bool CheckAvailableFor(OperationType operation)
	{
		// The column is hidden for transport receipts. For any other operation it is shown only
		// when percent discounts are enabled.
		if(operation == OperationType.TransportReceipt) return false;

		return BusinessDomain.AppConfiguration.EnablePercentDiscounts;
	}

	public override void Initialize(WbpOperationBase panel, List<Gtk.Button> expenseButtons) => _panel = panel;

	public override Column GetColumn(GridNavigator navigator)
	{
		_navigator = navigator;

		var cell = new CellTextPercent(Key) { IsEditable = true };
		var column = new Column(Translator.GetString("Subsidiary cost (%)"), cell, 0.10) { MinWidth = 70 };
		column.KeyPressEvent += (sender, e) => _navigator.ColumnKeyPress(e, OnCellValueEvaluate);
		column.ButtonPressEvent += (sender, e) => {
			_panel.CurrentColumnEvaluate();
			_panel.EditGridCell(e.Cell.Row, e.Cell.Column);
		};
		// A null edited value is treated as an empty string before parsing.
		column.CellEditEnd += (sender, e) => e.Result = OnCellValueEvaluate(e.Cell, (e.NewValue ?? string.Empty).ToString());
		return column;
	}

	bool OnCellValueEvaluate(CellPosition cell, string value)
	{
		OperationDetail detail = (OperationDetail) _navigator.Grid.Model[cell.Row];
		// The previous value is kept so it can be restored if the panel rejects the discount.
		double original = detail.CumulativeDiscount3;

		detail.CumulativeDiscount3 = Percent.ParseExpression(value);
		detail.ManualDiscount = true;
		double discount = detail.Discount;
		// CheckDiscountPercent may adjust the discount through ref, and the adjusted value is the
		// one applied. On rejection only CumulativeDiscount3 is restored; ManualDiscount stays
		// true.
		if(_panel.CheckDiscountPercent(detail, ref discount)) {
			detail.SetDiscount(discount);
		} else {
			detail.CumulativeDiscount3 = original; // Reset to old.
		}
		// The method returns true in both branches, so the edit counts as handled even when it is
		// rejected.
		return true;
	}
}
