namespace Warehouse.Data;

/// <summary>
/// The one shape every sales document is before it settles: an order, a
/// delivery note, a warehouse ticket or the sale itself, their gross, their
/// cost and the way it is collected.
/// </summary>
public class PostableDocument
{
    /// <summary>The settlement it is posted under, 0 while it is still open.</summary>
    public long SettledAcct { get; set; }

public long Acct { get; set; }
    /// <summary>
    /// The settlement number once settled, the document's own acct before.
    /// </summary>
    public long DisplayAcct => SettledAcct > 0 ? SettledAcct : Acct;
    public long PartnerId { get; set; }
    public long LocationId { get; set; }
    public DateTime Date { get; set; }

    public double Gross { get; set; }
    public double Net { get; set; }
    public double Vat { get; set; }
    /// <summary>Every way it is collected; one tender for a document paid whole,
    /// several when the sale was split across cash, a card and a delivery note.</summary>
    public List<TenderShare> Tenders { get; } = new();

    /// <summary>Amount collected through the given payment method.</summary>
    public double AmountForPaymentMethod(int paymentMethod)
    {
        double amount = 0;
        // Tenders with the same method add together; a method not used gives 0.
        foreach (var tender in Tenders)
        {
            if (tender.PaymentMethod == paymentMethod)
                amount += tender.Amount;
        }

        return amount;
    }

    /// <summary>What the goods cost.</summary>
    public double Cost { get; set; }
    /// <summary>Lines with neither a monetary figure nor a resolvable cost.</summary>
    public int LinesWithoutCost { get; set; }
    public int LineCount { get; set; }

    /// <summary>Everything a journal entry is derived from.</summary>
    public string Hash => FormattableString.Invariant(
        $"{Acct}|{PartnerId}|{LocationId}|{Gross:F4}|{Net:F4}|{Vat:F4}|{Cost:F4}|{LineCount}|{Date:yyyy-MM-dd}|{string.Join(";", Tenders.GroupBy(t => (t.PaymentMethod, t.PaymentTypeId)).OrderBy(g => g.Key).Select(g => FormattableString.Invariant($"{g.Key.PaymentMethod}:{g.Key.PaymentTypeId}:{g.Sum(t => t.Amount):F4}")))}");
}
