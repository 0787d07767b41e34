/*
 * Add-in label-scale driver for one network scale that loads items into the scale over a LAN
 * connector using text commands. Connect sets the address, the port and code page 1251 while
 * disconnected and then calls the base. SetItemInScale sends a number command and then a receipt
 * command whose item name has its Georgian letters transliterated to Latin. After each command it
 * pauses, and at the end it drains whatever the scale sent back.
 */
using Warehouse.Data;
using Warehouse.Business.Devices;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Hardware;

[Extension( "/Warehouse/Business/Drivers" )]
internal sealed class EthernetScaleDriver5 : TextCommandBase<EthernetDeviceConnector>, IAddinDriver {
    /// <summary>
    /// Maps each listed Georgian letter to one Latin letter. Where two letters would share a Latin
    /// letter, one of them takes the upper-case form, for example 'ც' to 'c' and 'ჩ' to 'C'.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<char,char> georgianToLatin = new System.Collections.Generic.Dictionary<char,char>() {
        { 'ა', 'a' },
        { 'ბ', 'b' },
        { 'ც', 'c' },
        { 'ჩ', 'C' },
        { 'დ', 'd' },
        { 'ე', 'e' },
        { 'ფ', 'f' },
        { 'გ', 'g' },
        { 'ჰ', 'h' },
        { 'ი', 'i' },
        { 'ჯ', 'j' },
        { 'ჟ', 'J' },
        { 'კ', 'k' },
        { 'ლ', 'l' },
        { 'მ', 'm' },
        { 'ნ', 'n' },
        { 'ო', 'o' },
        { 'პ', 'p' },
        { 'ქ', 'q' },
        { 'რ', 'r' },
        { 'ღ', 'R' },
        { 'ს', 's' },
        { 'შ', 'S' },
        { 'ტ', 't' },
        { 'თ', 'T' },
        { 'უ', 'u' },
        { 'ვ', 'v' },
        { 'წ', 'w' },
        { 'ჭ', 'W' },
        { 'ხ', 'x' },
        { 'ყ', 'y' },
        { 'ზ', 'z' },
        { 'ძ', 'Z' }
    };
    public EthernetScaleDriver5 ( )
    {
    }
    public override DeviceInfo[] GetSupportedDevices ( )
    {
        return new DeviceInfo[] {
            new DeviceInfo( @"GP 1630", @"LAN" )
        };
    }
    public override Warehouse.Data.SerializableDictionary<string, object> GetAttributes ( )
    {
        Warehouse.Data.SerializableDictionary<string, object> settings = new Warehouse.Data.SerializableDictionary<string, object>();
        settings.Add( @"LabelPrinterDriver", true );
        settings.Add( @"DeviceConnector", @"LAN" );
        settings.Add( @"LabelPrinterProtocol", true );
        // Default network port offered for the device in the settings.
        settings.Add( @"DevicePort", 20304 );
        return settings;
    }
    public override void Connect ( Warehouse.Business.Devices.ConnectParametersCollection cp )
    {
        if (!Connector.IsConnected) {
            this.Connector.SetNetworkAddress( cp );
            this.Connector.SetNetworkPort( cp );
            this.SetEncoding( 1251 );
        }
        base.Connect( cp );
    }
    public override void SetItemInScale ( string id, string name, double unitPrice, string barcode, string groupName, ItemExpirationPeriodProperty expirationPeriodProperty )
    {
        // The item number is sent first, followed by a 100 ms pause before the next command.
        this.Connector.SendMessage( BuildNumberCommand( id ) );
        System.Threading.Thread.Sleep( 100 );
        System.Text.StringBuilder latinName = new System.Text.StringBuilder();
        int index = 0;
        // Builds the sent name one character at a time. Mapped Georgian letters use the table and
        // every other character is upper-cased, so "ა-b" becomes "a-B". A null name throws at
        // name.Length.
        while (index < name.Length) {
            char c = name[ index ];
            char latinChar;
            if (EthernetScaleDriver5.georgianToLatin.TryGetValue( c, out latinChar )) {
                latinName.Append( latinChar );
            } else {
                latinName.Append( c.ToString().ToUpper() );
            }
            index++;
        }
        this.Connector.SendMessage( BuildReceiptCommand( id, latinName.ToString(), unitPrice, barcode ) );
        System.Threading.Thread.Sleep( 100 );
        // After another 100 ms, all bytes waiting on the connector are read and dropped, so no
        // reply is left in the input for the next exchange.
        while (Connector.BytesToRead > 0) {
            Connector.ReceiveByte();
        }
    }
}
