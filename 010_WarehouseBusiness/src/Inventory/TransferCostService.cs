namespace Warehouse.Business.Inventory;

using Warehouse.Business.Accounting;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Procurement;
using Warehouse.Data;

/// <summary>
/// Applies a transfer's weighted landed cost: the freight/handling charge is spread over the goods
/// that arrived, re-weighted into inventories, and — when the charge was a cash-register payment —
/// ONE cashbook movement carries it. The movement goes through <c>CashBookEntry.CommitChanges</c>.
/// </summary>
public static class TransferCostService
{
    /// <summary>
    /// Stamp prefix for the dedicated cashbook movement of a landed cost.
    /// </summary>
    public const string CashbookStampPrefix = "RV";

    /// <summary>
    /// The per-line input the shared pool takes, from the transfer's <b>arrived</b> lines.
    /// </summary>
    public static List<RevaluedPurchaseLine> LinesOf(Transfer transfer, long loggedUserId)
    {
        // The lines are read at the transfer's target location and date, so the cost is spread
        // over what arrived there rather than what left the source.
        var cfg = BusinessDomain.AppConfiguration;
        var details = BusinessDomain.DataAccessProvider.GetOperationDetailsById<TransferDetail>(OperationType.Transfer, transfer.Id,
            null, transfer.TargetLocationId, transfer.Date, transfer.UserId, loggedUserId,
            cfg.CurrencyPrecision, cfg.RoundedPrices, true);
        return LinesOf(details, transfer.TargetLocationId);
    }

    /// <summary>
    /// The per-line input the shared pool takes — value = qty × price entering. Lines with no
    /// positive quantity are skipped; every line is placed at <paramref name="targetLocationId"/>.
    /// </summary>
    public static List<RevaluedPurchaseLine> LinesOf(IEnumerable<TransferDetail>? incomingDetails, long targetLocationId)
    {
        var lines = new List<RevaluedPurchaseLine>();
        foreach (TransferDetail detail in incomingDetails ?? Enumerable.Empty<TransferDetail>())
        {
            // A zero or negative quantity would add nothing or a negative weight to the pool, so
            // such lines and null entries are dropped before spreading.
            if (detail == null || detail.Quantity <= 0) continue;
            lines.Add(new RevaluedPurchaseLine
            {
                ItemId = detail.ItemId,
                LocationId = targetLocationId,
                LotId = detail.LotId,
                Quantity = detail.Quantity,
                Value = detail.Quantity * detail.PriceIn
            });
        }
        return lines;
    }

    /// <summary>
    /// Validates a cost before it commits anything: an unsaved transfer carries no Id and
    /// nothing can be spread; the cost needs an amount and a date. A cash-paid cost needs the
    /// cash register — an unpaid cost (account or supplier) names none.
    /// </summary>
    public static void Validate(Transfer transfer, TransferCost cost)
    {
        // An Id of zero or less means the transfer was never saved, so there are no stored lines
        // to spread over.
        if (transfer == null || transfer.Id <= 0)
            throw new ArgumentException(Translator.GetString("The transfer was not found."));
        if (cost == null || Number.IsZero(cost.Amount))
            throw new ArgumentException(Translator.GetString("The cost needs an amount."));
        if (cost.InvoiceDate == default)
            throw new ArgumentException(Translator.GetString("The invoice date is required."));
        // Only a cash-paid cost moves money out of a register, so only that kind needs a register;
        // account and supplier costs pass with none.
        if (cost.Kind == TransferCostKind.CashRegister && cost.LocationId <= 0)
            throw new ArgumentException(Translator.GetString("Choose the cash register the cost was paid from."));
    }

