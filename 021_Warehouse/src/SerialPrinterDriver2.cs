/*
 * Licensed serial fiscal printer add-in for one device, built on the license-checking driver with
 * a serial connector. It extends the inherited command set with the fiscal command, duplicate
 * printing, a group of EH commands and USN registration. All text widths are set to 44 characters
 * after base initialization, and the first Connect configures port, rate, password and encoding.
 * The external display interface gets its width from the base class.
 */
using System;
using System.Collections.Generic;

using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

[Mono.Addins.Extension( "/Warehouse/Business/Drivers" )]
internal sealed class SerialPrinterDriver2 : LicensedPrinterDriver3<SerialDeviceConnector>, IExternalDisplayController, IConnectableDevice, IDisposable
{
	private HashSet<DeviceCommands> supportedCommands;

	public SerialPrinterDriver2( ) { }
	public override SerializableDictionary<string, object> GetAttributes( )
	{
		var attribs = new SerializableDictionary<String, object>( );
		attribs.Add( "MPHYBAAAACYAAABepWRqXntEAQMAAAAAAAAAAAAAAAAAAAAAAAA=", true );
		attribs.Add( "MPHYBAAAACYAAAD/OeimVyj0AQECAAAAAAAAAAAAAAAAAAAAAAAA=", true );
		attribs.Add( "MPHYBAAAACYAAAARSWnFmZG4AQIDAAAAAAAAAAAAAAAAAAAAAAAA", "MPHYBAAAACYAAABKHuJDXfH3AwIDAAAAAAAAAAAAAAAAAAAAAAAA" );
		attribs.Add( "MPHYBAAAACYAAAASWKpFCpKTAwgCAAAAAAAAAAAAAAAAAAAAAAAA", true );
		attribs.Add( "MPHYBAAAACYAAABLl4I4ruWyAwcCAAAAAAAAAAAAAAAAAAAAAAAA", 115200 );
		attribs.Add( "MPHYBAAAACYAAAARSWnFmZG4AQICAAAAAAAAAAAAAAAAAAAAAAAA", true );
		attribs.Add( "MPHYBAAAACYAAAALm9hyPep2FQECAAAAAAAAAAAAAAAAAAAAAAAA", true );
		return attribs;
	}
	public override DeviceInfo[] GetSupportedDevices( )
	{
		return new[]
		{
			new DeviceInfo( "MPHYBAAAACYAAADXWOkHYnHtEgIDAAAAAAAAAAAAAAAAAAAAAAAA", "MPHYBAAAACYAAAD7TXQPYqSeAwUAAAAAAAAAAAAAAAAAAAAAAAA=" ),
		};
	}

	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			// Built lazily from a copy of the base set and cached, so the added commands never
			// reach the base collection.
			if( supportedCommands == null )
			{
				supportedCommands = new HashSet<DeviceCommands>( base.SupportedCommands );
				supportedCommands.Add( DeviceCommands.FiscalCmd );
				supportedCommands.Add( DeviceCommands.PrintDuplicate );

				supportedCommands.Add( DeviceCommands.EHCancelReceipt );
				supportedCommands.Add( DeviceCommands.EHFiscalReceipt );
				supportedCommands.Add( DeviceCommands.EHStornoReceipt );
				supportedCommands.Add( DeviceCommands.EHReduceOfValue );
				supportedCommands.Add( DeviceCommands.EHUpload );
				supportedCommands.Add( DeviceCommands.EHStatus );
				supportedCommands.Add( DeviceCommands.USNRegistration );
			}
			return supportedCommands;
		}
	}
	public override void Initialize( )
	{
		base.Initialize( );
		// Overrides widths that the base Initialize may assign, so this line must stay after
		// base.Initialize.
		this.nonFiscalTextCharsPerLine = this.fiscalTextCharsPerLine = this.itemNameCharsPerLine = 44;
	}
	public override void Connect( ConnectParametersCollection connectParameters )
	{
		// Configuration is skipped when already connected; base.Connect runs in both cases.
		if( !this.Connector.IsConnected )
		{
			this.Connector.SetPortName( connectParameters );
			this.Connector.SetBaudRate( connectParameters, 9600 );
			this.SetPassword( connectParameters );
			this.SetEncoding( 1251 );
		}
		base.Connect( connectParameters );
	}

	/// <summary>
	/// The explicit interface member returns the base class value, so both report the same display
	/// width.
	/// </summary>
	int IExternalDisplayController.DisplayCharsPerLine { get { return base.DisplayCharsPerLine; } }
}
