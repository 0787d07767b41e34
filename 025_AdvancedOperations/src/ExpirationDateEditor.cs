/*
 * Adds a column that shows the "FechaCaducidad" property of each operation detail, filled from the
 * expiration date of the detail's lot. When OperationRules.IsDetailFilteredOut returns true for a
 * row, the text handlers ensure the property exists and reload it through LoadProductionExpiry.
 * The currItem field carries the last lot id looked up and is fed into the next filter check, so
 * state passes from one row's rendering to the next. CanEditDate returns false here, unlike the
 * editors that set dates directly.
 */
using System;
using System.Linq;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;

[Extension (Path = "/Warehouse/Presentation/OperationPropertyEditor")]
sealed class ExpirationDateEditor: PropertyEditor
{
	public ExpirationDateEditor ()
	{
		// Starts at -1 so that the first IsDetailFilteredOut call has a value before any lot has
		// been looked up.
		currItem = -1;
	}

	#region implemented abstract members of PropertyEditor

	public override string Key {
		get {
			return "FechaCaducidad";
		}
	}

	public override string Name {
		get {
			return Translator.GetString ("Fecha Caducidad");
		}
	}

	public override int Order {
		get {
			return 16;
		}
	}

	public override bool CheckAvailableFor (OperationType opType)
	{
		if (opType == OperationType.Quotation)
			return false;

		// The column appears only when AppConfiguration.AllowItemExpirationDate is false, and
		// never for quotations.
		return !BusinessDomain.AppConfiguration.AllowItemExpirationDate;
	}

	public override Column GetColumn (GridNavigator win)
	{
		navigator = win;

		var cell = new CellText (String.Empty) {
			IsEditable = true
		};
		cell.ObjectToStringRequest += (sender, e) => {

			OperationDetail opDet = (OperationDetail)e.Obj;

			OperationProperty prop = opDet.Properties.FirstOrDefault (p => p.Key == "FechaCaducidad");

			// The lot is consulted only when this check returns true. Otherwise the existing
			// property, possibly null, is formatted unchanged.
			if (OperationRules.IsDetailFilteredOut (opDet, prop, GetNavigator (), currItem)) {

				if (prop == null) {
					prop = new OperationProperty () {
						Key = "FechaCaducidad"
					};

					opDet.Properties.Add (prop);
				}

				LoadProductionExpiry (opDet, prop);
			}

			e.Text = GetObjPropText (prop);
		};

		cell.ObjectToEditStringRequest += (sender, e) => {

			OperationDetail opDet = (OperationDetail)e.Obj;

			OperationProperty prop = opDet.Properties.FirstOrDefault (p => p.Key == "FechaCaducidad");

			if (OperationRules.IsDetailFilteredOut (opDet, prop, GetNavigator (), currItem)) {

				if (prop == null) {

					prop = new OperationProperty () {
						Key = "FechaCaducidad"
					};

					opDet.Properties.Add (prop);

				}

				LoadProductionExpiry (opDet, prop);

			}

			e.Text = GetObjPropText (prop);

		};

		Column col = new Column (Translator.GetString ("Fecha Caducidad"), cell, 0.1) {
			MinWidth = 70
		};

		col.KeyPressEvent += ValidateInput;

		col.ButtonPressEvent += BeginEdit;

		col.CellEditEnd += (o, e) => e.Result = ValidateAndSave (e.Cell, e.NewValue?.ToString () ?? string.Empty);


		return col;
	}

	void LoadProductionExpiry (OperationDetail opDet, OperationProperty prop)
	{
		long lotId;
		// With no navigator, the null-conditional access passes a null operation to GetLot.
		Lot l = OperationRules.GetLot (opDet, GetNavigator ()?.Operation, out lotId);
		// The item id is recorded even when no lot is found.
		prop.IntValue = opDet.ItemId;
		// currItem takes the looked-up lot id whether or not a lot was returned.
		currItem = lotId;
		// If there is no lot, or it has no expiration date, any DateValue already on the property
		// stays as it was.
		if (l != null && l.ExpirationDate != null) {

			prop.DateValue = l.ExpirationDate;
		}

	}

	protected override bool CanEditDate ()
	{
		return false;
	}

	protected override void SetDateValue (int row, DateTime value)
	{
		((OperationDetail)navigator.Grid.Model [row]).SetPropertyValue ("FechaCaducidad", value);
	}

	public override void OnSetReadOnly (Column col)
	{
		col.ListCell.IsEditable = false;
	}
	#endregion

	/// <summary>
	/// Lot id from the most recent LoadProductionExpiry call, shared across all rows of the column;
	/// -1 until the first load.
	/// </summary>
	long currItem;
}
