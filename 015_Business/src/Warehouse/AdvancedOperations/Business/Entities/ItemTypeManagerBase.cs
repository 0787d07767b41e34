/*
 * Applies item-type rules to operation lines through static events on OperationDetail and Item.
 * The first subclass instance to be constructed subscribes every handler, and a static flag stops
 * later instances from subscribing again. The instance hooks (OnNonStandardTypeUsed,
 * OnAddonUnitTypeUsed, ShowWarning, EnterWeight) are therefore always those of that first
 * instance. Handlers set a line's sign, quantity and price from item flags such as NonInventory,
 * DistributedCharge, Discount and AutoWeighing, and can read a weight from an electronic scale or
 * a manual prompt. A change to a distributed charge price on a purchase is spread over the earlier
 * ordinary lines of the same operation, using the configured method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.AdvancedOperations.Business.Entities
{
    public abstract class ItemTypeManagerBase
    {
        /// <summary>
        /// Shared by all subclasses. The first constructor sets it, so each static event gets one
        /// subscription and no handler runs twice for one event.
        /// </summary>
        private static bool isRegisterFlag;

        protected ItemTypeManagerBase()
        {
            if (isRegisterFlag)
            {
                return;
            }

            isRegisterFlag = true;
            OperationDetail.OnQuickSaleChangePriceRequest += OnQuickSaleChangePriceRequest;
            OperationDetail.OnAutoProduceRequest += OnAutoProduceRequest;
            OperationDetail.BeforeItemEvaluate += BeforeItemEvaluateHandler;
            OperationDetail.AfterItemPopulate += AfterItemPopulateHandler;
            OperationDetail.AfterItemEvaluate += AfterItemEvaluateHandler;
            OperationDetail.AfterPriceInEvaluate += OperationDetailAfterPriceInEvaluate;
            OperationDetail.OnCheckPricesRequest += OperationDetailOnCheckPricesRequest;
            OperationDetail.OnValidateQuantity += OperationDetailOnValidateQuantity;
            OperationDetail.OnSignReset += OperationDetailOnSignReset;
            OperationDetail.BeforeRemoved += OperationDetailOnBeforeRemoved;
            Item.MatchesOperationTypeRequest += ItemOnMatchesOperationTypeRequest;
        }

        /// <summary>
        /// Items with no addon-unit link match every operation type. Sales-family operations check
        /// the SalesAllowed flag and purchase-family operations check PurchaseAllowed. Any other
        /// operation type matches only an item that has addon units, so an addon unit item with
        /// none of its own gets false there.
        /// </summary>
        private static void ItemOnMatchesOperationTypeRequest(object sender, ItemMatchesOperationTypeArgs args)
        {
            var item = args.Item;
            var itemType = item.Type;

            if (!item.HasAddonUnitItems && !item.IsAddonUnitItem)
            {
                args.Result = true;
                return;
            }

            var operationType = args.ForOperationType;

            if (operationType == OperationType.Sales
                || operationType == OperationType.SalesReturn
                || operationType == OperationType.AdminSale
                || operationType == OperationType.SalesOrder
                || operationType == OperationType.ConsignmentSale
                || operationType == OperationType.ConsignmentSaleReturn)
            {
                args.Result = ((itemType & ItemType.SalesAllowed) != 0);

                return;
            }

            if (operationType == OperationType.Purchase
                || operationType == OperationType.PurchaseReturn
                || operationType == OperationType.AdminPurchase)
            {
                args.Result = ((itemType & ItemType.PurchaseAllowed) != 0);

                return;
            }

            args.Result = item.HasAddonUnitItems;
        }

        /// <summary>
        /// Returning false turns the special handling off. A quick-sale price change is cancelled,
        /// manual-production items are no longer kept from auto-produce, non-inventory items are
        /// rejected at evaluation, and distributed charges are not spread. The default allows all
        /// of these.
        /// </summary>
        protected virtual bool OnNonStandardTypeUsed()
        {
            return true;
        }

        /// <summary>
        /// Decides alone whether an addon unit item may be evaluated onto a line; false cancels the
        /// evaluation.
        /// </summary>
        protected virtual bool OnAddonUnitTypeUsed(BeforeItemEvaluateArgs args)
        {
            return true;
        }

        private void OnQuickSaleChangePriceRequest(object sender, OperationDetailArgs args)
        {
            // The price may change only when the line's item type carries VariablePrice and the
            // hook agrees; otherwise the request is cancelled.
            var allowPriceChange = (((OperationDetail)sender).ItemType & ItemType.VariablePrice) == ItemType.VariablePrice;

            args.Cancelled = !allowPriceChange || !OnNonStandardTypeUsed();
        }

        private void OnAutoProduceRequest(object sender, OperationDetailArgs args)
        {
            // Automatic production is cancelled for ManualProduction items while the hook returns
            // true. Every other case leaves Cancelled false.
            var allowManualProduce = (((OperationDetail)sender).ItemType & ItemType.ManualProduction) == ItemType.ManualProduction;

            args.Cancelled = allowManualProduce && OnNonStandardTypeUsed();
        }

        private void BeforeItemEvaluateHandler(object sender, BeforeItemEvaluateArgs args)
        {
            // Addon unit items skip the non-inventory checks below.
            if (args.Item.IsAddonUnitItem)
            {
                args.Cancelled = !OnAddonUnitTypeUsed(args);
                return;
            }

            if (args.Item.IsNonInventory)
            {
                // Non-inventory items are refused in stock-taking and transfer lines with a
                // warning, whatever the hook returns.
                switch (sender)
                {
                    case StockTakingDetail _:
                        ShowWarning(Translator.GetString("itemnoninventorynotallowedintocounting"));
                        args.Cancelled = true;
                        return;
                    case TransferDetail _:
                        ShowWarning(Translator.GetString("itemnoninventorynotallowedintotransfer"));
                        args.Cancelled = true;
                        return;
                }
            }

            // Inventory items always pass; non-inventory items pass only if the hook allows.
            args.Cancelled = args.Item.IsNonInventory && !OnNonStandardTypeUsed();
        }

        private void AfterItemPopulateHandler(object sender, AfterItemEvaluateArgs args)
        {
            var detail = (OperationDetail)sender;

            // Uses the cache when the event carries no item; an id missing from the cache leaves
            // the line unchanged.
            var item = args.Item ?? Item.Cache.GetById(detail.ItemId);
            if (item == null)
            {
                return;
            }

            // Non-inventory items always get a zero sign.
            if (item.IsNonInventory)
            {
                detail.Sign = 0;
                return;
            }

            // A zero sign on an inventory item is replaced with the default sign of the concrete
            // detail type. That sign is read from a fresh instance built by Activator through the
            // type's parameterless constructor.
            if (detail.Sign == 0)
            {
                var standardDetail = (OperationDetail)Activator.CreateInstance(detail.GetType());

                detail.Sign = standardDetail.Sign;
            }
        }

        private void AfterItemEvaluateHandler(object sender, AfterItemEvaluateArgs args)
        {
            var detail = (OperationDetail)sender;

            var item = args.Item ?? Item.Cache.GetById(detail.ItemId);

            if (item == null)
            {
                return;
            }

            // Distributed charges on purchases and discount items use quantity -1 as a marker.
            // OperationDetailOnValidateQuantity later accepts only exactly -1 for such charges and
            // any negative quantity for discounts.
            if (item.IsDistributedCharge && detail is PurchaseDetail)
            {
                detail.Quantity = -1;
                detail.MaxQuantity = -1;
            }

            if (item.IsDiscount)
            {
                detail.Quantity = -1;
                detail.MaxQuantity = -1;
            }

            // No weighing when the quantity may not be evaluated, or for the listed operation
            // types.
            if (args.CanEvaluateQuantity
                && !args.OperationType.IsIn(
                    OperationType.CounterSalesReturn,
                    OperationType.QuickSale,
                    OperationType.PurchaseReturn,
                    OperationType.AdminSale,
                    OperationType.SalesPointOfService))
            {
                // This version's price rules have no action that turns weighing on (PriceRule.ActionType).
                var isAutoWeighingByPriceRule = false;

                if (item.IsAutoWeighing || isAutoWeighingByPriceRule)
                {
                    WeighInternal(detail, args, isAutoWeighingByPriceRule);
                }
            }

            // Each addon property of the item may adjust the line after evaluation.
            if (item.HasAddonProperties)
            {
                var properties = ItemProperty.Cache.Get(item.Id);

                foreach (var property in properties)
                {
                    property.AfterItemEvaluate(detail);
                }
            }
        }

        /// <summary>
        /// On success, returns the weight through args.EvaluatedQuantity and zeroes the line's
        /// Quantity and MaxQuantity. When no scale can be used, EnterWeight is called only if the
        /// flag is true; otherwise the method returns and the line stays as it was.
        /// </summary>
        private void WeighInternal(OperationDetail detail, AfterItemEvaluateArgs args, bool isAutoWeighingByPopupForm)
        {
            double evaluatedWeight = 0;

            if (!detail.CheckMeasuringWeightIsAvailable() || !BusinessDomain.AppConfiguration.ElectronicScaleEnabled)
            {
                if (!isAutoWeighingByPopupForm)
                {
                    return;
                }

                EnterWeight(out evaluatedWeight);
            }
            else
            {
                HardwareErrorResponse response = default;
                do
                {
                    // Cleared on every pass, so a successful read ends the loop. A hardware error
                    // repeats the read only when its handling asks for a retry; otherwise weighing
                    // is abandoned.
                    response.Retry = false;
                    try
                    {
                        evaluatedWeight = BusinessDomain.DeviceManager.GetWeightFromElectronicScale(detail.PriceOut, () =>
                        {
                            var item = Item.Cache.GetById(detail.ItemId);
                            // The prompt is built only when needed. An item missing from the cache
                            // is formatted with an empty name.
                            return string.Format(Translator.GetString("putitemtoscale"), item?.Name);
                        });
                    }
                    catch (HardwareErrorException exception)
                    {
                        response = BusinessDomain.DeviceManager.HandleHardwareError(exception);

                        if (!response.Retry)
                        {
                            return;
                        }
                    }
                }
                while (response.Retry);
            }

            // Without the scaleZeroWeightOverride right, a zero or negative weight shows a warning
            // and leaves the line unchanged. With the right, such weights are used.
            if (!BusinessDomain.RestrictionTree.HasAccess("scaleZeroWeightOverride"))
            {
                if (Number.IsZero(evaluatedWeight) || evaluatedWeight < 0)
                {
                    ShowWarning(Translator.GetString("weightZero"));
                    return;
                }
            }

            args.EvaluatedQuantity = evaluatedWeight;
            detail.Quantity = 0;
            detail.MaxQuantity = 0;
        }

        protected abstract void ShowWarning(string message);

        protected abstract void EnterWeight(out double weight);

        /// <summary>
        /// Runs only for a distributed charge line of a purchase, when the hook allows it and the
        /// operation is known. The difference from args.OldValue is then spread over the earlier
        /// lines.
        /// </summary>
        private void OperationDetailAfterPriceInEvaluate(object sender, AfterPriceInEvaluateArgs args)
        {
            var detail = (OperationDetail)sender;

            if ((detail.ItemType & ItemType.DistributedCharge) != ItemType.DistributedCharge
                || !(detail is PurchaseDetail))
            {
                return;
            }

            if (!OnNonStandardTypeUsed())
            {
                return;
            }

            if (args.Operation == null)
            {
                return;
            }

            EvaluateDistributedCharges(args.Operation, detail, args.OldValue);
        }

        private void OperationDetailOnBeforeRemoved(object sender, OperationDetailArgs args)
        {
            var detail = (OperationDetail)sender;

            if ((detail.ItemType & ItemType.DistributedCharge) != ItemType.DistributedCharge
                || !(detail is PurchaseDetail))
            {
                return;
            }

            if (args.Operation == null)
            {
                return;
            }

            // Removal reverses the charge. PriceIn is set to 0 and the old price is passed as the
            // previous value, so the difference is negative. For example, removing a charge of 30
            // takes 30 back from the earlier lines.
            var priceIn = detail.PriceIn;

            detail.PriceIn = 0;
            EvaluateDistributedCharges(args.Operation, detail, priceIn);
        }

        /// <summary>
        /// Spreads the difference (new charge price minus old) over the ordinary lines. Each chosen
        /// line's total is raised by its share and turned back into a unit price: the new total is
        /// divided by quantity times the undiscounted fraction. That price is rounded as a PriceIn
        /// and applied through OriginalPriceInEvaluate. Nothing changes when the difference is zero
        /// or no line qualifies.
        /// </summary>
        private static void EvaluateDistributedCharges(Operation operation, OperationDetail detail, double oldValue)
        {
            var difference = detail.PriceIn - oldValue;

            if (Number.IsZero(difference))
            {
                return;
            }

            var details = new List<OperationDetail>();

            foreach (var oldDetail in operation.DetailsBase.ToArray())
            {
                // Scanning stops at the charge line, so only lines entered before it share the
                // charge; other charges and discounts are skipped.
                if (oldDetail == detail)
                {
                    break;
                }

                if ((oldDetail.ItemType & (ItemType.DistributedCharge | ItemType.Discount)) == 0)
                {
                    details.Add(oldDetail);
                }
            }

            if (details.Count == 0)
            {
                return;
            }

            switch ((DistributedChargeMethods)BusinessDomain.AppConfiguration.DistributedChargeMethod)
            {
                // Share by quantity. Lines of quantity 2 and 3 with a difference of 10 get 2 per
                // unit, so their totals grow by 4 and 6.
                case DistributedChargeMethods.QuantityDP:
                {
                    var total = details.Sum(a => a.Quantity);
                    var difPerUnit = difference / total;

                    details.ForEach(
                        a => a.OriginalPriceInEvaluate(Currency.Round((a.Total + a.Quantity * difPerUnit) * 100.0 / ((100.0 - a.Discount) * a.Quantity), PriceType.PriceIn), null, true));

                    break;
                }
                // Share by OriginalPriceIn, not multiplied by quantity. Prices 10 and 30 with a
                // difference of 8 give 0.2 per unit of price, so the totals grow by 2 and 6.
                case DistributedChargeMethods.QuantityP:
                {
                    var total = details.Sum(a => a.OriginalPriceIn);
                    var difPerUnit = difference / total;

                    details.ForEach(
                        a => a.OriginalPriceInEvaluate(Currency.Round((a.Total + a.OriginalPriceIn * difPerUnit) * 100.0 / ((100.0 - a.Discount) * a.Quantity), PriceType.PriceIn), null, true));

                    break;
                }
                // Share by line total. Totals 100 and 300 with a difference of 40 grow by 10% to
                // 110 and 330. With no discount and quantity 2, the first line's price becomes 110
                // * 100 / (100 * 2) = 55.
                default:
                {
                    var total = details.Sum(a => a.Total);
                    var difPerUnit = difference / total;

                    details.ForEach(
                        a => a.OriginalPriceInEvaluate(Currency.Round((a.Total + a.Total * difPerUnit) * 100.0 / ((100.0 - a.Discount) * a.Quantity), PriceType.PriceIn), null, true));

                    break;
                }
            }
        }

        private void OperationDetailOnCheckPricesRequest(object sender, OperationDetailArgs args)
        {
            // Non-inventory lines set Result to true; other lines leave Result unchanged.
            if ((((OperationDetail)sender).ItemType & ItemType.NonInventory) == ItemType.NonInventory)
            {
                args.Result = true;
            }
        }

        private void OperationDetailOnValidateQuantity(object sender, OperationDetailArgs args)
        {
            var detail = (OperationDetail)sender;

            // Distributed charge purchase lines are valid only at the -1 marker quantity, and
            // discount lines only at a negative quantity. Other lines leave Result unchanged.
            if ((detail.ItemType & ItemType.DistributedCharge) == ItemType.DistributedCharge && detail is PurchaseDetail)
            {
                args.Result = Number.IsEqualTo(detail.Quantity, -1);

                return;
            }

            if ((detail.ItemType & ItemType.Discount) == ItemType.Discount)
            {
                args.Result = detail.Quantity < 0;
            }
        }

        private void OperationDetailOnSignReset(object sender, EventArgs args)
        {
            var detail = (OperationDetail)sender;

            // Keeps non-inventory lines at a zero sign after every reset, as
            // AfterItemPopulateHandler does.
            if ((detail.ItemType & ItemType.NonInventory) == ItemType.NonInventory)
            {
                detail.Sign = 0;
            }
        }
    }
}