    /// <summary>
    /// Builds the unsaved dedicated cashbook row that carries a cash-paid landed cost out of the
    /// cash register. Direction follows the amount's sign, the register's currency rate converts
    /// the register-currency amount to the base currency. The caller commits it; a throw aborts
    /// the surrounding transaction so no half-written cost survives.
    /// </summary>
    public static CashBookEntry PlanCashbookRow(Transfer transfer, TransferCost cost, long revaluationId, long userId)
    {
        var movement = new CashBookEntry
        {
            Date = cost.InvoiceDate.Date,
            TimeStamp = BusinessDomain.Now,
            LocationId = cost.LocationId,
            UserId = userId,
            PartnerId = cost.PartnerId > 0 ? cost.PartnerId : 1,
            TurnoverType = cost.Amount >= 0 ? TurnoverType.Purchase : TurnoverType.Sale,
            TurnoverSubType = 0,
            SrcDocId = CashbookStampPrefix + revaluationId
        };

        string description = string.Format(Translator.GetString("Transfer cost {0}, transfer No. {1}"),
            cost.Concept ?? string.Empty, Operation.GetFormattedOperationNumber(transfer.Id));
        // The description is cut to 255 characters to fit the stored column.
        movement.Description = description.Length > 255 ? description.Substring(0, 255) : description;

        double baseAmount = Math.Abs(cost.Amount);
        var register = Location.Cache.GetById(cost.LocationId);
        // Conversion runs only when the register and default currency are both known and differ;
        // otherwise the amount is kept as the base amount.
        if (register != null && Currency.Default != null && register.CurrencyId != Currency.Default.Id)
        {
            var registerCurrency = Currency.Cache.GetById(register.CurrencyId);
            if (registerCurrency != null && registerCurrency.ExchangeRate > 0)
            {
                movement.CurrencyRate = registerCurrency.ExchangeRate;
                // register-currency / rate = base
                baseAmount = Math.Abs(cost.Amount) / registerCurrency.ExchangeRate;
            }
        }

        movement.Amount = baseAmount;
        return movement;
    }

    /// <summary>
    /// The ledger posting the cost declares: a cash-paid cost credits the register's cash account
    /// (resolved by the caller), falling back to the default cash account; an account cost
    /// credits the chosen expense account; a supplier cost names no credit account. Without a
    /// resolvable credit account for a cash-paid cost the ledger leg is skipped.
    /// </summary>
    public static RevaluationPosting PostingFor(TransferCost cost, IDictionary<long, long> registerAccounts,
                                                long cashRuleAccountId, long targetLocationId, out bool ledgerSkipped)
    {
        ledgerSkipped = false;
        var posting = new RevaluationPosting { Label = "Transfer cost", LocationId = targetLocationId };

        switch (cost.Kind)
        {
            case TransferCostKind.CashRegister:
                posting.SourceType = 9031;
                // A cash-paid posting is placed at the register rather than at the target
                // location, so it matches the register's cash account.
                posting.LocationId = cost.LocationId; // the register posts against its own account
                long accountId;
                // The register's own cash account comes first; the default cash account is used
                // only when the register has none or a non-positive one.
                if (registerAccounts != null && registerAccounts.TryGetValue(cost.LocationId, out accountId)
                    && accountId > 0)
                {
                    posting.CreditAccountId = accountId;
                }
                else if (cashRuleAccountId > 0)
                {
                    posting.CreditAccountId = cashRuleAccountId;
                }
                else
                {
                    // No register account and no default-cash rule: the cost still revalues the
                    // goods, but no balanced entry can be written.
                    ledgerSkipped = true;
                }
                break;
            case TransferCostKind.Account:
                posting.SourceType = 9031;
                // A non-positive account id is stored as 0, leaving the credit account unset.
                posting.CreditAccountId = cost.AccountId > 0 ? cost.AccountId : 0L;
                break;
            default: // Supplier
                // A supplier cost uses its own source type and sets no credit account.
                posting.SourceType = 9030;
                break;
        }

        return posting;
    }

    /// <summary>Result of an applied cost: the revaluation, the registered cost, and the movement.</summary>
    public sealed class Outcome
    {
        public long CostId { get; set; }
        public long RevaluationId { get; set; }
        /// <summary>The dedicated cashbook movement's number (0 when no cash moved).</summary>
        public long CashbookId { get; set; }
        /// <summary>False when the ledger leg was skipped but the revaluation still applied.</summary>
        public bool LedgerPosted { get; set; }
        public double AmountToStock { get; set; }
        public double AmountToCogs { get; set; }
        public string? Warning { get; set; }
    }

