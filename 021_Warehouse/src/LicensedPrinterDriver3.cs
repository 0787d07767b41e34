/*
 * Wraps a fiscal printer driver with a license check and sends customer identification records to
 * the device. Initialize calls Reinit to look up the active license and registers the driver as a
 * license consumer. Dispose unregisters it. When there is no license, CheckItemLimits, which
 * AddItem calls, rejects receipt lines beyond fixed count, price and quantity caps; OpenFiscal
 * resets the count it checks. The three Send methods join their fields with character 28 and send
 * them with the StartBulstat command. Each then sets forceStartBulstatSent, which the next
 * OpenFiscal passes on and CloseFiscal clears.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;

internal class LicensedPrinterDriver3<TConnector> : ICLPrinter<TConnector>, IAddinDriver, ILicenseConsumer where TConnector : DeviceConnector, new()
{
	/// <summary>
	/// Active license found by Reinit. Null makes Status Invalid and switches on the item limits in
	/// CheckItemLimits.
	/// </summary>
	protected License license;
	/// <summary>
	/// Number of items accepted since the last OpenFiscal; CheckItemLimits compares it against the
	/// unlicensed cap of five.
	/// </summary>
	protected int itemCount;
	/// <summary>
	/// Set by any of the three Send methods. It is passed into the next OpenFiscal and cleared
	/// after CloseFiscal.
	/// </summary>
	private bool forceStartBulstatSent;

	public LicensedPrinterDriver3( ) { }

	public string Name { get { return "MPHYBAAAACYAAAD/OeimVyj0AQECAAAAAAAAAAAAAAAAAAAAAAAAqAUAnxMKeWFtbC5yZXNvdXJjZXMAAA"; } }
	public string Description { get { return Translator.GetString( "MPHYBAAAACYAAAACKPYPGx9/PgILAAAAAAAAAAAAAAAAAAAAAAAA" ); } }
	public string LicenseType { get { return Translator.GetString( "MPHYBAAAACYAAAB7q8FUjlBTAgkAAAAAAAAAAAAAAAAAAAAAAAA=", "MPHYBAAAACYAAAAusIpp0UkNAgcAAAAAAAAAAAAAAAAAAAAAAAA=" ); } }
	public LicenseConsumerStatus Status { get { return this.license == null ? LicenseConsumerStatus.Invalid : LicenseConsumerStatus.Valid; } }

	public virtual void Reinit( )
	{
		// Replaces the cached license with the current search result, so calling this again
		// refreshes Status and whether the item limits apply.
		this.license = new LicenseManager ().FindActiveLicense (false);
	}

	public override void Initialize( )
	{
		base.Initialize( );
		Reinit( );
		// Registration comes after Reinit, so the consumer already reports its real Status when it
		// is registered; Dispose undoes it.
		BusinessDomain.RegisterLicenseConsumer( this );
	}

	public override void OpenFiscal( )
	{
		this.Connector.StartDataLogging( );
		// Passes the flag that the Send methods set if a customer record went out before this
		// receipt.
		base.OpenFiscal( 1, 1, this.forceStartBulstatSent );
		// Resets the per-receipt count, so the five-item unlicensed limit applies to each receipt
		// separately.
		itemCount = 0;
	}
	public override void AddItem( String name, String code, Double quantity, String units, Double price, Double discount, Double discountPercent, FiscalPrinterTaxGroup taxGroup, long lineId = 0 )
	{
		// The limits are checked before the base call, so a rejected line is never passed on to
		// the base AddItem.
		CheckItemLimits( quantity, price );
		base.AddItem( name, code, quantity, units, price, discount, discountPercent, taxGroup );
	}
	/// <summary>
	/// Enforced only when no license is loaded. Example: when unlicensed, the sixth item (itemCount
	/// 5) throws, as does a price of 10 or a quantity of 3, while quantity 2 at price 9.99 passes.
	/// When licensed, every line passes and only the counter advances.
	/// </summary>
	protected void CheckItemLimits( double quantity, double price )
	{
		if( this.license == null )
		{
			if( itemCount >= 5 )
				throw new HardwareErrorException( new ErrorState( "MPHYBAAAACYAAAALm9hyPep2FQMLAAAAAAAAAAAAAAAAAAAAAAAA", HardwareErrorSeverity.BusinessError ), null );

			if( price >= 10 )
				throw new HardwareErrorException( new ErrorState( "MPHYBAAAACYAAACjfdOyf9coEQMLAAAAAAAAAAAAAAAAAAAAAAAA", HardwareErrorSeverity.BusinessError ), null );

			if( quantity >= 3 )
				throw new HardwareErrorException( new ErrorState( "MPHYBAAAACYAAADWht064fZ0ZwMLAAAAAAAAAAAAAAAAAAAAAAAA", HardwareErrorSeverity.BusinessError ), null );
		}

		// Counted only after all checks pass, so a rejected item does not use up one of the five
		// allowed.
		itemCount++;
	}

	public override void CloseFiscal( out String result )
	{
		base.CloseFiscal( out result );
		// Cleared after the base close, so the next receipt starts without a pending customer
		// record.
		this.forceStartBulstatSent = false;
	}

	/// <summary>
	/// Looks only at the partner's first PartnerDocumentProperty. If its type is one of the four
	/// handled and its number is not blank, that number is sent with a matching code; otherwise the
	/// partner's Bulstat is used. Nothing is sent when the partner is missing or neither source is
	/// usable.
	/// </summary>
	protected void SendPartnerDocument( Operation operation )
	{
		Partner partner = Partner.Cache.GetById( operation.PartnerId );
		if( ( partner == null ) ) return;

		var documentProperties = (
			from p in partner.Properties
			where p is PartnerDocumentProperty
			select ( PartnerDocumentProperty )p
		).FirstOrDefault( );

		String documentCode, documentId;
		if( ( documentProperties != null ) && ( documentProperties.Type == PartnerDocumentProperty.DocumentType.DriverLicense ) && ( !String.IsNullOrWhiteSpace( documentProperties.Number ) ) )
		{
			documentCode = "MPHYBAAAACYAAADmYf1WMRY3BAUAAAAAAAAAAAAAAAAAAAAAAAA=";
			documentId = documentProperties.Number;
		}
		else if( ( documentProperties != null ) && ( documentProperties.Type == PartnerDocumentProperty.DocumentType.Passport ) && ( !String.IsNullOrWhiteSpace( documentProperties.Number ) ) )
		{
			documentCode = "MPHYBAAAACYAAADH9jSqWc06BQkAAAAAAAAAAAAAAAAAAAAAAAA=";
			documentId = documentProperties.Number;
		}
		else if( ( documentProperties != null ) && ( documentProperties.Type == PartnerDocumentProperty.DocumentType.Other ) && ( !String.IsNullOrWhiteSpace( documentProperties.Number ) ) )
		{
			documentCode = "MPHYBAAAACYAAADIWKR+N3hiAQ0AAAAAAAAAAAAAAAAAAAAAAAA=";
			documentId = documentProperties.Number;
		}
		else if( ( documentProperties != null ) && ( documentProperties.Type == PartnerDocumentProperty.DocumentType.ID ) && ( !String.IsNullOrWhiteSpace( documentProperties.Number ) ) )
		{
			documentCode = "MPHYBAAAACYAAADZIjJrHJxjAQ0AAAAAAAAAAAAAAAAAAAAAAAA=";
			documentId = documentProperties.Number;
		}
		else if( !String.IsNullOrWhiteSpace( partner.Bulstat ) )
		{
			documentCode = "MPHYBAAAACYAAAB95Jcg2FYuCQUAAAAAAAAAAAAAAAAAAAAAAAA=";
			// Keeps only digits and requires exactly nine. For example, "BG 123-456-789" becomes
			// 123456789 and is sent, while a ten-digit value returns without sending anything.
			documentId = partner.Bulstat.Filter( Char.IsDigit );
			if( documentId.Length != 9 ) return;
		}
		else return;

		var customerBulstat = partner.TaxNumber?.FilterControlCharacters( ) ?? String.Empty;
		var customerName = partner.Name?.FilterControlCharacters( ) ?? String.Empty;
		var customerPhone = partner.Telephone2?.FilterControlCharacters( ) ?? String.Empty;

		// Field order is tax number, document code, name, document id, second telephone, separated
		// by character 28. Missing values become empty fields, so every field keeps its position.
		var data = customerBulstat + ( Char ) 28 + documentCode + ( Char ) 28 + customerName + ( Char ) 28 + documentId + ( Char ) 28 + customerPhone;

		SendMessage( ( Byte ) 57, DeviceCommands.StartBulstat, this.defaultEnc.GetBytes( data ) );
		this.forceStartBulstatSent = true;
	}
	/// <summary>
	/// Sends the upper-cased Bulstat only if it matches the pattern below. A blank tax number is
	/// sent as the literal EMPTY instead of an empty field.
	/// </summary>
	protected void SendBulstatRegistration( Operation operation )
	{
		Partner partner = Partner.Cache.GetById( operation.PartnerId );

		var vatBulstat = partner?.Bulstat?.ToUpperInvariant( );
		if( String.IsNullOrWhiteSpace( vatBulstat ) ) return;

		// Two leading digits are required, followed by a country-prefixed form or a loose
		// digits-letters-digits form. Example: 12DE123456789 matches, and so does just 12 because
		// every part of the last alternative may be empty; ABC fails for lack of the two leading
		// digits.
		if( !Regex.IsMatch( vatBulstat, "^[0-9]{2}(PL[0-9]{7}|BE[0-9]{9}|DK[0-9]{8}|DE[0-9]{9}|EE[0-9]{9}|EL[0-9]{9}|(ES)[A-Z0-9][0-9]{7}[A-Z0-9]|[0-9]{0,1}[A-Z]{0,2}[0-9]{0,30})$" ) )
			return;

		var customerBulstat = partner.TaxNumber?.FilterControlCharacters( );
		if( String.IsNullOrWhiteSpace( customerBulstat ) ) customerBulstat = "EMPTY";

		var data = customerBulstat + ( Char ) 28 + "MPHYBAAAACYAAABPTPyDC2BbAwUAAAAAAAAAAAAAAAAAAAAAAAA=" + ( Char ) 28 + vatBulstat;

		SendMessage( ( Byte ) 57, DeviceCommands.StartBulstat, this.defaultEnc.GetBytes( data ) );
		this.forceStartBulstatSent = true;
	}
	/// <summary>
	/// Requires a non-blank Bulstat. Name and address are upper-cased and filtered, and become
	/// empty fields when absent.
	/// </summary>
	protected void SendPartnerAddress( Operation operation )
	{
		Partner partner = Partner.Cache.GetById( operation.PartnerId );

		var vatBulstat = partner?.Bulstat?.ToUpperInvariant( ).FilterControlCharacters( );
		if( String.IsNullOrWhiteSpace( vatBulstat ) ) return;

		var customerName = partner.Name?.ToUpperInvariant( ).FilterControlCharacters( ) ?? String.Empty;
		var customerAddress = partner.Address?.ToUpperInvariant( ).FilterControlCharacters( ) ?? String.Empty;

		var data = "MPHYBAAAACYAAACcP/OCqRdMXQkAAAAAAAAAAAAAAAAAAAAAAAA=" + ( Char ) 28 + customerName + ( Char ) 28 + vatBulstat + ( Char ) 28 + customerAddress;
		SendMessage( ( Byte ) 57, DeviceCommands.StartBulstat, this.defaultEnc.GetBytes( data ) );
		this.forceStartBulstatSent = true;
	}

	public override void Dispose( )
	{
		// Unregisters before the base disposal, reversing the order used in Initialize.
		BusinessDomain.UnregisterLicenseConsumer( this );
		base.Dispose( );
	}
}
