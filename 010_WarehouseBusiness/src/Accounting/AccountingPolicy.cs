using System.Globalization;
using Warehouse.Business.Entities;

namespace Warehouse.Business.Accounting;

/// <summary>
/// The handful of choices an enterprise makes once about how it keeps its accounts,
/// as opposed to what happens.
///
/// Stored as configuration for the whole enterprise, with a default for every
/// choice that has not been made.
/// </summary>
public sealed class AccountingPolicy
{
    /// <summary>The monetary accounts the policy covers; all of them unless set otherwise.</summary>
    public MonetaryAccounts Monetary { get; set; }
        = MonetaryAccounts.Everything;

    /// <summary>Where a difference held but not yet realised is carried between runs.</summary>
    public FxTreatment UnrealisedFx { get; set; } = FxTreatment.Result;

    /// <summary>The edition of the chart of accounts in use.</summary>
    public ChartEdition Chart { get; set; }
        = ChartEdition.Proposal2026;

    /// <summary>Whether the result is closed each month or once at year end.</summary>
    public CloseTreatment ResultClose { get; set; } = CloseTreatment.Monthly;

    /// <summary>Whether the VAT settlement moves at the close.</summary>
    public bool VatSettlementOnClose { get; set; } = true;

    /// <summary>The percentage used for doubtful debts, 100 unless set otherwise.</summary>
    public double DoubtfulPercent { get; set; } = 100.0;

    /// <summary>Whether public or private usage is followed.</summary>
    public SectorReading Sector { get; set; } = SectorReading.Public;

    /// <summary>Where the unrealised difference accumulates between runs.</summary>
    public enum FxTreatment { Result, Equity }

    /// <summary>Whether the balance is carried forward at each close or moved once a year.</summary>
    public enum CloseTreatment { Monthly, YearEnd }

    /// <summary>Whether private or public usage is followed where they differ.</summary>
    public enum SectorReading { Public, Private }

    /// <summary>
    /// These names are the keys the settings are stored under. Renaming one makes Load fall back to
    /// the default for that setting.
    /// </summary>
    private const string KeyFx          = "AccPolicyUnrealisedFx";
    private const string KeyClose       = "AccPolicyResultClose";
    private const string KeyDoubtful    = "AccPolicyDoubtfulPercent";
    private const string KeyMonetary    = "AccPolicyMonetaryAccounts";
    private const string KeySector      = "AccPolicySector";
    private const string KeyChart       = "AccPolicyChartEdition";
    private const string KeyVatOnClose  = "AccPolicyVatOnClose";

    /// <summary>The code of the account unrealised exchange differences go to.</summary>
    public const string UnrealisedFxAccountCode = "698";

    /// <summary>The code of the profit account.</summary>
    public const string ProfitAccountCode       = "630";

    /// <summary>The code of the loss account.</summary>
    public const string LossAccountCode         = "640";

    /// <summary>
    /// True when the result is carried at the close of a period ending on this date:
    /// every month under Monthly, in December only under YearEnd.
    /// </summary>
    /// <param name="periodEnd">Period end.</param>
    public bool CarriesResultOn(
        System.DateTime periodEnd)
    {
        // Under YearEnd only a December period end carries the result. For example, a period
        // ending on 30 June returns true under Monthly and false under YearEnd.
        return ResultClose == CloseTreatment.Monthly
            || periodEnd.Month == 12;
    }

    /// <summary>Reads the accounting settings from configuration, or the defaults where none has been set.</summary>
    public static AccountingPolicy Load()
    {
        // A missing or unparseable integer reads as 0, which selects the default treatment. Only
        // the exact text "0" selects the older chart edition or turns off VAT settlement at close,
        // so an empty entry keeps the defaults.
        return new AccountingPolicy
        {
            UnrealisedFx = ReadInt(KeyFx) == 1
                ? FxTreatment.Equity : FxTreatment.Result,
            ResultClose = ReadInt(KeyClose) == 1
                ? CloseTreatment.YearEnd : CloseTreatment.Monthly,
            DoubtfulPercent = ReadDouble(KeyDoubtful, 100.0),
            Monetary
                = MonetaryAccounts.Parse(ReadText(KeyMonetary)),
            Sector = ReadInt(KeySector) == 1
                ? SectorReading.Private : SectorReading.Public,
            Chart = ReadText(KeyChart) == "0"
                ? ChartEdition.Res494 : ChartEdition.Proposal2026,
            VatSettlementOnClose
                = ReadText(KeyVatOnClose) != "0"
        };
    }

    /// <summary>
    /// Never throws, for the places that merely want to consult the policy. A broken
    /// configuration store must not stop a form from opening, where Load is the call
    /// that wants the failure to be seen.
    /// </summary>
    public static AccountingPolicy LoadSafe()
    {
        try
        {
            return Load();
        }
        catch
        {
            // Any failure, including a broken configuration store, yields a policy holding every
            // default.
            return new AccountingPolicy();
        }
    }

    /// <summary>
    /// Saves every treatment to the enterprise-wide configuration.
    /// </summary>
    public void Save()
    {
        ConfigEntry.SaveValue(
            KeyFx,
            ((int)UnrealisedFx).ToString());
        ConfigEntry.SaveValue(
            KeyClose,
            ((int)ResultClose).ToString());
        // Written clamped, to two decimals and in the invariant culture, so it reads back the same
        // on any machine. For example, 12.5 is stored as "12.50".
        ConfigEntry.SaveValue(
            KeyDoubtful,
            Clamp(DoubtfulPercent).ToString(
                "F2",
                CultureInfo.InvariantCulture));

        // A null set of monetary accounts is saved as Everything.
        ConfigEntry.SaveValue(
            KeyMonetary,
            OfficialReportIdentity.Fit(
                (Monetary
                    ?? MonetaryAccounts.Everything).ToString()));

        ConfigEntry.SaveValue(
            KeySector,
            ((int)Sector).ToString());

        ConfigEntry.SaveValue(
            KeyChart,
            ((int)Chart).ToString());

        ConfigEntry.SaveValue(
            KeyVatOnClose,
            VatSettlementOnClose ? "1" : "0");
    }

    /// <summary>Keeps a configured percentage within 0 to 100, whatever was typed.</summary>
    public static double Clamp(double percent)
    {
        // NaN and negative values become 0, and anything above 100 becomes 100. For example, -5
        // gives 0 and 150 gives 100.
        if (double.IsNaN(percent) || percent < 0)
            return 0;

        return percent > 100 ? 100 : percent;
    }

    private static string ReadText(string key)
    {
        return ConfigEntry.GetByName(key)?.Value ?? string.Empty;
    }

    private static int ReadInt(string key)
    {
        var entry = ConfigEntry.GetByName(key);

        return entry != null && int.TryParse(entry.Value, out var value)
            ? value : 0;
    }

    private static double ReadDouble(string key, double fallback)
    {
        var entry = ConfigEntry.GetByName(key);

        // A stored value is clamped on reading as well. Text that does not parse falls back to the
        // default given, 100 for the doubtful percentage.
        return entry != null && double.TryParse(
            entry.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var value)
                ? Clamp(value) : fallback;
    }
}
