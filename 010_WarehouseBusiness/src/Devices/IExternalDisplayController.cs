namespace Warehouse.Business.Devices
{
    /// <summary>
    /// A customer display with an upper and a lower line of DisplayCharsPerLine characters.
    /// </summary>
    public interface IExternalDisplayController : IConnectableDevice
    {
        int DisplayCharsPerLine { get; }

        void DisplayClear ();

        void DisplayUpperText (string text);

        void DisplayLowerText (string text);
    }
}
