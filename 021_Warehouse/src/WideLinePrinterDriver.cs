/*
 * Serial fiscal printer add-in for one device, built on the extended base. Connect sets port, rate
 * 9600, password parameter, encoding and 62-character fiscal and non-fiscal widths only when not
 * yet connected, then calls the base.
 */
using System;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

[Mono.Addins.Extension( "/Warehouse/Business/Drivers" )]
internal sealed class WideLinePrinterDriver : ExtendedFiscalPrinterBase<SerialDeviceConnector>, IAddinDriver
{
	public WideLinePrinterDriver( ) { }

	public override SerializableDictionary<string, object> GetAttributes( )
	{
		var attribs = new SerializableDictionary<String, object>( );
		attribs.Add( StringDecoder.GetString( 442650061 ), true );
		attribs.Add( StringDecoder.GetString( 442650084 ), true );
		attribs.Add( StringDecoder.GetString( 442650001 ), 9600 );
		attribs.Add( StringDecoder.GetString( 442656684 ), true );
		attribs.Add( StringDecoder.GetString( 442649046 ), true );
		return attribs;
	}

	public override DeviceInfo[] GetSupportedDevices( )
	{
		return new[]
		{
			new DeviceInfo( StringDecoder.GetString( 442662373 ), StringDecoder.GetString( 442662508 ) ),
		};
	}

	public override void Connect( ConnectParametersCollection connectParameters )
	{
		if( !this.Connector.IsConnected )
		{
			this.Connector.SetPortName( connectParameters );
			this.Connector.SetBaudRate( connectParameters, 9600 );
			this.LoadPasswordParameter( connectParameters );
			this.SetEncoding( 1251 );
			// The widths are set only on a Connect that also configures the port; the item-name
			// width is left to the base.
			this.fiscalTextCharsPerLine = 62;
			this.nonFiscalTextCharsPerLine = 62;
		}
		base.Connect( connectParameters );
	}
}
