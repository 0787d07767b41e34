/*
 * Projects each item's stock day by day from today to the expected delivery of the next purchase
 * order, and turns that projection into a draft purchase order. Past sales grouped by weekday
 * drive the projection, and the ensure methods load history, pending purchase orders and promotion
 * windows once, caching them in fields for later calls. GetInventoryForecast fixes the call order,
 * loading promotion dates before extrapolation, because the extrapolation reads them without
 * loading them itself. CalculatePurchaseOrderItems reads the forecast's last day and orders enough
 * to reach each item's minimal or nominal quantity, whichever is larger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.AdvancedOperations.Business.Planning
{
	public class InventoryEstimator
	{
		private readonly InventoryEstimatorSettings settings;
		/// <summary>
		/// History window: from PastDaysToAnalyze days before today up to one second before today,
		/// so today's sales are left out.
		/// </summary>
		private readonly DateTime pastStartDate;
		private readonly DateTime pastEndDate;
		private readonly DateTime deliveryDate;
		private readonly DateTime nextPurchaseDate;
		/// <summary>
		/// Equals the last day the extrapolation loop produces, which is why
		/// CalculatePurchaseOrderItems can index the forecast with it.
		/// </summary>
		private readonly DateTime nextDeliveryDate;
		private List<SalesDescription> sales;
		/// <summary>
		/// Ids of items with at least one sale in the history window; only these items get a
		/// forecast.
		/// </summary>
		private HashSet<long> items;
		private Dictionary<long, InventoryDescription> inventoryPast;
		private Dictionary<long, PromotionStatus> promotionStatus;
		/// <summary>
		/// Item id to promotion start and end; sales dated inside that span are left out of the
		/// daily averages.
		/// </summary>
		private Dictionary<long, ObjectsContainer<DateTime, DateTime>> promotionDates;
		private List<SalesDescription> extrapolatedSales;
		/// <summary>
		/// For each day from today, a cloned snapshot of every item's projected quantity at the end
		/// of that day.
		/// </summary>
		private Dictionary<DateTime, Dictionary<long, InventoryDescription>> extrapolatedInventory;
		private List<ItemInventoryForecast> inventoryForecast;
		private Dictionary<long, double> pendingDelivery;
		private DateTime extrapolatedInventoryStartDate;
		private DateTime extrapolatedInventoryEndDate;

		public InventoryEstimator(InventoryEstimatorSettings settings)
		{
			this.settings = settings;

			var today = BusinessDomain.Today;

			pastStartDate = today.AddDays(-settings.PastDaysToAnalyze);
			pastEndDate = today.AddSeconds(-1);
			deliveryDate = today.AddDays(settings.ExpectedDaysToDelivery);
			nextPurchaseDate = today.AddDays(settings.ExpectedDaysToNextPurchaseOrder);
			nextDeliveryDate = today.AddDays(settings.ExpectedDaysToNextPurchaseOrder + settings.ExpectedDaysToDelivery);
		}

		public DateTime ExtrapolatedInventoryStartDate { get => extrapolatedInventoryStartDate; }
		public DateTime ExtrapolatedInventoryEndDate { get => extrapolatedInventoryEndDate; }

		public DateTime DeliveryDate { get => deliveryDate; }
		public DateTime NextPurchaseOrderDate { get => nextPurchaseDate; }
		public DateTime NextDeliveryDate { get => nextDeliveryDate; }

		public InventoryEstimatorSettings Settings { get => settings; }

		private void ensureInventoryPast()
		{
			if (inventoryPast != null) return;

			sales = Configuration.DataProviderExtender.GetSalesDescription<SalesDescription>(settings.LocationIds, pastStartDate, pastEndDate, settings.ItemIds, settings.ItemGroupIds, settings.ItemTagIds);

			items = new HashSet<long>(sales.Select(a => a.ItemId));

			var inventory = Configuration.DataProviderExtender.GetItemAvailabilitiesAtDate<InventoryDescription>(settings.LocationIds, pastEndDate.Date, settings.ItemIds, settings.ItemGroupIds, settings.ItemTagIds);

			// Inventory rows for items without sales in the window are dropped; items is filled
			// just above because isItemCorrect reads it.
			inventoryPast = inventory.Where(isItemCorrect).ToDictionary(a => a.ItemId, a => a);
		}

		private void ensurePendingDelivery()
		{
			if (pendingDelivery != null) return;

			pendingDelivery = new Dictionary<long, double>();

			// With the flag off or no statuses chosen, the dictionary stays empty, so forecasts
			// report no unfinished orders.
			if (!settings.TreatPurchaseOrdersAsPurchased || settings.SelectedPurchaseOrderStatuses == null || settings.SelectedPurchaseOrderStatuses.Length == 0)
				return;

			var pendingPurchaseOrders = Configuration.DataProviderExtender.GetPendingPurchaseOrderItems<PendingPurchaseOrderItem>(pastStartDate, BusinessDomain.Today, settings.LocationIds, settings.ItemIds, settings.ItemGroupIds, settings.ItemTagIds, settings.SelectedPurchaseOrderStatuses);

			// A later row for the same item replaces the earlier quantity instead of adding to it.
			foreach (var item in pendingPurchaseOrders)
				pendingDelivery[item.ItemId] = item.Quantity;
		}

		private void ensurePromotionsExtraction()
		{
			if (promotionStatus != null) return;

			// Last second of the next delivery day, so promotions running anywhere in the forecast
			// horizon are found.
			DateTime nextWeekInventoryDate = nextDeliveryDate.Date.AddDays(1).AddSeconds(-1);

			var promotions = PromotionDescription.GetAllActive(partnerId: null, start: pastStartDate, end: nextWeekInventoryDate);

			promotionStatus = new Dictionary<long, PromotionStatus>();
			promotionDates = new Dictionary<long, ObjectsContainer<DateTime, DateTime>>();
			foreach (var promotion in promotions)
			{
				// When several promotions cover one item, the one enumerated last wins.
				promotionStatus[promotion.ItemId] = promotion.PromotionStatus;
				promotionDates[promotion.ItemId] = new ObjectsContainer<DateTime, DateTime>(promotion.Start, promotion.End);
			}

			// Look also for promotions via PriceRule on items from attached partners, locations, etc.
			// This will also take into account items with promotions from currently not attached location/item group/item tag/etc.
			foreach (PriceRule rule in PriceRule.GetAll())
			{
				var dateCondition = rule.Conditions.FirstOrDefault(a => a.Type == PriceRule.ConditionType.Date);
				if (dateCondition == null) continue;

				// Rules whose actions only set prices are not treated as promotions.
				if (rule.Actions.All(a => a.Type == PriceRule.ActionType.Price)) continue;

				// The date condition stores its span as OLE Automation date numbers.
				var start = DateTime.FromOADate(dateCondition.Value1);
				var end = DateTime.FromOADate(dateCondition.Value2);

				// Of the location, partner and item tag conditions, only the first one found in
				// that order decides which keys get the rule's dates, overwriting dates set
				// earlier.
				var locationCondition = rule.Conditions.FirstOrDefault(a => a.Type == PriceRule.ConditionType.Location);
				if (locationCondition != null)
					foreach (var locationId in new[] { locationCondition.Value1 })
						promotionDates[Convert.ToInt64(locationId)] = new ObjectsContainer<DateTime, DateTime>(start, end);
				else
				{
					var partnerCondition = rule.Conditions.FirstOrDefault(a => a.Type == PriceRule.ConditionType.Partner);
					// A partner condition applies the span to every item.
					if (partnerCondition != null)
						foreach (var partnerId in new[] { partnerCondition.Value1 })
							foreach (var item in Item.GetAll())
								promotionDates[item.Id] = new ObjectsContainer<DateTime, DateTime>(start, end);
					else
					{
						var itemTagCondition = rule.Conditions.FirstOrDefault(a => a.Type == PriceRule.ConditionType.ItemTagEquals);
						if (itemTagCondition != null)
							foreach (var itemTagId in new[] { itemTagCondition.Value1 })
							{
								var itemTagIds = new[] { Convert.ToInt64(itemTagId) };
								foreach (var item in Item.GetAll(null, itemTagIds, false, false, false))
									promotionDates[item.Id] = new ObjectsContainer<DateTime, DateTime>(start, end);
							}
					}
				}
			}
		}

		private void ensureExtrapolatedInventory()
		{
			if (extrapolatedInventory != null) return;

			ensureInventoryPast();
			ensurePendingDelivery();

			// Weekday to item id to that item's past sale rows on that weekday.
			var salesPerDayOfTheWeek = sales.GroupBy(a => a.Date.DayOfWeek).ToDictionary(a => a.Key, a => a.GroupBy(d => d.ItemId).ToDictionary(d => d.Key, d => d.ToList()));

			extrapolatedSales = new List<SalesDescription>();
			extrapolatedInventory = new Dictionary<DateTime, Dictionary<long, InventoryDescription>>();

			var extrapolateDate = BusinessDomain.Today;

			extrapolatedInventoryStartDate = extrapolateDate;

			// Cloned so decreases during extrapolation leave inventoryPast untouched.
			var currentInventory = inventoryPast.Select(a => new KeyValuePair<long, InventoryDescription>(a.Key, (InventoryDescription)a.Value.Clone())).ToDictionary(a => a.Key, a => a.Value);

			// Create 0 inventory for item with no known inventory or past sales
			foreach (var item in items)
				if (!currentInventory.ContainsKey(item))
					currentInventory[item] = new InventoryDescription { ItemId = item, Quantity = 0 };

			// Runs ExpectedDaysToNextPurchaseOrder + ExpectedDaysToDelivery + 1 days; with 7 and 3
			// that is today through today+10, the last being nextDeliveryDate.
			for (int i = 0; i <= settings.ExpectedDaysToNextPurchaseOrder + settings.ExpectedDaysToDelivery; i++)
			{
				var dayOfWeek = extrapolateDate.DayOfWeek;

				if (salesPerDayOfTheWeek.TryGetValue(dayOfWeek, out var previousSameDaysSales))
					foreach (var item in previousSameDaysSales)
					{
						var itemId = item.Key;

						var salesHistory = item.Value;

						// Only consider sales history that are outside the promotion date
						var salesHistoryNotInPromotion = salesHistory.Where(a => !promotionDates.TryGetValue(a.ItemId, out var duration) || a.Date < duration.Value1 || duration.Value2 < a.Date).ToList();
						// If every row falls inside a promotion, all rows are used rather than
						// none.
						if (salesHistoryNotInPromotion.Count == 0) salesHistoryNotInPromotion = salesHistory;

						var locationId = salesHistoryNotInPromotion.First().LocationId;

						// Averages over sale rows, not calendar weeks, so weeks with no row do not
						// count as zero; rows 4, 6 and 20, with 20 inside a promotion, give 5 for
						// the day.
						var salesQuantity = salesHistoryNotInPromotion.Average(a => a.QuantitySold);
						extrapolatedSales.Add(new SalesDescription { ItemId = itemId, LocationId = locationId, Date = extrapolateDate, QuantitySold = salesQuantity });

						// Every item with sales was given an entry above, so this lookup always
						// finds one.
						currentInventory[itemId].DecreaseQuantity(salesQuantity);
					}

				// Pending deliveries are added once, on the first day, after that day's sales;
				// items with no past sales get a snapshot entry but no forecast.
				if (extrapolateDate == extrapolatedInventoryStartDate && settings.TreatPurchaseOrdersAsPurchased)
					foreach (var item in pendingDelivery)
					{
						var itemId = item.Key;
						var quantity = item.Value;

						if (currentInventory.ContainsKey(itemId))
							currentInventory[itemId].IncreaseQuantity(quantity);
						else
							currentInventory[itemId] = new InventoryDescription { ItemId = itemId, Quantity = quantity };
					}

				// Cloned again so later days' decreases do not change this snapshot.
				extrapolatedInventory.Add(extrapolateDate, currentInventory.Select(a => new KeyValuePair<long, InventoryDescription>(a.Key, (InventoryDescription)a.Value.Clone())).ToDictionary(a => a.Key, a => a.Value));

				extrapolatedInventoryEndDate = extrapolateDate;
				extrapolateDate = extrapolateDate.AddDays(1);
			}
		}


		public List<ItemInventoryForecast> GetInventoryForecast()
		{
			if (inventoryForecast != null) return inventoryForecast;

			ensurePendingDelivery();
			ensurePromotionsExtraction();
			ensureExtrapolatedInventory();

			Item.Cache.EnsureCompleteLoad();

			inventoryForecast = new List<ItemInventoryForecast>();

			// Item id to date to extrapolated quantity sold; items without history on any forecast
			// weekday have no entry, hence the null check below.
			var extrapolatedSalesPerItem = extrapolatedSales.GroupBy(a => a.ItemId).ToDictionary(a => a.Key, a => a.ToDictionary(d => d.Date, d => d.QuantitySold));

			// Calculate inventory per day, and subtract average sales per past week
			foreach (var itemId in items)
			{
				var start = BusinessDomain.Today;

				var item = Item.Cache.GetById(itemId);
				// Items missing from the cache get no name and a price of 0, so their sold amounts
				// are 0.
				var retailPrice = item?.RetailPrice ?? 0;

				var forecast = new ItemInventoryForecast { ItemId = itemId, ItemName = item?.Name, PromotionStatus = promotionStatus.TryGetValue(itemId, out var status) ? status : PromotionStatus.None,
					UnfinishedOrdersQuantity = pendingDelivery.TryGetValue(itemId, out var unfinishedOrdersQuantity) ? unfinishedOrdersQuantity : 0,
					Inventory = new Dictionary<DateTime, double>(),
					CalculatedSoldQuantity = new Dictionary<DateTime, double>(),
					CalculatedSoldAmount = new Dictionary<DateTime, double>(),
				};

				extrapolatedSalesPerItem.TryGetValue(itemId, out var soldPerItemPerDay);

				for (int i = 0; i <= settings.ExpectedDaysToNextPurchaseOrder + settings.ExpectedDaysToDelivery; i++)
				{
					// Walks the same days from the same start as the extrapolation loop, so each
					// key exists.
					var itemQuantityPerDay = extrapolatedInventory[start];

					forecast.Inventory[start] = itemQuantityPerDay[itemId].Quantity;
					var quantitySold = soldPerItemPerDay != null && soldPerItemPerDay.TryGetValue(start, out var all) ? all : 0;
					forecast.CalculatedSoldQuantity[start] = quantitySold;
					forecast.CalculatedSoldAmount[start] = quantitySold * retailPrice;

					start = start.AddDays(1);
				}

				inventoryForecast.Add(forecast);
			}

			return inventoryForecast;
		}

		public PurchaseOrder CalculatePurchaseOrderItems()
		{
			// A single selected location is used; none or several fall back to the default
			// location.
			long locationId = (settings.LocationIds?.Length == 1 ? settings.LocationIds[0] : Location.GetDefaultId());
			var order = new PurchaseOrder() { PartnerId = Partner.GetDefaultId(), LocationId = locationId, UserId = BusinessDomain.LoggedInUser.Id, LoggedUserId = BusinessDomain.LoggedInUser.Id };

			foreach (var itemForecast in GetInventoryForecast())
			{
				var item = Item.Cache.GetById(itemForecast.ItemId);
				if (item == null) continue;

				// Projected stock at the end of the next delivery day, the last forecast day.
				var quantityAtDeliveryDate = itemForecast.Inventory[nextDeliveryDate];

				var minimalQuantity = item.GetMinimalQuantity(order.LocationId);
				var normalQuantity = item.GetNominalQuantity(order.LocationId);

				// Example: minimal 10, nominal 25 and projected 8 give 17; projected -5 gives 30.
				var quantityToOrder = Math.Max(minimalQuantity, normalQuantity) - quantityAtDeliveryDate;

				// Items already at or above target are left off the order.
				if (quantityToOrder <= 0) continue;

				var detail = (PurchaseOrderDetail)order.AddNewDetail();
				detail.ItemEvaluate(new ItemEvaluateArgs { Item = item, UpdatePrice = true });

				detail.Quantity = quantityToOrder;
			}

			return order;
		}

		/// <summary>
		/// Filter for ensureInventoryPast; meaningful only after items has been filled.
		/// </summary>
		private bool isItemCorrect(InventoryDescription a) => items.Contains(a.ItemId);
	}
}
