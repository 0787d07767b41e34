using System;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.Business.Contracts
{
    /// <summary>
    /// The pricing brain of customer contracts: which tariff a line meets, what the 
    /// customer pays for it while a contract runs, and the recording of every time the
    /// contract was applied.
    ///
    /// Stateless and side-effect free, on purpose. A clerk can reshape a sale within
    /// seconds — change the quantity, pick another item, walk away — and the price has
    /// to follow. So nothing here remembers a sale; the caller keeps the tariffs it
    /// loaded and asks this class, line by line, every time something changes.
    /// </summary>
    public static class ContractPricing
    {
        /// <summary>
        /// Two prices closer than half a cent count as the same, so a price that only differs by
        /// rounding is not taken for an operator's change.
        /// </summary>
        private const double Tolerance = 0.005;

        /// <summary>
        /// Every line of the contracts active with a partner on a date, one per item.
        /// Where several lines quote the same item, the first one returned for it is kept.
        /// </summary>
        public static List<ContractTariff> TariffsFor(ContractSide side, long partnerId, DateTime date)
        {
            List<ContractTariff> result = new List<ContractTariff>();
            // A missing or unsaved partner has no contracts, so the lookup is skipped and an empty
            // list comes back.
            if (partnerId <= 0) return result;

            foreach (ContractTariff tariff in BusinessDomain.DataAccessProvider.GetContractTariffs<ContractTariff>(
                (int)side, partnerId, date.Date))
                result.Add(tariff);

            // Only one tariff per item survives; which one wins depends on the order the provider
            // returns them in, since the first seen is kept.
            return new List<ContractTariff>(MostRecentPerItem(result).Values);
        }

        /// <summary>
        /// One tariff per item: the first tariff in the sequence that names the item
        /// and says something about it.
        /// </summary>
        public static Dictionary<long, ContractTariff> MostRecentPerItem(IEnumerable<ContractTariff> tariffs)
        {
            Dictionary<long, ContractTariff> result = new Dictionary<long, ContractTariff>();
            // A tariff with no item, or one that says nothing, is dropped; a later tariff for the
            // same item never replaces an earlier one.
            foreach (ContractTariff tariff in tariffs)
                if (tariff.GoodId.HasValue && tariff.SaysSomething)
                    if (!result.ContainsKey(tariff.GoodId.Value))
                        result[tariff.GoodId.Value] = tariff;
            return result;
        }

        /// <summary>
        /// What the customer is asked for an item once the contract is in force:
        /// the agreed price — converted out of the contract's currency and reduced by
        /// the line's discount — or, for a contract that does not quote the item a
        /// price, the plain list price less the line's discount.
        /// </summary>
        public static double NetPrice(ContractTariff tariff, double listPrice, double rate)
        {
            // The discount is clamped to 0..100 before use, so a negative discount never raises
            // the price and one above 100 never makes it negative. A discount of 15 leaves keep =
            // 0.85.
            double keep = 1 - Math.Min(Math.Max(tariff.Discount, 0), 100) / 100;
            // Only a quoted price is converted by the rate; the list price is already in the base
            // currency. A zero or negative rate counts as 1.
            if (tariff.Price > 0)
                return Currency.Round(
                    (double)tariff.Price * keep * (rate > 0 ? rate : 1),
                    PriceType.Sale);
            return Currency.Round(listPrice * keep, PriceType.Sale);
        }

        /// <summary>
        /// Exchange rate of a contract's currency, one for a base currency or an
        /// unknown id.
        /// </summary>
        public static double RateOf(long currencyId)
        {
            // Zero or negative ids never reach the currency lookup.
            if (currencyId <= 0) return 1;
            Currency currency = Currency.GetById(currencyId);
            return currency != null && currency.ExchangeRate > 0 ? currency.ExchangeRate : 1;
        }

        public static TariffDecision Decide(double currentPrice, double listPrice, double agreedPrice)
        {
            // The agreed price is checked first, so when list and agreed price coincide the line
            // reads as already agreed, not as applied.
            if (Same(currentPrice, agreedPrice)) return TariffDecision.AlreadyAgreed;
            // A line still at the list price has not been touched by the operator, so the contract
            // may overwrite it; anything else is the operator's own price.
            if (Same(currentPrice, listPrice)) return TariffDecision.Applied;
            return TariffDecision.Overridden;
        }

        /// <summary>
        /// Decides the tariff for every line of an operation that a contract covers,
        /// applies it — the net price onto the line, VAT recalculated — where the line
        /// still carries the list price, and returns what was decided. A line the
        /// operator has already shaped is left untouched.
        /// </summary>
        public static List<ContractApplication> Apply<T>(Operation<T> operation,
            IList<ContractTariff> tariffs, PriceGroup priceGroup, long userId,
            ContractSide side = ContractSide.Customer) where T : OperationDetail
        {
            List<ContractApplication> applied = new List<ContractApplication>();
            if (operation == null || tariffs == null || tariffs.Count == 0) return applied;

            Dictionary<long, ContractTariff> byItem = MostRecentPerItem(tariffs);
            // Rates are cached per currency for this call only, so each currency is looked up once
            // however many lines use it.
            Dictionary<long, double> rates = new Dictionary<long, double>();
            int seq = 0;
            bool supplier = side == ContractSide.Supplier;

            //  a purchase side operation: the contract prices what we are BUYING, so the
            //  price on it is the PriceIn — read off the item's cost where the contract
            //  does not quote one, exactly as the price group reads the list price on a
            //  sale side line.
            
            //  a sale bills at the price the contract, or the price group, says — never
            //  at the item's cost.
            foreach (T detail in operation.Details)
            {
                // The sequence counts every detail, skipped ones included, so DetailSeq is the
                // line's position in the operation.
                seq++;
                // Lines with zero or negative quantity are neither priced nor logged.
                if (detail.Quantity <= 0) continue;
                ContractTariff tariff;
                if (!byItem.TryGetValue(detail.ItemId, out tariff)) continue;

                double list = supplier
                    ? (detail.Item != null ? detail.Item.Cost : detail.PriceIn)
                    : (detail.Item != null ? detail.Item.GetPriceGroupPrice(priceGroup) : detail.PriceOut);
                double current = supplier ? detail.PriceIn : detail.PriceOut;
                double rate;
                if (!rates.TryGetValue(tariff.CurrencyId, out rate))
                    rates[tariff.CurrencyId] = rate = RateOf(tariff.CurrencyId);
                double net = NetPrice(tariff, list, rate);
                TariffDecision decision = Decide(current, list, net);

                if (decision == TariffDecision.Applied)
                {
                    if (supplier)
                    {
                        // On the purchase side the price is set through OriginalPriceInEvaluate
                        // rather than assigned, then VAT follows from it.
                        detail.OriginalPriceInEvaluate(net, null);
                        detail.VATEvaluate();
                    }
                    else
                    {
                        // PriceOut is set before VAT and price are evaluated, since both are
                        // worked out from it.
                        detail.PriceOut = net;
                        detail.VATEvaluate();
                        detail.PriceEvaluate();
                    }
                    // The logged price is what the line now carries: the net price when applied,
                    // otherwise the price found on the line.
                    current = net;
                }

                applied.Add(new ContractApplication
                {
                    ContractId = tariff.ContractId,
                    LineId = tariff.LineId,
                    PartnerId = operation.PartnerId,
                    GoodId = detail.ItemId,
                    DetailSeq = seq,
                    OperDate = operation.Date,
                    Quantity = detail.Quantity,
                    Price = (decimal)current,
                    ListPrice = (decimal)list,
                    Overridden = decision == TariffDecision.Overridden,
                    UserId = userId
                });
            }
            return applied;
        }

        /// <summary>
        /// Replaces whatever was recorded for an operation with the given applications,
        /// so the history always describes the operation as it stands.
        /// </summary>
        public static void Record(IList<ContractApplication> applications, OperationType operationType, long acct)
        {
            DataProvider provider = BusinessDomain.DataAccessProvider;
            // Old records are deleted even when the new list is null, so passing null clears the
            // history for the operation.
            provider.DeleteContractApplications((int)operationType, acct);
            if (applications == null) return;

            // One timestamp for the whole batch, so every application of a single save shares the
            // same moment.
            DateTime now = DateTime.Now;
            foreach (ContractApplication application in applications)
            {
                application.OperType = (int)operationType;
                application.Acct = acct;
                application.AppliedAt = now;
                provider.AddContractApplication(application);
            }
        }

        private static bool Same(double one, double other)
        {
            return Math.Abs(one - other) < Tolerance;
        }
    }
}
