/*
 * Turns one landed cost into a revaluation of purchased lines. InventoryRevaluationService.Apply
 * reads each line's item and total stock into RevaluationTarget records.
 * InventoryRevaluationPlan.For converts those records to LandedCostTarget values, has
 * LandedCostAllocation spread the amount over them, and splits each line's portion into a stock
 * share and a cost of goods sold share by how much is still on hand. Apply then writes the
 * revaluation header and lines, raises item costs by the stock shares and, unless the posting says
 * to skip it, books a journal entry whose legs PlanEntryLines derives from the posting rules. All
 * writes share one DbTransaction, and the item cache is cleared afterwards.
 */
using System;
using System.Collections.Generic;
using Warehouse.Business.Accounting;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Procurement
{
    /// <summary>
    /// Input to the plan for one purchased line; when Apply fills it, Weight and Volume are totals
    /// for the whole bought quantity, not per unit.
    /// </summary>
    public sealed class RevaluationTarget
    {
        public long ItemId { get; set; }
        public long LocationId { get; set; }
        public long LotId { get; set; }
        public double QuantityBought { get; set; }
        public double QuantityOnHand { get; set; }
        public double UnitCost { get; set; }
        public double Value { get; set; }
        public double Weight { get; set; }
        public double Volume { get; set; }
    }

    /// <summary>
    /// Result for one purchased line: AmountToStock plus AmountToCogs equals the line's allocated
    /// portion, and NewUnitCost is OldUnitCost raised by the stock share spread over
    /// QuantityOnHand.
    /// </summary>
    public sealed class RevaluationLine
    {
        public long ItemId { get; set; }
        public long LocationId { get; set; }
        public long LotId { get; set; }
        public double QuantityBought { get; set; }
        public double QuantityOnHand { get; set; }
        public double AmountToStock { get; set; }
        public double AmountToCogs { get; set; }
        public double OldUnitCost { get; set; }
        public double NewUnitCost { get; set; }
    }

    /// <summary>
    /// Lines follow the order of the targets; the totals are sums of the rounded line amounts,
    /// rounded once more.
    /// </summary>
    public sealed class RevaluationPlan
    {
        public List<RevaluationLine> Lines { get; } = new List<RevaluationLine>();
        public double AmountToStock { get; set; }
        public double AmountToCogs { get; set; }
    }

    public static class InventoryRevaluationPlan
    {
        /// <summary>
        /// Decides where a landed cost amount lands for the purchased lines it follows:
        /// the stock share to each line in proportion to what remains on hand, the rest to cost of goods sold.
        /// </summary>
        public static RevaluationPlan For(IList<RevaluationTarget> targets, LandedCostLine cost, int decimals = 2)
        {
            // Null targets throw, while a null or zero cost or an empty list gives a plan with no
            // lines and zero totals.
            if (targets == null) throw new ArgumentNullException(nameof(targets));
            RevaluationPlan plan = new RevaluationPlan();
            if (cost == null || Number.IsZero(cost.Amount) || targets.Count == 0)
            {
                return plan;
            }

            List<LandedCostTarget> priced = new List<LandedCostTarget>(targets.Count);
            foreach (RevaluationTarget target in targets)
            {
                priced.Add(new LandedCostTarget { ItemId = target.ItemId, Value = target.Value, Quantity = target.QuantityBought, Weight = target.Weight, Volume = target.Volume });
            }
            // The allocation is indexed like targets and, through the remainder step in the
            // allocation, adds back to cost.Amount; it is spread by QuantityBought, so the cost is
            // first shared over the whole purchase before anything is split by stock on hand.
            double[] allocation = LandedCostAllocation.Allocate(priced, new[] { cost }, decimals);

            for (int index = 0; index < targets.Count; index++)
            {
                RevaluationTarget target = targets[index];
                double portion = allocation[index];
                double onHand = target.QuantityOnHand;
                // On hand is clamped to the range from zero to QuantityBought, so the stock share
                // can never exceed the line's portion.
                if (onHand < 0) onHand = 0;
                if (onHand > target.QuantityBought) onHand = target.QuantityBought;

                // The stock share is the portion times the fraction still on hand. Example:
                // portion 100, bought 10, on hand 4 gives 100 * 4 / 10 = 40 to stock and 60 to
                // cost of goods sold; when nothing was bought, the whole portion goes to cost of
                // goods sold.
                double toStock = target.QuantityBought > 0 ? Number.Round(portion * onHand / target.QuantityBought, decimals) : 0;
                RevaluationLine line = new RevaluationLine
                {
                    ItemId = target.ItemId,
                    LocationId = target.LocationId,
                    LotId = target.LotId,
                    QuantityBought = target.QuantityBought,
                    QuantityOnHand = onHand,
                    AmountToStock = toStock,
                    AmountToCogs = Number.Round(portion - toStock, decimals),
                    OldUnitCost = target.UnitCost
                };
                // Continuing the example, an old unit cost of 5 becomes 5 + 40 / 4 = 15; with
                // nothing on hand the unit cost stays as it was.
                line.NewUnitCost = onHand > 0 ? target.UnitCost + line.AmountToStock / onHand : target.UnitCost;
                plan.Lines.Add(line);
                plan.AmountToStock += line.AmountToStock;
                plan.AmountToCogs += line.AmountToCogs;
            }

            // Rounding the totals again removes the floating point drift left by adding many
            // rounded doubles.
            plan.AmountToStock = Number.Round(plan.AmountToStock, decimals);
            plan.AmountToCogs = Number.Round(plan.AmountToCogs, decimals);
            return plan;
        }
    }

    /// <summary>
    /// A purchased line as the caller supplies it; Quantity is the bought quantity, and Value feeds
    /// the value basis.
    /// </summary>
    public sealed class RevaluedPurchaseLine
    {
        public long ItemId { get; set; }
        public long LocationId { get; set; }
        public long LotId { get; set; }
        public double Quantity { get; set; }
        public double Value { get; set; }
    }

    /// <summary>
    /// How a landed cost revaluation is recorded beyond the revaluation document itself.
    /// </summary>
    public sealed class RevaluationPosting
    {
        /// <summary>Operation type the cost document carries. Picks the posting rules that apply.</summary>
        public int SourceType { get; set; } = 9030;

        /// <summary>Label used before the concept on the journal entry description.</summary>
        public string Label { get; set; } = "Landed cost";

        /// <summary>Account the credit leg posts to; zero leaves the credit to the posting rules.</summary>
        public long CreditAccountId { get; set; }

        /// <summary>Location on the entry lines.</summary>
        public long LocationId { get; set; }

        /// <summary>True when no journal entry is to be booked for the revaluation.</summary>
        public bool SkipLedger { get; set; }
    }

    /// <summary>
    /// Id is the revaluation record; EntryId stays zero when no journal entry was booked, and
    /// LedgerPosted mirrors that.
    /// </summary>
    public sealed class RevaluationOutcome
    {
        public long Id { get; set; }
        public long EntryId { get; set; }
        public double AmountToStock { get; set; }
        public double AmountToCogs { get; set; }
        public bool LedgerPosted { get; set; }
    }

    /// <summary>
    /// Revalues the cost of purchased items by the cost added to them. Stock on hand takes the value
    /// and the rest goes to cost of goods sold, so nothing is priced twice.
    /// </summary>
    public static class InventoryRevaluationService
    {
        /// <summary>
        /// Revalues a set of purchased lines with one landed cost. The cost is shared out across the
        /// purchase by the cost's basis, then each portion is split between stock
        /// and cost of goods sold by what is still on hand. The item cost is raised only for the stock share.
        /// </summary>
        public static long Apply(IList<RevaluedPurchaseLine> lines, LandedCostLine cost,
                                 int srcOperType, long srcAcct, long partnerId, string concept, DateTime date, long userId)
        {
            // Uses default posting settings and reduces the outcome to its id, returning 0 when
            // Apply wrote nothing.
            RevaluationOutcome outcome = Apply(lines, cost, srcOperType, srcAcct, partnerId, concept, date, userId, new RevaluationPosting());
            return outcome == null ? 0 : outcome.Id;
        }

        /// <summary>
        /// Revalues the purchased lines the cost follows and books the entry those postings ask for.
        /// </summary>
        public static RevaluationOutcome Apply(IList<RevaluedPurchaseLine> lines, LandedCostLine cost,
                                               int srcOperType, long srcAcct, long partnerId, string concept, DateTime date, long userId,
                                               RevaluationPosting posting)
        {
            // Empty lines or a zero cost write nothing, and the caller gets null.
            if (lines == null || lines.Count == 0) return null;
            if (cost == null || Number.IsZero(cost.Amount)) return null;
            posting = posting ?? new RevaluationPosting();

            DataProvider provider = BusinessDomain.DataAccessProvider;
            int precision = Currency.GetPrecision(PriceType.Purchase);
            // The period is resolved here only to check the date before any write, and its
            // InvalidOperationException is turned into ClosedPeriodException; PostEntry resolves
            // it again to get the period id.
            try
            {
                PostingEngine.ResolvePeriod(provider, date);
            }
            catch (InvalidOperationException ex)
            {
                throw new ClosedPeriodException(date, ex);
            }

            List<RevaluationTarget> targets = new List<RevaluationTarget>(lines.Count);
            foreach (RevaluedPurchaseLine line in lines)
            {
                Item item = Item.GetById(line.ItemId);
                // Stock on hand is the item's total stock, not that of one location or lot,
                // clamped between zero and the bought quantity. Example: bought 10 with 25 in
                // stock counts 10; with -3 in stock it counts 0.
                double onHand = provider.GetItemTotalStock(line.ItemId);
                double remaining = Math.Min(line.Quantity, Math.Max(onHand, 0));
                // An item that cannot be found contributes a zero unit cost, weight and volume, so
                // a weight or volume basis falls back to the next measure in the allocation order.
                // Weight and volume are the item's per-unit values times the bought quantity.
                targets.Add(new RevaluationTarget
                {
                    ItemId = line.ItemId,
                    LocationId = line.LocationId,
                    LotId = line.LotId,
                    QuantityBought = line.Quantity,
                    QuantityOnHand = remaining,
                    UnitCost = item != null ? item.Cost : 0,
                    Value = line.Value,
                    Weight = item != null ? item.Weight * line.Quantity : 0,
                    Volume = item != null ? item.Volume * line.Quantity : 0
                });
            }

            RevaluationPlan plan = InventoryRevaluationPlan.For(targets, cost, precision);
            // When the plan has no lines, nothing is written and null is returned.
            if (plan.Lines.Count == 0)
            {
                return null;
            }

            RevaluationOutcome outcome = new RevaluationOutcome { AmountToStock = plan.AmountToStock, AmountToCogs = plan.AmountToCogs };
            // The header, the lines, the cost raises and the journal entry share one transaction.
            // Complete is called only after all of them succeed, so an exception in any step,
            // including the balance check in PostEntry, leaves the using block without Complete.
            using (DbTransaction transaction = new DbTransaction(provider))
            {
                // The header stores the full cost amount and its basis, cast to int, next to the
                // stock and cost of goods sold totals.
                outcome.Id = provider.InsertRevaluation(date, BusinessDomain.Now, srcOperType, srcAcct, partnerId, concept,
                    cost.Amount, (int)cost.Basis, plan.AmountToStock, plan.AmountToCogs, string.Empty, userId);
                foreach (RevaluationLine line in plan.Lines)
                {
                    provider.InsertRevaluationLine(outcome.Id, line.ItemId, line.LocationId, line.LotId, line.QuantityBought, line.QuantityOnHand,
                        line.AmountToStock, line.AmountToCogs, line.OldUnitCost, line.NewUnitCost);
                    // The item cost is raised only by the stock share; the cost of goods sold
                    // share changes no item cost.
                    provider.RaiseItemCost(line.ItemId, line.AmountToStock, date);
                }
                if (!posting.SkipLedger)
                {
                    outcome.EntryId = PostEntry(provider, outcome.Id, plan, cost.Amount, partnerId, concept, date, userId, posting);
                }
                outcome.LedgerPosted = outcome.EntryId > 0;
                transaction.Complete();
            }
            // Runs after the transaction, because RaiseItemCost changed costs that cached Item
            // objects may still hold.
            Item.Cache.Clear();
            return outcome;
        }

        /// <summary>
        /// The ledger legs a cost document books, one set of posting rules per amount the plan produced.
        /// </summary>
        public static List<(long accountId, double debit, double credit)> PlanEntryLines(
            IList<PostingRule> rules, RevaluationPlan plan, double amount, long creditAccountId)
        {
            // Null rules or a null plan give an empty list.
            List<(long accountId, double debit, double credit)> lines = new List<(long, double, double)>();
            if (rules == null || plan == null)
            {
                return lines;
            }
            // A negative amount mirrors every leg: amounts are taken as absolute values and debit
            // and credit are swapped, so a reduction reverses the entry instead of posting
            // negative figures.
            bool negative = amount < 0;
            foreach (PostingRule rule in rules)
            {
                if (!rule.IsActive)
                {
                    continue;
                }
                // When a credit account is given, every credit-side rule is dropped in favour of
                // one credit leg for the full amount, which is added after the loop.
                if (creditAccountId > 0 && rule.Leg == PostingLeg.Credit)
                {
                    continue;
                }
                double legAmount;
                // Net maps to the stock share, Cost to the cost of goods sold share and Gross to
                // the whole cost amount; rules of any other kind, and legs that come to zero, are
                // skipped.
                switch (rule.AmountKind)
                {
                    case AmountKind.Net: legAmount = Math.Abs(plan.AmountToStock); break;
                    case AmountKind.Cost: legAmount = Math.Abs(plan.AmountToCogs); break;
                    case AmountKind.Gross: legAmount = Math.Abs(amount); break;
                    default: continue;
                }
                if (Number.IsZero(legAmount))
                {
                    continue;
                }
                bool debitSide = rule.Leg == PostingLeg.Debit;
                if (negative)
                {
                    debitSide = !debitSide;
                }
                lines.Add(debitSide ? (rule.AccountId, legAmount, 0.0) : (rule.AccountId, 0.0, legAmount));
            }
            // Example: amount 100 split 40 to stock and 60 to cost of goods sold, with debit rules
            // for Net and Cost and a credit account set, gives debits of 40 and 60 and a credit of
            // 100 to that account; for -100 the same legs come out with their sides swapped.
            if (creditAccountId > 0 && !Number.IsZero(amount))
            {
                double abs = Math.Abs(amount);
                lines.Add(negative ? (creditAccountId, abs, 0.0) : (creditAccountId, 0.0, abs));
            }
            return lines;
        }

        /// <summary>
        /// Books the journal entry for a revaluation and returns its id, or 0 when the source type
        /// has no posting rules or the rules produce no legs.
        /// </summary>
        private static long PostEntry(DataProvider provider, long revaluationId, RevaluationPlan plan, double amount,
                                      long partnerId, string concept, DateTime date, long userId, RevaluationPosting posting)
        {
            List<PostingRule> rules = PostingRule.GetForOperType(posting.SourceType);
            if (rules == null || rules.Count == 0)
            {
                return 0;
            }
            List<(long accountId, double debit, double credit)> legs = PlanEntryLines(rules, plan, amount, posting.CreditAccountId);
            if (legs.Count == 0)
            {
                return 0;
            }

            double debits = 0, credits = 0;
            foreach (var line in legs) { debits += line.debit; credits += line.credit; }
            // The legs must balance; otherwise the exception propagates out of Apply before the
            // transaction is completed.
            if (!Number.IsEqualTo(debits, credits))
            {
                throw new InvalidOperationException("The revaluation posting rules produce an unbalanced entry.");
            }

            long? periodId = PostingEngine.ResolvePeriod(provider, date);
            // The description is the translated label followed by the concept, and the entry
            // refers back to the revaluation through its source type and id.
            long entryId = provider.InsertJournalEntry(provider.GetNextJournalEntryNumber(date), date, periodId,
                $"{Translator.GetString(posting.Label ?? "Landed cost")} {concept}", posting.SourceType, revaluationId,
                string.Empty, null, userId);
            // The company id falls back to 0 when it cannot be read.
            long companyId = 0;
            try { companyId = BusinessDomain.CurrentCompany != null ? BusinessDomain.CurrentCompany.Id : 0; }
            catch { }
            for (int index = 0; index < legs.Count; index++)
            {
                // Journal lines are numbered from 1, in the order PlanEntryLines produced them.
                provider.InsertJournalLine(entryId, index + 1, legs[index].accountId, legs[index].debit, legs[index].credit,
                    partnerId, posting.LocationId, companyId, 0, string.Empty, 0, 0, 0, string.Empty, 0);
            }
            return entryId;
        }
    }

    /// <summary>One landed cost over a run of lines.</summary>
    public sealed class LandedCostLine
    {
        public double Amount { get; set; }
        /// <summary>
        /// Basis picks the line measure that Amount is spread by; SharesFor decides what happens
        /// when no line carries that measure.
        /// </summary>
        public LandedCostBasis Basis { get; set; }

        public LandedCostLine() { }

        public LandedCostLine(double amount, LandedCostBasis basis)
        {
            Amount = amount;
            Basis = basis;
        }
    }

}
