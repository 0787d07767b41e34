namespace Warehouse.Hardware.Drivers
{
    /// <summary>
    /// The control bytes that open and close a command frame.
    /// </summary>
    public enum CommandSymbol : byte
    {
        STX = 0x02,
        ETX = 0x03
    }
}
