/*
 * Builds a new sale from the selected source entries and hands it to a dialog for choosing the
 * target operation. Each entry with an item id becomes a sale line that is first evaluated against
 * the default location's price group. The entry's quantity, price, validity dates and timestamp
 * then override that line. The first loyalty card id found is attached to the whole sale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using static Warehouse.Data.DataField;

[Mono.Addins.Extension("/Warehouse/Presentation/EntityMenuAction")]
internal sealed class CreateSaleMenuAction : IEntityMenuAction
{
	private static readonly DataField[] OperationTypeFields = { DataField.OperationType };
	private static readonly DataField[] ServicePriceFields = { ItemPrice };
	private static readonly DataField[] ServiceQuantityFields = { DataField.Quantity };
	private static readonly DataField[] ServiceLoyaltyCardIdField = { LoyaltyCardId };
	private static readonly DataField[] ServiceTimeStampField = { OperationTimeStamp };
	
	public int Priority => 4;
	
	public string MenuLabel => Translator.GetString("_Sale");
	
	public Gtk.Widget GetMenuImage() => FormHelper.LoadLocalImage("saleActionMenu.png");
	
	/// <summary>
	/// Enabled when any selected entry yields a non-null long from the EntityId/ItemId fields, so
	/// an empty selection gives false.
	/// </summary>
	public bool AvailableForSelection(List<SourceItemId> o) => o.Any(id => id.GetLongValue(EntityId, ItemId) != null);

	public EntityMenuActionResult Execute(List<SourceItemId> o, string @as)
	{
		BusinessDomain.FeedbackProvider.TrackEvent("Sell", "_Sale", @as);

		var id = BusinessDomain.LoggedInUser;
		var locationId = Location.GetDefaultId();
		// Falls back to the retail price group when the cache holds no location for the default
		// id.
		var priceGroup = Location.Cache.GetById(locationId)?.PriceGroup ?? PriceGroup.RetailPrice;
		var detail = new Sale
		{
			UserId = id.Id,
			UserName = id.Name,
			UserName2 = id.Name2,
			LoggedUserId = id.Id,
			LoggedUserName = id.Name,
			LoggedUserName2 = id.Name2,
			LocationId = locationId	
		};
		
		long? cardId = default;
		
		foreach (var sourceItem in o)
		{
			var itemId = sourceItem.GetLongValue(EntityId, ItemId);
			if(itemId == null) continue;
			
			var day = new SaleDetail();
			// UpdatePrice lets evaluation price the line from the chosen price group; entries
			// whose evaluation returns false are dropped.
			bool evaluated = day.ItemEvaluate(new ItemEvaluateArgs
			{
				Item = Warehouse.Business.Entities.Item.Cache.GetById(itemId.Value),
				UpdatePrice = true,
				Operation = detail,
				PriceGroup = priceGroup
			});
			
			if(!evaluated) continue;

			// A missing or non-positive quantity (for example 0 or -2) keeps whatever quantity
			// evaluation set.
			double quantity = sourceItem.GetDoubleValue(ServiceQuantityFields) ?? 0;
			if(quantity > 0)
				day.Quantity = quantity;
			
			double price = sourceItem.GetDoubleValue(ServicePriceFields) ?? 0;
			// Only a positive source price replaces the evaluated price, and validity dates from
			// Comment/Comment2 are copied only then and only when the operation type is 105.
			if (price > 0)
			{	
				day.PriceOut = price;
				
				if ((sourceItem.GetLongValue(OperationTypeFields) ?? -1) == 105)
				{
					day.SetPropertyValue("ValidFrom", sourceItem.GetDateTimeValue(Comment));
					day.SetPropertyValue("ValidTo", sourceItem.GetDateTimeValue(Comment2));
				}
			}

			// Only the first non-null card id is kept; cards on later entries are ignored.
			if (cardId == null)
			{
				cardId = sourceItem.GetLongValue(ServiceLoyaltyCardIdField);
			}

			var avail = sourceItem.GetDateTimeValue(ServiceTimeStampField);
			// A missing timestamp or one equal to DateTime.MinValue leaves the line's own
			// timestamp.
			if (avail != null && avail > DateTime.MinValue)
			{
				day.TimeStamp = avail.Value;
			}

			detail.Details.Add(day);
		}

		// When no line survived, the dialog is never shown.
		if(detail.Details.Count == 0)
			return EntityMenuActionResult.Unchanged;

		if (cardId != null)
		{
			detail.SetPropertyValue("SelectedLoyaltyCardId", cardId);
		}
		
		// Reports Returned only when the dialog ends with OK; the dialog is disposed either way.
		using (var ready = new ChooseTargetOperationDialog(new Operation[] { detail }))
		{
			return (int) ready.Run() == (int) Gtk.ResponseType.Ok
				? EntityMenuActionResult.Returned 
				: EntityMenuActionResult.Unchanged;
		}
	}
}
