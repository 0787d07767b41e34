/*
 * Holds the per-workstation hotel-link settings. Each one is bound through ConfigurationMember to
 * a database key with a default value, and every write goes through the base class's
 * SetValueConfig or SetClassConfig. The shared instance is taken from the application
 * configuration's add-in registry by its type. Beyond the raw settings, it turns the text settings
 * into lookups: semicolon-separated ids become an Int64 array, comma-separated tags become maps to
 * payment types or VAT groups, and the four printing flags become the list of payment types to
 * print.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Warehouse.AdvancedOperations.HotelLink;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;

using Mono.Addins;

[Extension( "/Warehouse/Business/Config" )]
internal sealed class HotelLinkConfiguration : ConfigurationBase, IConfigurationAddin
{
	/// <summary>
	/// Static and not a configuration member, so every instance shares it and it is not stored; it
	/// starts as false in each process.
	/// </summary>
	private static bool _licenseLimitationWarningDisplayed = false;

	private bool _exportReservationEnabled;
	private HotelLinkType type;
	private String host;
	private Int32 port;
	private String paymentTypeIdString;
	private Int32 receiptCopies;
	private HotelReservationSearchType lastSearchType;
	private String accessKey;
	private String accessSecret;
	private String serviceId;
	private String outletId;
	private Boolean printCashReceiptsEnabled;
	private String cashReceiptsFolder;
	private String hotelSoftwareBaseFolder;
	private String cashPaymentMapping;
	private String cardPaymentMapping;
	private String bankPaymentMapping;
	private String couponPaymentMapping;
	private Boolean cashPaymentPrinting;
	private Boolean cardPaymentPrinting;
	private Boolean bankPaymentPrinting;
	private Boolean couponPaymentPrinting;
	private String vatGroupMappingA;
	private String vatGroupMappingB;
	private String vatGroupMappingC;
	private String vatGroupMappingD;

	public HotelLinkConfiguration()
	{
	}

	/// <summary>
	/// The cast assumes the registry holds an instance of this class under its own type key.
	/// </summary>
	public static HotelLinkConfiguration Addin => (HotelLinkConfiguration)BusinessDomain.AppConfiguration.Addins[typeof( HotelLinkConfiguration )];

	public static bool LicenseLimitationWarningDisplayed
	{
		get => HotelLinkConfiguration._licenseLimitationWarningDisplayed;
		set => HotelLinkConfiguration._licenseLimitationWarningDisplayed = value;
	}

	/// <summary>
	/// Stored under the HotelLinkEnabled key even though the property is named SendBillsEnabled;
	/// the stored value is chosen by the DbKey, not by the property name.
	/// </summary>
	[ConfigurationMember( "false", DbKey = "HotelLinkEnabled", PerWorkstation = true )]
	public Boolean SendBillsEnabled { get => _exportReservationEnabled; set => SetValueConfig( ref _exportReservationEnabled, value ); }

	[ConfigurationMember( "ProtelApi", DbKey = "HotelLinkType", PerWorkstation = true )]
	public HotelLinkType Type { get => type; set => SetValueConfig( ref type, value ); }

	[ConfigurationMember( "", DbKey = "HotelLinkServer", PerWorkstation = true )]
	public String Server { get => host; set => SetClassConfig( ref host, value ); }

	[ConfigurationMember( "5057", DbKey = "HotelLinkServerPort", PerWorkstation = true )]
	public Int32 Port { get => port; set => SetValueConfig( ref port, value ); }

	[ConfigurationMember( "", DbKey = "HotelLinkPaymentTypeId", PerWorkstation = true )]
	public String PaymentTypeIdString { get => paymentTypeIdString; set => SetClassConfig( ref paymentTypeIdString, value ); }

	/// <summary>
	/// A blank string gives an empty array. Otherwise each ';'-separated part is parsed with the
	/// invariant culture and NumberStyles.Any, a part that fails to parse becomes -1, and only
	/// values above zero are kept. For example, "3; x; 0; 7" gives [3, 7].
	/// </summary>
	public Int64[] PaymentTypeIds
	{
		get => String.IsNullOrWhiteSpace( paymentTypeIdString ) ? Array.Empty<Int64>() : paymentTypeIdString.Split( ';' )
																										  .Select( o => Int64.TryParse( o, NumberStyles.Any, CultureInfo.InvariantCulture, out var id ) ? id : -1 )
																										  .Where( o => o > 0 )
																										  .ToArray();
		// Joins with "; ", which the getter reads back because NumberStyles.Any allows leading
		// white space; Select throws if the array is null.
		set => PaymentTypeIdString = String.Join( "; ", value.Select( o => o.ToString( CultureInfo.InvariantCulture ) ) );
	}

	[ConfigurationMember( "2", DbKey = "HotelLinkReceiptCopies", PerWorkstation = true )]
	public Int32 ReceiptCopies { get => receiptCopies; set => SetValueConfig( ref receiptCopies, value ); }

	[ConfigurationMember( "Room", DbKey = "HotelLinkLastSearchType", PerWorkstation = true )]
	public HotelReservationSearchType LastSearchType { get => lastSearchType; set => SetValueConfig( ref lastSearchType, value ); }

	[ConfigurationMember( "", DbKey = "HotelLinkAccessKey", PerWorkstation = true )]
	public String AccessKey { get => accessKey; set => SetClassConfig( ref accessKey, value ); }

	[ConfigurationMember( "", DbKey = "HotelLinkAccessSecret", PerWorkstation = true )]
	public String AccessSecret { get => accessSecret; set => SetClassConfig( ref accessSecret, value ); }

	[ConfigurationMember( "", DbKey = "HotelLinkServiceId", PerWorkstation = true )]
	public String ServiceId { get => serviceId; set => SetClassConfig( ref serviceId, value ); }

	[ConfigurationMember( "", DbKey = "HotelLinkOutletId", PerWorkstation = true )]
	public String OutletId { get => outletId; set => SetClassConfig( ref outletId, value ); }

	[ConfigurationMember( "false", DbKey = "HotelLinkPrintCashReceiptsEnabled", PerWorkstation = true )]
	public Boolean PrintCashReceiptsEnabled { get => printCashReceiptsEnabled; set => SetValueConfig( ref printCashReceiptsEnabled, value ); }

	[ConfigurationMember( "", DbKey = "HotelLinkCashReceiptsFolder", PerWorkstation = true )]
	public String CashReceiptsFolder { get => cashReceiptsFolder; set => SetClassConfig( ref cashReceiptsFolder, value ); }

	[ConfigurationMember( "", DbKey = "HotelLinkHotelSoftwareBaseFolder", PerWorkstation = true )]
	public String HotelSoftwareBaseFolder { get => hotelSoftwareBaseFolder; set => SetClassConfig(ref hotelSoftwareBaseFolder, value); }

	[ConfigurationMember( "", DbKey = "HotelLinkCashPaymentMapping", PerWorkstation = true )]
	public String CashPaymentMapping { get => cashPaymentMapping; set => SetClassConfig( ref cashPaymentMapping, value ); }

	[ConfigurationMember( "", DbKey = "HotelLinkCardPaymentMapping", PerWorkstation = true )]
	public String CardPaymentMapping { get => cardPaymentMapping; set => SetClassConfig( ref cardPaymentMapping, value ); }

	[ConfigurationMember( "", DbKey = "HotelLinkBankPaymentMapping", PerWorkstation = true )]
	public String BankPaymentMapping { get => bankPaymentMapping; set => SetClassConfig( ref bankPaymentMapping, value ); }

	[ConfigurationMember( "", DbKey = "HotelLinkCouponPaymentMapping", PerWorkstation = true )]
	public String CouponPaymentMapping { get => couponPaymentMapping; set => SetClassConfig( ref couponPaymentMapping, value ); }

	/// <summary>
	/// All four printing flags default to true, so GetPrintablePaymentTypes returns every kind
	/// until one is turned off.
	/// </summary>
	[ConfigurationMember( "true", DbKey = "HotelLinkCashPaymentPrinting", PerWorkstation = true )]
	public Boolean CashPaymentPrinting { get => cashPaymentPrinting; set => SetValueConfig( ref cashPaymentPrinting, value ); }

	[ConfigurationMember( "true", DbKey = "HotelLinkCardPaymentPrinting", PerWorkstation = true )]
	public Boolean CardPaymentPrinting { get => cardPaymentPrinting; set => SetValueConfig( ref cardPaymentPrinting, value ); }

	[ConfigurationMember( "true", DbKey = "HotelLinkBankPaymentPrinting", PerWorkstation = true )]
	public Boolean BankPaymentPrinting { get => bankPaymentPrinting; set => SetValueConfig( ref bankPaymentPrinting, value ); }

	[ConfigurationMember( "true", DbKey = "HotelLinkCouponPaymentPrinting", PerWorkstation = true )]
	public Boolean CouponPaymentPrinting { get => couponPaymentPrinting; set => SetValueConfig( ref couponPaymentPrinting, value ); }

	/// <summary>
	/// The defaults are "1" to "4", so without edits tag "1" maps to group A and so on up to "4"
	/// for D, provided those groups exist in the cache.
	/// </summary>
	[ConfigurationMember( "1", DbKey = "HotelLinkVATGroupAMapping", PerWorkstation = true )]
	public String VATGroupAMapping { get => vatGroupMappingA; set => SetClassConfig( ref vatGroupMappingA, value ); }

	[ConfigurationMember( "2", DbKey = "HotelLinkVATGroupBMapping", PerWorkstation = true )]
	public String VATGroupBMapping { get => vatGroupMappingB; set => SetClassConfig( ref vatGroupMappingB, value ); }

	[ConfigurationMember( "3", DbKey = "HotelLinkVATGroupCMapping", PerWorkstation = true )]
	public String VATGroupCMapping { get => vatGroupMappingC; set => SetClassConfig( ref vatGroupMappingC, value ); }

	[ConfigurationMember( "4", DbKey = "HotelLinkVATGroupDMapping", PerWorkstation = true )]
	public String VATGroupDMapping { get => vatGroupMappingD; set => SetClassConfig( ref vatGroupMappingD, value ); }

	/// <summary>
	/// Each mapping is a comma-separated list of tags, trimmed and lower-cased, so lookups must use
	/// lower-case keys. Mappings are applied in the order cash, card, bank, coupon, and a later one
	/// overwrites an earlier one for the same tag. For example, cash "Cash, CC" with card "cc"
	/// gives {"cash": Cash, "cc": Card}. A blank mapping adds nothing.
	/// </summary>
	public Dictionary<String, BasePaymentType> BuildPaymentTypeMap()
	{
		var result = new Dictionary<String, BasePaymentType>();
		if( !String.IsNullOrWhiteSpace( CashPaymentMapping ) )
		{
			foreach( var tag in CashPaymentMapping.Split( ',' ).Select( o => o.Trim().ToLowerInvariant() ) )
			{
				result[ tag ] = BasePaymentType.Cash;
			}
		}

		if( !String.IsNullOrWhiteSpace( CardPaymentMapping ) )
		{
			foreach( var tag in CardPaymentMapping.Split( ',' ).Select( o => o.Trim().ToLowerInvariant() ) )
			{
				result[ tag ] = BasePaymentType.Card;
			}
		}

		if( !String.IsNullOrWhiteSpace( BankPaymentMapping ) )
		{
			foreach( var tag in BankPaymentMapping.Split( ',' ).Select( o => o.Trim().ToLowerInvariant() ) )
			{
				result[ tag ] = BasePaymentType.Bank;
			}
		}

		if( !String.IsNullOrWhiteSpace( CouponPaymentMapping ) )
		{
			foreach( var tag in CouponPaymentMapping.Split( ',' ).Select( o => o.Trim().ToLowerInvariant() ) )
			{
				result[ tag ] = BasePaymentType.Coupon;
			}
		}

		return result;
	}

	/// <summary>
	/// The order is fixed as cash, card, bank, coupon no matter which flags are set; with every
	/// flag off the result is an empty array.
	/// </summary>
	public BasePaymentType[] GetPrintablePaymentTypes()
	{
		var result = new List<BasePaymentType>();
		if( CashPaymentPrinting )
		{
			result.Add( BasePaymentType.Cash );
		}

		if( CardPaymentPrinting )
		{
			result.Add( BasePaymentType.Card );
		}

		if( BankPaymentPrinting )
		{
			result.Add( BasePaymentType.Bank );
		}

		if( CouponPaymentPrinting )
		{
			result.Add( BasePaymentType.Coupon );
		}

		return result.ToArray();
	}

	/// <summary>
	/// Unlike the payment map, tags are trimmed but not lower-cased, so keys match
	/// case-sensitively. Each group is looked up by code A to D; when a code is not in the cache,
	/// its tags are skipped rather than mapped to null. A tag listed under both A and D ends up
	/// mapped to D, because later groups overwrite earlier ones.
	/// </summary>
	public Dictionary<String, VATGroup> BuildVatGroupMap()
	{
		var result = new Dictionary<String, VATGroup>();
		if( !String.IsNullOrWhiteSpace( VATGroupAMapping ) )
		{
			// The cache is queried only when the mapping has text, so an unset mapping never
			// triggers a lookup.
			var group = VATGroup.Cache.GetByCode( "A", OperationType.Any );
			if( group != null )
			{
				foreach( var tag in VATGroupAMapping.Split( ',' ).Select( o => o.Trim() ) )
				{
					result[ tag ] = group;
				}
			}
		}

		if( !String.IsNullOrWhiteSpace( VATGroupBMapping ) )
		{
			var group = VATGroup.Cache.GetByCode( "B", OperationType.Any );
			if( group != null )
			{
				foreach( var tag in VATGroupBMapping.Split( ',' ).Select( o => o.Trim() ) )
				{
					result[ tag ] = group;
				}
			}
		}

		if( !String.IsNullOrWhiteSpace( VATGroupCMapping ) )
		{
			var group = VATGroup.Cache.GetByCode( "C", OperationType.Any );
			if( group != null )
			{
				foreach( var tag in VATGroupCMapping.Split( ',' ).Select( o => o.Trim() ) )
				{
					result[ tag ] = group;
				}
			}
		}

		if( !String.IsNullOrWhiteSpace( VATGroupDMapping ) )
		{
			var group = VATGroup.Cache.GetByCode( "D", OperationType.Any );
			if( group != null )
			{
				foreach( var tag in VATGroupDMapping.Split( ',' ).Select( o => o.Trim() ) )
				{
					result[ tag ] = group;
				}
			}
		}

		return result;
	}
}
