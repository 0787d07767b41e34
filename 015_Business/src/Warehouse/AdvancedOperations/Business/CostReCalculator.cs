/*
 * Rebuilds the running stock cost of items by replaying every stored operation detail one day at a
 * time, from the first operation date up to an end date. Each day's details are loaded, sorted by
 * CompareOperations and fed to an update callback that keeps a quantity and a price per item, or
 * per item and location, while TrackIfChanged collects details whose stored price differs from
 * that running price. Productions met along the way are re-priced through
 * RecalculatePurchasePrices, and the collected prices are written back in bulk at the end of each
 * day. When the range reaches today, the final prices become item costs, and recipes are then
 * re-priced in dependency order. A ManualResetEvent can stop each phase between steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.AdvancedOperations.Business.Entities;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.AdvancedOperations.Business
{
    public class CostReCalculator
    {
        /// <summary>
        /// Sort order for a day's details. CompareOperations puts types nearer the end of this
        /// array first, so StockExitInSP details are applied before StockEntryInPO ones, and types
        /// absent from it come after all listed ones.
        /// </summary>
        private static readonly OperationType[] mPriceTrackingOrder = new[] { OperationType.StockEntryInPO, OperationType.StockEntryInC, OperationType.StockEntryInE, OperationType.StockEntryInG, OperationType.StockEntryInS, OperationType.StockEntryIn, OperationType.StockEntry, OperationType.StockExitIn, OperationType.StockExitInC, OperationType.StockExitInE, OperationType.StockExitInSP };
        /// <summary>
        /// Passed only to the VAT update after a day's prices are rewritten; it adds StockEntryInv,
        /// StockExit, StockExitInv and StockExitTransp to the price-tracking types.
        /// </summary>
        private static readonly OperationType[] mStockTrackingOrder = new[] { OperationType.StockEntryInPO, OperationType.StockEntryInC, OperationType.StockEntryInE, OperationType.StockEntryInG, OperationType.StockEntryInS, OperationType.StockEntryIn, OperationType.StockEntry, OperationType.StockEntryInv, OperationType.StockExitIn, OperationType.StockExitInC, OperationType.StockExitInE, OperationType.StockExitInSP, OperationType.StockExit, OperationType.StockExitInv, OperationType.StockExitTransp };

        /// <summary>
        /// When this returns false for a detail, TrackIfChanged leaves that detail's stored price
        /// alone; a null filter lets every detail through.
        /// </summary>
        private readonly Predicate<OperationDetailSummary> mFilter;
        private DateTime mEndDate;
        private readonly ManualResetEvent mStopEvent;
        /// <summary>
        /// Maps a target price to the detail ids that must be rewritten to it. TrackIfChanged fills
        /// it, and it is flushed with one update per price at the end of each day, then cleared.
        /// </summary>
        private readonly Dictionary<double, List<long>> mCalculatedPriceInsMap = new Dictionary<double, List<long>>();
        private readonly Action<string> mProgressTitleCallback;
        private readonly Action<double, string> mProgressCallback;
        /// <summary>
        /// Details dated before this are still replayed to build the running price, but they are
        /// never rewritten.
        /// </summary>
        private DateTime mMinDate;
        private DateTime? mStartDate;

        /// <summary>
        /// All arguments are optional. Without a stop event, a new unsignaled one is made that
        /// nothing else holds, so the run can't be stopped from outside.
        /// </summary>
        public CostReCalculator(ManualResetEvent stopEvent = null, Action<string> progressTitleCallback = null, Action<double, string> progressCallback = null, Predicate<OperationDetailSummary> filter = null)
        {
            mStopEvent = stopEvent ?? new ManualResetEvent(false);
            mProgressTitleCallback = progressTitleCallback;
            mProgressCallback = progressCallback;
            mFilter = filter;
        }

        public DateTime? StartDate => mStartDate;
        /// <summary>
        /// mEndDate is not nullable, so this is never null; it holds DateTime.MinValue until a run
        /// sets it.
        /// </summary>
        public DateTime? EndDate => mEndDate;

        /// <summary>
        /// Chooses the replay mode from ItemsManagementType: WriteOffPrice and HCG use the
        /// averaging update, HCG keeping a separate summary per location, and MacPrice copies the
        /// price of each listed entry. Any other type does nothing. The command timeout is raised
        /// for the long bulk queries and is restored in finally, even if the replay throws.
        /// </summary>
        public void ReCalculate(DateTime? fromDate = null, DateTime? toDate = null)
        {
            var dataProvider = BusinessDomain.DataAccessProvider;
            var oldCommandTimeout = dataProvider.CommandTimeout;
            try
            {
                dataProvider.CommandTimeout = 100000;
                switch (BusinessDomain.AppConfiguration.ItemsManagementType)
                {
                    case ItemsManagementType.WriteOffPrice:
                        PerformReCalculate(fromDate, toDate, false, UpdateDetailByType);
                        break;

                    case ItemsManagementType.HCG:
                        PerformReCalculate(fromDate, toDate, true, UpdateDetailByType);
                        break;

                    case ItemsManagementType.MacPrice:
                        PerformReCalculate(fromDate, toDate, false, UpdateDetailByMacType);
                        break;
                }
            }
            finally
            {
                dataProvider.CommandTimeout = oldCommandTimeout;
            }
        }

        /// <summary>
        /// The replay always starts at the first operation date, whatever fromDate is, because each
        /// day's running price depends on every earlier day; fromDate only sets mMinDate. With no
        /// operations at all, it returns before the recipes are touched.
        /// </summary>
        private void PerformReCalculate(DateTime? fromDate, DateTime? toDate, bool keepItemLocation, Action<OperationDetailSummary, OperationDetailSummary> updateDetailCallback)
        {
            mProgressTitleCallback?.Invoke(Translator.GetString("Recalculando..."));
            mStartDate = OperationDetailSummary.GetFirstOperationDate();
            if (!mStartDate.HasValue)
                return;

            mMinDate = fromDate ?? mStartDate ?? DateTime.MinValue;
            var start = mStartDate.Value;
            // Item costs are written only when toDate is absent or is not before today; a shorter
            // range rewrites operation details only.
            var filterToday = !toDate.HasValue || toDate >= BusinessDomain.Today;
            if (toDate.HasValue) mEndDate = toDate.Value;
            else
            {
                toDate = OperationDetailSummary.GetLastOperationDate();
                if (!toDate.HasValue)
                    return;
                mEndDate = toDate.Value;
            }

            var filterTimer = DateTime.MinValue;
            var itemsLastCommitTimer = DateTime.Now;
            // Holds the running quantity and price per key of item id and location id. The
            // location part is 0 unless keepItemLocation is set, so all locations share one
            // summary. It carries over from one day to the next.
            var allItems = new Dictionary<KeyValuePair<long, long>, OperationDetailSummary>();
            // purchaseIds holds operation numbers waiting to be re-priced; allPurchaseIds
            // remembers which ones were already queued today, so each is queued at most once per
            // day.
            var purchaseIds = new HashSet<long>();
            var allPurchaseIds = new HashSet<long>();

            mProgressTitleCallback?.Invoke(Translator.GetString("Recalculando..."));
            for (var currentDate = start; currentDate <= mEndDate; currentDate = currentDate.AddDays(1))
            {
                // Checked once a day without blocking. A stop keeps the rewrites of earlier days
                // and also skips the item phase.
                if (mStopEvent.WaitOne(0))
                    break;

                mCalculatedPriceInsMap.Clear();
                var dayOperations = OperationDetailSummary.Get(currentDate, currentDate);
                // The lookup holds the same objects that are sorted next, so
                // RecalculatePurchasePrices can change the price a later detail of the day is
                // applied with. ToDictionary throws if two details share a DetailId.
                var operationsById = dayOperations.ToDictionary(c => c.DetailId, c => c);
                dayOperations.Sort(CompareOperations);
                allPurchaseIds.Clear();

                foreach (var operation in dayOperations)
                {
                    // Queued productions are re-priced as soon as a detail of a type other than
                    // StockEntryReturn comes up. A run of consecutive StockEntryReturn details is
                    // therefore gathered first, and the details that follow see the new prices.
                    if (purchaseIds.Count > 0 && operation.OperationType != OperationType.StockEntryReturn)
                        RecalculatePurchasePrices(purchaseIds, operationsById);

                    var key = new KeyValuePair<long, long>(operation.ItemId, keepItemLocation ? operation.LocationId : 0);
                    if (!allItems.TryGetValue(key, out var summary))
                    {
                        summary = new OperationDetailSummary {ItemId = operation.ItemId};
                        allItems[key] = summary;
                    }

                    // The callback updates summary in place and may queue this detail through
                    // TrackIfChanged.
                    updateDetailCallback(operation, summary);

                    // StockEntryReturn and StockExitInv details queue their operation number to be
                    // re-priced as a production.
                    if (operation.OperationType.IsIn(OperationType.StockEntryReturn, OperationType.StockExitInv) && !allPurchaseIds.Contains(operation.OperationNumber))
                    {
                        purchaseIds.Add(operation.OperationNumber);
                        allPurchaseIds.Add(operation.OperationNumber);
                    }
                }
                // Re-prices whatever is still queued at the end of the day, so nothing carries
                // over into the next day's list.
                RecalculatePurchasePrices(purchaseIds, operationsById);

                // Issues one bulk update per target price; the VAT side of the whole day is then
                // recomputed, but only if any price changed.
                foreach (var updatePriceProductionO in mCalculatedPriceInsMap)
                    DataProviderExtender.UpdateOperationDetailsPriceIn(updatePriceProductionO.Value, updatePriceProductionO.Key);
                if (mCalculatedPriceInsMap.Count > 0)
                    DataProviderExtender.UpdateOperationDetailsVatIn(currentDate, mStockTrackingOrder, BusinessDomain.AppConfiguration.VATIncluded);

                // Progress is reported at most every 200 ms, and filterTimer starts at MinValue so
                // the first day always reports. Example: when the last day is 9 days after the
                // first, totalDays is 10, and the fifth day reports 50 %.
                if (filterTimer.AddMilliseconds(200) <= DateTime.Now)
                {
                    var totalDays = (int)((mEndDate - start).TotalDays + 1);
                    var currentDay = (int)((currentDate - start).TotalDays + 1);
                    var label = string.Format(Translator.GetString("Día {0}/{1}"), currentDay, totalDays);
                    if (currentDay > 1)
                        label += $" - {Translator.ToFriendlyTimeLeftString(itemsLastCommitTimer, currentDay, totalDays)}";

                    mProgressCallback?.Invoke(currentDay * 100.0 / totalDays, label);
                    filterTimer = DateTime.Now;
                }
            }

            // The item phase measures its own elapsed time for the estimate and reports its first
            // item at once.
            itemsLastCommitTimer = DateTime.Now;
            filterTimer = DateTime.MinValue;
            if (filterToday && !mStopEvent.WaitOne(0))
            {
                mProgressTitleCallback?.Invoke(Translator.GetString("Actualizando artículos..."));
                var totalItemsCount = allItems.Count;
                var currentItemsCount = 0;
                var dataProvider = BusinessDomain.DataAccessProvider;
                var loggedInUserId = BusinessDomain.LoggedInUser?.Id ?? 0L;
                // Each summary's final PriceIn becomes the item's price. The change from the
                // item's cost is logged only when the item can be loaded, but the price update
                // runs either way, with location id 0 unless keepItemLocation is set.
                foreach (var operation in allItems)
                {
                    if (mStopEvent.WaitOne(0))
                        break;

                    var pair = operation.Key;
                    var itemId = pair.Key;
                    var item = Item.GetById(itemId);
                    if (item != null)
                        dataProvider.TrackItemPriceChange(itemId, DataField.Cost, item.Cost, operation.Value.PriceIn, OperationType.Any, 0, DateTime.Today, loggedInUserId);
                    dataProvider.UpdateItemPriceIn(itemId, pair.Value, operation.Value.PriceIn);
                    if (filterTimer.AddMilliseconds(200) <= DateTime.Now)
                    {
                        var label = string.Format(Translator.GetString("Artículo {0}/{1}"), currentItemsCount + 1, totalItemsCount);
                        // The time-left estimate appears only once more than 50 items are done.
                        if (currentItemsCount > 50)
                            label += $" - {Translator.ToFriendlyTimeLeftString(itemsLastCommitTimer, currentItemsCount, totalItemsCount)}";
                        mProgressCallback?.Invoke((currentItemsCount + 1) * 100.0 / totalItemsCount, label);
                        filterTimer = DateTime.Now;
                    }
                    currentItemsCount++;
                }
            }
            // Recipes are reached even after a stop, but ReCalculateRecipesOnly checks the stop
            // event before its first recipe.
            ReCalculateRecipesOnly();
        }

        /// <summary>
        /// Re-prices recipes from current item costs in an order where no recipe is committed while
        /// one of its materials is still made by a recipe that isn't done yet.
        /// </summary>
        public void ReCalculateRecipesOnly()
        {
            mProgressTitleCallback?.Invoke(Translator.GetString("Recalculando recetas..."));
            var recipes = ComplexRecipe.GetAll().ToList();
            var recipesMap = new Dictionary<long, List<ComplexRecipe>>();
            // Maps each produced item id to every recipe that makes it; ingredients are checked
            // against this map to see whether they are still pending.
            foreach (var recipe in recipes)
                foreach (var product in recipe.DetailsProd)
                {
                    if (!recipesMap.TryGetValue(product.ItemId, out var itemRecipes))
                    {
                        itemRecipes = new List<ComplexRecipe>();
                        recipesMap[product.ItemId] = itemRecipes;
                    }

                    itemRecipes.Add(recipe);
                }

            long recipeId;
            var filterTimer = DateTime.Now;
            // filterTimer is the start time used by the time-left estimate; filterTimer2 is the
            // 200 ms throttle.
            var filterTimer2 = DateTime.MinValue;
            var count = recipes.Count;
            var currentCount = 0;
            // The loop ends once a full pass removes nothing or the stop event is set. A recipe
            // with no materials, or whose materials no remaining recipe makes, is processed on the
            // first pass.
            for (recipeId = 0; recipeId < recipes.Count && !mStopEvent.WaitOne(0); recipeId++)
            {
                var recipe = recipes[(int) recipeId];
                if (!recipe.DetailsMat.Any(c => recipesMap.TryGetValue(c.ItemId, out var r) && r.Count > 0))
                {
                    recipes.RemoveAt((int) recipeId);
                    // Removing shifts the next recipe into this index. Setting the index to -1
                    // makes the loop's ++ land on 0, so all remaining recipes are checked again
                    // now that one producer is gone. Recipes whose ingredients stay produced by a
                    // remaining recipe are never committed.
                    recipeId = -1;
                    // Dropping the recipe from every producer list lets recipes that use its
                    // products qualify on the next pass.
                    foreach (var pair in recipesMap)
                        pair.Value.Remove(recipe);
                    recipe = ComplexRecipe.GetById(recipe.Id);
                    
                    // Each material's price is re-evaluated from the cached item cost; a material
                    // whose item isn't found in the cache keeps its price.
                    foreach (var ingredient in recipe.DetailsMat)
                    {
                        var item = Item.Cache.GetById(ingredient.ItemId);
                        if (item != null)
                            ingredient.OriginalPriceInEvaluate(item.Cost, null, true);
                    }
                    recipe.RecalculatePrices();
                    recipe.CommitChanges();
                    currentCount++;

                    if (filterTimer2.AddMilliseconds(200) <= DateTime.Now)
                    {
                        var label = string.Format(Translator.GetString("Receta {0}/{1}"), currentCount + 1, count);
                        if (currentCount > 50)
                            label += $" - {Translator.ToFriendlyTimeLeftString(filterTimer, currentCount, count)}";
                        mProgressCallback?.Invoke((currentCount + 1) * 100.0 / count, label);
                        filterTimer2 = DateTime.Now;
                    }
                }
            }
        }

        /// <summary>
        /// For each queued number that loads as a ComplexProduction, recalculates its prices and
        /// queues every produced detail whose price moved under its new price. It then updates the
        /// day's in-memory detail so later steps use the new price. Numbers that load as null are
        /// skipped, and the queue is emptied in every case.
        /// </summary>
        private void RecalculatePurchasePrices(HashSet<long> purchaseIds, Dictionary<long, OperationDetailSummary> lookup)
        {
            foreach (var production in purchaseIds.Select(ComplexProduction.GetById).Where(c => c != null))
            {
                // Old prices are captured before RecalculatePrices changes them, so TrackIfChanged
                // can compare each detail's old and new prices.
                var dictByIds = production.DetailsProd.ToDictionary(c => c.Id, c => c.PriceIn);
                production.RecalculatePrices();
                foreach (var detail in production.DetailsProd)
                {
                    TrackIfChanged(new OperationDetailSummary
                    {
                        Date = production.Date,
                        LocationId = production.LocationId,
                        DetailId = detail.Id,
                        PriceIn = dictByIds[detail.Id],
                        ItemId = detail.ItemId
                    }, detail.PriceIn);
                    if (lookup.TryGetValue(detail.Id, out var operation))
                        operation.PriceIn = detail.PriceIn;
                }
            }

            purchaseIds.Clear();
        }

        /// <summary>
        /// Average-cost update used by WriteOffPrice and HCG. It changes both the running price and
        /// the running quantity of summary, depending on the detail's type and Sign.
        /// </summary>
        private void UpdateDetailByType(OperationDetailSummary operation, OperationDetailSummary summary)
        {
            switch (operation.OperationType)
            {
                case OperationType.StockEntryIn:
                case OperationType.StockEntry:
                case OperationType.StockExitInv:
                    if (operation.Quantity > 0)
                    {
                        // Example: 10 units at 2.00 plus an entry of 5 at 3.20 gives (20 + 16) /
                        // 15 = 2.40. With zero or negative stock on hand, the entry's own price is
                        // taken instead.
                        if (summary.Quantity > 0 && Math.Abs(summary.Quantity + operation.Quantity) > 0)
                            summary.PriceIn = Currency.Round(((summary.Quantity * summary.PriceIn) + (operation.Quantity * operation.PriceIn)) / (summary.Quantity + operation.Quantity), PriceType.PriceIn);
                        else
                            summary.PriceIn = Currency.Round(operation.PriceIn, PriceType.PriceIn);
                    }

                    // The quantity changes even when the entry quantity isn't positive and the
                    // price was left alone.
                    summary.Quantity += operation.Quantity;
                    break; // Sumar

                case OperationType.TransferOut:
                    // Takes the outgoing value out of the average: 10 units at 2.40 less 5 at 3.00
                    // gives (24 - 15) / 5 = 1.80. Moving out exactly the stock on hand would
                    // divide by zero, so the transfer's own price is used instead.
                    if (operation.Quantity > 0 && summary.Quantity > 0)
                    {
                        if (Math.Abs(summary.Quantity - operation.Quantity) > 0)
                            summary.PriceIn = Currency.Round(((summary.Quantity * summary.PriceIn) - (operation.Quantity * operation.PriceIn)) / (summary.Quantity - operation.Quantity), PriceType.PriceIn);
                        else
                            summary.PriceIn = Currency.Round(operation.PriceIn, PriceType.PriceIn);
                    }

                    summary.Quantity -= operation.Quantity;
                    break; // Restar

                case OperationType.StockEntryInC:
                    // Sign 0 marks a value-only entry: the stock stays the same and the added
                    // value is spread over it, so 10 units at 2.00 plus 5 at 0.40 gives (20 + 2) /
                    // 10 = 2.20. Otherwise the usual weighted average applies. Either way, both
                    // quantities must be positive for the price to change.
                    var positiveOrNelgative = operation.Sign == 0;
                    if ( operation.Quantity > 0 && summary.Quantity > 0 && Math.Abs(summary.Quantity + operation.Quantity) > 0)
                    {
                        if (positiveOrNelgative)
                            summary.PriceIn = Currency.Round(((summary.Quantity * summary.PriceIn) + (operation.Quantity * operation.PriceIn)) / summary.Quantity, PriceType.PriceIn);
                        else
                            summary.PriceIn = Currency.Round(((summary.Quantity * summary.PriceIn) + (operation.Quantity * operation.PriceIn)) / (summary.Quantity + operation.Quantity), PriceType.PriceIn);
                    }

                    // Si sign es cero, no mueve las existencias
                    if (!positiveOrNelgative)
                        summary.Quantity += operation.Quantity;
                    break;

                case OperationType.StockExitInC:
                    // Mirror of StockEntryInC for value taken out: with Sign 0, 10 units at 2.20
                    // less 5 at 0.40 gives (22 - 2) / 10 = 2.00. Taking out exactly the stock on
                    // hand uses the detail's own price, whatever the sign.
                    positiveOrNelgative = operation.Sign == 0;
                    if (operation.Quantity > 0 && summary.Quantity > 0)
                    {
                        if (Math.Abs(summary.Quantity - operation.Quantity) > 0)
                        {
                            if (positiveOrNelgative)
                                summary.PriceIn = Currency.Round(((summary.Quantity * summary.PriceIn) - (operation.Quantity * operation.PriceIn)) / summary.Quantity, PriceType.PriceIn);
                            else
                                summary.PriceIn = Currency.Round(((summary.Quantity * summary.PriceIn) - (operation.Quantity * operation.PriceIn)) / (summary.Quantity - operation.Quantity), PriceType.PriceIn);
                        }
                        else
                            summary.PriceIn = Currency.Round(operation.PriceIn, PriceType.PriceIn);
                    }

                    // Si sign es cero, no mueve las existencias
                    if (!positiveOrNelgative)
                        summary.Quantity -= operation.Quantity;
                    break;

                case OperationType.StockEntryInSP:
                    // With Sign 0, nothing changes. Otherwise the average is updated only while
                    // stock is positive, and unlike the other entries, the detail's own quantity
                    // isn't required to be positive.
                    positiveOrNelgative = operation.Sign == 0;
                    if (!positiveOrNelgative)
                    {
                        if (summary.Quantity > 0 && Math.Abs(summary.Quantity + operation.Quantity) > 0)
                            summary.PriceIn = Currency.Round(((summary.Quantity * summary.PriceIn) + (operation.Quantity * operation.PriceIn)) / (summary.Quantity + operation.Quantity), PriceType.PriceIn);
                    }

                    // Si sign es cero, no mueve las existencias
                    if (!positiveOrNelgative)
                        summary.Quantity += operation.Quantity;
                    break;

                case OperationType.AdjustmentIn:
                    // ReferenceId 2 or 0 sets the running price to the adjustment's price without
                    // rounding. Any other reference keeps the running price and queues the detail
                    // to be rewritten to it.
                    if (operation.ReferenceId == 2 || operation.ReferenceId == 0)
                        summary.PriceIn = operation.PriceIn;
                    else
                        TrackIfChanged(operation, summary.PriceIn);
                    
                    summary.Quantity += operation.Quantity;
                    break;
                
                // A return takes its own price only while the running price is zero, and it never
                // changes the running quantity.
                case OperationType.ReturnIn:
                    if (Number.IsZero(summary.PriceIn))
                        summary.PriceIn = operation.PriceIn;
                    else
                        TrackIfChanged(operation, summary.PriceIn);
                    break;

                default:
                    // Other types follow the running price: the detail is queued when its stored
                    // price differs, and Sign scales the quantity, so a negative Sign lowers
                    // stock.
                    TrackIfChanged(operation, summary.PriceIn);
                    summary.Quantity += operation.Quantity * operation.Sign;
                    break;
            }
        }

        /// <summary>
        /// Last-price update used by MacPrice. Each listed entry type, whatever its quantity or
        /// sign, replaces the running price with its own and leaves the quantity alone; only
        /// AdjustmentIn changes the quantity here.
        /// </summary>
        private void UpdateDetailByMacType(OperationDetailSummary operation, OperationDetailSummary summary)
        {
            switch (operation.OperationType)
            {
                case OperationType.StockEntryIn:
                case OperationType.StockEntry:

                case OperationType.StockExitInv:
                case OperationType.StockEntryInC:
                case OperationType.StockExitInC:
                case OperationType.StockEntryInSP:
                    summary.PriceIn = operation.PriceIn;
                    break;

                case OperationType.AdjustmentIn:
                    if (operation.ReferenceId == 2 || operation.ReferenceId == 0)
                        summary.PriceIn = operation.PriceIn;
                    else
                        TrackIfChanged(operation, summary.PriceIn);
                    
                    summary.Quantity += operation.Quantity;
                    break;
                
                case OperationType.ReturnIn:
                    if (Number.IsZero(summary.PriceIn))
                        summary.PriceIn = operation.PriceIn;
                    else
                        TrackIfChanged(operation, summary.PriceIn);
                    break;

                default:
                    // Everything else is compared with the last entry price and queued for
                    // rewriting when it differs.
                    TrackIfChanged(operation, summary.PriceIn);
                    break;
            }
        }

        /// <summary>
        /// Queues a detail to be rewritten to currentPriceIn when its stored price differs, unless
        /// it is dated before mMinDate or the filter rejects it. Details with the same target price
        /// share one list, so the day's flush issues one update per distinct price.
        /// </summary>
        private void TrackIfChanged(OperationDetailSummary operation, double currentPriceIn)
        {
            if (operation.Date < mMinDate || Number.IsEqualTo(operation.PriceIn, currentPriceIn))
                return;
            if (mFilter?.Invoke(operation) == false)
                return;

            if (!mCalculatedPriceInsMap.TryGetValue(currentPriceIn, out var list))
            {
                list = new List<long>();
                mCalculatedPriceInsMap[currentPriceIn] = list;
            }

            list.Add(operation.DetailId);
        }

        /// <summary>
        /// Orders details by their position in mPriceTrackingOrder, later positions first and
        /// unlisted types last, then by ascending operation number, item id and ReferenceId.
        /// Example: StockExitIn at index 7 against StockEntry at index 6 gives Math.Sign(6 - 7) =
        /// -1, so the StockExitIn detail comes first, whatever their numbers.
        /// </summary>
        private static int CompareOperations(OperationDetailSummary operation1, OperationDetailSummary operation2)
        {
            var order = Math.Sign(Array.IndexOf(mPriceTrackingOrder, operation2.OperationType) - Array.IndexOf(mPriceTrackingOrder, operation1.OperationType));
            if (order != 0)
                return order;
 
            order = Math.Sign(operation1.OperationNumber - operation2.OperationNumber);
            if (order != 0)
                return order;

            order = Math.Sign(operation1.ItemId - operation2.ItemId);
            if (order != 0)
                return order;

            return Math.Sign(operation1.ReferenceId - operation2.ReferenceId);
        }
    }
}
