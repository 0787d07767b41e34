/*
 * Adds an editable "Lot Name" column to operation detail grids, stored on each OperationDetail as
 * a property under the key "LotName". The column is offered for all operation types except
 * PackingListReturn, and only while lot management is turned off in configuration. When a cell's
 * text is requested, OperationRules decides whether the detail needs a suggested value. If it
 * does, the property is created when missing and filled from the lot's serial number. Typed values
 * and finished cell edits are written back through SetStringValue.
 */
using Mono.Addins;
using System.Collections.Generic;
using System.Linq;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;

[Extension("/Warehouse/Presentation/OperationPropertyEditor")]
internal sealed class LotNameColumnEditor : OperationPropertyEditor
{
	private WbpOperationBase parent;
	private GridNavigator navigator;
	/// <summary>
	/// Production order id returned by the last GetLot call, passed back to IsDetailFilteredOut on
	/// the next text request; -1 until a value is first suggested.
	/// </summary>
	private long lastItemId = -1;
	private const string PropertyKey = "LotName";

	public override bool AppliesToDetailsGrid => true;

	public override string Key => PropertyKey;

	public override string Name => Translator.GetString("Lot Name");

	public override int Order => 17;

	public override bool CheckAvailableFor(OperationType operationType)
	{
		if (operationType == OperationType.PackingListReturn)
		{
			return false;
		}

		return !BusinessDomain.AppConfiguration.ItemsManagementUseLots;
	}

	public override void Initialize(WbpOperationBase parent, List<Gtk.Button> toolbarButtons)
	{
		this.parent = parent;
	}

	public override Column GetColumn(GridNavigator navigator)
	{
		this.navigator = navigator;

		var cellText = new CellText(string.Empty) { IsEditable = true };
		cellText.ObjectToStringRequest += CellText_ObjectToStringRequest;
		// Display text and edit text come from the same handler, so editing starts from the value
		// that is shown.
		cellText.ObjectToEditStringRequest += CellText_ObjectToStringRequest;

		var column = new Column(Translator.GetString("Lot Name"), cellText, 0.1) { MinWidth = 70 };
		column.KeyPressEvent += Column_KeyPressEvent;
		column.ButtonPressEvent += (id, a) =>
		{
			// Clicking a cell first evaluates the current column, then starts editing the clicked
			// cell.
			parent.CurrentColumnEvaluate();

			parent.EditGridCell(a.Cell.Row, a.Cell.Column);
		};
		column.CellEditEnd += Column_CellEditEnd;

		return column;
	}

	private void CellText_ObjectToStringRequest(object sender, TextRequestEventArgs args)
	{
		var operationDetail = (OperationDetail)args.Obj;
		var operationProperty = operationDetail.Properties.FirstOrDefault(o => o.Key == PropertyKey);

		if (OperationRules.IsDetailFilteredOut(
			operationDetail,
			operationProperty,
			parent,
			lastItemId))
		{
			// The property is added to the detail only when a suggestion is needed; otherwise a
			// detail without one simply shows empty text.
			if (operationProperty == null)
			{
				operationProperty = new OperationProperty { Key = PropertyKey };
				operationDetail.Properties.Add(operationProperty);
			}

			SetSuggestedValues(operationDetail, operationProperty);
		}

		args.Text = operationProperty?.StringValue ?? string.Empty;
	}

	private void SetSuggestedValues(
		OperationDetail operationDetail,
		OperationProperty lotNameProperty)
	{
		var lot = OperationRules.GetLot(operationDetail, parent?.Operation, out var productionOrderId);

		// IntValue receives the item id. The serial number is copied only when it is non-empty, so
		// an existing StringValue is otherwise left in place.
		lotNameProperty.IntValue = operationDetail.ItemId;
		lastItemId = productionOrderId;

		if (!string.IsNullOrEmpty(lot?.SerialNumber))
		{
			lotNameProperty.StringValue = lot.SerialNumber;
		}
	}

	private bool SetStringValue(CellPosition cell, string value)
	{
		// Uses the navigator stored by GetColumn, which must run first. A null value is stored as
		// an empty string, and the method always reports success.
		var operationDetail = (OperationDetail)navigator.Grid.Model[cell.Row];

		operationDetail.SetPropertyValue(PropertyKey, value ?? string.Empty);

		return true;
	}

	private void Column_KeyPressEvent(
		object sender,
		CellKeyPressEventArgs args)
	{
		navigator.ColumnKeyPress(args, SetStringValue);
	}

	///<inheritdoc/>
	public override void OnSetReadOnly(Column column)
	{
		// The cell is not editable when the grid is set read-only.
		column.ListCell.IsEditable = false;
	}

	private void Column_CellEditEnd(object sender, CellEditEndEventArgs args)
	{
		args.Result = SetStringValue(args.Cell, (args.NewValue ?? string.Empty).ToString());
	}
}
