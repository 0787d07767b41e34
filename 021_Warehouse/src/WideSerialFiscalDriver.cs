/*
 * Serial fiscal printer driver on UsnFiscalPrinter2, set up like SerialFiscalPrinterDriver6 but
 * with 46-character lines and a 100 ms poll timeout. Connect reads port, speed, operator and VAT
 * number from the parameters. It fixes the encoding, sequence start and retry count, then calls
 * the base connect. GetAttributes and GetSupportedDevices describe the driver to callers.
 */
using System;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
sealed class WideSerialFiscalDriver : UsnFiscalPrinter2<SerialDeviceConnector>, IAddinDriver, IExternalDisplayController, IConnectableDevice, IDisposable
{
    public WideSerialFiscalDriver() : base()
    { }

    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> retVal = new SerializableDictionary<string, object>();

        retVal.Add(StringDecoder.GetString(442650061), true);
        retVal.Add(StringDecoder.GetString(442650084), true);
        retVal.Add(StringDecoder.GetString(442650001), 115200);
        retVal.Add(StringDecoder.GetString(442648955), true);
        retVal.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442648846));
        retVal.Add(StringDecoder.GetString(442637340), true);
        retVal.Add(StringDecoder.GetString(442683097), StringDecoder.GetString(442649237));
        retVal.Add(StringDecoder.GetString(442648881), true);
        retVal.Add(StringDecoder.GetString(442651936), true);
        retVal.Add(StringDecoder.GetString(442649046), true);
        retVal.Add(StringDecoder.GetString(442652503), 2);

        return retVal;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new[] {
            new DeviceInfo(StringDecoder.GetString(442682928), StringDecoder.GetString(442683026))
        };
    }

    public override void Connect(ConnectParametersCollection parameters)
    {
        // Everything below runs only while disconnected; base.Connect always runs.
        if (!Connector.IsConnected)
        {
            Connector.SetPortName(parameters);
            Connector.SetBaudRate(parameters, 9600);
            LoadOperatorId(parameters);
            // A non-string VAT entry makes this cast throw; a null value passes.
            VatRegistrationCode = (string)parameters[ConnectParameters.VATNumber];
            SetEncoding(1251);
            SequenceNumber = 32;
            Connector.MaxSendRetries = 20;
            PollTimeoutMs = 100;

            // 46 characters per line for both fiscal and non-fiscal text, against 30 in the other
            // serial fiscal drivers.
            nonFiscalTextCharsPerLine = 46;
            fiscalTextCharsPerLine = 46;
        }
        base.Connect(parameters);
    }
}
