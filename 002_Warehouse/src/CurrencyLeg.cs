/*
 * Holds one currency amount and its conversion rate, and turns the amount into a base value.
 */
using System;

internal sealed class CurrencyLeg
{
    private string _Currency;
    private double _Amount;
    private double _Rate;

    public CurrencyLeg() { }

    public string GetCurrency() => _Currency;
    public void SetCurrency(string value) => _Currency = value;

    public double GetAmount() => _Amount;
    public void SetAmount(double value) => _Amount = value;

    public double GetRate() => _Rate;
    public void SetRate(double value) => _Rate = value;

    /// <summary>
    /// The sign is dropped before multiplying, so an amount of -40 at rate 2.5 gives 100.
    /// </summary>
    public double GetBaseValue() => Math.Abs(GetAmount()) * GetRate();
}
