/*
 * Serial fiscal printer driver on UsnFiscalPrinter2 with a serial connector. GetAttributes lists
 * its settings. Connect loads port, speed, operator, VAT number and a fixed encoding, plus the
 * sequence start, poll timeout, retry count and line widths, before the base connect.
 * GetPaymentTypeCode maps payment types to decoded codes.
 */
using System;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
sealed class SerialFiscalPrinterDriver6 : UsnFiscalPrinter2<SerialDeviceConnector>, IAddinDriver, IExternalDisplayController, IConnectableDevice, IDisposable
{
    public SerialFiscalPrinterDriver6() : base()
    { }

    /// <summary>
    /// Returns a new dictionary on each call, so callers may change it without affecting later
    /// results.
    /// </summary>
    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> retVal = new SerializableDictionary<string, object>();

        retVal.Add(StringDecoder.GetString(442650061), true);
        retVal.Add(StringDecoder.GetString(442650084), true);
        retVal.Add(StringDecoder.GetString(442650001), 115200);
        retVal.Add(StringDecoder.GetString(442648955), true);
        retVal.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442647029));
        retVal.Add(StringDecoder.GetString(442637340), true);
        retVal.Add(StringDecoder.GetString(442683097), StringDecoder.GetString(442647029));
        retVal.Add(StringDecoder.GetString(442648881), true);
        retVal.Add(StringDecoder.GetString(442651936), true);
        retVal.Add(StringDecoder.GetString(442649046), true);
        retVal.Add(StringDecoder.GetString(442652503), 2);

        return retVal;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new[] { new DeviceInfo(StringDecoder.GetString(442682928), StringDecoder.GetString(442685647)) };
    }

    public override void Connect(ConnectParametersCollection parameters)
    {
        if (!Connector.IsConnected)
        {
            Connector.SetPortName(parameters);
            Connector.SetBaudRate(parameters, 9600);
            LoadOperatorId(parameters);
            // Throws InvalidCastException if the VAT entry isn't a string.
            VatRegistrationCode = (string)parameters[ConnectParameters.VATNumber];
            SetEncoding(1251);
            // SequenceNumber restarts at 32 on each connect made while disconnected.
            SequenceNumber = 32;
            // The poll timeout is 500 ms here, against 100 ms in WideSerialFiscalDriver.
            PollTimeoutMs = 500;
            Connector.MaxSendRetries = 20;

            nonFiscalTextCharsPerLine = 30;
            fiscalTextCharsPerLine = 30;
        }
        // base.Connect runs even when already connected, and in that case none of the settings
        // above are reapplied.
        base.Connect(parameters);
    }

    protected override string GetPaymentTypeCode(BasePaymentType paymentType)
    {
        // Advances and gift certificates share a code; any type not listed returns the default
        // code.
        switch (paymentType)
        {
            case BasePaymentType.Advances:
            case BasePaymentType.GiftCertificate:
                return StringDecoder.GetString(442647443);
            case BasePaymentType.Noncash:
                return StringDecoder.GetString(442649316);
            case BasePaymentType.Credit:
                return StringDecoder.GetString(442649926);
            default:
                return StringDecoder.GetString(442647029);
        }
    }
}
