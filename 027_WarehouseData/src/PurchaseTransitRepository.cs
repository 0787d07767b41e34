namespace Warehouse.Data;

/// <summary>
/// The goods a purchase names and whether they are with the receiver or on
/// their way. One row per transit, keyed by the receipt's operation type and acct.
/// </summary>
public class PurchaseTransitRow
{
    public long Id { get; set; }
    public int OperType { get; set; }
    public long Acct { get; set; }
    /// <summary>
    /// A new transit starts as Shipped.
    /// </summary>
    public PurchaseTransitState State { get; set; } = PurchaseTransitState.Shipped;

    /// <summary>Who is carrying them, free text.</summary>
    public string Carrier { get; set; } = string.Empty;

    /// <summary>The carrier's own reference, so the arrival can be matched
    /// to the document that left it.</summary>
    public string Reference { get; set; } = string.Empty;

    /// <summary>When the goods left.</summary>
    public DateTime? ShippedAt { get; set; }

    /// <summary>When they are expected.</summary>
    public DateTime? Eta { get; set; }

    /// <summary>How the receipt was recorded, and so how ending the transit reverses it.</summary>
    public PurchaseTransitMode Mode { get; set; }

    /// <summary>The expense account the cost of an estimate was taken to.</summary>
    public long ExpensesAcct { get; set; }

    public string Note { get; set; } = string.Empty;
}

/// <summary>
/// One cost booked on a receipt that has not ended yet.
/// </summary>
public class PurchaseTransitCost
{
    /// <summary>
    /// One booked cost; OperType and Acct name the receipt it belongs to.
    /// </summary>
    public long Id { get; set; }
    public int OperType { get; set; }
    public long Acct { get; set; }
    public long PartnerId { get; set; }
    public string Concept { get; set; } = string.Empty;
    public double Amount { get; set; }
    public long CurrencyId { get; set; }
    /// <summary>
    /// Defaults to 1, so an amount in base currency needs no rate set.
    /// </summary>
    public double CurrencyRate { get; set; } = 1;

    /// <summary>How <see cref="Amount"/> was reached, so an
    /// estimate can be told from a charge without guessing.</summary>
    public int Basis { get; set; }

    public DateTime? InvoiceDate { get; set; }
}
