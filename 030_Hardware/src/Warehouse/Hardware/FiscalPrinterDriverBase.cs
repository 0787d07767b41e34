using System.IO.Ports;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;

namespace Warehouse.Hardware
{
    /// <summary>
    /// A fiscal printer of the ICL-type framed protocol (ICLPrinter) that drives a customer display
    /// of its own (the Janis registers): the settings its drivers list, the display's type, and the
    /// limits of its text lines and answers.
    /// </summary>
    public abstract class FiscalPrinterDriverBase<T> : ICLPrinter<T> where T : DeviceConnector, new ()
    {
        protected const string ExternalDisplayAttrName = "External display";
        protected const string ExternalDisplayTypeAttrName = "External display type";
        protected const string ShowWeightAttrName = "Show weight";
        protected const string ShowTimeWhenCloseModeAttrName = "Show time when closed";
        protected const string SpecialModeAttributeAttrName = "Special mode";
        protected const string ShowChangeAttrName = "Show change";
        protected const string ExternalExchangeRatesAttrName = "External exchange rates";
        protected const string ScaleUnitAttrName = "Scale unit";
        protected const string EncodingAttrName = "Encoding";

        /// <summary>The kind of display the printer drives, as the device's settings name it.</summary>
        protected string externalDisplayType;

        /// <summary>The characters a text line sent to the printer takes; a longer one is cut.</summary>
        protected uint maxTextLength = 32;

        /// <summary>The milliseconds the printer takes to answer a command.</summary>
        protected int commandTimeout = 1000;

        /// <summary>The steps the fiscal memory's free space is checked in: its records and its life records.</summary>
        protected uint fiscalMemoryFreeSpaceFreeIncrement;
        protected int fiscalMemoryLifeRecordFreeSpaceIncrement;

        /// <summary>The parity of a serial line, from the settings; none when they name none.</summary>
        protected void SetParity (ConnectParametersCollection parameters)
        {
            (Connector as SerialDeviceConnector)?.SetParity (parameters, Parity.None);
        }

        public override void Connect (ConnectParametersCollection parameters)
        {
            Connector.ReadTimeout = commandTimeout;
            base.Connect (parameters);
        }

        public override void PrintTextFiscal (string text, DriverBase.TextAlign align)
        {
            base.PrintTextFiscal (Str.Trim (text ?? string.Empty, (int) maxTextLength), align);
        }

        public override void PrintTextNonFiscal (string text)
        {
            base.PrintTextNonFiscal (Str.Trim (text ?? string.Empty, (int) maxTextLength));
        }
    }

    /// <summary>
    /// The fiscal printers of the same protocol that take their password and code page from the
    /// device's settings (Janis MK3, Shtrih-M Vyzov).
    /// </summary>
    public abstract class EthernetDriverBase<T> : FiscalPrinterDriverBase<T> where T : DeviceConnector, new ()
    {
    }
}
