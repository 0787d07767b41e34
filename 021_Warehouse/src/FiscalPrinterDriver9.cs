/*
 * Serial fiscal printer driver for three models of one manufacturer. It adds
 * GetOpenFiscalReceiptNumber to the inherited commands. It advertises a required baud rate and
 * password, with a default baud rate of 115200 and an empty default password. Initialize fixes the
 * line widths before the base initialization runs. Connect configures the port, baud rate,
 * password and code page 1251 only while disconnected, then calls the base Connect. Cancellation
 * depends on comparing the printer's last document number with the stored lastFiscalReceiptNumber.
 */
using System.Collections.Generic;
using System.Text;

using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class FiscalPrinterDriver9 : ClPrinterDriver<SerialDeviceConnector>, IAddinDriver {
  HashSet<DeviceCommands> supportedCommands;

  public override HashSet<DeviceCommands> SupportedCommands {
    get {
      if(supportedCommands == null) {
        supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
        supportedCommands.Add(DeviceCommands.GetOpenFiscalReceiptNumber);
      }

      return supportedCommands;
    }
  }

  public override SerializableDictionary<string, object> GetAttributes() {
    SerializableDictionary<string, object> attrs = new SerializableDictionary<string, object>();
    attrs.Add(TransportProtocolBase.RequireBaudRateKey, true);
    attrs.Add(PCPassRequired, true);
    attrs.Add(PCPassDefValue, "");
    attrs.Add(RequireBaudRatePInKey, true);
    attrs.Add(CashReceiptPrinterBase<SerialDeviceConnector>.DefBaudRateKey, 115200);
    attrs.Add(PCCodePage1252Supported, true);
    attrs.Add(PcDataExchangeKey, true);
    return attrs;
  }

  public override DeviceInfo[] GetSupportedDevices() {
    List<DeviceInfo> list = new List<DeviceInfo>();
    list.Add(new DeviceInfo(PrinterManufacturerName, PrinterModelName));
    list.Add(new DeviceInfo(PrinterManufacturerName, SecondPrinterModelName));
    list.Add(new DeviceInfo(PrinterManufacturerName, ThirdPrinterModelName));
    return list.ToArray();
  }

  public override void Initialize() {
    // Widths are assigned before base.Initialize: 28 characters for fiscal and non-fiscal text,
    // and 19 for item names.
    fiscalTextCharsPerLine = 28;
    nonFiscalTextCharsPerLine = 28;
    itemNameCharsPerLine = 19;
    base.Initialize();
  }

  public override void Connect(ConnectParametersCollection parameters) {
    // When the connector is already open, earlier settings are kept and only base.Connect runs.
    if(!Connector.IsConnected) {
      Connector.SetPortName(parameters);
      Connector.SetBaudRate(parameters, 9600);
      SetPassword(parameters);
      SetEncoding(1251);
    }
    base.Connect(parameters);
  }

  public override void CancelFiscalOperation(out bool isCanceled) {
    string num;
    GetLastDocumentNumber(out num);
    // Suppose the stored number is "15". If the printer also reports "15", command 130 is sent,
    // isCanceled becomes true and the stored number is re-read. If the printer reports "16",
    // nothing is sent, isCanceled becomes false and "16" is stored.
    if(num == lastFiscalReceiptNumber) {
      SendMessage(130, DeviceCommands.JustCarriageRuwind, new byte[0]);
      isCanceled = true;
      GetLastDocumentNumber(out lastFiscalReceiptNumber);
    } else {
      isCanceled = false;
      lastFiscalReceiptNumber = num;
    }
  }

  public override void Payment(double sum, Warehouse.Data.BasePaymentType paymentType, long paymentCode = 0) {
    StringBuilder cmdBody = new StringBuilder();
    // The body is a tab, then the payment type code, then the sum. The sum has two decimals, the
    // configured decimal separator and no grouping, so 1234.5 with "." becomes "1234.50".
    cmdBody.Append('\x09');
    cmdBody.Append(PaymentTypeToString(paymentType));
    System.Globalization.NumberFormatInfo format = new System.Globalization.NumberFormatInfo {
      NumberDecimalSeparator = priceDecimalSeparator,
      NumberGroupSeparator = "",
    };
    cmdBody.Append(sum.ToString("F2", format));
    SendMessage(53, DeviceCommands.Payment, defaultEnc.GetBytes(cmdBody.ToString()));
    // The running balance drops by the paid amount only after SendMessage returns.
    balance -= sum;
  }

  protected override string PaymentTypeToString(BasePaymentType paymentType) {
    // Cash and OwnAccount share one code. Check and PlasticCard each have their own code, and
    // every other payment type falls through to Foreigncash.
    switch(paymentType) {
    case PaymentType.Cash:
    case PaymentType.OwnAccount:
      return NakedCash;
    case PaymentType.Check:
      return NoncashPayment;
    case PaymentType.PlasticCard:
      return CashCredit;
    default:
      return Foreigncash;
    }
  }
}
