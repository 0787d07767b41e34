/*
 * Drives a network label scale, registered as a Mono.Addins driver extension, and advertises one
 * device model and network settings with port 20304 as the default. Connect sets the address, port
 * and code page 1251 only while disconnected, then always calls the base Connect. SetItemInScale
 * builds the record with the inherited BuildScaleMessage, sends it and empties the receive buffer.
 * A counter forces a reconnect cycle during long runs of sends.
 */
using System.Collections.Generic;

using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using Warehouse.Data;
using Warehouse.Business.Devices;
using Warehouse.Business;
using Warehouse.Business.Entities;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class EthernetScaleDriver4 : ScaleProtocolBase<EthernetDeviceConnector>, IAddinDriver {
  int disconnectCount;

  public override DeviceInfo[] GetSupportedDevices() {
    List<DeviceInfo> list = new List<DeviceInfo>();
    list.Add(new DeviceInfo(PrinterManufacturerName, PrinterModelName));
    return list.ToArray();
  }

  public override SerializableDictionary<string, object> GetAttributes() {
    SerializableDictionary<string, object> attrs = new SerializableDictionary<string, object>();
    attrs.Add(NetworkAddressRequired, true);
    attrs.Add(PrinterManufacturerName, PrinterModelName);
    attrs.Add(NetworkPortRequired, true);
    attrs.Add(NetworkPortDefaultValue, 20304);
    return attrs;
  }

  public override void Connect(ConnectParametersCollection parameters) {
    if(!Connector.IsConnected) {
      Connector.SetNetworkAddress(parameters);
      Connector.SetNetworkPort(parameters);
      SetEncoding(1251);
    }

    base.Connect(parameters);
  }

  public override void SetItemInScale(string shopNumber, string name, double price, string valid, string extinfo, ItemExpirationPeriodProperty expPeriodProp) {
    // Counts consecutive sends made while the socket reports connected. Any send made while the
    // socket is down resets the count to zero.
    if(Connector.IsSocketConnected) disconnectCount++;
    else disconnectCount = 0;
    var msg = BuildScaleMessage(shopNumber, name, price, valid, extinfo);

    Connector.SendMessage(GetTextBytes(msg));
    while(Connector.BytesToRead > 0) Connector.ReceiveByte();
    // After 100 consecutive connected sends, the connection is closed and the thread pauses 2000
    // ms. The next use of the connector then starts from a disconnected state.
    if(disconnectCount >= 100) {
      Connector.Disconnect();
      System.Threading.Thread.Sleep(2000);
      disconnectCount = 0;
    }
  }
}
