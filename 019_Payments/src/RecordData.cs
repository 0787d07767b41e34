/*
 * Holds a mutable record of seventeen values in private fields, exposed only through Get/Set
 * method pairs. No setter validates, converts or cross-checks anything, so each getter returns the
 * last value set, or the field's default if none was.
 */
using System;

internal sealed class RecordData
{
    /// <summary>
    /// Nullable, so a missing date stays distinct from any real one; a new record returns null here
    /// until SetDate is called.
    /// </summary>
    private DateTime? _date;
    private string _reference;
    private string _code;
    private string _description;
    private string _name;
    private string _address;
    private string _phone;
    /// <summary>
    /// Defaults to 0 rather than null, so an amount that was never set cannot be told apart from a
    /// real zero.
    /// </summary>
    private double _amount;
    private string _currency;
    /// <summary>
    /// The token and the other string fields start as null, not empty, so code that formats them
    /// must allow for null.
    /// </summary>
    private string _token;
    private string _region;
    private string _note;
    private string _status;
    private string _version;
    private string _signature;
    private string _label;
    private string _extra;
    /// <summary>
    /// Leaves every field at its default: null for the strings and the date, and 0 for the amount.
    /// </summary>
    public RecordData()
    {
    }

    public DateTime? GetDate()
    {
        return this._date;
    }

    public void SetDate(DateTime? value)
    {
        this._date = value;
    }

    public string GetReference()
    {
        return this._reference;
    }

    public void SetReference(string value)
    {
        this._reference = value;
    }

    public string GetCode()
    {
        return this._code;
    }

    public void SetCode(string value)
    {
        this._code = value;
    }

    public string GetDescription()
    {
        return this._description;
    }

    public void SetDescription(string value)
    {
        this._description = value;
    }

    public string GetName()
    {
        return this._name;
    }

    public void SetName(string value)
    {
        this._name = value;
    }

    public string GetAddress()
    {
        return this._address;
    }

    public void SetAddress(string value)
    {
        this._address = value;
    }

    public string GetPhone()
    {
        return this._phone;
    }

    public void SetPhone(string value)
    {
        this._phone = value;
    }

    public double GetAmount()
    {
        return this._amount;
    }

    /// <summary>
    /// Stored exactly as given, with no rounding and no sign check; negative and fractional amounts
    /// are kept unchanged.
    /// </summary>
    public void SetAmount(double value)
    {
        this._amount = value;
    }

    public string GetCurrency()
    {
        return this._currency;
    }

    public void SetCurrency(string value)
    {
        this._currency = value;
    }

    public string GetToken()
    {
        return this._token;
    }

    public void SetToken(string value)
    {
        this._token = value;
    }

    public string GetRegion()
    {
        return this._region;
    }

    public void SetRegion(string value)
    {
        this._region = value;
    }

    public string GetNote()
    {
        return this._note;
    }

    public void SetNote(string value)
    {
        this._note = value;
    }

    public string GetStatus()
    {
        return this._status;
    }

    public void SetStatus(string value)
    {
        this._status = value;
    }

    public string GetVersion()
    {
        return this._version;
    }

    public void SetVersion(string value)
    {
        this._version = value;
    }

    public string GetSignature()
    {
        return this._signature;
    }

    public void SetSignature(string value)
    {
        this._signature = value;
    }

    public string GetLabel()
    {
        return this._label;
    }

    public void SetLabel(string value)
    {
        this._label = value;
    }

    public string GetExtra()
    {
        return this._extra;
    }

    public void SetExtra(string value)
    {
        this._extra = value;
    }
}
