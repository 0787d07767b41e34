using Warehouse.Data;

namespace Warehouse.Business.Devices
{
    /// <summary>
    /// A printer for orders and free text: kitchen tickets, customer copies of card payments.
    /// </summary>
    public interface IKitchenPrinterController : IConnectableDevice
    {
        int TextCharsPerLine { get; }

        [DeviceCommand (DeviceCommands.KitchenPrintFreeText)]
        void PrintFreeText (string text);

        void PaperFeed (int lines);

        [DeviceCommand (DeviceCommands.KitchenPaperCut)]
        void PaperCut ();
    }
}
