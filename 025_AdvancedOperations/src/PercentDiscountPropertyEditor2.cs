/*
 * Adds an editable "Percent" column to operation detail grids. Initialize must run first, because
 * edits call back into the stored page. GetColumn stores the grid navigator that evaluate reads
 * rows from. An edit parses the percent and lets the page validate the resulting discount. The
 * detail then either takes the discount or gets its old percent back.
 */
using System.Collections.Generic;

using Mono.Addins;
using Gtk;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;
using Warehouse.Component.ListView;

[Extension("/Warehouse/Presentation/OperationPropertyEditor")]
internal sealed class PercentDiscountPropertyEditor2 : OperationPropertyEditor
{
	private WbpOperationBase operationForm;
	private GridNavigator columnNavigator;

	public PercentDiscountPropertyEditor2()
	{
	}

	public override bool AppliesToDetailsGrid
	{
		get { return true; }
	}

	public override string Key
	{
		get { return "Percent"; }
	}

	public override string Name
	{
		get { return Translator.GetString("Percent"); }
	}

	public override int Order
	{
		get { return 9; }
	}

	/// <summary>
	/// Never offered for proforma invoices. For every other type it follows the percent-discount
	/// setting.
	/// </summary>
	public override bool CheckAvailableFor(Warehouse.Data.OperationType type)
	{
		if (type == Warehouse.Data.OperationType.ProformaInvoice)
			return false;

		return Warehouse.Business.BusinessDomain.AppConfiguration.EnablePercentDiscounts;
	}

	public override void Initialize(WbpOperationBase operationPage, List<Gtk.Button> buttons)
	{
		this.operationForm = operationPage;
	}

	public override Warehouse.Component.ListView.Column GetColumn(GridNavigator operationGrid)
	{
		columnNavigator = operationGrid;

		CellTextPercent cell = new CellTextPercent("CumulativeDiscount1")
		{
			IsEditable = true
		};

		Column column = new Column(Translator.GetString("Percent"), cell, 0.1)
		{
			MinWidth = 70
		};

		column.KeyPressEvent += ColOnKeyPressEvent;
		// A click first commits the current column's pending value and then starts editing the
		// clicked cell.
		column.ButtonPressEvent += delegate(object sender, CellButtonPressEventArgs args)
		{
			operationForm.CurrentColumnEvaluate();
			operationForm.EditGridCell(args.Cell.Row, args.Cell.Column);
		};
		column.CellEditEnd += delegate(object sender, CellEditEndEventArgs args)
		{
			// A null new value becomes an empty string before parsing.
			args.Result = evaluate(args.Cell, (args.NewValue ?? string.Empty).ToString());
		};

		return column;
	}

	private bool evaluate(CellPosition position, string number)
	{
		OperationDetail detail = (OperationDetail)columnNavigator.Grid.Model[position.Row];

		// Kept so that a rejected percent can be rolled back.
		double oldCumulativeValue = detail.CumulativeDiscount1;

		detail.CumulativeDiscount1 = Warehouse.Business.Percent.ParseExpression(number);
		// This stays true even when the check below rejects the value.
		detail.ManualDiscount = true;

		double newDiscountValue = detail.Discount;

		// The page may change newDiscountValue through ref. The adjusted value is what gets
		// applied.
		bool result = operationForm.CheckDiscountPercent(detail, ref newDiscountValue);

		if (result)
		{
			detail.SetDiscount(newDiscountValue);
		}
		else
		{
			detail.CumulativeDiscount1 = oldCumulativeValue;
		}
		// Returns true whether the check accepted or rejected the value.
		return true;
	}

	private void ColOnKeyPressEvent(object sender, CellKeyPressEventArgs args)
	{
		columnNavigator.ColumnKeyPress(args, evaluate, null);
	}
}
