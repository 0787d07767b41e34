using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.DataBinding;

namespace Warehouse.Business.Devices
{
    /// <summary>
    /// A device or service that signs each sale, return and credit note with its payments, and
    /// keeps the header lines printed on the signed documents.
    /// </summary>
    public interface ISalesDataController : IConnectableDevice
    {
        [DeviceCommand (DeviceCommands.SignSale)]
        void SignSale (Sale sale, BindList<Payment> payments);

        [DeviceCommand (DeviceCommands.SignReturn)]
        void SignReturn (Operation operation, Sale sale, BindList<Payment> payments);

        [DeviceCommand (DeviceCommands.SignCreditNote)]
        void SignCreditNote (Operation operation, Sale sale, BindList<Payment> payments);

        void SetHeaderLines (string line1, string line2, string line3);

        void GetHeaderLines (out string line1, out string line2, out string line3);
    }
}
