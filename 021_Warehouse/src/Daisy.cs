/*
 * Holds a JSON reply type for fiscal documents and a serial external display driver built on
 * UsnFiscalPrinter2. FiscalDocumentInfo maps four snake_case JSON keys onto properties with plain
 * backing fields. SerialExternalDisplayDriver reports its attributes and four device entries. On
 * first connect it sets the port, baud rate, operator id, VAT registration code and protocol
 * settings, then passes control to the base Connect.
 */
using Warehouse.Business.Devices;
using Mono.Addins;
using Newtonsoft.Json;
using Warehouse.Data;
using Warehouse.Hardware;

/// <summary>
/// Keys missing from the JSON leave the numbers at 0 and the ids null, since Newtonsoft sets only
/// the properties it finds.
/// </summary>
sealed class FiscalDocumentInfo : ApiErrorResponse
{
    long documentNumber;
    long shiftDocumentNumber;
    string longID;
    string shortID;

    [JsonProperty("document_number")]
    public long DocumentNumber
    {
        get { return documentNumber; }
        set { documentNumber = value; }
    }

    [JsonProperty("shift_document_number")]
    public long ShiftDocumentNumber
    {
        get { return shiftDocumentNumber; }
        set { shiftDocumentNumber = value; }
    }

    [JsonProperty("long_id")]
    public string LongId
    {
        get { return longID; }
        set { longID = value; }
    }

    [JsonProperty("short_id")]
    public string ShortId
    {
        get { return shortID; }
        set { shortID = value; }
    }
}

[Extension("/Warehouse/Business/Drivers")]
sealed class SerialExternalDisplayDriver : UsnFiscalPrinter2<SerialDeviceConnector>, IAddinDriver, IExternalDisplayController
{
    public override SerializableDictionary<string, object> GetAttributes()
    {
        var attributes = new SerializableDictionary<string, object>();

        attributes.Add(StringDecoder.GetString(442650061), true);
        attributes.Add(StringDecoder.GetString(442650084), true);
        attributes.Add(StringDecoder.GetString(442650001), 115200);
        attributes.Add(StringDecoder.GetString(442648955), true);
        attributes.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442649237));
        attributes.Add(StringDecoder.GetString(442637340), true);
        attributes.Add(StringDecoder.GetString(442683097), StringDecoder.GetString(442649237));
        attributes.Add(StringDecoder.GetString(442648881), true);
        attributes.Add(StringDecoder.GetString(442651936), true);
        attributes.Add(StringDecoder.GetString(442649046), true);
        attributes.Add(StringDecoder.GetString(442652503), 2);

        return attributes;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[]
        {
            new DeviceInfo(StringDecoder.GetString(442682928), StringDecoder.GetString(442683205)),
            new DeviceInfo(StringDecoder.GetString(442682928), StringDecoder.GetString(442683232)),
            new DeviceInfo(StringDecoder.GetString(442682928), StringDecoder.GetString(442683161)),
            new DeviceInfo(StringDecoder.GetString(442682928), StringDecoder.GetString(442683198)),
        };
    }

    public override void Connect(ConnectParametersCollection connectParameters)
    {
        // All these settings apply only while disconnected, so a repeated Connect on an open
        // connector leaves the sequence number, timeout, retry count and line widths as they are.
        if (!Connector.IsConnected)
        {
            Connector.SetPortName(connectParameters);
            Connector.SetBaudRate(connectParameters, 9600);
            LoadOperatorId(connectParameters);
            // The value comes from the DisplaySendPassword parameter and is cast to string. A
            // non-string value throws InvalidCastException, while null passes through.
            VatRegistrationCode = (string)connectParameters[ConnectParameters.DisplaySendPassword];
            SetEncoding(1251);
            SequenceNumber = 32u;
            PollTimeoutMs = 500;
            Connector.MaxSendRetries = 20;
            nonFiscalTextCharsPerLine = 30;
            fiscalTextCharsPerLine = 30;
        }
        base.Connect(connectParameters);
    }
}
