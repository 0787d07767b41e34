/*
 * Adds an editable operation-detail column, registered as a Mono.Addins extension, for the
 * property keyed "FechaEmisión". GetColumn saves the navigator and hooks the cell's display and
 * edit-text requests. Each request looks the property up on the row's detail and adds an empty one
 * first if it is absent. Typed edits go through ValidateAndSave, and SetDateValue writes a date
 * into the same property, using the saved navigator to locate the row.
 */
using Mono.Addins;
using System;
using System.Linq;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;

[Extension(Path = "/Warehouse/Presentation/OperationPropertyEditor")]
sealed class TextPropertyEditor: PropertyEditor
{
	#region implemented abstract members of PropertyEditor

	public override string Key {
		get {
			return "FechaEmisión";
		}
	}

	public override string Name {
		get {
			return Translator.GetString("FechaEmisión");
		}
	}

	public override int Order {
		get {
			return 21;
		}
	}

	public override bool CheckAvailableFor (OperationType opType)
	{
		// Every operation type except Quotation shows this column.
		return opType != OperationType.Quotation;
	}

	public override Column GetColumn (GridNavigator win)
	{
		navigator = win;

		var cell = new CellText (String.Empty) {
			IsEditable = true
		};
		// Rendering a row can add the property to its detail, so the detail's property list may
		// grow just from being displayed.
		cell.ObjectToStringRequest += (sender, e) => {

			OperationDetail opDet = (OperationDetail)e.Obj;

			OperationProperty prop = opDet.Properties.FirstOrDefault (p => p.Key == "FechaEmisión");

			if (prop == null) {

				prop = new OperationProperty () {
					Key = "FechaEmisión"
				};

				opDet.Properties.Add (prop);
			}

			e.Text = GetObjPropText (prop);
		};

		// Mirrors the display handler, so opening the editor also guarantees that the property
		// exists.
		cell.ObjectToEditStringRequest += (sender, e) => {
			OperationDetail opDet = (OperationDetail)e.Obj;

			OperationProperty prop = opDet.Properties.FirstOrDefault (p => p.Key == "FechaEmisión");

			if (prop == null) {

				prop = new OperationProperty () {
					Key = "FechaEmisión"
				};

				opDet.Properties.Add (prop);
			}

			e.Text = GetObjPropText (prop);
		};

		Column col = new Column (Translator.GetString ("FechaEmisión"), cell, 0.1) {
			MinWidth = 70,

		};
					
		col.KeyPressEvent += ValidateInput;

		col.ButtonPressEvent += BeginEdit;

		// Null values are replaced by an empty string, and ValidateAndSave's result decides
		// whether the grid keeps the edit.
		col.CellEditEnd += (o, e) => e.Result = ValidateAndSave (e.Cell, e.NewValue?.ToString () ?? string.Empty);

		return col;
	}

	protected override bool CanEditDate ()
	{
		// Allows dates to be set for this column, in contrast to the lot-driven editors, which
		// return false.
		return true;
	}

	protected override void SetDateValue (int row, DateTime value)
	{
		// The row index is resolved through the navigator stored by GetColumn, which must
		// therefore have been called already.
		OperationDetail opDet = (OperationDetail)navigator.Grid.Model [row];
		OperationProperty prop = opDet.Properties.FirstOrDefault (p => p.Key == "FechaEmisión");

		if (prop == null) {

			prop = new OperationProperty () {
				Key = "FechaEmisión"
			};

			opDet.Properties.Add (prop);
		}

		// A missing property is created first, so the date is never lost for lack of an entry.
		prop.DateValue = value;
	}

	public override void OnSetReadOnly (Column col)
	{
		// The cell is not editable when the grid is set read-only.
		col.ListCell.IsEditable = false;
	}
	#endregion
}
