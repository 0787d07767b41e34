/// <summary>
/// The names of the ICL-type printers' status flags that LicensedPrinterDriver2 keeps as
/// information rather than errors. ICLPrinter's status reading sets none of them (its flags have
/// names of their own), so they are only ever set by a driver that reads them itself.
/// </summary>
internal static class FlagsDescriptor
{
    public const string AccessDenied = "access-denied";
    public const string Not24HoursSinceClearing = "not-24-hours-since-clearing";
    public const string Decimerror = "decimal-error";
    public const string Zeroed = "zeroed";
}
