/*
 * Scale driver on ScaleDriverBase offering weight, price and tare commands. Connect opens the
 * serial port itself at a fixed speed instead of calling the base connect. Port I/O and access
 * errors become HardwareErrorException, and any failure disconnects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
sealed class SerialConnectDriver : ScaleDriverBase, IAddinDriver
{
    private HashSet<DeviceCommands> supportedCommands;

    public SerialConnectDriver() : base()
    { }

    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            if (supportedCommands == null)
            {
                // Created once and reused; the three commands are listed here without reference to
                // the base class.
                supportedCommands = new HashSet<DeviceCommands>
                {
                    DeviceCommands.GetWeight,
                    DeviceCommands.SetPrice,
                    DeviceCommands.Tare
                };
            }

            return supportedCommands;
        }
    }

    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> retVal = new SerializableDictionary<string, object>();

        retVal.Add(StringDecoder.GetString(442650061), true);

        return retVal;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new[] { new DeviceInfo(StringDecoder.GetString(442647796), StringDecoder.GetString(442652194)) };
    }

    /// <summary>
    /// Does nothing when already connected, and the base Connect is never called here.
    /// </summary>
    public override void Connect(ConnectParametersCollection parameters)
    {
        if (!Connector.IsConnected)
        {
            Connector.SetPortName(parameters);
            Connector.BaudRate = 9600;
            try
            {
                try
                {
                    Connector.Connect();
                }
                catch (IOException ex)
                {
                    // Both exception types get the same error state, with the original kept as the
                    // inner exception.
                    throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442647304), HardwareErrorSeverity.Error), ex);
                }
                catch (UnauthorizedAccessException ex)
                {
                    throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442647304), HardwareErrorSeverity.Error), ex);
                }
            }
            catch (Exception)
            {
                // The outer catch also sees the wrapped exceptions, so every failure disconnects
                // before rethrowing; throw keeps the original stack trace.
                Disconnect();
                throw;
            }
        }
    }
}
