using System.Collections.Generic;
using System.Linq;
using ResponseType = Gtk.ResponseType;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

/// <summary>
/// The printing menu launcher's half that offers label printing when items' sale prices change:
/// after an operation is saved (for the items it held, as they were before the save) and after an
/// item is edited, as the AskToPrintOnItemSalePriceChange setting says.
/// </summary>
sealed partial class PrintingMenuLauncher
{
	private void Operation_OperationSaved(object sender, OperationSavedEventArgs e)
	{
		List<Item> changed = lastSavedItems.Select(before => new { before, after = Item.GetById(before.Id) })
			.Where(i => i.after != null && SalePricesChanged(i.before, i.after)).Select(i => i.after).ToList();
		lastSavedItems.Clear();
		OfferLabelPrinting(changed);
	}

	private void EditNewItem_EditItemCompleted(object sender, EditItemArgs e)
	{
		Item before = originalEditedItem;
		originalEditedItem = null;
		if (before != null && e.Item != null && SalePricesChanged(before, e.Item))
			OfferLabelPrinting(new List<Item> { e.Item });
	}

	private static bool SalePricesChanged(Item before, Item after)
	{
		return Currency.GetAllSalePriceGroups().Any(g => before.GetPriceGroupPrice((PriceGroup) g.Key) != after.GetPriceGroupPrice((PriceGroup) g.Key));
	}

	/// <summary>Asks, unless the setting answers, and opens the label page with the items on it.</summary>
	private void OfferLabelPrinting(List<Item> items)
	{
		if (items.Count == 0 || BarcodePrinterConfig.Addin.AskToPrintOnItemSalePriceChange == AskDialogState.No)
			return;
		if (BarcodePrinterConfig.Addin.AskToPrintOnItemSalePriceChange != AskDialogState.Yes)
			using (var question = new MessageYesNoRemember(Translator.GetString("Barcode Printing"), string.Empty,
				string.Format(Translator.GetString("The sale price of {0} item(s) changed. Do you want to print their labels?"), items.Count), "Question32.png"))
			{
				ResponseType answer = question.Run();
				if (question.RememberChoice)
					BarcodePrinterConfig.Addin.AskToPrintOnItemSalePriceChange = answer == ResponseType.Yes ? AskDialogState.Yes : AskDialogState.No;
				if (answer != ResponseType.Yes)
					return;
			}

		var sale = new Sale { LocationId = Location.GetDefaultId() };
		foreach (Item item in items)
		{
			var detail = new SaleDetail();
			if (detail.ItemEvaluate(new ItemEvaluateArgs { Item = item, UpdatePrice = true, Operation = sale, PriceGroup = PriceGroup.RetailPrice }))
				sale.Details.Add(detail);
		}
		var page = new SalePage(new System.EventHandler<BarcodeSheetPreview.WindowVisibilityEventArgs>(SalePage_DockableWindowVisibleChanged));
		page.LoadOperation(sale);
		this.mainForm.AddNewPage(page, false);
	}
}
