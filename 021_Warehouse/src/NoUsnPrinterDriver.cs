/*
 * Printer driver without the three USN receipt-opening commands. They are removed from
 * SupportedCommands, and their methods throw NotSupportedException. Initialize refuses to start
 * under one localization code by throwing a business-level hardware error before any base
 * initialization.
 */
using System;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;

internal class NoUsnPrinterDriver<TConnector> : ClPrinter<TConnector> where TConnector : DeviceConnector, new()
{
	private HashSet<DeviceCommands> supportedCommands;

	public NoUsnPrinterDriver( ) { }

	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			// Built once, on first read, from a copy of the base set, so the removals never touch
			// the base collection; later reads return the cached set.
			if( supportedCommands == null )
			{
				supportedCommands = new HashSet<DeviceCommands>( base.SupportedCommands );
				supportedCommands.Remove( DeviceCommands.OpenFiscalUSNSale );
				supportedCommands.Remove( DeviceCommands.OpenFiscalUSNAnnul );
				supportedCommands.Remove( DeviceCommands.OpenFiscalUSNReturn );
			}
			return supportedCommands;
		}
	}

	public override void OpenFiscalUSNSale( string usn )
	{
		throw new NotSupportedException( );
	}

	public override void OpenFiscalUSNAnnul( string usn, string documentNumber, DateTime documentDate, string fiscalMemoryNumber )
	{
		throw new NotSupportedException( );
	}

	public override void OpenFiscalUSNReturn( string usn, string documentNumber, DateTime documentDate, string fiscalMemoryNumber )
	{
		throw new NotSupportedException( );
	}

	public override void Initialize( )
	{
		// Checked before base.Initialize, so under this localization none of the base
		// initialization happens.
		if( BusinessDomain.WorkflowManager.LocalizationCode == StringDecoder.GetString( 442652605 ) )
			throw new HardwareErrorException( new ErrorState( StringDecoder.GetString( 442650711 ), HardwareErrorSeverity.BusinessError ), null );

		base.Initialize( );
	}
}
