/// <summary>
/// The texts the receipt printers' reports print, to be translated.
/// </summary>
internal static class TaxReporterReceiptHelper
{
    /// <summary>The line of a report that found no operations.</summary>
    public const string Magazine_NumberOfDataSet0 = "Number of records: 0";
}
