/*
 * Holds the result of a transaction in private fields, read and written through Java-style getter
 * and setter pairs, with two checks on the response code. IsSuccessful also needs a non-zero
 * amount, while HasApprovedCode looks at the code alone.
 */
using Newtonsoft.Json;
using Warehouse.Component;

sealed class TransactionSummary
{
    private string responseCode;

    private string responseMessage;

    /// <summary>
    /// Amount and balance are whole numbers; nothing here fixes their unit.
    /// </summary>
    private long amount;

    private long balance;

    private string currency;

    private string cardHolder;

    private string cardNumber;

    private string expiryDate;

    private string reference;

    private string terminal;

    /// <summary>
    /// Neither success check reads this flag, so a reversed transaction with a matching code and a
    /// non-zero amount still counts as successful.
    /// </summary>
    private bool isReversed;

    private string receipt;

    private string notes;

    public TransactionSummary()
    {
    }

    public string GetResponseCode()
    {
        return responseCode;
    }

    public void SetResponseCode(string value)
    {
        responseCode = value;
    }

    public string GetResponseMessage()
    {
        return responseMessage;
    }

    public void SetResponseMessage(string value)
    {
        responseMessage = value;
    }

    public long GetAmount()
    {
        return amount;
    }

    public void SetAmount(long value)
    {
        amount = value;
    }

    public long GetBalance()
    {
        return balance;
    }

    public void SetBalance(long value)
    {
        balance = value;
    }

    public string GetCurrency()
    {
        return currency;
    }

    public void SetCurrency(string value)
    {
        currency = value;
    }

    public string GetCardHolder()
    {
        return cardHolder;
    }

    public void SetCardHolder(string value)
    {
        cardHolder = value;
    }

    public string GetCardNumber()
    {
        return cardNumber;
    }

    public void SetCardNumber(string value)
    {
        cardNumber = value;
    }

    public string GetExpiryDate()
    {
        return expiryDate;
    }

    public void SetExpiryDate(string value)
    {
        expiryDate = value;
    }

    public string GetReference()
    {
        return reference;
    }

    public void SetReference(string value)
    {
        reference = value;
    }

    public string GetTerminal()
    {
        return terminal;
    }

    public void SetTerminal(string value)
    {
        terminal = value;
    }

    public bool GetIsReversed()
    {
        return isReversed;
    }

    public void SetIsReversed(bool value)
    {
        isReversed = value;
    }

    public string GetReceipt()
    {
        return receipt;
    }

    public void SetReceipt(string value)
    {
        receipt = value;
    }

    public string GetNotes()
    {
        return notes;
    }

    public void SetNotes(string value)
    {
        notes = value;
    }

    /// <summary>
    /// Joins every field except receipt and notes into one line, in field order, using the label
    /// texts written in the format strings.
    /// </summary>
    public override string ToString()
    {
        return string.Concat(string.Format("CashierName: {0}, CashierInstanceCode: {1}, CashierInstanceId: {2}", GetResponseCode(), GetResponseMessage(), GetAmount()) + string.Format(", ItemId: {0}, ItemName: {1}, ItemMeasureUnit: {2}", GetBalance(), GetCurrency(), GetCardHolder()), string.Format(", CashierName: {0}, Manufacturer: {1}, Model: {2}, InstanceName: {3}, PaidInFiscal: {4}", new object[] {GetCardNumber(), GetExpiryDate(), GetReference(), GetTerminal(), GetIsReversed()}));
    }

    /// <summary>
    /// The code must equal "InternalPos" exactly (ordinal, case-sensitive) and the amount must be
    /// non-zero: a matching code with amount 0 gives false, and a null code gives false.
    /// </summary>
    public bool IsSuccessful()
    {
        if (GetResponseCode() != "InternalPos")
        {
            return false;
        }

        return GetAmount() != 0;
    }

    /// <summary>
    /// Same code comparison as IsSuccessful but without the amount test, so a zero-amount result
    /// with the matching code returns true.
    /// </summary>
    public bool HasApprovedCode()
    {
        return GetResponseCode() == "InternalPos";
    }
}
