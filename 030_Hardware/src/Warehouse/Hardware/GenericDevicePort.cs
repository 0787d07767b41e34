using Cairo;
using Warehouse.Business.Devices;

namespace Warehouse.Hardware
{
    /// <summary>
    /// The port of a document printer with no port of its own (GenericDocPrinter): a network
    /// ESC/POS printer at an address and port (9100, where none is set), which the page goes to as
    /// on an ESC/POS printer's own port.
    /// </summary>
    public class GenericDevicePort : EscPosImageConnector<EthernetDeviceConnector>
    {
        private const int DEFAULT_PORT = 9100;
        private const string ERR_NO_NETWORK_PRINTER = "The printer is not a network printer; set its network address.";

        private bool isNetworkPrinter;
        private string address;
        private int? port;

        public void SetIsNetworkPrinter (bool value) => isNetworkPrinter = value;

        public void SetIPAddress (string value) => address = value;

        public void SetPort (int? value) => port = value;

        public override void Print (ImageSurface page)
        {
            if (!isNetworkPrinter || string.IsNullOrEmpty (address))
                throw new HardwareErrorException (new ErrorState (ERR_NO_NETWORK_PRINTER, HardwareErrorSeverity.Error));

            using (var printer = new EthernetDeviceConnector { NetworkAddress = address, NetworkPort = port ?? DEFAULT_PORT }) {
                Device = printer;
                base.Print (page);
            }
        }
    }
}
