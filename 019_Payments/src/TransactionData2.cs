/*
 * Mutable holder for one transaction's text fields. Each field is a string that starts null and is
 * read and written through a matching Get and Set pair, except Title, which is a public field with
 * no accessors. No method validates, parses or converts a value, so amounts and currency stay as
 * plain strings.
 */
using Warehouse.Data;

internal sealed class TransactionData2
{
    #region Private Fields

    private string id = null;
    private string name = null;
    private string code = null;
    private string type = null;
    private string status = null;
    private string reference = null;
    private string description = null;
    private string currency = null;
    private string amount = null;
    private string note = null;
    private string label = null;
    private string owner = null;
    /// <summary>
    /// Public field, unlike its neighbours; callers read and assign it directly.
    /// </summary>
    public string Title = null;
    private string address = null;
    private string phone = null;
    #endregion

    #region Public Methods

    #region GetId

    public string GetId()
    {
        return this.id;
    }

    /// <summary>
    /// Setters store the value as given, including null or empty strings, and overwrite any earlier
    /// value.
    /// </summary>
    public void SetId(string value)
    {
        this.id = value;
    }

    #endregion

    #region GetName

    public string GetName()
    {
        return this.name;
    }

    public void SetName(string value)
    {
        this.name = value;
    }

    #endregion

    #region GetCode

    public string GetCode()
    {
        return this.code;
    }

    public void SetCode(string value)
    {
        this.code = value;
    }

    #endregion

    #region GetType

    /// <summary>
    /// Hides object.GetType with new. Calls through a TransactionData2 reference return this
    /// string, while calls through an object or other base reference still return the runtime Type.
    /// </summary>
    public new string GetType()
    {
        return this.type;
    }

    public void SetType(string value)
    {
        this.type = value;
    }

    #endregion

    #region GetStatus

    public string GetStatus()
    {
        return this.status;
    }

    public void SetStatus(string value)
    {
        this.status = value;
    }

    #endregion

    #region GetReference

    public string GetReference()
    {
        return this.reference;
    }

    public void SetReference(string value)
    {
        this.reference = value;
    }

    #endregion

    #region GetDescription

    public string GetDescription()
    {
        return this.description;
    }

    public void SetDescription(string value)
    {
        this.description = value;
    }

    #endregion

    #region GetCurrency

    public string GetCurrency()
    {
        return this.currency;
    }

    /// <summary>
    /// Currency is stored apart from the amount, and nothing in this class links the two.
    /// </summary>
    public void SetCurrency(string value)
    {
        this.currency = value;
    }

    #endregion

    #region GetAmount

    public string GetAmount()
    {
        return this.amount;
    }

    /// <summary>
    /// The amount is stored as text with no number check, so any string is kept exactly as given.
    /// </summary>
    public void SetAmount(string value)
    {
        this.amount = value;
    }

    #endregion

    #region GetNote

    public string GetNote()
    {
        return this.note;
    }

    public void SetNote(string value)
    {
        this.note = value;
    }

    #endregion

    #region GetLabel

    public string GetLabel()
    {
        return this.label;
    }

    public void SetLabel(string value)
    {
        this.label = value;
    }

    #endregion

    #region GetOwner

    public string GetOwner()
    {
        return this.owner;
    }

    public void SetOwner(string value)
    {
        this.owner = value;
    }

    #endregion

    #region GetAddress

    public string GetAddress()
    {
        return this.address;
    }

    public void SetAddress(string value)
    {
        this.address = value;
    }

    #endregion

    #region GetPhone

    public string GetPhone()
    {
        return this.phone;
    }

    public void SetPhone(string value)
    {
        this.phone = value;
    }

    #endregion

    #endregion
}
