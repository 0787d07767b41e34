/*
 * Three printer drivers register at the drivers extension point. Each builds a fresh attribute
 * dictionary, reports one supported device, and configures its connector before handing the
 * connection to its base class. Connect applies connector and text settings only while the
 * connector is closed, then always calls the base Connect, so calling it on an open connection
 * keeps the earlier settings. The two Ethernet drivers build their command sets on first read and
 * reuse them afterwards. A JSON-mapped shift status type carries a fiscal device's shift state,
 * description and serial number alongside the members inherited from ApiErrorResponse.
 */
using Mono.Addins;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Documents;
using Warehouse.Business.Geometry;
using Warehouse.Data;
using Warehouse.Hardware;

/// <summary>
/// Mono.Addins discovers this serial driver through the Extension path; it uses a serial connector
/// with a baud rate of 9600 and 46 characters per line.
/// </summary>
[Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialPrinterDriver6 : ExtendedFiscalPrinterBase<SerialDeviceConnector>, IAddinDriver {
    public override Warehouse.Data.SerializableDictionary<string, object> GetAttributes() {
        SerializableDictionary<string, object> dictionary;
        dictionary = new SerializableDictionary<string, object>();
        // A new dictionary is built on every call, so a caller that edits the result does not
        // affect later calls; 0x2580 is 9600, the same value passed as the baud rate in Connect.
        dictionary.Add(StringDecoder.GetString(442650061), true);
        dictionary.Add(StringDecoder.GetString(442650084), true);
        dictionary.Add(StringDecoder.GetString(442650001), 0x2580);
        dictionary.Add(StringDecoder.GetString(442656684), true);
        dictionary.Add(StringDecoder.GetString(442649046), true);
        return dictionary;
    }
    
    public override Warehouse.Business.Devices.DeviceInfo[] GetSupportedDevices() {
        return new DeviceInfo[] {
                    new DeviceInfo(StringDecoder.GetString(442662373), StringDecoder.GetString(442662277))};
    }
    
    /// <summary>
    /// Port, baud rate, password, encoding and line widths are set only while disconnected;
    /// base.Connect runs in both cases.
    /// </summary>
    public override void Connect(ConnectParametersCollection connectParameters) {
        if (!this.Connector.IsConnected) {
            base.Connector.SetPortName(connectParameters);
            base.Connector.SetBaudRate(connectParameters, 0x2580);
            LoadPasswordParameter(connectParameters);
            base.SetEncoding(0x4e3);
            // Both line widths are fixed at 46 characters here rather than read from
            // connectParameters.
            base.fiscalTextCharsPerLine = 0x2e;
            base.nonFiscalTextCharsPerLine = 0x2e;
        }
        base.Connect(connectParameters);
    }
    
    public override void CloseNonFiscal() {
        // The base closes the non-fiscal document first, then PaperFeed(2) runs on the printer.
        base.CloseNonFiscal();
        this.PaperFeed(2);
    }
}

[Extension("/Warehouse/Business/Drivers")]
internal sealed class EthernetPosDriver : LicensedPrinterDriver3<EthernetDeviceConnector>, IExternalDisplayController {
    /// <summary>
    /// Null until SupportedCommands is first read; from then on the same set instance is returned.
    /// </summary>
    private HashSet<DeviceCommands> supportedCommands;

    public override Warehouse.Data.SerializableDictionary<string, object> GetAttributes() {
        SerializableDictionary<string, object> dictionary;
        dictionary = new SerializableDictionary<string, object>();
        dictionary.Add(StringDecoder.GetString(442647688), true);
        dictionary.Add(StringDecoder.GetString(442647081), true);
        dictionary.Add(StringDecoder.GetString(442647233), 0x3ff);
        dictionary.Add(StringDecoder.GetString(442648955), true);
        dictionary.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442647029));
        dictionary.Add(StringDecoder.GetString(442648881), true);
        dictionary.Add(StringDecoder.GetString(442649046), true);
        return dictionary;
    }
    
    public override Warehouse.Business.Devices.DeviceInfo[] GetSupportedDevices() {
        return new DeviceInfo[] {
                    new DeviceInfo(StringDecoder.GetString(442661311), StringDecoder.GetString(442631251))};
    }
    
    public override HashSet<DeviceCommands> SupportedCommands {
        get {
            if (this.supportedCommands != null) {
                return this.supportedCommands;
            }
            // Starts from a copy of the base commands and adds the tip, reference-number and
            // sales-mode commands; HashSet ignores any that the base already lists. Because the
            // set is built once, later changes to base.SupportedCommands are not reflected here.
            this.supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
            this.supportedCommands.Add(DeviceCommands.EnableTipGratuityPercentsMode);
            this.supportedCommands.Add(DeviceCommands.DisableTipGratuityPercentsMode);
            this.supportedCommands.Add(DeviceCommands.PrintRefNumberBeforePurchase);
            this.supportedCommands.Add(DeviceCommands.CloseRefNumberBeforePurchase);
            this.supportedCommands.Add(DeviceCommands.OpenCheckAndPrintRefNumberBeforePurchase);
            this.supportedCommands.Add(DeviceCommands.OpenCheckAndClosePrintRefNumberBeforePurchase);
            this.supportedCommands.Add(DeviceCommands.SetSalesMode);
            this.supportedCommands.Add(DeviceCommands.SetReturnSaleMode);
            this.supportedCommands.Add(DeviceCommands.GetSalesStatus);
            return this.supportedCommands;
        }
    }

    /// <summary>
    /// Runs base.Initialize first so that these values replace whatever it set: 28 characters for
    /// item names and for fiscal and non-fiscal text, and a read timeout of 10000.
    /// </summary>
    public override void Initialize() {
        base.Initialize();
        base.nonFiscalTextCharsPerLine = 0x1c;
        base.fiscalTextCharsPerLine = 0x1c;
        base.itemNameCharsPerLine = 0x1c;
        base.Connector.ReadTimeout = 0x2710;
    }
    
    public override void Connect(ConnectParametersCollection connectParameters) {
        if (!this.Connector.IsConnected) {
            // Address and port both come from connectParameters; as in the serial driver, 1251 is
            // passed to SetEncoding.
            base.Connector.SetNetworkAddress(connectParameters);
            base.Connector.SetNetworkPort(connectParameters);
            base.SetPassword(connectParameters);
            base.SetEncoding(0x4e3);
        }
        base.Connect(connectParameters);
    }
    
    /// <summary>
    /// Explicit interface implementation that returns the base DisplayCharsPerLine unchanged.
    /// </summary>
    int IExternalDisplayController.DisplayCharsPerLine {
        get {
            return base.DisplayCharsPerLine;
        }
    }
}

