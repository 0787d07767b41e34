/*
 * Add-in fiscal and precheck printer driver for one serial printer model. It builds on its base's
 * tab-separated command messages, narrows the supported command set and fixes line widths and logo
 * size. It connects with code page 1251 plus the Georgian custom encoding and writes its own
 * open-receipt and add-item messages. OpenFiscal resets the running balance that AddItem then
 * accumulates, so a receipt begins with OpenFiscal before any items are added.
 */
using Warehouse.Data;
using Warehouse.Business.Devices;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using System;
using System.Collections.Generic;
using System.Text;

[Extension( "/Warehouse/Business/Drivers" )]
internal sealed class FiscalPrinterDriver10 : ClPrinterDriverBase<SerialDeviceConnector>, IAddinDriver {
    /// <summary>
    /// Lazily built copy of the base command set; it stays null until SupportedCommands is first
    /// read.
    /// </summary>
    private HashSet<DeviceCommands> supportedCommands;
    public FiscalPrinterDriver10 ( )
    {
    }
    public override Warehouse.Data.SerializableDictionary<string, object> GetAttributes ( )
    {
        Warehouse.Data.SerializableDictionary<string, object> settings = new Warehouse.Data.SerializableDictionary<string, object>();
        settings.Add( "PrecheckPrinterDriver", true );
        settings.Add( "FiscalPrinterDriver", true );
        settings.Add( "FiscalPrinterProtocol", "1" );
        settings.Add( "DevicePortName", true );
        settings.Add( "DevicePortSpeed", 115200 );
        settings.Add( "DevicePortParity", true );
        settings.Add( "DevicePortDataBits", true );
        settings.Add( "LabelPrintDelay", 60 );
        return settings;
    }
    public override Warehouse.Business.Devices.DeviceInfo[] GetSupportedDevices ( )
    {
        return new Warehouse.Business.Devices.DeviceInfo[] {
            new Warehouse.Business.Devices.DeviceInfo( @"POSTEK", @"EP-1100S" )
        };
    }
    public override HashSet<DeviceCommands> SupportedCommands
    {
        get {
            // Built once, on first read, from the base set with OpenCashDrawer removed. Later
            // reads return the cached set, so base changes after that point are not seen.
            if (this.supportedCommands == null) {
                this.supportedCommands = new HashSet<Warehouse.Data.DeviceCommands>( base.SupportedCommands );
                this.supportedCommands.Remove( Warehouse.Data.DeviceCommands.OpenCashDrawer );
            }
            return this.supportedCommands;
        }
    }
    public override void Initialize ( )
    {
        // Assigned before base.Initialize, so the fields already hold these values while it runs;
        // the logo size is 432 by 96.
        fiscalTextCharsPerLine = 46;
        nonFiscalTextCharsPerLine = 46;
        itemNameCharsPerLine = 72;
        graphicalLogoWidth = 432;
        graphicalLogoHeight = 96;
        base.Initialize();
    }
    public override void Connect ( Warehouse.Business.Devices.ConnectParametersCollection cp )
    {
        // Port, the 115200 rate argument, password and both encodings are set only while
        // disconnected; base.Connect always runs.
        if (!Connector.IsConnected) {
            this.Connector.SetPortName( cp );
            this.Connector.SetBaudRate( cp, 115200 );
            this.SetPassword( cp );
            this.SetEncoding( 1251 );
            customEnc = DriverBase.CustomEncoding.Georgian;
        }
        base.Connect( cp );
    }
    public override void OpenFiscal ( )
    {
        // Resets the receipt balance and item count that AddItem accumulates.
        balance = 0.0;
        itemCountInReceipt = 0;
        // The message is "SOS2", a tab, the operator password, two tabs, "0" and a tab. It is
        // encoded with defaultEnc rather than GetTextBytes and sent as command 48.
        string str = @"SOS2";
        StringBuilder sb = new StringBuilder( str );
        sb.Append( '\t' );
        sb.Append( operatorPassword );
        sb.Append( '\t' );
        sb.Append( '\t' );
        sb.Append( '0' );
        sb.Append( '\t' );
        byte[] data = this.defaultEnc.GetBytes( sb.ToString() );
        base.SendMessage( 48, Warehouse.Data.DeviceCommands.OpenFiscal, data );
    }
    public override void AddItem ( string code, string name, double quantity, string departmentCode, double unitPrice, double discountAmount, double discountPercent, Warehouse.Data.FiscalPrinterTaxGroup taxGroup, long tag = 0L )
    {
        CheckItemLimits( quantity, unitPrice );
        // When the helper counts more than two significant digits in the percent, the line
        // collapses to one unit. The price becomes the line total plus the sale-rounded total
        // times percent/100, the percent is cleared and quantity becomes 1; for example, 3 × 10 at
        // 12.345 gives 30 plus the rounded 3.7035.
        if (Warehouse.Data.Number.GetNumberOfSignificantDigits( discountPercent ) > 2) {
            unitPrice *= quantity;
            unitPrice += Warehouse.Business.Entities.Currency.Round( unitPrice * discountPercent / 100.0, Warehouse.Business.Entities.PriceType.Sale );
            discountPercent = 0.0;
            quantity = 1.0;
        }
        // Control characters are removed and the name is cut to itemNameCharsPerLine (72 after
        // Initialize) before it starts the tab-separated field list.
        name = Warehouse.Data.Str.FilterControlCharacters( name );
        name = Warehouse.Data.Str.Trim( name, itemNameCharsPerLine, false );
        StringBuilder str = new StringBuilder( name );
        str.Append( '\t' );
        str.Append( TaxGroupToString( taxGroup ) );
        // With no group separator and priceDecimalSeparator as the decimal mark, 1234.5 is sent as
        // 1234.50. The same format object is reused below with the quantity separator.
        System.Globalization.NumberFormatInfo y = new System.Globalization.NumberFormatInfo() {
            NumberDecimalSeparator = priceDecimalSeparator,
            NumberGroupSeparator = string.Empty
        };
        unitPrice = System.Math.Round( unitPrice, 2, System.MidpointRounding.AwayFromZero );
        unitPrice = System.Math.Min( unitPrice, maxItemPrice );
        str.Append( '\t' );
        str.Append( unitPrice.ToString( @"0.00", y ) );
        // Quantity is rounded to three places and kept between 0 and maxItemQuantity, so 2.0004
        // becomes 2.000.
        quantity = System.Math.Round( quantity, 3, System.MidpointRounding.AwayFromZero );
        quantity = System.Math.Min( quantity, maxItemQuantity );
        quantity = System.Math.Max( quantity, 0.0 );
        y.NumberDecimalSeparator = quantityDecimalSeparator;
        str.Append( '\t' );
        str.Append( quantity.ToString( @"0.000", y ) );
        // Percent is rounded and clamped to ±99.99. A positive percent is sent as %1 followed by
        // its value, a negative one as %2 followed by its absolute value (-5 gives %25.00), and
        // zero as %0.
        discountPercent = System.Math.Round( discountPercent, 2, System.MidpointRounding.AwayFromZero );
        discountPercent = System.Math.Min( discountPercent, 99.99 );
        discountPercent = System.Math.Max( discountPercent, -99.99 );
        if (!Warehouse.Data.Number.IsZero( discountPercent )) {
            y.NumberDecimalSeparator = priceDecimalSeparator;
            str.AppendFormat( @"%{0}{1}", discountPercent > 0.0 ? @"1" : @"2", System.Math.Abs( discountPercent ).ToString( @"0.00", y ) );
        } else {
            str.Append( @"%0" );
        }
        str.Append( '\t' );
        // The balance is advanced with the rounded and clamped values actually sent, before
        // command 49 goes out; the text bytes come from GetTextBytes with no custom character map.
        ICLPrinter<SerialDeviceConnector>.IncrementBalance( quantity, unitPrice, discountPercent, ref balance );
        base.SendMessage( 49, Warehouse.Data.DeviceCommands.AddItem, base.GetTextBytes( str.ToString(), (System.Collections.Generic.Dictionary<char,byte>)null ) );
    }
    protected override string TaxGroupToString ( Warehouse.Data.FiscalPrinterTaxGroup group )
    {
        // Groups A to D map to 1 to 4, and any other group falls back to 1.
        switch (group) {
        case FiscalPrinterTaxGroup.A:
            return @"1";
        case FiscalPrinterTaxGroup.B:
            return @"2";
        case FiscalPrinterTaxGroup.C:
            return @"3";
        case FiscalPrinterTaxGroup.D:
            return @"4";
        default:
            return @"1";
        }
    }
    protected override void ParseStatus ( byte[] bytes )
    {
        // After the base parse, cover-open and print-head-is-missing are cleared, so this driver
        // never reports those two states.
        base.ParseStatus( bytes );
        lastErrorState.Unset( @"cover-open" );
        lastErrorState.Unset( @"print-head-is-missing" );
    }
}
