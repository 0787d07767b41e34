/*
 * Adds an "Expiry" date column to operation detail grids for every operation type except
 * deliveries, and only while the item expiration date setting is off. GetColumn builds an editable
 * text cell whose display text and edit text both come from the detail's property stored under
 * Key. When OperationRules.IsDetailFilteredOut accepts a detail, the property is created if absent
 * and FillLastAddedItemLot copies the lot's expiration date into it. FillLastAddedItemLot also
 * overwrites the shared lastItemId field, so each filter check sees the value left by the previous
 * one. Edited text goes through the base ParseCellDate, and SetDateValue writes dates back through
 * the Navigator that GetColumn saved.
 */
using System;
using System.Linq;
using System.Text;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;

/// <summary>
/// Mono.Addins registers this editor at the operation property editor extension path.
/// </summary>
[Extension("/Warehouse/Presentation/OperationPropertyEditor")]
sealed class ExpirationDatePropertyEditor : DateOperationPropertyEditor
{
	public override string Key
	{
		get { return "LotNumberProperty"; }
	}

	public override string Name
	{
		get { return Translator.GetString ("Expiry"); }
	}

	public override int Order
	{
		get { return 18; }
	}

	public override bool CheckAvailableFor(OperationType o)
	{
		if (o == OperationType.Delivery)
			return false;

		// A delivery returns false above, so any other type is offered the column only when
		// AllowItemExpirationDate is false.
		return !BusinessDomain.AppConfiguration.AllowItemExpirationDate;
	}

	public override Warehouse.Component.ListView.Column GetColumn (GridNavigator o)
	{
		// Saved so SetDateValue can later reach the grid model by row index.
		this.Navigator = o;

		var cell = new CellText (string.Empty) { IsEditable = true };
		cell.ObjectToStringRequest += (a,b) => {
			var opDetail = (OperationDetail)b.Obj;
			var prop = opDetail.Properties.FirstOrDefault(m => m.Key == this.Key);

			// The property is created and refreshed from the lot only when this check passes;
			// otherwise the existing property, possibly null, is formatted as it is.
			if (OperationRules.IsDetailFilteredOut(opDetail,prop,GetOperation(),lastItemId)) {

				if (prop == null) {

					prop = new OperationProperty {
						Key = this.Key

					};
					opDetail.Properties.Add (prop);
				}
				FillLastAddedItemLot(opDetail, prop);

			}
			b.Text = FormatDate (prop);

		};

		cell.ObjectToEditStringRequest += (a,b) => {
			var opDetail = (OperationDetail)b.Obj;
			var prop = opDetail.Properties.FirstOrDefault(m => m.Key == this.Key);
			if (OperationRules.IsDetailFilteredOut(opDetail,prop,GetOperation(),lastItemId)) {

				if (prop == null) {

					prop = new OperationProperty {
						Key = this.Key

					};
					opDetail.Properties.Add (prop);
				}
				FillLastAddedItemLot(opDetail, prop);

			}
			b.Text = FormatDate (prop);
		};

		var col = new Warehouse.Component.ListView.Column(Translator.GetString ("Expiry"), cell, 0.1) { MinWidth = 70 };
		col.KeyPressEvent += OnCellKeyPressed;
		col.ButtonPressEvent += OnCellButtonClicked;
		col.CellEditEnd += (a,b) => {
			// A null NewValue becomes an empty string before parsing, and the parse result becomes
			// the edit's result.
			b.Result = ParseCellDate(b.Cell,((object)b.NewValue ?? string.Empty).ToString());
		};
		return col;
	}

	void FillLastAddedItemLot (OperationDetail opDetail, OperationProperty prop)
	{
		Lot lot;
		long lotQuantity;
		var operation = GetOperation();
		// When no operation is available, null is passed instead of the underlying Operation.
		lot = OperationRules.GetLot(opDetail,operation == null ? null : operation.Operation,out lotQuantity);
		// The item id is stored on every call, even when no lot is found.
		prop.IntValue = opDetail.ItemId;
		lastItemId = lotQuantity;
		if (lot != null) {
			// A lot without an expiration date leaves any earlier DateValue on the property
			// unchanged.
			if (lot.ExpirationDate.HasValue)
				prop.DateValue = lot.ExpirationDate;
		}
	}

	protected override bool UsesDateTime ()
	{
		return false;
	}

	protected override void SetDateValue(int row, DateTime date)
	{
		var cModel = (OperationDetail)Navigator.Grid.Model [row];
		// Unlike the two other date editors, the property is written through SetPropertyValue by
		// key instead of being looked up or created here.
		cModel.SetPropertyValue (this.Key, date);

	}

	/// <summary>
	/// Makes the column not editable when the grid is put into read-only mode.
	/// </summary>
	public override void OnSetReadOnly (Warehouse.Component.ListView.Column o)
	{
		o.ListCell.IsEditable = false;
	}
    /// <summary>
    /// Starts at -1 and is overwritten with the lot quantity returned by GetLot. It is then passed
    /// to the next IsDetailFilteredOut call, for whichever row that call is made.
    /// </summary>
    long lastItemId = -1;
}
