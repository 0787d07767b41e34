/*
 * Serial fiscal receipt printer driver on FiscalPrinterDriverBase2. Initialize sets line widths
 * before the base initialization, and Connect sets port, speed, password and encoding. The
 * overrides for cancelling, payment and payment-type codes send raw commands through SendMessage.
 * Along the way they track the last receipt number and the remaining balance.
 */
using System;
using System.Globalization;
using System.Text;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
sealed class ReceiptPrinterDriver3 : FiscalPrinterDriverBase2<SerialDeviceConnector>
{
    public ReceiptPrinterDriver3() : base()
    { }

    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> retVal = new SerializableDictionary<string, object>();

        retVal.Add(StringDecoder.GetString(442650061), true);
        retVal.Add(StringDecoder.GetString(442648955), true);
        retVal.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442649926));
        retVal.Add(StringDecoder.GetString(442650084), true);
        retVal.Add(StringDecoder.GetString(442650001), 115200);
        retVal.Add(StringDecoder.GetString(442648881), true);
        retVal.Add(StringDecoder.GetString(442649046), true);
        retVal.Add(StringDecoder.GetString(442651936), true);

        return retVal;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new[]
        {
            new DeviceInfo(StringDecoder.GetString(442647796), StringDecoder.GetString(442652102)),
            new DeviceInfo(StringDecoder.GetString(442647796), StringDecoder.GetString(442652131)),
            new DeviceInfo(StringDecoder.GetString(442647796), StringDecoder.GetString(442652086)),
            new DeviceInfo(StringDecoder.GetString(442647796), StringDecoder.GetString(442652243))
        };
    }

    public override void Initialize()
    {
        // Assigned before base.Initialize(), so that call already sees 28 characters per line and
        // 19 for item names.
        fiscalTextCharsPerLine = 28;
        nonFiscalTextCharsPerLine = 28;
        itemNameCharsPerLine = 19;
        base.Initialize();
    }

    public override void Connect(ConnectParametersCollection parameters)
    {
        if (!Connector.IsConnected)
        {
            Connector.SetPortName(parameters);
            Connector.SetBaudRate(parameters, 9600);
            base.SetPassword(parameters);
            SetEncoding(1251);
        }
        base.Connect(parameters);
    }

    /// <summary>
    /// Cancels only if no new document has appeared since lastFiscalReceiptNumber was stored.
    /// Example: with "15" cached and the device reporting "16", cancelled is false and the cache
    /// becomes "16". If the device reports "15", command 130 is sent, cancelled is true and the
    /// number is read again.
    /// </summary>
    public override void CancelFiscalOperation(out bool cancelled)
    {
        string documentNumber;
        GetLastDocumentNumber(out documentNumber);
        if (documentNumber != lastFiscalReceiptNumber)
        {
            cancelled = false;
            lastFiscalReceiptNumber = documentNumber;
            return;
        }

        // Sent with no payload; the number is read afterwards so the next call compares against
        // the state after cancelling.
        SendMessage((byte)130, DeviceCommands.CancelFiscal, Array.Empty<byte>());
        cancelled = true;
        GetLastDocumentNumber(out lastFiscalReceiptNumber);
    }

    public override void Payment(double amount, BasePaymentType paymentType, long paymentCode = 0)
    {
        // The payload is a tab, the payment-type code, then the amount formatted with
        // priceDecimalSeparator and no group separator.
        StringBuilder command = new StringBuilder();
        command.Append('\t');
        command.Append(PaymentTypeToString(paymentType));
        NumberFormatInfo numberFormat = new NumberFormatInfo { NumberDecimalSeparator = priceDecimalSeparator, NumberGroupSeparator = string.Empty };
        command.Append(amount.ToString(StringDecoder.GetString(442651935), numberFormat));
        // Command 53; balance drops only after SendMessage returns, so an exception from it leaves
        // balance unchanged. Example: a balance of 20 and an amount of 12.5 leave 7.5.
        base.SendMessage(53, DeviceCommands.Payment, defaultEnc.GetBytes(command.ToString()));
        balance -= amount;
    }

    protected override string PaymentTypeToString(BasePaymentType paymentType)
    {
        switch (paymentType)
        {
            // Advances and gift certificates share one code; any type not listed falls through to
            // the default code.
            case BasePaymentType.Advances:
            case BasePaymentType.GiftCertificate:
                return StringDecoder.GetString(442651952);
            case BasePaymentType.Noncash:
                return StringDecoder.GetString(442651904);
            case BasePaymentType.Credit:
                return StringDecoder.GetString(442651912);
            case BasePaymentType.VouchersCredit:
                return StringDecoder.GetString(442652262);
            default:
                return StringDecoder.GetString(442651960);
        }
    }
}
