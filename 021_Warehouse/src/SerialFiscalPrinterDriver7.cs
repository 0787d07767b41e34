/*
 * Drives a fiscal registration terminal over a serial or TCP link as a Mono.Addins driver
 * extension built on a licensed printer base. Attributes describe the port and fiscal options,
 * Initialize fixes line widths and logo size before the base runs, and Connect configures the
 * connector only while it is disconnected. Reports and logo uploads are encoded as text payloads
 * through defaultEnc and sent with SendMessage, and ParseStatus turns a six-byte status reply into
 * error, warning and information entries in lastErrorState.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal class SerialFiscalPrinterDriver7 : LicensedPrinterDriver2<SerialDeviceConnector>, IAddinDriver
{
    private HashSet<DeviceCommands> supportedCommands;

    public SerialFiscalPrinterDriver7()
    {
    }

    /// <summary>
    /// A fresh dictionary is returned on each call, so callers can change it freely.
    /// </summary>
    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
        attributes.Add("has-serial-port", true);
        attributes.Add("has-network-port", true);
        attributes.Add("network-port-protocol", "TCP");
        attributes.Add("fiscal-has-serial-port", true);
        attributes.Add("fiscal-serial-baud", 57600);
        attributes.Add("fiscal-use-dates", true);
        attributes.Add("fiscal-codepage", 1251);
        attributes.Add("fiscal-is-roll", true);
        attributes.Add("fiscal-is-multiduplicate", true);
        return attributes;
    }

    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            // Copied from the base set on first read and extended with DailyEJReport,
            // SetGraphicalLogoBitmap and command code 128, then cached; later reads return the
            // same instance.
            if (supportedCommands == null)
            {
                supportedCommands = new HashSet<DeviceCommands>((IEnumerable<DeviceCommands>)base.SupportedCommands);
                supportedCommands.Add(DeviceCommands.DailyEJReport);
                supportedCommands.Add(DeviceCommands.SetGraphicalLogoBitmap);
                supportedCommands.Add((DeviceCommands)128);
            }
            return supportedCommands;
        }
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[1]
        {
            new DeviceInfo("Fiscal Registration Terminal", "Obrarix 20K")
        };
    }

    public override void Initialize()
    {
        // These widths and the 432 by 96 logo size are set before base.Initialize so the base
        // starts from them; SetGraphicalLogoBitmap later reads the logo size.
        fiscalTextCharsPerLine = 30;
        nonFiscalTextCharsPerLine = 30;
        itemNameCharsPerLine = 29;
        graphicalLogoWidth = 432;
        graphicalLogoHeight = 96;
        base.Initialize();
    }

    public override void Connect(ConnectParametersCollection parameters)
    {
        // Port name, baud rate, password and encoding are applied only while the connector is
        // disconnected, so connecting an open link keeps its settings; base.Connect runs in both
        // cases, after them.
        if (!((DeviceConnector)Connector).IsConnected)
        {
            Connector.SetPortName(parameters);
            Connector.SetBaudRate(parameters, 9600);
            base.SetPassword(parameters);
            base.SetEncoding(parameters);
        }
        base.Connect(parameters);
    }

    public override void CancelFiscalOperation(out bool cancelled)
    {
        // Cancelling delegates to the base routine that cancels by annulment, passing the
        // cancelled result straight through.
        base.CancelFiscalOperationWithAnnul(out cancelled);
    }

    public override void DailyEJReport(bool extended, out string report, out Dictionary<FiscalPrinterTaxGroup, double> totals)
    {
        // The extended flag selects which of two encoded payloads goes out with command byte 120;
        // the method only sends, so report comes back empty and totals as an empty dictionary.
        SendMessage((byte)120, DeviceCommands.DailyEJReport, extended ? defaultEnc.GetBytes(StringDecoder.GetString(442656107)) : defaultEnc.GetBytes(StringDecoder.GetString(442656098)));
        report = string.Empty;
        totals = new Dictionary<FiscalPrinterTaxGroup, double>();
    }

    protected override void FMReportByNumbers(ICLPrinter<SerialDeviceConnector>.CommandCodes commandCode, DeviceCommands command, int startNumber, int endNumber)
    {
        // Both numbers are clamped to 0..9999 so each fits in four digits, then ordered so a
        // reversed range still works: start 12345 and end 7 become 9999 and 7, then run from 7 to
        // 9999.
        startNumber = Math.Min(startNumber, 9999);
        startNumber = Math.Max(startNumber, 0);
        endNumber = Math.Min(endNumber, 9999);
        endNumber = Math.Max(endNumber, 0);
        int fromNumber = Math.Min(endNumber, startNumber);
        int toNumber = Math.Max(endNumber, startNumber);
        // A fixed format with no group separator keeps the digits independent of culture settings;
        // the two padded numbers join into eight characters, here "00079999".
        NumberFormatInfo format = new NumberFormatInfo()
        {
            NumberDecimalSeparator = ".",
            NumberGroupSeparator = string.Empty
        };
        base.SendMessage(commandCode, command, defaultEnc.GetBytes(string.Format("{0}{1}", (object)fromNumber.ToString((IFormatProvider)format).PadLeft(4, '0'), (object)toNumber.ToString((IFormatProvider)format).PadLeft(4, '0'))));
    }

    public override void SetGraphicalLogoBitmap(string fileName)
    {
        int columns;
        int rows;
        ((ICLPrinter<SerialDeviceConnector>)this).SetGraphicalLogoBitmap(graphicalLogoWidth, graphicalLogoHeight, defaultEnc, fileName, out columns, out rows);
        base.SendMessage(43, DeviceCommands.SetGraphicalLogoBitmap, defaultEnc.GetBytes(string.Format(StringDecoder.GetString(442656001), (object)rows)));
    }

    protected override void ParseStatus(byte[] status)
    {
        // The previous state is cleared first so flags from an earlier reply do not linger; a
        // reply that is null or not exactly six bytes yields only a warning.
        lastErrorState.Clear();
        if (status == null || status.Length != 6)
        {
            lastErrorState.SetWarning("Cannot get printer status");
        }
        else
        {
            // Each of the six bytes is a bit field read independently, so several entries can be
            // set at once: a first byte of 18 has bits 2 and 16 and records PrintHeadError and
            // CommandNotSupported as errors.
            byte printerFlags = status[0];
            if ((printerFlags & 1) != 0)
            {
                lastErrorState.SetError("FatalError");
            }
            if ((printerFlags & 2) != 0)
            {
                lastErrorState.SetError("PrintHeadError");
            }
            if ((printerFlags & 4) != 0)
            {
                lastErrorState.SetWarning("BufferOverflow");
            }
            if ((printerFlags & 16) != 0)
            {
                lastErrorState.SetError("CommandNotSupported");
            }
            if ((printerFlags & 32) != 0)
            {
                lastErrorState.SetError("PrinterDeviceFailure");
            }
            if ((printerFlags & 64) != 0)
            {
                lastErrorState.SetInformation("PrinterDeviceBusy");
            }
            // Bit 32 here and bit 32 of the next byte both record PresenterPosition.
            byte paperFlags = status[1];
            if ((paperFlags & 1) != 0)
            {
                lastErrorState.SetError("BufferPrintError");
            }
            if ((paperFlags & 2) != 0)
            {
                lastErrorState.SetError("BufferNonPrint");
            }
            if ((paperFlags & 4) != 0)
            {
                lastErrorState.SetError("CutError");
            }
            if ((paperFlags & 16) != 0)
            {
                lastErrorState.SetError("PaperEnd");
            }
            if ((paperFlags & 32) != 0)
            {
                lastErrorState.SetInformation("PresenterPosition");
            }
            byte mechanismFlags = status[2];
            if ((mechanismFlags & 1) != 0)
            {
                lastErrorState.SetInformation("PeelOff");
            }
            if ((mechanismFlags & 2) != 0)
            {
                lastErrorState.SetInformation("PresenterPaperRemains");
            }
            if ((mechanismFlags & 4) != 0)
            {
                lastErrorState.SetError("MechanismCalibration");
            }
            if ((mechanismFlags & 8) != 0)
            {
                lastErrorState.SetInformation("ReadyToFiscalize");
            }
            if ((mechanismFlags & 16) != 0)
            {
                lastErrorState.SetWarning("AlmostPaperEnd");
            }
            if ((mechanismFlags & 32) != 0)
            {
                lastErrorState.SetInformation("PresenterPosition");
            }
            byte formatFlags = status[3];
            if ((formatFlags & 1) != 0)
            {
                lastErrorState.SetInformation("CoverUpFormat");
            }
            if ((formatFlags & 2) != 0)
            {
                lastErrorState.SetInformation("ReverseFormat");
            }
            if ((formatFlags & 4) != 0)
            {
                lastErrorState.SetInformation("Italic");
            }
            if ((formatFlags & 8) != 0)
            {
                lastErrorState.SetInformation("Bold");
            }
            if ((formatFlags & 16) != 0)
            {
                lastErrorState.SetInformation("BarcodeFormat");
            }
            if ((formatFlags & 32) != 0)
            {
                lastErrorState.SetInformation("XReport");
            }
            if ((formatFlags & 64) != 0)
            {
                lastErrorState.SetInformation("ZReport");
            }
            // Bits without a test, such as 128 in every byte or 2 and 4 here, add nothing to the
            // state.
            byte deviceFlags = status[4];
            if ((deviceFlags & 1) != 0)
            {
                lastErrorState.SetError("DisplayDeviceFailure");
            }
            if ((deviceFlags & 8) != 0)
            {
                lastErrorState.SetInformation("RemoteCall");
            }
            if ((deviceFlags & 16) != 0)
            {
                lastErrorState.SetError("ExternalDeviceFailure");
            }
            if ((deviceFlags & 32) != 0)
            {
                lastErrorState.SetError("PresenterFailure");
            }
            // The fiscal byte mixes severities: cartridge failure is an error, while a full
            // cartridge and an impossible record or receipt are only information.
            byte fiscalFlags = status[5];
            if ((fiscalFlags & 1) != 0)
            {
                lastErrorState.SetError("FiscalCartridgeFailure");
            }
            if ((fiscalFlags & 2) != 0)
            {
                lastErrorState.SetInformation("FiscalCartridgeFull");
            }
            if ((fiscalFlags & 8) != 0)
            {
                lastErrorState.SetInformation("FiscalRecordImpossible");
            }
            if ((fiscalFlags & 16) != 0)
            {
                lastErrorState.SetInformation("FiscalReceiptImpossible");
            }
            if ((fiscalFlags & 32) != 0)
            {
                lastErrorState.SetInformation("12HrToCloseShift");
            }
        }
    }
}
