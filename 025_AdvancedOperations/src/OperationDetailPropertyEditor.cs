/*
 * Touch-screen detail editor that acts on one specific column only. It runs only when an add-on
 * license check passes and the line's item has add-on unit child items. It lets the user pick one
 * of those items in a measurement unit dialog and re-evaluates the detail line with the chosen
 * item, updating its price.
 */
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
[Mono.Addins.Extension("/Warehouse/TouchScreen/OperationDetailEditors")]
internal sealed class OperationDetailPropertyEditor : IOperationDetailEditor
{
	public void EditProperty(long locationId, long partnerId, OperationDetail opDetail, string columnName, PriceGroup priceGroup)
	{
		if (columnName != StringResolver.ResolveString(-1290992832))
			return;

		if (!LicensedItemTypeManager.CheckAddonLicense(true))
			return;

		var item = Item.Cache.GetById(opDetail.ItemId);

		if (item == null || !item.HasAddonUnitItems)
			return;

		// The cached HasAddonUnitItems flag is checked again against the loaded children, because
		// an empty list would give the dialog nothing to offer.
		var addonItems = Item.GetAllByParentId(item.Id).Where(i => i.IsAddonUnitItem).ToList();

		if (addonItems.Count == 0)
			return;

		Item selectedItem;
		// The dialog starts from the line's current unit name and ratio. Any response other than
		// Ok leaves the detail untouched.
		using (var chooseItemDialog = new ChooseMeasUnitDialog(item, addonItems.ToArray(), opDetail.MUnitName, opDetail.MeasureRatio))
		{
			if ((Gtk.ResponseType)chooseItemDialog.Run() != Gtk.ResponseType.Ok)
				return;

			selectedItem = chooseItemDialog.GetSelectedItem();
		}

		opDetail.ItemEvaluate(new ItemEvaluateArgs
		{
			Item = selectedItem,
			PriceGroup = priceGroup,
			LocationId = locationId,
			PartnerId = partnerId,
			UpdatePrice = true
		});
	}
}
