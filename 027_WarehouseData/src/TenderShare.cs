namespace Warehouse.Data;

/// <summary>
/// One way a document is collected, the whole of it, or a share of it when the
/// sale was split across cash, a card and a delivery note.
/// </summary>
public class TenderShare
{
    /// <summary>
    /// PaymentMethod is what AmountForPaymentMethod matches; Amount is in base currency,
    /// AmountCurrency in the tender's own currency at Rate.
    /// </summary>
    public int PaymentMethod { get; set; }
    public long PaymentTypeId { get; set; }
    public long CurrencyId { get; set; }
    public double Rate { get; set; }
    public double Amount { get; set; }
    public double AmountCurrency { get; set; }
}
