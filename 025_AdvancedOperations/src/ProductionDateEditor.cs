/*
 * Adds a column for the "FechaVencimiento" property of operation details, whose date is copied
 * from the production date of the detail's lot. The display and edit handlers call
 * OperationRules.IsDetailFilteredOut with the current row and currItem. Only when it returns true
 * do they create the property if it is missing and refresh it from the lot. LoadProductionExpiry
 * then stores the lot id back into currItem, so each check sees the lot id left by the previous
 * load. CanEditDate returns false.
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
sealed class ProductionDateEditor: PropertyEditor
{
	public ProductionDateEditor ()
	{
		// -1 is the lot id assumed before any lot has been loaded.
		currItem = -1;
	}

	#region implemented abstract members of PropertyEditor

	public override string Key {
		get {
			return "FechaVencimiento";
		}
	}

	public override string Name {
		get {
			return Translator.GetString ("Fecha Vencimiento");
		}
	}

	public override int Order {
		get {
			return 17;
		}
	}

	public override bool CheckAvailableFor (OperationType opType)
	{
		if (opType == OperationType.Quotation)
			return false;


		// Available only for non-quotation operations, and only when AllowItemExpirationDate is
		// off in the app configuration.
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

			OperationProperty prop = opDet.Properties.FirstOrDefault (p => p.Key == "FechaVencimiento");

			// When the filter check is false, no property is created and no lot is read.
			// GetObjPropText then receives whatever FirstOrDefault found, possibly null.
			if (OperationRules.IsDetailFilteredOut (opDet, prop, GetNavigator (), currItem)) {

				if (prop == null) {
					prop = new OperationProperty () {
						Key = "FechaVencimiento"
					};

					opDet.Properties.Add (prop);
				}

				LoadProductionExpiry (opDet, prop);
			}

			e.Text = GetObjPropText (prop);

		};

		cell.ObjectToEditStringRequest += (sender, e) => {

			OperationDetail opDet = (OperationDetail)e.Obj;

			OperationProperty prop = opDet.Properties.FirstOrDefault (p => p.Key == "FechaVencimiento");

			// Uses the same refresh rule as the display handler, so the edit text matches the
			// displayed date.
			if (OperationRules.IsDetailFilteredOut (opDet, prop, GetNavigator (), currItem)) {

				if (prop == null) {
					prop = new OperationProperty () {
						Key = "FechaVencimiento"
					};

					opDet.Properties.Add (prop);
				}

				LoadProductionExpiry (opDet, prop);
			}

			e.Text = GetObjPropText (prop);
		};

		Column col = new Column (Translator.GetString ("Fecha Vencimiento"), cell, 0.1) {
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
		// GetNavigator() may yield null, and then the operation passed to GetLot is null.
		Lot l = OperationRules.GetLot (opDet, GetNavigator ()?.Operation, out lotId);
		// IntValue holds the detail's item id, set even when the lookup returns no lot.
		prop.IntValue = opDet.ItemId;
		// The lot id is stored for the next IsDetailFilteredOut call, regardless of whether l is
		// null.
		currItem = lotId;
		// A missing lot or production date leaves the previous DateValue untouched.
		if (l != null && l.ProductionDate != null) {

			prop.DateValue = l.ProductionDate;
		}
	}

	protected override bool CanEditDate ()
	{
		return false;
	}

	protected override void SetDateValue (int row, DateTime value)
	{
		((OperationDetail)navigator.Grid.Model [row]).SetPropertyValue ("FechaVencimiento", value);
	}

	public override void OnSetReadOnly (Column col)
	{
		col.ListCell.IsEditable = false;
	}
	#endregion

	/// <summary>
	/// Last lot id read by LoadProductionExpiry; one value is shared across the whole column,
	/// starting at -1.
	/// </summary>
	long currItem;
}
