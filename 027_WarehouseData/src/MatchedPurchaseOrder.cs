namespace Warehouse.Data;

/// <summary>
/// One purchase order and the receipt, if any, that satisfies it. Each document
/// set is aggregated independently by item before the comparison, so duplicate
/// or split lines cannot multiply monetary values.
/// </summary>
public class MatchedPurchaseOrder
{
    public long OrderAcct { get; set; }
    public DateTime OrderDate { get; set; }
    public long PartnerId { get; set; }
    public string PartnerName { get; set; }
    public long LocationId { get; set; }
    public string LocationName { get; set; }
    public double QuantityOrdered { get; set; }
    public double AmountOrdered { get; set; }

    public long ReceiptAcct { get; set; }
    public DateTime? ReceiptDate { get; set; }
    public double QuantityReceived { get; set; }
    public double AmountReceived { get; set; }

    public string? SupplierInvoiceNumber { get; set; }
    public DateTime? SupplierInvoiceDate { get; set; }
    public double AmountPaid { get; set; }
    public int OrderLineCount { get; set; }

    /// <summary>
    /// Positive when more arrived than was ordered, negative when short.
    /// </summary>
    public double QuantityVariance => QuantityReceived - QuantityOrdered;
    public double AmountVariance => AmountReceived - AmountOrdered;
    /// <summary>
    /// Percent of what was ordered; 0 when nothing was ordered, so a zero basis never divides.
    /// Ordered 50, received 45: -10.
    /// </summary>
    public double QuantityVariancePercent => Percent(QuantityVariance, QuantityOrdered);
    public double AmountVariancePercent => Percent(AmountVariance, AmountOrdered);

    public bool HasReceipt => ReceiptAcct > 0;
    public bool HasSupplierInvoice => !string.IsNullOrWhiteSpace(SupplierInvoiceNumber);

    /// <summary>
    /// A changed fingerprint identifies a review to repeat.
    /// </summary>
    public string Fingerprint =>
        FormattableString.Invariant(
            $"{OrderAcct}|{OrderLineCount}|{QuantityOrdered:F4}|{AmountOrdered:F4}|{ReceiptAcct}|{QuantityReceived:F4}|{AmountReceived:F4}|{SupplierInvoiceNumber ?? string.Empty}|{AmountPaid:F4}");

    /// <summary>
    /// Bases within 1e-7 of zero count as zero.
    /// </summary>
    private static double Percent(double variance, double basis)
        => Math.Abs(basis) < 1e-7 ? 0 : variance / basis * 100;
}
