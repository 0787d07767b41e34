/// <summary>
/// Immutable holder for one payment's amount, date, code, description, reference and sequence, set
/// once by the constructor and read back through getters; no field can change after construction.
/// </summary>
internal sealed class PaymentRecord2
{
    private readonly double amount;

    private readonly System.DateTime date;

    private readonly string code;

    private readonly string description;

    private readonly string reference;

    private readonly long sequence;

    /// <summary>
    /// Stores each argument as given, with no checks, so null strings come back unchanged from the
    /// getters.
    /// </summary>
    public PaymentRecord2(double amount, System.DateTime date, string code, string description, string reference, long sequence)
    {
        this.amount = amount;
        this.date = date;
        this.code = code;
        this.description = description;
        this.reference = reference;
        this.sequence = sequence;
    }

    public double GetAmount()
    {
        return amount;
    }

    public System.DateTime GetDate()
    {
        return date;
    }

    public string GetCode()
    {
        return code;
    }

    public string GetDescription()
    {
        return description;
    }

    public string GetReference()
    {
        return reference;
    }

    public long GetSequence()
    {
        return sequence;
    }
}