    /// <summary>
    /// Applies the cost atomically: the shared revaluation pool, then — for a cash-paid cost —
    /// the one dedicated cashbook row, then the cost record stamping all three ids. A closed
    /// period surfaces as a <see cref="ClosedPeriodException"/>.
    /// </summary>
    public static Outcome Apply(Transfer transfer, TransferCost cost, long userId)
    {
        Validate(transfer, cost);

        var provider = BusinessDomain.DataAccessProvider;

        // Closed-period guard before the pool posts.
        try { PostingEngine.ResolvePeriod(provider, cost.InvoiceDate.Date); }
        catch (InvalidOperationException ex) { throw new ClosedPeriodException(cost.InvoiceDate.Date, ex); }

        var lines = LinesOf(transfer, userId);
        // With no arrived lines there is nothing to weight the cost by, so the apply stops before
        // any write.
        if (lines.Count == 0)
            throw new InvalidOperationException(Translator.GetString("The transfer has no lines to spread the cost over."));

        bool ledgerSkipped;
        var posting = PostingFor(cost, CashbookPostingService.LocationMap(),
            CashbookPostingService.CashAccountId(), transfer.TargetLocationId, out ledgerSkipped);
        // The flag travels with the posting so the revaluation still runs when the ledger leg
        // cannot balance.
        posting.SkipLedger = ledgerSkipped;

        // Only a supplier cost records its partner as the supplier on the revaluation; other kinds
        // pass 0.
        long supplierId = cost.Kind == TransferCostKind.Supplier ? cost.PartnerId : 0;
        var outcome = new Outcome();

        // The revaluation, cashbook row, cost record and log entry commit together; any throw
        // before Complete leaves none of them.
        using (var dbTransaction = new DbTransaction(provider))
        {
            var revaluation = InventoryRevaluationService.Apply(lines,
                new LandedCostLine(cost.Amount, (LandedCostBasis)cost.Basis),
                (int)OperationType.Transfer, transfer.Id, supplierId,
                cost.Concept ?? string.Empty, cost.InvoiceDate.Date, userId, posting);

            // A revaluation without a positive Id cannot be stamped on the cost record, so the
            // transaction is abandoned.
            if (revaluation == null || revaluation.Id <= 0)
                throw new InvalidOperationException(Translator.GetString("The cost could not be spread over the transferred goods."));

            outcome.RevaluationId = revaluation.Id;
            outcome.LedgerPosted = revaluation.LedgerPosted;
            outcome.AmountToStock = revaluation.AmountToStock;
            outcome.AmountToCogs = revaluation.AmountToCogs;

            if (cost.Kind == TransferCostKind.CashRegister)
            {
                // The cashbook row is planned only after the revaluation exists, because its stamp
                // carries the revaluation Id.
                var movement = PlanCashbookRow(transfer, cost, revaluation.Id, userId);
                movement.CommitChanges(); // the saved row carries the stamped register number
                outcome.CashbookId = movement.Number;
            }

            // The transfer Id is stored in Acct so the cost record points back at its transfer.
            cost.Acct = transfer.Id;
            cost.RevaluationId = revaluation.Id;
            cost.CashbookId = outcome.CashbookId;
            cost.UserId = userId;
            cost.CreatedAt = BusinessDomain.Now;
            // The cost is inserted last so it can carry the revaluation and cashbook ids written
            // above.
            outcome.CostId = provider.InsertTransferCost(cost);

            ApplicationLogEntry.AddNew(string.Format(Translator.GetString("Transfer cost {0} applied to transfer No.{1}"),
                cost.Amount, Operation.GetFormattedOperationNumber(transfer.Id)));
            dbTransaction.Complete();
        }

        // The warning is set after the transaction completes, so it reports only a cost that was
        // committed.
        if (ledgerSkipped)
            outcome.Warning = Translator.GetString("The register has no cash account; the cost was applied but no ledger entry was written.");

        return outcome;
    }
}
