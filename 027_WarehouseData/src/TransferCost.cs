namespace Warehouse.Data;

/// <summary>
/// One cost booked against a transfer, the way a purchase's carrying costs are
/// booked against the receipt.
/// </summary>
public class TransferCost
{
    /// <summary>
    /// Defaults to Carrier.
    /// </summary>
    public TransferCostKind Kind { get; set; } = TransferCostKind.Carrier;

    public long Id { get; set; }
    public long Acct { get; set; }
    public long PartnerId { get; set; }
    public long LocationId { get; set; }
    public long AccountId { get; set; }
    public string Concept { get; set; } = string.Empty;
    public double Amount { get; set; }
    public long CurrencyId { get; set; }
    public double CurrencyRate { get; set; } = 1;

    /// <summary>How <see cref="Amount"/> was reached, so an
    /// estimate can be told from a charge without guessing.</summary>
    public int Basis { get; set; }

    /// <summary>
    /// Not nullable, so a cost with no invoice still holds a date.
    /// </summary>
    public DateTime InvoiceDate { get; set; }

    /// <summary>
    /// The revaluation and cash book entries this cost produced.
    /// </summary>
    public long RevaluationId { get; set; }
    public long CashbookId { get; set; }
    public DateTime CreatedAt { get; set; }
    public long UserId { get; set; }
}

public abstract partial class DataProvider
{
    /// <summary>Stores the cost borne by a transfer and returns its new id, which the cost takes too.</summary>
    public long InsertTransferCost(TransferCost cost)
    {
        using var transaction = new DbTransaction(this);
        ExecuteNonQuery(@"INSERT INTO transfer_costs (Kind, Acct, PartnerID, LocationID, AccountID, Concept, Amount, CurrencyID, CurrencyRate, Basis,
                InvoiceDate, RevaluationID, CashbookID, CreatedAt, UserID)
            VALUES (@kind, @acct, @partner, @location, @account, @concept, @amount, @currency, @rate, @basis, @invoiceDate, @revaluation, @cashbook, @createdAt, @user)",
            new DbParam("kind", cost.Kind), new DbParam("acct", cost.Acct), new DbParam("partner", cost.PartnerId), new DbParam("location", cost.LocationId),
            new DbParam("account", cost.AccountId), new DbParam("concept", cost.Concept ?? string.Empty), new DbParam("amount", cost.Amount),
            new DbParam("currency", cost.CurrencyId), new DbParam("rate", cost.CurrencyRate), new DbParam("basis", cost.Basis),
            new DbParam("invoiceDate", cost.InvoiceDate), new DbParam("revaluation", cost.RevaluationId), new DbParam("cashbook", cost.CashbookId),
            new DbParam("createdAt", cost.CreatedAt), new DbParam("user", cost.UserId));
        cost.Id = GetLastAutoId();
        transaction.Complete();
        return cost.Id;
    }
}
