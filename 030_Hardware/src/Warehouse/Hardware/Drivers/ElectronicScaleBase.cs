using System;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;

namespace Warehouse.Hardware.Drivers
{
    /// <summary>
    /// The exchange a scale driver just had with its scale: the message sent and the reply.
    /// </summary>
    public class SerialCommandArgs : EventArgs
    {
        public byte [] Command { get; }

        public byte [] Response { get; }

        public SerialCommandArgs (byte [] command, byte [] response)
        {
            Command = command;
            Response = response;
        }
    }

    /// <summary>
    /// A scale driver over the connector it is given. A scale supports only some of the commands;
    /// the others throw NotSupportedException.
    /// </summary>
    public abstract class ElectronicScaleBase : DriverBase, IElectronicScaleController
    {
        protected ElectronicScaleBase (DeviceConnector connector)
        {
            Connector = connector;
        }

        public DeviceConnector Connector { get; }

        protected SerialDeviceConnector SerialConnector => Connector as SerialDeviceConnector;

        public event EventHandler<SerialCommandArgs> SerialCommandSent;

        protected void OnSerialCommandSent (SerialCommandArgs args)
        {
            SerialCommandSent?.Invoke (this, args);
        }

        public override void Connect (ConnectParametersCollection parameters)
        {
            if (!Connector.IsConnected)
                Connector.Connect ();
        }

        public override void Disconnect ()
        {
            Connector.Disconnect ();
        }

        public virtual void GetWeight (out double weight)
        {
            throw new NotSupportedException ();
        }

        public virtual void SetPrice (double price)
        {
            throw new NotSupportedException ();
        }

        public virtual void GetPrice (out double price)
        {
            throw new NotSupportedException ();
        }

        public virtual void GetAmount (out double amount)
        {
            throw new NotSupportedException ();
        }

        public virtual void GetWeightAndSetPrice (out double weight, double price)
        {
            throw new NotSupportedException ();
        }

        /// <summary>Programs an item into a label scale: its code, name, price, barcode, text and how long it keeps.</summary>
        public virtual void SetItemInScale (string code, string name, double price, string barcode, string text, ItemExpirationPeriodProperty expirationPeriod)
        {
            throw new NotSupportedException ();
        }

        public virtual void SettingItemsInScaleStarted ()
        {
            throw new NotSupportedException ();
        }

        public virtual void SettingItemsInScaleFinished ()
        {
            throw new NotSupportedException ();
        }
    }

    /// <summary>
    /// A scale driver that makes its own connector of type T.
    /// </summary>
    public abstract class ElectronicScaleBase<T> : ElectronicScaleBase where T : DeviceConnector, new ()
    {
        protected ElectronicScaleBase ()
            : base (new T ())
        {
        }

        public new T Connector => (T) base.Connector;
    }
}
