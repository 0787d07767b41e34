namespace Warehouse.Business.Devices
{
    /// <summary>
    /// The text line that asks a printer for a copy of its last receipt in place of printing it.
    /// Nothing in this version sends one, so there is no such line (null): a printer that looks
    /// for it prints every line.
    /// </summary>
    public static class DevicePrintDuplicateMarker
    {
        public const string PrintDuplicateMarker = null;
    }
}