[Extension("/Warehouse/Business/Drivers")]
internal sealed class EthernetPrinterDriver8 : KitchenPrinterDriver<EthernetDeviceConnector> {
    private HashSet<DeviceCommands> supportedCommands;

    /// <summary>
    /// Unlike the POS driver, this set does not include base.SupportedCommands: it holds only these
    /// three commands and is cached on first read.
    /// </summary>
    public override HashSet<DeviceCommands> SupportedCommands {
        get {
            HashSet<DeviceCommands> hashSet;
            hashSet = this.supportedCommands;
            if ((hashSet == null)) {
                hashSet = new HashSet<DeviceCommands> {
                    DeviceCommands.OpenDrawer, DeviceCommands.PrintCustomText, DeviceCommands.PrintFiscalAndNonFiscalText};
                this.supportedCommands = hashSet;
            }
            return hashSet;
        }
    }
    public override Warehouse.Data.SerializableDictionary<string, object> GetAttributes() {
        SerializableDictionary<string, object> dictionary;
        dictionary = new SerializableDictionary<string, object>();
        dictionary.Add(StringDecoder.GetString(442647688), true);
        dictionary.Add(StringDecoder.GetString(442647081), true);
        dictionary.Add(StringDecoder.GetString(442647233), 0x17);
        dictionary.Add(StringDecoder.GetString(442658291), true);
        dictionary.Add(StringDecoder.GetString(442658196), 0x20);
        dictionary.Add(StringDecoder.GetString(442649046), true);
        return dictionary;
    }
    
    public override Warehouse.Business.Devices.DeviceInfo[] GetSupportedDevices() {
        return new DeviceInfo[] {
                    new DeviceInfo(StringDecoder.GetString(442662373), StringDecoder.GetString(442662521))};
    }
    
    public override void Connect(ConnectParametersCollection connectParameters) {
        if (!base.Connector.IsConnected) {
            base.Connector.SetNetworkAddress(connectParameters);
            base.Connector.SetNetworkPort(connectParameters);
            // Unlike the other two drivers, the text line width is taken from the connection
            // parameters rather than set as a constant.
            base.textCharsPerLine = (int)connectParameters[ConnectParameters.TextCharsPerLine];
            base.SetEncoding(0x4e3);
        }
        base.Connect(connectParameters);
        // This call sits outside the connected check, so the fixed two-byte message is sent after
        // every Connect, even when the connector was already open.
        base.Connector.SendMessage(new Byte[] {
                    0x11,
                    0x30});
    }
    
    /// <summary>
    /// Two PaperFeed calls run before the base cut, so the paper advances twice before it is cut.
    /// </summary>
    public override void PaperCut() {
        this.PaperFeed();
        this.PaperFeed();
        base.PaperCut();
    }
}

/// <summary>
/// Статус фискального устройства 
/// </summary>
internal sealed class ShiftStatusInfo : ApiErrorResponse {
    /// <summary>
    /// Backing fields for the JSON-mapped properties below; no setter validates or transforms its
    /// value, so a missing JSON field leaves the default (false or null).
    /// </summary>
    private bool shiftStatus;

    private string description;

    private string serial;

    /// <summary>
    /// Состояние смены
    /// </summary>
    [JsonProperty("shiftStatus")]
    public bool ShiftStatus {
        get {
            return shiftStatus;
        }
        set {
            shiftStatus = value;
        }
    }
    
    /// <summary>
    /// Описание статуса 
    /// </summary>
    [JsonProperty("desc")]
    public string Description {
        get {
            return description;
        }
        set {
            description = value;
        }
    }
    
    /// <summary>
    /// Серийный номер на ФР
    /// </summary>
    [JsonProperty("serial")]
    public string Serial {
        get {
            return serial;
        }
        set {
            serial = value;
        }
    }
}
