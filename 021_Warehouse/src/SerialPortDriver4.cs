using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using Warehouse.Hardware.Obrarix.Generic;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialPortDriver4 : LicensedDriverBase<SerialDeviceConnector>
{
    public SerialPortDriver4()
    {
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[] { new DeviceInfo(StringDecoder.GetString(442662012)) };
    }

    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
        attributes.Add(StringDecoder.GetString(442650061), true);
        attributes.Add(StringDecoder.GetString(442650084), true);
        attributes.Add(StringDecoder.GetString(442650001), 9600);
        attributes.Add(StringDecoder.GetString(442659661), true);
        attributes.Add(StringDecoder.GetString(442659683), 0);
        attributes.Add(StringDecoder.GetString(442647933), true);
        attributes.Add(StringDecoder.GetString(442647913), 866);
        attributes.Add(StringDecoder.GetString(442658291), true);
        attributes.Add(StringDecoder.GetString(442658196), 36);
        attributes.Add(StringDecoder.GetString(442658184), true);
        attributes.Add(StringDecoder.GetString(442658218), 0);
        attributes.Add(StringDecoder.GetString(442659798), true);
        attributes.Add(StringDecoder.GetString(442659829), true);
        attributes.Add(StringDecoder.GetString(442659818), true);
        attributes.Add(StringDecoder.GetString(442659724), StringDecoder.GetString(442659745));
        attributes.Add(StringDecoder.GetString(442659431), true);
        attributes.Add(StringDecoder.GetString(442659354), false);
        attributes.Add(StringDecoder.GetString(442661983), true);
        attributes.Add(StringDecoder.GetString(442649046), true);
        attributes.Add(StringDecoder.GetString(442651936), true);
        attributes.Add(StringDecoder.GetString(442659544), true);
        attributes.Add(StringDecoder.GetString(442659570), true);
        return attributes;
    }

    public override void Connect(ConnectParametersCollection cpc)
    {
        // Port, speed, handshake, widths and encoding are only applied when not yet connected; a
        // repeat Connect goes straight to base.Connect with the existing settings.
        if (!this.Connector.IsConnected)
        {
            this.Connector.SetPortName(cpc);

            this.Connector.SetBaudRate(cpc, 9600);
            // The handshake value is read from the CharLength entry of the connect parameters and
            // cast to Handshake, so that entry must hold a valid Handshake enum value.
            this.Connector.Handshake = (Handshake)cpc[ConnectParameters.CharLength];
            // The connector is set write-only, so this driver never reads replies from the port.
            this.Connector.WriteOnly = true;
            LoadTextWidth(cpc);
            base.SetEncoding(cpc);
            LoadFeedLines(cpc);
            // Any failure while opening, including the wrapped HardwareErrorException, disconnects
            // before rethrowing so the connector is not left half open.
            try
            {
                try
                {
                    this.Connector.Connect();
                }
                catch (IOException ex)
                {
                    throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442647304), HardwareErrorSeverity.Error), ex);
                }
                catch (UnauthorizedAccessException ex2)
                {
                    throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442647304), HardwareErrorSeverity.Error), ex2);
                }
            }
            catch (Exception)
            {
                Disconnect();
                throw;
            }
        }
        base.Connect(cpc);
    }
}
