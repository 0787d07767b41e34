/*
 * Adds an entity context-menu action that prints barcode labels for the selected rows. Execute
 * builds an unsaved Sale at the default location and evaluates one SaleDetail for each selected
 * row that yields an item id. A positive price carried in the row replaces the evaluated price. It
 * then asks the user for a quick print setup and passes the sale to it for printing. The action is
 * offered only when some row has an id and at least one quick print setup exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Addins;
using Warehouse.BarcodePrinter.Entities;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component.Printing;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

[Extension("/Warehouse/Presentation/EntityMenuAction")]
class BarcodeLabelMenuAction : IEntityMenuAction
{
	/// <summary>
	/// Fields passed to GetLongValue to read a row's reference value, which Execute compares
	/// against a fixed number.
	/// </summary>
	private static readonly DataField[] s_refPointers = new DataField[] { DataField.EntityId, DataField.ItemId };
	/// <summary>
	/// Field holding a price carried by the row itself; Execute uses it only when it is above zero.
	/// </summary>
	private static readonly DataField[] s_parsedData = new DataField[] { DataField.ItemPrice };
	public int Priority => 9;

	public string MenuLabel => Translator.GetString("Barcode Print");

	public Gtk.Widget GetMenuImage()
	{
		return FormHelper.LoadImage("Warehouse.Action.Print.gif");
	}

	/// <summary>
	/// Both conditions are needed: an item id in at least one row, and at least one saved setup for
	/// the chooser to offer.
	/// </summary>
	public bool AvailableForSelection(List<SourceItemId> selectedObjects)
	{
		return selectedObjects.Any(o => o.GetLongValue(new[] { DataField.EntityId, DataField.ItemId }) != null)
			&& QuickBarcodePrintSetup.GetAll().Any();
	}

	public EntityMenuActionResult Execute(List<SourceItemId> selectedObjects, string sourceInfo)
	{
		BusinessDomain.FeedbackProvider.TrackEvent("EntityBarcodeMenuAction", "SingleItemBarcodePrint", sourceInfo);

		var operation = new Sale
		{
			LocationId = Location.GetDefaultId(),
		};
		// Falls back to the retail price group when the default location is not found in the
		// cache.
		var priceGroup = Location.Cache.GetById(operation.LocationId)?
			.PriceGroup ?? PriceGroup.RetailPrice;

		foreach (var selectedObject in selectedObjects)
		{
			// Rows without a readable id are skipped, so a mixed selection prints only the rows
			// that have an id.
			var id = selectedObject.GetLongValue(new[] { DataField.EntityId, DataField.ItemId });
			if (id == null)
				continue;
			var operationDetail = new SaleDetail();
			// A detail is added only when ItemEvaluate returns true, so a rejected row prints no
			// label.
			if (operationDetail.ItemEvaluate(new ItemEvaluateArgs
			{
				Item = (Item)Item.Cache.GetById(id.Value),
				UpdatePrice = true,
				Operation = operation,
				PriceGroup = priceGroup
			}))
			{
				// A missing, zero or negative parsed price keeps the evaluated price; for example,
				// a parsed 2.50 replaces it.
				var parsedPrice = selectedObject.GetDoubleValue(s_parsedData) ?? 0;
				if (parsedPrice > 0)
				{
					operationDetail.PriceOut = parsedPrice;
					if (selectedObject.GetLongValue(s_refPointers) == 105)
					{
						// A promotion's row: its price group and dates make the label's promotion
						// (PriceListItem), under the keys the label print job reads.
						operation.SetPropertyValue(PropertyIds.PRICE, selectedObject.GetLongValue(new[] { DataField.Quantity }));
						operationDetail.SetPropertyValue(PromotionDescription.PROMOTION_START_PROP, selectedObject.GetDateTimeValue(new[] { DataField.Comment }));
						operationDetail.SetPropertyValue(PromotionDescription.PROMOTION_END_PROP, selectedObject.GetDateTimeValue(new[] { DataField.Comment2 }));
					}
				}
				operation.Details.Add(operationDetail);
			}
		}

		// If no row produced a detail, it returns None before any dialog is shown.
		if (operation.Details.Count == 0)
			return EntityMenuActionResult.None;

		QuickBarcodePrintSetup selectedSetup;
		using (var choosePrinterDialog = new QuickPrintSetupChooser())
		{
			// Cancelling the chooser returns None and nothing is printed.
			if (choosePrinterDialog.Run() != Gtk.ResponseType.Ok)
				return EntityMenuActionResult.None;
			selectedSetup = choosePrinterDialog.SelectedItem;
		}

		try
		{
			// A print failure only shows a low-severity error dialog, and the method still returns
			// Success.
			selectedSetup.Print(operation);
		}
		catch (Exception ex)
		{
			MessageError.ShowDialog(Translator.GetString("The following error occured while generating the barcode labels."), ErrorSeverity.Low, ex, MessageButtons.Ok);
		}

		return EntityMenuActionResult.Success;
	}
}
