using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Business.Entities;

/// <summary>
/// Resolution of Currency rates and the unified conversion of payments, so the
/// amount math lives in one place. A payment's Quantity is ALWAYS expressed in
/// the store's base currency; CurrencyRate records how many base units one unit
/// of that payment's currency is worth (base rate is 1).
/// </summary>
public static class PaymentCurrency
{
    /// <summary>
    /// Decimals shown and stored for converted amounts — the configured currency precision,
    /// 2 when it is unset or outside 0..15.
    /// </summary>
    public static int Precision
    {
        get
        {
            try
            {
                int p = BusinessDomain.AppConfiguration?.CurrencyPrecision ?? 2;
                // Math.Round accepts only 0..15 digits and throws outside that range, so such
                // values fall back to 2.
                return p >= 0 && p <= 15 ? p : 2;
            }
            catch
            {
                // Any failure reading the configuration yields 2 rather than propagating.
                return 2;   // base config not initialized (e.g. some tests)
            }
        }
    }

    /// <summary>The base currency among the given ones: the rate-1 line, else the first (secure fallback).</summary>
    public static Currency? Base(IEnumerable<Currency>? currencies)
    {
        if (currencies == null)
            return null;
        var list = currencies.Where(c => c != null).ToList();
        // Uses a tolerance because rates are doubles; 0.99999999 still counts as base. With no
        // rate-1 entry the first non-null currency is used, and an empty list gives null.
        return list.FirstOrDefault(c => Math.Abs(c.ExchangeRate - 1.0) < 0.0000001)
               ?? list.FirstOrDefault();
    }

    /// <summary>The EFFECTIVE base-units-per-typed-unit rate of a currency: its own ExchangeRate, or 1.0 for a null / invalid (≤0) one, which counts as the base currency.</summary>
    public static double Rate(Currency? currency) =>
        currency != null && currency.ExchangeRate > 0.0 ? currency.ExchangeRate : 1.0;

    /// <summary>One base-currency amount expressed in <paramref name="currency"/>, rounded to its precision (what the till asks of the operator yet to be charged).</summary>
    public static double InCurrency(double baseAmount, Currency? currency) =>
        Math.Round(baseAmount / Rate(currency), Precision);

    /// <summary>
    /// Converts a payment to <paramref name="currency"/> from an amount the
    /// operator typed IN that currency. Stores the converted base amount and
    /// the rate. A null currency (base selected / unknown) means no conversion:
    /// Quantity = typed amount, rate 1.
    /// </summary>
    public static void Apply(Payment payment, Currency? currency, double typedAmount) =>
        InBase(payment, currency, typedAmount * Rate(currency));

    /// <summary>
    /// Stores an amount the caller has ALREADY converted to the base currency
    /// (the split-tender UI, where the typed / pending / overpaid split must be
    /// measured in the same unit). Quantity is that base amount; CurrencyId and
    /// CurrencyName are set from the currency; CurrencyRate is its rate (1 for
    /// the base / null currency). A null payment is a caller bug.
    /// </summary>
    public static void InBase(Payment payment, Currency? currency, double baseAmount)
    {
        if (payment == null)
            throw new ArgumentNullException(nameof(payment));
        // Base amounts are rounded once, here. For example, typing 10 at rate 1.95 stores Quantity
        // 19.5.
        payment.Quantity = Math.Round(baseAmount, Precision);
        payment.CurrencyRate = Rate(currency);
        // With a null currency, any CurrencyId and CurrencyName already on the payment are left
        // unchanged.
        if (currency != null)
        {
            payment.CurrencyId = currency.Id;
            payment.CurrencyName = currency.Name;
        }
    }

    /// <summary>
    /// The payment amount expressed in its own currency (editing a line: the
    /// stored base amount divided by its rate). A null payment gives 0.
    /// </summary>
    public static double AsTyped(Payment payment)
    {
        double rate = payment != null && payment.CurrencyRate > 0.0 ? payment.CurrencyRate : 1.0;
        // Not rounded, so the result can differ from what was typed. For example, 7 at rate 0.333
        // stores 2.33 and reads back as about 6.997.
        return payment != null ? payment.Quantity / rate : 0.0;
    }
}
