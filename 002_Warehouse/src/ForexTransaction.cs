/*
 * Groups a forex deal's type, party details, reference and settled and cancelled flags with its
 * currency legs, through plain getters and setters that check nothing.
 */
using System.Collections.Generic;
using Warehouse.Server.TZBureauDeChange;

internal sealed class ForexTransaction
{
    private ForexTransactionType _TransactionType;
    private ForexPaymentDetails _Party;
    private string _Reference;
    private bool _isSettled;
    private bool _isCancelled;
    private readonly List<CurrencyLeg> _Legs = new List<CurrencyLeg>();

    public ForexTransaction() { }

    public ForexTransactionType GetTransactionType() => _TransactionType;
    public void SetTransactionType(ForexTransactionType value) => _TransactionType = value;

    /// <summary>
    /// Hands out the stored list itself, so callers add legs through it; the readonly field keeps
    /// that list object from being replaced.
    /// </summary>
    public List<CurrencyLeg> GetLegs() => _Legs;

    public ForexPaymentDetails GetParty() => _Party;
    public void SetParty(ForexPaymentDetails value) => _Party = value;

    public string GetReference() => _Reference;
    public void SetReference(string value) => _Reference = value;

    public bool GetIsSettled() => _isSettled;
    public void SetIsSettled(bool value) => _isSettled = value;

    public bool GetIsCancelled() => _isCancelled;
    public void SetIsCancelled(bool value) => _isCancelled = value;
}
