/// <summary>
/// The keys of the errors the receipt printers on FiscalPrinterBase4 set in their error state.
/// </summary>
internal static class DeviceMessageID
{
    /// <summary>An item or a payment came after the receipt's totals were printed.</summary>
    public const string FormTextClosed = "The receipt's totals are printed: it takes no more items.";
}
