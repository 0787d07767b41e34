using System;

namespace Warehouse.Business.Devices
{
    /// <summary>
    /// The connector of a driver that has no port of its own (a web service, a file, a system
    /// library): it is connected while the driver is, and nothing goes over it.
    /// </summary>
    public class EmptyDeviceConnector : DeviceConnector
    {
        private bool connected;

        public override bool IsConnected => connected;

        public override int BytesToRead => 0;

        public override void Connect ()
        {
            connected = true;
            base.Connect ();
        }

        public override void Disconnect ()
        {
            connected = false;
        }

        protected override void Write (byte [] message)
        {
        }

        protected override byte Read ()
        {
            throw new TimeoutException ();
        }
    }
}
