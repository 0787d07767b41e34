/*
 * USB fiscal printer driver for the listed models, adding connection setup to LicensedDriverBase.
 * Connect selects the USB device by vendor and product id, sets the text encoding, opens the
 * device and then always hands over to base.Connect. Initialize sets the line width to 42
 * characters. Opening a fiscal or non-fiscal receipt first queries the device status.
 */
using System;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

/// <summary>
/// Represents class for driver mini-fpt
/// </summary>
[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class UsbDeviceDriver : LicensedDriverBase<UsbDeviceConnector>, IAddinDriver
{
    #region Overrides

    /// <summary>
    /// Gets collection of supported devices.
    /// </summary>
    /// <returns>array of supported devices</returns>
    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[]
        {
            new DeviceInfo("MiniFpt", "Mini-FPT-8"),
            new DeviceInfo("MiniFpt", "Mini-FPT-8LC"),
            new DeviceInfo("MiniFpt", "Mini-FPT-12"),
            new DeviceInfo("MiniFpt", "Mini-FPT-12LC"),
            new DeviceInfo("MiniFpt", "Mini-FPT-7.4"),
            new DeviceInfo("MiniFpt", "Mini-FPT-2.1/8/1/20")
        };
    }
    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
        attributes.Add("FiscalPrinter", true);
        attributes.Add(StringDecoder.GetString(442659818), true);
        attributes.Add(StringDecoder.GetString(442659724), StringDecoder.GetString(442659745));
        attributes.Add(StringDecoder.GetString(442659431), true);
        attributes.Add("Commands", false);
        attributes.Add("ResetFiscalPrinterMemory", true);
        // The attributes are passed through WithReceiptSettings before they are returned.
        return WithReceiptSettings(attributes);
    }

    /// <summary>
    /// Initializes this device, while you must do it somewhere in your explicit overridden Connect method after Connector initialization.
    /// </summary>
    public override void Initialize()
    {
        // Set before base.Initialize, so the 42-character width is already in place when the base
        // initialization runs.
        textCharsPerLine = 42;
        base.Initialize();
    }
    public override void Connect(ConnectParametersCollection connectParameters)
    {
        // Setup runs only while disconnected, but base.Connect is called in both cases. IO errors
        // and access errors both become a HardwareErrorException with the same message. Any other
        // exception disconnects first and is then rethrown.
        if (!Connector.IsConnected)
        {
            Connector.SetVendorId(0xD3A);
            Connector.SetProductId(new[] { 0x36A });
            SetEncoding(866111);
            try
            {
                Connector.Connect();
            }
            catch (System.IO.IOException ex)
            {
                throw new HardwareErrorException(new ErrorState(Translator.GetString("Error on COM port opening."), HardwareErrorSeverity.Error), ex);
            }
            catch (System.UnauthorizedAccessException ex)
            {
                throw new HardwareErrorException(new ErrorState(Translator.GetString("Error on COM port opening."), HardwareErrorSeverity.Error), ex);
            }
            catch (Exception)
            {
                Disconnect();
                throw;
            }
        }
        base.Connect(connectParameters);
    }

    public override void OpenNonFiscal(bool isReturn)
    {
        // GetStatus is called before the base class opens the receipt, so the device status is
        // read fresh on every open.
        this.GetStatus();
        base.OpenNonFiscal(isReturn);
    }

    public override void OpenFiscal()
    {
        this.GetStatus();
        base.OpenFiscal();
    }
    #endregion
}
