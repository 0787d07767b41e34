/*
 * Configures a serial fiscal printer driver. It publishes a fixed attribute set and a single
 * supported device, and after base initialization it narrows the line widths and the price and
 * quantity caps. It also maps tax groups to device codes and sends payments as text commands,
 * lowering the running balance after each one.
 */
using System;
using System.Globalization;
using System.Text;
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;

[Extension("/Warehouse/Business/Drivers")]
internal sealed class CashRegisterDriver : SerialFiscalPrinterDriver7
{
    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> attrs = new SerializableDictionary<string, object>();
        // Each entry pairs a decoded key with a literal value; the set is rebuilt on every call,
        // so callers can change it without affecting later calls.
        attrs.Add(StringDecoder.GetString(442650061), true);
        attrs.Add(StringDecoder.GetString(442648955), true);
        attrs.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442649237));
        attrs.Add(StringDecoder.GetString(442650084), true);
        attrs.Add(StringDecoder.GetString(442650001), 115200);
        attrs.Add(StringDecoder.GetString(442647933), true);
        attrs.Add(StringDecoder.GetString(442647913), 1251);
        attrs.Add(StringDecoder.GetString(442648881), true);
        attrs.Add(StringDecoder.GetString(442649046), true);
        return attrs;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[]
        {
            new DeviceInfo(StringDecoder.GetString(442651627), StringDecoder.GetString(442656418))
        };
    }

    public override void Initialize()
    {
        base.Initialize();
        // Runs after base.Initialize, so these widths and caps replace whatever the base class
        // assigned. Item names get two characters fewer than other text.
        fiscalTextCharsPerLine = 38;
        nonFiscalTextCharsPerLine = 38;
        itemNameCharsPerLine = 36;
        maxItemPrice = 9999999999999d;
        maxItemQuantity = 999999999d;
    }

    protected override string TaxGroupToString(FiscalPrinterTaxGroup taxGroup)
    {
        // Any tax group without its own case, including values added later, falls back to the same
        // code as Default.
        switch (taxGroup)
        {
            case FiscalPrinterTaxGroup.Default:
                return StringDecoder.GetString(442652422);
            case FiscalPrinterTaxGroup.A:
                return StringDecoder.GetString(442652262);
            case FiscalPrinterTaxGroup.B:
                return StringDecoder.GetString(442651912);
            case FiscalPrinterTaxGroup.C:
                return StringDecoder.GetString(442651904);
            case FiscalPrinterTaxGroup.TaxExempt:
                return StringDecoder.GetString(442656107);
            default:
                return StringDecoder.GetString(442652422);
        }
    }

    public override void Payment(double amount, BasePaymentType type, long reference = 0)
    {
        StringBuilder command = new StringBuilder();
        command.Append(PaymentTypeToString(type));
        // The amount uses the driver's price decimal separator and an empty group separator, so a
        // large amount never gets thousands separators inside the command text.
        NumberFormatInfo format = new NumberFormatInfo
        {
            NumberDecimalSeparator = priceDecimalSeparator,
            NumberGroupSeparator = String.Empty
        };
        command.Append(amount.ToString(StringDecoder.GetString(442651935), format));
        base.SendMessage(53, DeviceCommands.Payment, defaultEnc.GetBytes(command.ToString()));
        // The balance is lowered only after SendMessage returns; if sending throws, the balance is
        // unchanged.
        balance -= amount;
    }
}
