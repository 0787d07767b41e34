/*
 * Serial fiscal printer driver built on SerialFiscalPrinter and registered as a drivers extension.
 * GetAttributes and GetSupportedDevices describe the device to callers. Connect copies port,
 * speed, operator, VAT number and encoding from the connect parameters into the connector and
 * printer state, then hands off to the base connect.
 */
using System;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
sealed class AltSerialFiscalDriver : SerialFiscalPrinter, IAddinDriver, IExternalDisplayController, IConnectableDevice, IDisposable
{
    public AltSerialFiscalDriver() : base()
    { }

    /// <summary>
    /// Builds a new dictionary on each call; keys come from StringDecoder, and values are flags,
    /// numbers or decoded strings.
    /// </summary>
    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> retVal = new SerializableDictionary<string, object>();

        retVal.Add(StringDecoder.GetString(442650061), true);
        retVal.Add(StringDecoder.GetString(442650084), true);
        retVal.Add(StringDecoder.GetString(442650001), 9600);
        retVal.Add(StringDecoder.GetString(442648955), true);
        retVal.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442648846));
        retVal.Add(StringDecoder.GetString(442637340), true);
        retVal.Add(StringDecoder.GetString(442683097), StringDecoder.GetString(442649237));
        retVal.Add(StringDecoder.GetString(442647933), true);
        retVal.Add(StringDecoder.GetString(442647913), 866);
        retVal.Add(StringDecoder.GetString(442648881), true);
        retVal.Add(StringDecoder.GetString(442649046), true);

        return retVal;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new[]
        {
            new DeviceInfo(StringDecoder.GetString(442682928), StringDecoder.GetString(442683134)),
            new DeviceInfo(StringDecoder.GetString(442682928), StringDecoder.GetString(442683116))
        };
    }

    public override void Connect(ConnectParametersCollection parameters)
    {
        // These settings are applied only while disconnected; base.Connect below runs either way.
        if (!Connector.IsConnected)
        {
            Connector.SetPortName(parameters);
            Connector.SetBaudRate(parameters, 9600);
            LoadOperatorId(parameters);
            // The cast throws InvalidCastException if the parameter holds a non-string; a null
            // value passes through.
            VatRegistrationCode = (string)parameters[ConnectParameters.VATNumber];
            // Unlike the sibling drivers, the encoding is read from the parameters rather than
            // fixed.
            base.SetEncoding(parameters);
            SequenceNumber = 32;
            PollTimeoutMs = 100;
            Connector.MaxSendRetries = 20;

            nonFiscalTextCharsPerLine = 30;
            fiscalTextCharsPerLine = 30;
        }
        base.Connect(parameters);
    }
}
