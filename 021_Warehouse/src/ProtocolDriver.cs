/*
 * Serial weight-scale driver whose only advertised command is SendJsonMessage, with a required
 * baud rate defaulting to 4800. Connect opens the port only when it is closed and never calls the
 * base Connect. An IOException or UnauthorizedAccessException during opening is wrapped in a
 * HardwareErrorException carrying a fixed message. On any failure the driver disconnects before
 * the exception propagates.
 */
using System;
using System.Collections.Generic;

using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class ProtocolDriver : WeightScaleBase, IAddinDriver {
  HashSet<DeviceCommands> supportedCommands;

  public override HashSet<DeviceCommands> SupportedCommands {
    get {
      // The set starts empty instead of copying the base set, so inherited commands are not
      // advertised.
      if(supportedCommands == null) {
        supportedCommands = new HashSet<DeviceCommands>();
        supportedCommands.Add(DeviceCommands.SendJsonMessage);
      }

      return supportedCommands;
    }
  }

  public override SerializableDictionary<string, object> GetAttributes() {
    var attrs = new SerializableDictionary<string, object> {
      {TransportProtocolBase.RequireBaudRateKey, true},
      {TransportProtocolBase.RequireBaudRatePInKey, true},
      {TransportProtocolBase.DefBaudRateKey, 4800}
    };

    return attrs;
  }

  public override DeviceInfo[] GetSupportedDevices() {
    return new DeviceInfo[1] { new DeviceInfo(PrinterManufacturerName, PrinterModelName) };
  }

  public override void Connect(ConnectParametersCollection parameters) {
    if(!Connector.IsConnected) {
      Connector.SetPortName(parameters);
      Connector.SetBaudRate(parameters, 9600);
      try {
        try {
          Connector.Connect();
        } catch(System.IO.IOException e) {
          throw new HardwareErrorException(new ErrorState("Невозможно открыть выбранный порт.", HardwareErrorSeverity.Error), e);
        } catch(UnauthorizedAccessException ex) {
          throw new HardwareErrorException(new ErrorState("Невозможно открыть выбранный порт.", HardwareErrorSeverity.Error), ex);
        }
      } catch(Exception) {
        Disconnect();
        throw;
      }
    }
  }
}
