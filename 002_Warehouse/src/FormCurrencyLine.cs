/*
 * Holds one currency line of a document form: currency, amount, exchange rate, TotalTZS and VAT
 * code. Each property carries a FormMemberMapping so the form engine can bind it under that name.
 */
using Warehouse.Business.Documents;

internal sealed class FormCurrencyLine
{
    private string currency;
    private double amount;
    private double exchangeRate;
    private double totalTZS;
    private string vatCode;

    [FormMemberMapping("Currency", FormMemberType.Default)]
    public string Currency
    {
        get { return currency; }
        set { currency = value; }
    }

    [FormMemberMapping("Amount", FormMemberType.Default)]
    public double Amount
    {
        get { return amount; }
        set { amount = value; }
    }

    [FormMemberMapping("ExchangeRate", FormMemberType.Default)]
    public double ExchangeRate
    {
        get { return exchangeRate; }
        set { exchangeRate = value; }
    }

    /// <summary>
    /// Stored as given. Nothing here derives it from Amount and ExchangeRate.
    /// </summary>
    [FormMemberMapping("TotalTZS", FormMemberType.Default)]
    public double TotalTZS
    {
        get { return totalTZS; }
        set { totalTZS = value; }
    }

    [FormMemberMapping("VatCode", FormMemberType.Default)]
    public string VatCode
    {
        get { return vatCode; }
        set { vatCode = value; }
    }
}
