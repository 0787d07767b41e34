/*
 * Defines two serial add-in drivers. FiscalSerialDriver2 is a licensed fiscal printer driver. It
 * reports nine attributes, adds pause and series commands, drops PrintLogo, sets layout widths
 * when it connects, cancels receipts through the annul path, and caps non-card payments at the
 * running balance. Baud9600SerialDriver builds on a timed serial base and reports 9600 as its
 * attribute value. It supplies a carriage-return frame end byte and a weight pattern for that base
 * to use.
 */
using System.Collections.Generic;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Mono.Addins;
using Warehouse.Hardware;

[Extension("/Warehouse/Business/Drivers")]
internal sealed class FiscalSerialDriver2 : LicensedPrinterDriver2<SerialDeviceConnector>, IAddinDriver
{
    private HashSet<DeviceCommands> supportedCommands;

    public override SerializableDictionary<string, object> GetAttributes()
    {
        // These match the 1251 init driver's attributes except that the key decoded from 442651936
        // is absent, which leaves nine entries.
        SerializableDictionary<string, object> data = new SerializableDictionary<string, object>();
        data.Add(StringDecoder.GetString(442650061), true);
        data.Add(StringDecoder.GetString(442648955), true);
        data.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442648846));
        data.Add(StringDecoder.GetString(442650084), true);
        data.Add(StringDecoder.GetString(442650001), 115200);
        data.Add(StringDecoder.GetString(442647933), true);
        data.Add(StringDecoder.GetString(442647913), 1251);
        data.Add(StringDecoder.GetString(442648881), true);
        data.Add(StringDecoder.GetString(442649046), true);
        return data;
    }
    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[] {
            new DeviceInfo(StringDecoder.GetString(442651627), StringDecoder.GetString(442655858)),
            new DeviceInfo(StringDecoder.GetString(442651627), StringDecoder.GetString(442655843)),
        };
    }
    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            if (supportedCommands == null)
            {
                // The base set is copied before two commands are added and PrintLogo is removed.
                // The copy is cached for later reads.
                supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
                supportedCommands.Add(DeviceCommands.PuaseFiscalOperation);
                supportedCommands.Add(DeviceCommands.ExecuteSeriesCommands);
                supportedCommands.Remove(DeviceCommands.PrintLogo);
            }
            return supportedCommands;
        }
    }
    public override void Connect(ConnectParametersCollection _params)
    {
        if (!Connector.IsConnected)
        {
            Connector.SetPortName(_params);
            Connector.SetBaudRate(_params, 9600);
            SetPassword(_params);
            SetEncoding(_params);
            // Unlike the other 1251 drivers, the widths are set here and not in Initialize, and
            // only when the connector was closed. Reconnecting an open link keeps the previous
            // widths.
            itemNameCharsPerLine = 29;
            fiscalTextCharsPerLine = 46;
            nonFiscalTextCharsPerLine = 46;
        }
        base.Connect(_params);
    }

    public override void CancelFiscalOperation(out bool Cancelled)
    {
        // Cancelling always goes through the base class's annul-based cancel and does not use the
        // plain cancel.
        base.CancelFiscalOperationWithAnnul(out Cancelled);
    }

    public override void Payment(double amount, BasePaymentType paymentType, long ExternalOrderID = 0)
    {
        // A non-card payment larger than the balance is reduced to the balance. For example, with
        // a balance of 12.50, a cash payment of 20 is sent as 12.50, while a card payment of 20
        // stays 20.
        if (balance < amount && paymentType != BasePaymentType.Card)
            amount = balance;
        base.Payment(amount, paymentType, ExternalOrderID);
    }
}


/// <summary>
/// A scale-style serial add-in with a single attribute value of 9600. The frame and weight parsing
/// rules come from the two overrides below.
/// </summary>
[Extension("/Warehouse/Business/Drivers")]
internal sealed class Baud9600SerialDriver : TimedSerialDriverBase, IAddinDriver
{
    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> data = new SerializableDictionary<string, object>();
        data.Add(StringDecoder.GetString(442650061), true);
        data.Add(StringDecoder.GetString(442650084), true);
        data.Add(StringDecoder.GetString(442650001), 9600);
        return data;
    }
    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[] {
            new DeviceInfo(StringDecoder.GetString(442657233), StringDecoder.GetString(442657225)),
        };
    }

    protected override byte? GetFrameEndByte()
    {
        // A frame ends at carriage return (0x0D).
        return 0x0D;
    }
    protected override string GetWeightPattern()
    {
        // The pattern text is decoded at run time from a fixed id.
        return StringDecoder.GetString(442658069);
    }
}
