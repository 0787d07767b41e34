/*
 * Adds an editable percent-discount column to operation detail grids. It is available for every
 * operation type except Booking, and only when the configuration allows percent discounts.
 * Initialize keeps the page and GetColumn keeps the grid navigator. Both must run before any edit,
 * because ApplyDiscountPercent uses them. Key presses and finished cell edits both go through
 * ApplyDiscountPercent.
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
internal sealed class DiscountPercentEditor : OperationPropertyEditor
{
	private WbpOperationBase operationPage;
	private GridNavigator navigator;

	public override bool AppliesToDetailsGrid
	{
		get { return true; }
	}

	public override string Key
	{
		get { return StringResolver.ResolveString(-1290993632); }
	}

	public override string Name
	{
		get { return Translator.GetString(StringResolver.ResolveString(-1290993654), null); }
	}

	public override int Order
	{
		get { return 10; }
	}

	public override bool CheckAvailableFor(OperationType operationType)
	{
		if (operationType == OperationType.Booking)
		{
			return false;
		}

		return BusinessDomain.AppConfiguration.AllowPercentDiscounts;
	}

	public override void Initialize(WbpOperationBase page, List<Gtk.Button> buttons)
	{
		operationPage = page;
	}

	public override Column GetColumn(GridNavigator gridNavigator)
	{
		navigator = gridNavigator;
		CellTextPercent cell = new CellTextPercent(StringResolver.ResolveString(-1290993632)) { IsEditable = true };
		Column column = new Column(Translator.GetString(StringResolver.ResolveString(-1290993554), null), cell, 0.1) { MinWidth = 70 };
		column.KeyPressEvent += Column_KeyPressEvent;
		// A click makes the page evaluate its current column and then opens the clicked cell for
		// editing.
		column.ButtonPressEvent += (sender, args) =>
		{
			operationPage.CurrentColumnEvaluate();
			operationPage.EditGridCell(args.Cell.Row, args.Cell.Column);
		};
		column.CellEditEnd += Column_CellEditEnd;
		return column;
	}

	/// <summary>
	/// Parses the text as a percentage expression, sets it on the detail and marks the discount as
	/// manual. The page then validates the resulting discount. If the page accepts it, the discount
	/// value it returns is stored. If it rejects it, the previous percentage is restored. The
	/// method reports success in both cases.
	/// </summary>
	private bool ApplyDiscountPercent(CellPosition position, string value)
	{
		OperationDetail detail = (OperationDetail)(object)navigator.Grid.Model[position.Row];
		double oldDiscount = detail.CumulativeDiscount2;
		detail.CumulativeDiscount2 = Percent.ParseExpression(value);
		detail.ManualDiscount = true;
		double discount = detail.Discount;
		if (operationPage.CheckDiscountPercent(detail, ref discount))
		{
			detail.Discount = discount;
		}
		else
		{
			detail.CumulativeDiscount2 = oldDiscount;
		}

		return true;
	}

	private void Column_KeyPressEvent(object sender, CellKeyPressEventArgs args)
	{
		navigator.ColumnKeyPress(args, ApplyDiscountPercent, null);
	}

	private void Column_CellEditEnd(object sender, CellEditEndEventArgs args)
	{
		// A null new value is treated as empty text before parsing.
		args.Result = ApplyDiscountPercent(args.Cell, (args.NewValue ?? string.Empty).ToString());
	}
}
