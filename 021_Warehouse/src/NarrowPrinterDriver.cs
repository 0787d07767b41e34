/*
 * Serial fiscal printer add-in for a single device, with all text widths set to 32 characters.
 * Besides the common flags and rate, its attributes include one string-valued entry and an extra
 * flag. Connect configures port, rate, password, encoding and a custom encoding only when not yet
 * connected, then calls the base.
 */
using System;
using Warehouse.Business.Devices;
using static Warehouse.Business.Devices.DriverBase;
using Warehouse.Data;

[Mono.Addins.Extension( "/Warehouse/Business/Drivers" )]
internal sealed class NarrowPrinterDriver : SerialFiscalPrinterDriver3
{
	public NarrowPrinterDriver( ) { }

	public override SerializableDictionary<string, object> GetAttributes( )
	{
		var attribs = new SerializableDictionary<String, object>( );
		attribs.Add( StringDecoder.GetString( 442650061 ), true );
		attribs.Add( StringDecoder.GetString( 442648955 ), true );
		attribs.Add( StringDecoder.GetString( 442648855 ), StringDecoder.GetString( 442649926 ) );
		attribs.Add( StringDecoder.GetString( 442650084 ), true );
		attribs.Add( StringDecoder.GetString( 442650001 ), 9600 );
		attribs.Add( StringDecoder.GetString( 442648881 ), true );
		attribs.Add( StringDecoder.GetString( 442649046 ), true );
		return attribs;
	}

	public override DeviceInfo[] GetSupportedDevices( )
	{
		return new[]
		{
			new DeviceInfo( StringDecoder.GetString( 442647796 ), StringDecoder.GetString( 442652451 ) ),
		};
	}

	public override void Initialize( )
	{
		base.Initialize( );
		// Runs after base.Initialize, so these 32-column widths override whatever the base
		// assigned to the three fields.
		this.nonFiscalTextCharsPerLine = this.fiscalTextCharsPerLine = this.itemNameCharsPerLine = 32;
	}

	public override void Connect( ConnectParametersCollection connectParameters )
	{
		if( !this.Connector.IsConnected )
		{
			this.Connector.SetPortName( connectParameters );
			this.Connector.SetBaudRate( connectParameters, 9600 );
			this.SetPassword( connectParameters );
			this.SetEncoding( 1251 );
			// The custom encoding is set after SetEncoding, so both are in place before
			// base.Connect runs.
			this.customEnc = CustomEncoding.Mik;
		}
		base.Connect( connectParameters );
	}
}
