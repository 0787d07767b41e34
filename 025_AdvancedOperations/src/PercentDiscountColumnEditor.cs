/*
 * Adds an editable percent discount column to the operation details grid when percent discounts
 * are enabled and the operation is not a consignment receipt. Initialize stores the page that the
 * column's handlers call back into, and GetColumn stores the grid navigator that ChangeDiscount
 * uses to reach the edited row. Both must run before any edit arrives.
 */
using System.Collections.Generic;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Widgets;
using Warehouse.Business.Entities;

[global::Mono.Addins.Extension("/Warehouse/Presentation/OperationPropertyEditor")]
sealed class PercentDiscountColumnEditor : OperationPropertyEditor
{
	private Warehouse.Presentation.WbpOperationBase editor;
	private GridNavigator gridNavigator;
	
	public PercentDiscountColumnEditor()
	{
	}
	
	public override bool AppliesToDetailsGrid { get { return true; } }
	public override string Key { get { return StringResolver.ResolveString(-1290993230); } }
	public override string Name { get { return Translator.GetString("Discount"); } }
	public override int Order { get { return 12; } }
	
	public override bool CheckAvailableFor(OperationType ot)
	{
		return ot != OperationType.ConsignmentReceipt && (BusinessDomain.AppConfiguration.EnablePercentDiscounts);
	}
	
	public override void Initialize(Warehouse.Presentation.WbpOperationBase o, List<Button> l)
	{
		editor = o;
	}
	
	public override Column GetColumn(GridNavigator g)
	{
		gridNavigator = g;
		var cell = new CellTextPercent(StringResolver.ResolveString(-1290993230)) { IsEditable = true };
		var column = new Column(Translator.GetString("Discount (%)"), cell, 0.1) { MinWidth = 70 };
		column.KeyPressEvent += HandleKeyPressEvent;
		// A click first evaluates the column currently being edited on the page, then starts
		// editing the clicked cell.
		column.ButtonPressEvent += (sender, e) => { editor.CurrentColumnEvaluate(); editor.EditGridCell(e.Cell.Row, e.Cell.Column); };
		column.CellEditEnd += HandleCellEditEnd;
		
		return column;
	}
	
	/// <summary>
	/// Parses the text as a percent expression into CumulativeDiscount4 and marks the discount as
	/// manual. The page's CheckDiscountPercent then decides: on success the adjusted discount is
	/// applied, otherwise the previous percent is put back. ManualDiscount stays set either way,
	/// and the method returns true in both cases.
	/// </summary>
	private bool ChangeDiscount(CellPosition cp, string v)
	{
		var detail = (OperationDetail)(object)gridNavigator.Grid.Model[cp.Row];
		
		var oldPercent = detail.CumulativeDiscount4;
		detail.CumulativeDiscount4 = Percent.ParseExpression(v);
		detail.ManualDiscount = true;

		var discount = detail.Discount;
		if (editor.CheckDiscountPercent(detail, ref discount))
		{
			detail.SetDiscount(discount);
		}
		else
		{
			detail.CumulativeDiscount4 = oldPercent;
		}

		return true;
	}
	
	private void HandleKeyPressEvent(object sender, CellKeyPressEventArgs args)
	{
		gridNavigator.ColumnKeyPress(args, ChangeDiscount);
	}
	
	private void HandleCellEditEnd(object sender, CellEditEndEventArgs args)
	{
		// A null new value becomes empty text before it is parsed.
		args.Result = ChangeDiscount(args.Cell, ((args.NewValue ?? string.Empty).ToString()));
	}
}
