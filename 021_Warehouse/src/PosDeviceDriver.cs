/*
 * Serial fiscal printer driver that also implements IExternalDisplayController. It advertises a
 * baud rate (default 9600), a password, a printer user and a letter encoding (default 866).
 * Connect applies all link and protocol settings only while disconnected, then always calls the
 * base Connect.
 */
using System.Collections.Generic;

using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class PosDeviceDriver : SerialFiscalPrinter, IAddinDriver, IExternalDisplayController {
  public override SerializableDictionary<string, object> GetAttributes() {
    SerializableDictionary<string, object> attrs = new SerializableDictionary<string, object> {
      {TransportProtocolBase.RequireBaudRateKey, true},
      {TransportProtocolBase.RequireBaudRatePInKey, true},
      {TransportProtocolBase.DefBaudRateKey, 9600},
      {PCPassRequired, true},
      {PCPassDefValue, DefaultPassword},
      {RequirePrinterUserKey, true},
      {PPrinterUserKey, DefaultPrinterUser},
      {RequireLetterEncodingKey, true},
      {CashReceiptPrinterBase<SerialDeviceConnector>.DefLetterEncodingKey, 866},
      {PCCodePage1252Supported, true},
      {PcDataExchangeKey, true}
    };

    return attrs;
  }

  public override DeviceInfo[] GetSupportedDevices() {
    List<DeviceInfo> devices = new List<DeviceInfo>();

    devices.Add(new DeviceInfo(PrinterManufacturerName, PrinterModelName));
    return devices.ToArray();
  }

  public override void Connect(ConnectParametersCollection parameters) {
    if (!Connector.IsConnected) {
      Connector.SetPortName(parameters);
      Connector.SetBaudRate(parameters, 9600);
      LoadOperatorId(parameters);
      // The value entered as the printer user is stored as the VAT registration code through a
      // direct string cast.
      VatRegistrationCode = (string) parameters[ConnectParameters.PPrinterUser];
      SetEncoding(parameters);
      // On every fresh connection the sequence number restarts at 32, polling waits 100 ms and the
      // connector may retry a send up to 20 times. Both text widths become 30 characters.
      SequenceNumber = 32;
      PollTimeoutMs = 100;
      Connector.MaxSendRetries = 20;
      nonFiscalTextCharsPerLine = 30;
      fiscalTextCharsPerLine = 30;
    }
    base.Connect(parameters);
  }
}
