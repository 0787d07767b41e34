/*
 * Adds a read-only "Available" column to transfer and adjustment detail grids, showing each item's
 * stock at the transfer's source location, in the detail's own measure unit. The computed value is
 * cached on the detail's SourceAvailability property, with a key built from the item, unit name
 * and source location, so the availability lookup runs again only when one of them changes. A
 * toolbar button added once per shared button list clears these cached keys on all details, which
 * forces a recount on the next redraw. Rows whose quantity exceeds the availability, and whose
 * SignForAvailabilityWarning is negative, are drawn in red. The column is placed just before the
 * Lot column when possible.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gdk;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Warehouse.Data;
using Item = Warehouse.Business.Entities.Item;

[Extension ("/Warehouse/Presentation/OperationPropertyEditor")]
sealed class TransferClearEditor: OperationPropertyEditor
{
	WbpOperationBase editor;
	readonly PangoStyle negativeQuantityStyle = new PangoStyle { Color = Colors.Red };

	public override bool AppliesToDetailsGrid {
		get { return true; }
	}

	public override string Key {
		get { return Transfer.PropertyKeys.SourceAvailability; }
	}

	public override string Name {
		get { return Translator.GetString ("Available"); }
	}

	public override int Order {
		get { return 6; }
	}

	/// <summary>
	/// The column is hidden from users whose profile hides item availability.
	/// </summary>
	public override bool CheckAvailableFor (OperationType operationType)
	{
		return (operationType == OperationType.Transfer || operationType == OperationType.Adjustment) && !BusinessDomain.LoggedInUser.HideItemsAvailability;
	}

	public override void Initialize (WbpOperationBase editor, List<Button> buttons)
	{
		this.editor = editor;
		// Buttons are shared among property editors, and the Data marker keeps a second instance
		// from adding the same button again.
		if (buttons.Any (o => o.Data.Contains (Transfer.PropertyKeys.SourceAvailability)))
			return;

		var copySourceAvailabilityButton = new PictureButton (Translator.GetString ("Available"), "update-available-32.png");
		copySourceAvailabilityButton.Data [Transfer.PropertyKeys.SourceAvailability] = true;
		copySourceAvailabilityButton.Clicked += delegate {
			var transfer = editor.Operation as Transfer;
			if (transfer == null)
				return;
			// A negative source location id means no source is chosen, so there is nothing to
			// recount.
			if (transfer.SourceLocationId < 0)
				return;

			if (Message.ShowDialog (
				   Translator.GetString ("Available Quantities"),
				   string.Empty,
				   Translator.GetString ("This will clear empty lines insert result, proceed?"),
				   null,
				   MessageButtons.YesNo) != ResponseType.Yes) {
				return;
			}

			UpdateSourceAvailabilityInTransfer ();
			editor.QueueDraw ();
		};
		copySourceAvailabilityButton.Show ();
		buttons.Add (copySourceAvailabilityButton);
		editor.AdditionalButtons.PackStart (copySourceAvailabilityButton, false, true, 0);
		editor.AdditionalButtonsVisible = true;
	}

	/// <summary>
	/// Nulling StringValue makes the cached key stop matching in
	/// CellOperationDetailObjectToStringRequest, so each row recomputes its availability when next
	/// drawn; NumberValue stays as it was until then.
	/// </summary>
	void UpdateSourceAvailabilityInTransfer ()
	{
		Operation operation = editor.Operation;
		foreach (OperationDetail detail in operation.DetailsBase) {
			var property = detail.Properties.FirstOrDefault (o => o.Key == Transfer.PropertyKeys.SourceAvailability);
			if (property != null) {
				property.StringValue = null;
			}

			var availableProperty = detail.Properties.FirstOrDefault (o => o.Key == Transfer.PropertyKeys.AvailablePropertyKey);
			if (availableProperty != null) {
				availableProperty.StringValue = null;
			}
		}

		// Additional details carry the same cached properties and are cleared in the same way.
		foreach (OperationDetail detail in operation.AdditionalDetailsBase) {
			var property = detail.Properties.FirstOrDefault (o => o.Key == Transfer.PropertyKeys.SourceAvailability);
			if (property != null) {
				property.StringValue = null;
			}

			var availableProperty = detail.Properties.FirstOrDefault (o => o.Key == Transfer.PropertyKeys.AvailablePropertyKey);
			if (availableProperty != null) {
				availableProperty.StringValue = null;
			}
		}
	}

	public override Warehouse.Component.ListView.Column GetColumn (GridNavigator grid)
	{
		var cell = new CellText (string.Empty) { Alignment = Pango.Alignment.Right };
		cell.ObjectToStringRequest += CellOperationDetailObjectToStringRequest;
		cell.CellStyleProvider = delegate(object sender, CellStyleQueryEventArgs e) {
			var d = e.RowObject as OperationDetail;				
			var availability = d != null
				? d.Properties.FirstOrDefault (o => o.Key == Transfer.PropertyKeys.SourceAvailability)
				: null;
			if (availability != null) {
				// A missing availability number counts as 0; for example a quantity of 5 against 3
				// available, with a negative warning sign, is shown in red.
				if (d.Quantity > (availability.NumberValue ?? 0) && d.SignForAvailabilityWarning < 0) {
					e.Style = negativeQuantityStyle;
				}
			}
		};

		return new Warehouse.Component.ListView.Column (
			Translator.GetString ("Available"),
			cell,
			0.1) {
			MinWidth = 70
		};
	}

	/// <summary>
	/// Puts the new column just before the Lot column. If the Lot column is not found (-1) or is
	/// the very first column (0), false is returned and nothing is inserted.
	/// </summary>
	public override bool TryCustomAttachColumn (ColumnController columns, Warehouse.Component.ListView.Column newColumn)
	{
		var index = ArrayExtensions.IndexOf (columns.ToList (), o => o.ListCell.PropertyName == nameof (OperationDetail.Lot));
		if (index <= 0) {
			return false;
		}
		columns.Insert (index, newColumn);
		return true;
	}

	void CellOperationDetailObjectToStringRequest (object sender, TextRequestEventArgs e)
	{
		OperationProperty propertyAvailable;
		var transfer = (OperationDetail) e.Obj;
		propertyAvailable = transfer.Properties.FirstOrDefault (o => o.Key == Transfer.PropertyKeys.SourceAvailability);
		// The property is created on first display so the cached key and number have somewhere to
		// live.
		if (propertyAvailable == null) {
			propertyAvailable = new OperationProperty { Key = Transfer.PropertyKeys.SourceAvailability };
			transfer.Properties.Add (propertyAvailable);				
		}

		// Anything other than a Transfer, such as an adjustment, shows blank text, although the
		// property has already been added above.
		var operation = editor.Operation as Transfer;
		if (operation == null) {
			e.Text = string.Empty;
			return;
		}

		long sourceLocationId = operation.SourceLocationId;
		// The cache key joins the item id, unit name and source location id, for example
		// "42|pcs|3"; changing any one of them triggers a new lookup.
		var stringValue = transfer.ItemId.ToString (CultureInfo.InvariantCulture) + "|" + transfer.MUnitName + "|" + sourceLocationId.ToString (CultureInfo.InvariantCulture);
		if (propertyAvailable.StringValue != stringValue) {
			var item = Item.Cache.GetById (transfer.ItemId);
			// An item missing from the cache keeps its old number while the key is still updated,
			// so no lookup is tried again until the key changes.
			if (item != null) {
				propertyAvailable.NumberValue = item.IsNonInventory
					? (double?)null
					: Item.GetAvailability (transfer.ItemId, sourceLocationId) / transfer.MeasureRatio;
			}
			propertyAvailable.StringValue = stringValue;
		}
		// A null number, such as for a non-inventory item, shows as "-".
		e.Text = propertyAvailable.NumberValue != null ? Quantity.ToString ((double)propertyAvailable.NumberValue) : "-";
	}
}
