/*
 * Device drivers for serial, USB and Ethernet connectors, built on shared printer, display and
 * card-reader bases. The eight sealed classes carry a Mono.Addins extension attribute for the
 * drivers path. They supply attribute dictionaries, supported-device lists and a Connect override
 * that configures the connector only while it is disconnected and then calls base.Connect. Two
 * generic bases add extra rules: LocalizedFiscalDriver refuses to initialize unless the
 * localization code matches, and LicensedPrinterBase looks up a license during Initialize and
 * refuses free-text printing without one. SupportedCommands overrides build a modified copy of the
 * base set on the first read and return that cached copy afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using Warehouse.Hardware.Obrarix.Generic;

/// <summary>
/// Generic fiscal driver base that disables opening a fiscal receipt, drops one command from the
/// advertised set and initializes only under matching localization codes.
/// </summary>
internal class LocalizedFiscalDriver<T> : ClPrinter<T> where T : DeviceConnector, new()
{
    /// <summary>
    /// Null until SupportedCommands is first read, then holds the modified copy so later reads skip
    /// rebuilding it.
    /// </summary>
    private HashSet<DeviceCommands> cachedSupportedCommands;

    public LocalizedFiscalDriver()
    {
    }

    /// <summary>
    /// Built from base.SupportedCommands on the first access, so changes the base makes to its set
    /// afterwards are not reflected here.
    /// </summary>
    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            if (this.cachedSupportedCommands == null)
            {
                // Copying keeps the removal below out of whatever set the base returns.
                this.cachedSupportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
                // HashSet.Remove returns false and changes nothing if the command was never in the
                // base set.
                this.cachedSupportedCommands.Remove(DeviceCommands.GetSummaryCounters);
            }
            return this.cachedSupportedCommands;
        }
    }

    /// <summary>
    /// Every call throws, whatever the device state, so callers must not reach this path through
    /// these drivers.
    /// </summary>
    public override void OpenFiscal()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// The localization check runs before base.Initialize, so when it fails the base is never
    /// initialized and the HardwareErrorException carries an Error-severity state with no inner
    /// exception.
    /// </summary>
    public override void Initialize()
    {
        // The current workflow localization code must equal one of two decoded strings, and
        // ArrayExtensions.IsIn performs the membership test.
        if (!ArrayExtensions.IsIn(BusinessDomain.WorkflowManager.LocalizationCode, new string[]
        {
            StringDecoder.GetString(442652605),
            StringDecoder.GetString(442652582)
        }))
        {
            throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442650711),
            HardwareErrorSeverity.Error),
            null);
        }

        base.Initialize();
    }
}

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialReceiptPrinterDriver3 : KitchenPrinterDriver<SerialDeviceConnector>
{
    private HashSet<DeviceCommands> cachedSupportedCommands;

    public SerialReceiptPrinterDriver3()
    {
        // The line width is fixed in the constructor, so it is in place before any initialize or
        // connect call.
        textCharsPerLine = 32;
    }

    /// <summary>
    /// A new dictionary is built on every call, so callers may change the result freely. Add throws
    /// if a key repeats, so each decoded key must be distinct.
    /// </summary>
    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
        attributes.Add(StringDecoder.GetString(442650061), true);
        attributes.Add(StringDecoder.GetString(442650084), true);
        attributes.Add(StringDecoder.GetString(442650001), 9600);
        attributes.Add(StringDecoder.GetString(442649046), true);
        return attributes;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[] { new DeviceInfo(StringDecoder.GetString(442662373), StringDecoder.GetString(442662518)) };
    }

    /// <summary>
    /// Extends the base set with the three fiscal commands. HashSet.Add ignores a command that is
    /// already present, so overlap with the base causes no error.
    /// </summary>
    public override HashSet<DeviceCommands> SupportedCommands {
        get {
            if (cachedSupportedCommands == null) {
                cachedSupportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
                cachedSupportedCommands.Add(DeviceCommands.FiscalSale);
                cachedSupportedCommands.Add(DeviceCommands.FiscalReceipt);
                cachedSupportedCommands.Add(DeviceCommands.FiscalReturn);
            }
            return cachedSupportedCommands;
        }
    }

    /// <summary>
    /// Port, baud rate and code page are applied only on the first connect, and a second call on a
    /// live connection keeps the earlier settings.
    /// </summary>
    public override void Connect(ConnectParametersCollection cpc)
    {
        if (!this.Connector.IsConnected)
        {
            this.Connector.SetPortName(cpc);
            // 9600 is the fallback rate passed to SetBaudRate alongside the parameters.
            this.Connector.SetBaudRate(cpc, 9600);
            this.SetEncoding(1251);
        }

        base.Connect(cpc);
        // This two-byte message goes out after base.Connect on every call, including when the
        // connector was already connected, so the link must be open by then.
        this.Connector.SendMessage(new byte[]
        {
            17,
            48
        });
    }

    /// <summary>
    /// The paper is fed before the base cut runs, which puts the feed between the printed text and
    /// the cut.
    /// </summary>
    public override void PaperCut()
    {
        this.PaperFeed();
        base.PaperCut();
    }
}

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class UsbPrinterDriver2 : CustomerDisplayBase<UsbDeviceConnector>, IAddinDriver
{
    public UsbPrinterDriver2()
    {
    }

    /// <summary>
    /// Reports the driver as usable only when PlatformHelper says the process runs on Windows, and
    /// false on any other platform.
    /// </summary>
    public override bool IsAvailable {
        get {
            return PlatformHelper.Platform == PlatformTypes.Windows;
        }
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[]
        {
            new DeviceInfo(StringDecoder.GetString(442638078), StringDecoder.GetString(442638007)),
            new DeviceInfo(StringDecoder.GetString(442638078), StringDecoder.GetString(442638167)),
            new DeviceInfo(StringDecoder.GetString(442638078), StringDecoder.GetString(442638199))
        };
    }

    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
        attributes.Add(StringDecoder.GetString(442662390), true);
        attributes.Add(StringDecoder.GetString(442648881), true);
        return attributes;
    }

    /// <summary>
    /// The USB identifiers are set only before the first connection, so a reconnect on a live
    /// connector leaves them unchanged.
    /// </summary>
    public override void Connect(ConnectParametersCollection cpc)
    {
        if (!this.Connector.IsConnected)
        {
            this.Connector.SetVendorId(3386);
            // Two product ids are given, so the connector is configured with a list of accepted
            // ids rather than a single one.
            this.Connector.SetProductId(new int[] { 544, 512 });
        }

        base.Connect(cpc);
    }
}

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialCardReaderDriver : GenericCardReader<SerialDeviceConnector>, IAddinDriver
{
    public SerialCardReaderDriver()
    {
    }

    /// <summary>
    /// Same construction as the other serial drivers but with only three entries, and every value
    /// is either a flag or the 9600 rate.
    /// </summary>
    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
        attributes.Add(StringDecoder.GetString(442650061), true);
        attributes.Add(StringDecoder.GetString(442650084), true);
        attributes.Add(StringDecoder.GetString(442650001), 9600);
        return attributes;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[]
        {
            new DeviceInfo(StringDecoder.GetString(442662026))
        };
    }

    /// <summary>
    /// Unlike the displays, the encoding comes from a fixed code page rather than from the connect
    /// parameters.
    /// </summary>
    public override void Connect(ConnectParametersCollection cpc)
    {
        if (!(this.Connector.IsConnected))
        {
            this.Connector.SetPortName(cpc);
            this.Connector.SetBaudRate(cpc, 9600);
            this.SetEncoding(1251);
        }

        base.Connect(cpc);
    }
}

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class Cp866SerialDriver3 : LineDisplayDriver2, IAddinDriver
{
    public Cp866SerialDriver3()
    {
    }

    /// <summary>
    /// Besides the serial entries this adds one flag and the number 866, both under decoded keys.
    /// </summary>
    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
        attributes.Add(StringDecoder.GetString(442650061), true);
        attributes.Add(StringDecoder.GetString(442650084), true);
        attributes.Add(StringDecoder.GetString(442650001), 9600);
        attributes.Add(StringDecoder.GetString(442647933), true);
        attributes.Add(StringDecoder.GetString(442647913), 866);
        return attributes;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[] { new DeviceInfo(StringDecoder.GetString(442658996)), new DeviceInfo(StringDecoder.GetString(442658977)) };
    }

    /// <summary>
    /// The encoding is taken from the connect parameters here, whereas the fixed code page appears
    /// only in the attribute defaults.
    /// </summary>
    public override void Connect(ConnectParametersCollection cpc)
    {
        if (!this.Connector.IsConnected)
        {
            this.Connector.SetPortName(cpc);
            this.Connector.SetBaudRate(cpc, 9600);
            base.SetEncoding(cpc);
        }

        base.Connect(cpc);
    }
}

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class PasswordSerialDriver2 : LicensedPrinterDriver
{
    public PasswordSerialDriver2()
    {
    }

    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
        attributes.Add(StringDecoder.GetString(442650061), true);
        attributes.Add(StringDecoder.GetString(442648955), true);
        attributes.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442648846));
        attributes.Add(StringDecoder.GetString(442648881), true);
        attributes.Add(StringDecoder.GetString(442649046), true);
        return attributes;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[] { new DeviceInfo(StringDecoder.GetString(442656949), StringDecoder.GetString(442656938)) };
    }

    /// <summary>
    /// The rate is assigned directly to the connector and ignores cpc, so every connection runs at
    /// 9600.
    /// </summary>
    public override void Connect(ConnectParametersCollection cpc)
    {
        if (!this.Connector.IsConnected)
        {
            this.Connector.SetPortName(cpc);
            this.Connector.BaudRate = 9600;
            // The password comes from the parameters, and both it and the fixed 866 code page are
            // applied only before the first connection.
            base.SetPassword(cpc);
            this.SetEncoding(866);
        }

        base.Connect(cpc);
    }
}

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class EthernetReceiptDriver2 : LicensedDriverBase<EthernetDeviceConnector>, IAddinDriver
{
    private HashSet<DeviceCommands> cachedSupportedCommands;

    public EthernetReceiptDriver2()
    {
    }

    /// <summary>
    /// Adds PrinterReset to a cached copy of the base command set, which is built once like the
    /// other overrides.
    /// </summary>
    public override HashSet<DeviceCommands> SupportedCommands {
        get {
            if (cachedSupportedCommands == null) {
                cachedSupportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
                cachedSupportedCommands.Add(DeviceCommands.PrinterReset);
            }
            return cachedSupportedCommands;
        }
    }

    public override string Name {
        get { return StringDecoder.GetString(442686319); }
    }

    public override string Description {
        get { return Warehouse.Business.Translator.GetString(StringDecoder.GetString(442686219)); }
    }

    public override DeviceInfo[] GetSupportedDevices() {
        return new DeviceInfo[] { new DeviceInfo(StringDecoder.GetString(442686408), StringDecoder.GetString(442686461)) };
    }

    /// <summary>
    /// The longest attribute set in the file, with values of 9100, code page 28595 and 8, mixed
    /// with flags and one decoded string.
    /// </summary>
    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
        attributes.Add(StringDecoder.GetString(442647688), true);
        attributes.Add(StringDecoder.GetString(442647081), true);
        attributes.Add(StringDecoder.GetString(442647233), 9100);
        attributes.Add(StringDecoder.GetString(442647933), true);
        attributes.Add(StringDecoder.GetString(442647913), 28595);
        attributes.Add(StringDecoder.GetString(442659818), true);
        attributes.Add(StringDecoder.GetString(442659724), StringDecoder.GetString(442659745));
        attributes.Add(StringDecoder.GetString(442659431), true);
        attributes.Add(StringDecoder.GetString(442659354), false);
        attributes.Add(StringDecoder.GetString(442661983), true);
        attributes.Add(StringDecoder.GetString(442649046), true);
        attributes.Add(StringDecoder.GetString(442651936), true);
        attributes.Add(StringDecoder.GetString(442659544), true);
        attributes.Add(StringDecoder.GetString(442659570), true);
        attributes.Add(StringDecoder.GetString(442660673), 8);
        return attributes;
    }

    /// <summary>
    /// The 32-character width is set before base.Initialize, so it is already in place while the
    /// base initializes.
    /// </summary>
    public override void Initialize()
    {
        textCharsPerLine = 32;
        base.Initialize();
    }

    /// <summary>
    /// The Ethernet connector is opened here, before base.Connect, and only when it is not yet
    /// connected.
    /// </summary>
    public override void Connect(ConnectParametersCollection cpc)
    {
        if (!(this.Connector.IsConnected))
        {
            this.Connector.SetNetworkAddress(cpc);
            this.Connector.SetNetworkPort(cpc);
            base.SetEncoding(cpc);
            // The inner handlers wrap IO and access failures in a HardwareErrorException. The
            // outer catch-all then disconnects on any failure, wrapped or not, and rethrows it
            // unchanged, so a failed connect never leaves a half-open connector behind.
            try
            {
                try
                {
                    this.Connector.Connect();
                }
                catch (IOException ex)
                {
                    throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442647304), HardwareErrorSeverity.Error), ex);
                }
                catch (UnauthorizedAccessException ex2)
                {
                    throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442647304), HardwareErrorSeverity.Error), ex2);
                }
            }
            catch
            {
                this.Disconnect();
                throw;
            }
        }
        // Runs after the connector opened successfully, or right away when it was already
        // connected.
        base.Connect(cpc);
    }

    /// <summary>
    /// Sends the six-byte query and expects an answer, then inspects only the first received byte.
    /// </summary>
    public override void GetStatus()
    {
        SendMessageWithAnswer(1, new byte[] {
            0x10,
            0x04,
            0x04,
            0x10,
            0x04,
            0x04,
        });
        // 96 masks two bits. For example 0x12 & 0x60 = 0, which clears the error, while 0x72 &
        // 0x60 = 0x60, which sets it.
        if ((receivedMessage[0] & 96) == 0)
        {
            lastErrorState.Unset (StringDecoder.GetString(442636374));
            return;
        }
        // The error is recorded in lastErrorState before throwing, so the state stays set until a
        // later status check clears it.
        lastErrorState.SetError(StringDecoder.GetString(442636374));
        throw new HardwareErrorException(lastErrorState, null);
    }

    /// <summary>
    /// Each dimension is clamped to the range 1 through 8 before encoding, so for example a width
    /// of 12 becomes 8 and a height of 0 becomes 1.
    /// </summary>
    protected override void SendTextModeCommand(int width, int height)
    {
        if (width > 8)
        {
            width = 8;
        }
        else if (width < 1)
        {
            width = 1;
        }
        if (height > 8)
        {
            height = 8;
        }
        else if (height < 1)
        {
            height = 1;
        }
        // Width minus one goes in the high nibble and height minus one in the low nibble. For
        // example width 2 and height 3 give 0x10 | 0x02 = 0x12, and width 8 with height 1 gives
        // 0x70.
        var b = (byte)(((width - 1) & 0x0F) << 4);
        b |= (byte)((height - 1) & 0x0F);
        base.SendMessage(new byte[]
            {
                0x1D,
                0x21,
                b
            });
    }
}

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialCp1251Driver : LocalizedFiscalDriver<SerialDeviceConnector>, IAddinDriver
{
    public SerialCp1251Driver()
    {
    }

    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
        attributes.Add(StringDecoder.GetString(442650061), true);
        attributes.Add(StringDecoder.GetString(442648955), true);
        attributes.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442649926));
        attributes.Add(StringDecoder.GetString(442650084), true);
        attributes.Add(StringDecoder.GetString(442650001), 115200);
        attributes.Add(StringDecoder.GetString(442647933), true);
        attributes.Add(StringDecoder.GetString(442647913), 1251);
        attributes.Add(StringDecoder.GetString(442648881), true);
        attributes.Add(StringDecoder.GetString(442651936), true);
        attributes.Add(StringDecoder.GetString(442649046), true);
        return attributes;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[]
        {
            new DeviceInfo(StringDecoder.GetString(442651627), StringDecoder.GetString(442654460)),
            new DeviceInfo(StringDecoder.GetString(442651627), StringDecoder.GetString(442654353)),
            new DeviceInfo(StringDecoder.GetString(442651627), StringDecoder.GetString(442654384))
        };
    }

    /// <summary>
    /// When not yet connected, sets up the port, password and encoding and fixes the line widths
    /// for item names and for fiscal and non-fiscal text.
    /// </summary>
    public override void Connect(ConnectParametersCollection cpc)
    {
        if (!this.Connector.IsConnected)
        {
            this.Connector.SetPortName(cpc);
            // 9600 is the fallback passed with the parameters, while the attribute dictionary
            // above lists 115200.
            this.Connector.SetBaudRate(cpc, 9600);
            base.SetPassword(cpc);
            base.SetEncoding(cpc);
            // Item names use 22 characters per line and the other text uses 36, and these are set
            // only while the connector is disconnected.
            this.itemNameCharsPerLine = 22;
            this.fiscalTextCharsPerLine = 36;
            this.nonFiscalTextCharsPerLine = 36;
        }
        base.Connect(cpc);
    }
}

/// <summary>
/// Abstract ESC/POS printer base that acts as a license consumer. Initialize runs the base setup,
/// looks up a license and registers with the business domain, and PrintFreeText then requires that
/// license.
/// </summary>
internal abstract class LicensedPrinterBase<T> : EscPOSPrinter<T>, IKitchenPrinterController, IConnectableDevice, IDisposable, IAddinDriver, ILicenseConsumer where T : DeviceConnector, new()
{
    /// <summary>
    /// Null when no active license was found, and both Status and PrintFreeText depend on it.
    /// </summary>
    private License license;

    protected LicensedPrinterBase()
    {
    }

    /// <summary>
    /// The order matters: the license is looked up before registration, so Status is already
    /// meaningful when the consumer is registered.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        Reinit();
        BusinessDomain.RegisterLicenseConsumer(this);
    }

    public string Name
    {
        get { return StringDecoder.GetString(442631854); }
    }

    public string Description
    {
        get { return Translator.GetString(StringDecoder.GetString(442632003)); }
    }

    public string LicenseType
    {
        get { return Translator.GetString(StringDecoder.GetString(442649155), StringDecoder.GetString(442649209)); }
    }

    /// <summary>
    /// Valid exactly when the last Reinit found a license. Nothing further about the license is
    /// checked here.
    /// </summary>
    public LicenseConsumerStatus Status
    {
        get
        {
            if (license != null)
            {
                return LicenseConsumerStatus.Valid;
            }
            return LicenseConsumerStatus.Invalid;
        }
    }

    /// <summary>
    /// Replaces the stored license with a fresh lookup, so a later call can turn a valid consumer
    /// invalid or the reverse.
    /// </summary>
    public void Reinit()
    {
        license = new LicenseManager ().FindActiveLicense (false);
    }

    /// <summary>
    /// Only free-text printing is gated on the license, and without one it throws an Error-severity
    /// HardwareErrorException before anything is sent.
    /// </summary>
    public override void PrintFreeText(string text)
    {
        if (license == null)
        {
            throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442649572), HardwareErrorSeverity.Error), null);
        }
        base.PrintFreeText(text);
    }

    /// <summary>
    /// Explicit interface implementation that exposes the base line width through
    /// IKitchenPrinterController.
    /// </summary>
    int IKitchenPrinterController.TextCharsPerLine
    {
        get { return base.TextCharsPerLine; }
    }
}

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class EthernetCp1251Driver : RestrictedFiscalPrinterDriver<EthernetDeviceConnector>, IAddinDriver
{
    public EthernetCp1251Driver()
    {
    }

    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
        attributes.Add(StringDecoder.GetString(442647688), true);
        attributes.Add(StringDecoder.GetString(442647081), true);
        attributes.Add(StringDecoder.GetString(442647233), 9100);
        attributes.Add(StringDecoder.GetString(442648955), true);
        attributes.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442648846));
        attributes.Add(StringDecoder.GetString(442647933), true);
        attributes.Add(StringDecoder.GetString(442647913), 1251);
        attributes.Add(StringDecoder.GetString(442648881), true);
        attributes.Add(StringDecoder.GetString(442651936), true);
        attributes.Add(StringDecoder.GetString(442649046), true);
        return attributes;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[] { new DeviceInfo(StringDecoder.GetString(442651627), StringDecoder.GetString(442655758)) };
    }

    /// <summary>
    /// Sets the network endpoint, a delay before the first send, the password and the encoding,
    /// plus wider line widths than the serial Cp1251 driver.
    /// </summary>
    public override void Connect(ConnectParametersCollection cpc)
    {
        if (!(this.Connector.IsConnected))
        {
            this.Connector.SetNetworkAddress(cpc);
            this.Connector.SetNetworkPort(cpc);
            // 200 is stored on the connector as the wait before the first send, and this driver
            // does not interpret it further.
            this.Connector.WaitBeforeFirstSend = 200;
            base.SetPassword(cpc);
            base.SetEncoding(cpc);
            // Item names use 42 characters and fiscal and non-fiscal text 46, compared with 22 and
            // 36 on the serial variant.
            this.itemNameCharsPerLine = 42;
            this.fiscalTextCharsPerLine = 46;
            this.nonFiscalTextCharsPerLine = 46;
        }

        base.Connect(cpc);
    }
}
