/*
 * Adds an editable grid column for operation details, registered through a Mono.Addins extension
 * point, that shows and stores the detail property keyed "ProvItemCode". GetColumn saves the grid
 * navigator and wires the cell's display and edit-text requests. Each request finds the keyed
 * property on the row's detail, or creates it, before formatting it. SetDateValue reaches the row
 * through that saved navigator, so GetColumn has to run before any date is written.
 */
using Mono.Addins;
using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;

[Extension (Path = "/Warehouse/Presentation/OperationPropertyEditor")]
sealed class DatePropertyEditor: PropertyEditor
{
	#region Implemented abstract members of PropertyEditor

	public override string Key {
		get {
			return "ProvItemCode";
		}
	}

	public override string Name {
		get {
			return Translator.GetString ("Código De Proveedor");
		}
	}

	public override int Order {
		get {
			return 22;
		}
	}

	public override bool CheckAvailableFor (OperationType opType)
	{
		// The column is offered for every operation type except quotations.
		return opType != OperationType.Quotation;
	}

	public override Column GetColumn (GridNavigator win)
	{
		navigator = win;

		var cell = new CellText (String.Empty) {
			IsEditable = true
		};

		// Producing display text has a side effect: a detail that lacks the property gains an
		// empty one, so later edits have an entry to write to.
		cell.ObjectToStringRequest += (sender, e) => {

			OperationDetail opDet = (OperationDetail)e.Obj;

			OperationProperty prop = opDet.Properties.FirstOrDefault (p => p.Key == "ProvItemCode");

			if (prop == null) {

				prop = new OperationProperty () {
					Key = "ProvItemCode"
				};

				opDet.Properties.Add (prop);
			}

			e.Text = GetObjPropText (prop);

		};

		// The edit text is built the same way as the display text, so editing starts from the
		// value that was shown.
		cell.ObjectToEditStringRequest += (sender, e) => {

			OperationDetail opDet = (OperationDetail)e.Obj;

			OperationProperty prop = opDet.Properties.FirstOrDefault (p => p.Key == "ProvItemCode");

			if (prop == null) {

				prop = new OperationProperty () {
					Key = "ProvItemCode"
				};

				opDet.Properties.Add (prop);
			}

			e.Text = GetObjPropText (prop);
		};

		Column col = new Column (Translator.GetString ("Código De Proveedor"), cell, 0.1) {
			MinWidth = 70
		};

		col.KeyPressEvent += ValidateInput;

		col.ButtonPressEvent += BeginEdit;

		// A null new value becomes an empty string before ValidateAndSave, and its result tells
		// the grid whether the edit is accepted.
		col.CellEditEnd += (o, e) => e.Result = ValidateAndSave (e.Cell, e.NewValue?.ToString () ?? string.Empty) ;

		return col;
	}

	protected override bool CanEditDate ()
	{
		return true;
	}

	protected override void SetDateValue (int row, DateTime value)
	{
		// Depends on the navigator saved by GetColumn to map the row index to its detail.
		OperationDetail opDet = (OperationDetail)navigator.Grid.Model [row];
		OperationProperty prop = opDet.Properties.FirstOrDefault (p => p.Key == "ProvItemCode");

		if (prop == null) {

			prop = new OperationProperty () {
				Key = "ProvItemCode"
			};

			opDet.Properties.Add (prop);
		}

		// Only DateValue is set here, on the same property object that the cell text handlers
		// format.
		prop.DateValue = value;
	}

	public override void OnSetReadOnly (Column col)
	{
		// Editing is turned off when the grid is made read-only.
		col.ListCell.IsEditable = false;
	}
	#endregion


}
