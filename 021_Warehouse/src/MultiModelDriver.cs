/*
 * Add-in driver for six devices that share one first DeviceInfo string. It describes its settings
 * as boolean flags plus a rate of 9600. Connect sets port, rate and encoding only when the
 * connector is not yet connected, then hands over to the base class either way.
 */
using System;
using Warehouse.Business.Devices;
using Warehouse.Data;

[Mono.Addins.Extension( "/Warehouse/Business/Drivers" )]
internal sealed class MultiModelDriver : FiscalPrinterDriver3, IAddinDriver
{
	public MultiModelDriver( ) { }

	public override SerializableDictionary<string, object> GetAttributes( )
	{
		var attribs = new SerializableDictionary<String, object>( );
		attribs.Add( StringDecoder.GetString( 442650061 ), true );
		attribs.Add( StringDecoder.GetString( 442650084 ), true );
		// The same 9600 is passed to SetBaudRate in Connect.
		attribs.Add( StringDecoder.GetString( 442650001 ), 9600 );
		attribs.Add( StringDecoder.GetString( 442648881 ), true );
		attribs.Add( StringDecoder.GetString( 442649046 ), true );
		return attribs;
	}

	public override DeviceInfo[] GetSupportedDevices( )
	{
		return new[]
		{
			new DeviceInfo( StringDecoder.GetString( 442640591 ), StringDecoder.GetString( 442640632 ) ),
			new DeviceInfo( StringDecoder.GetString( 442640591 ), StringDecoder.GetString( 442640531 ) ),
			new DeviceInfo( StringDecoder.GetString( 442640591 ), StringDecoder.GetString( 442640562 ) ),
			new DeviceInfo( StringDecoder.GetString( 442640591 ), StringDecoder.GetString( 442640729 ) ),
			new DeviceInfo( StringDecoder.GetString( 442640591 ), StringDecoder.GetString( 442640742 ) ),
			new DeviceInfo( StringDecoder.GetString( 442640591 ), StringDecoder.GetString( 442640665 ) ),
		};
	}

	public override void Connect( ConnectParametersCollection connectParameters )
	{
		// Skipped when already connected, so a repeated Connect does not reconfigure an open
		// connector; base.Connect still runs.
		if( !this.Connector.IsConnected )
		{
			this.Connector.SetPortName( connectParameters );
			this.Connector.SetBaudRate( connectParameters, 9600 );
			this.SetEncoding( 1251 );
		}
		base.Connect( connectParameters );
	}
}
