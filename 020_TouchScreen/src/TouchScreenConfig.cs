using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Data.Model;
using Mono.Addins;
using Warehouse.Component;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation;

/// <summary>
/// Registered as a configuration add-in; Addin and GetAddin below look it up by this type in the
/// provider's Addins collection.
/// </summary>
[Extension("/Warehouse/Business/Config")]
internal sealed class TouchScreenConfig : TouchScreenConfiguration, IConfigurationAddin
{
	/// <summary>
	/// The attribute string is the default value, parsed to the property type; every setting here
	/// is kept per workstation.
	/// </summary>
	[ConfigurationMember("10", DbKey = "TouchScreenLocationsMovementSnap", MigrateToDb = true, PerWorkstation = true)]
	public int LocationsMovementSnap 
	{
		set
		{
			// Setters go through SetValueConfig or SetClassConfig with the property name, so the
			// name string must match the property exactly.
			SetValueConfig(ref m_locationsMovementSnap, value, "LocationsMovementSnap");
		}
		get
		{
			return m_locationsMovementSnap;
		}
	}
	
	[ConfigurationMember("false", DbKey = "TouchScreenShowOperationInLocations", MigrateToDb = true, PerWorkstation = true)]
	public bool ShowOperationInLocations
	{
		set
		{
			SetValueConfig(ref m_showOperationInLocations, value, "ShowOperationInLocations");
		}
		get
		{
			return m_showOperationInLocations;
		}
	}
	
	[ConfigurationMember("true", DbKey = "TouchScreenShowOperationInCustomers", MigrateToDb = true, PerWorkstation = true)]
	public bool ShowOperationInCustomers
	{
		set
		{
			SetValueConfig(ref m_showOperationInCustomers, value, "ShowOperationInCustomers");
		}
		get
		{
			return m_showOperationInCustomers;
		}
	}
	
	[ConfigurationMember("true", DbKey = "TouchScreenShowOperationInItems", MigrateToDb = true, PerWorkstation = true)]
	public bool ShowOperationInItems
	{
		set
		{
			SetValueConfig(ref m_showOperationInItems, value, "ShowOperationInItems");
		}
		get
		{
			return m_showOperationInItems;
		}
	}
	
	/// <summary>
	/// The default is an empty string, not null; the DbKey differs from the property name, so
	/// renaming either alone breaks stored values.
	/// </summary>
	[ConfigurationMember("", DbKey = "TouchScreenLastImagesChooserFolder", MigrateToDb = true, PerWorkstation = true)]
	public string LastFileChooserFolder
	{
		set
		{
			SetClassConfig(ref m_lastFileChooserFolder, value, "LastFileChooserFolder");
		}
		get
		{
			return m_lastFileChooserFolder;
		}
	}
	
	[ConfigurationMember("false", DbKey = "TouchScreenUseWideScrollbars", MigrateToDb = true, PerWorkstation = true)]
	public bool UseWideScrollbars
	{
		set
		{
			SetValueConfig(ref m_useWideScrollbars, value, "UseWideScrollbars");
		}
		get
		{
			return m_useWideScrollbars;
		}
	}

	/// <summary>
	/// Unlike most neighbours this member has no MigrateToDb, and neither do those that follow.
	/// </summary>
	[ConfigurationMember("true", DbKey = "TouchScreenShowBigDialogs", PerWorkstation = true)]
	public bool ShowBigDialogs
	{
		set
		{
			SetValueConfig(ref m_showBigDialogs, value, "ShowBigDialogs");
		}
		get
		{
			return m_showBigDialogs;
		}
	}
	
	[ConfigurationMember("false", DbKey = "TouchScreenAskForSavingOperation", MigrateToDb = true, PerWorkstation = true)]
	public bool AskForSavingTouchScreenOperation
	{
		set
		{
			SetValueConfig(ref m_askForSavingTouchScreenOperation, value, "AskForSavingTouchScreenOperation");
		}
		get
		{
			return m_askForSavingTouchScreenOperation;
		}
	}
	
	[ConfigurationMember("false", DbKey = "TouchScreenAskForPaymentNotePrinting", MigrateToDb = true, PerWorkstation = true)]
	public bool AskForPaymentNotePrinting
	{
		set
		{
			SetValueConfig(ref m_askForPaymentNotePrinting, value, "AskForPaymentNotePrinting");
		}
		get
		{
			return m_askForPaymentNotePrinting;
		}
	}
	
	[ConfigurationMember("5", DbKey = "TouchScreenGridRowHeight", PerWorkstation = true)]
	public int GridRowHeight
	{
		set
		{
			SetValueConfig(ref m_gridRowHeight, value, "GridRowHeight");
		}
		get
		{
			return m_gridRowHeight;
		}
	}
	
	[ConfigurationMember("false", DbKey = "TouchScreenOpenVirtualKeyboard", PerWorkstation = true)]
	public bool OpenVirtualKeyboard
	{
		set
		{
			SetValueConfig(ref m_openVirtualKeyboard, value, "OpenVirtualKeyboard");
		}
		get
		{
			return m_openVirtualKeyboard;
		}
	}

	[ConfigurationMember("true", DbKey = "TouchScreenShowKeypadInCustomersSearch", PerWorkstation = true)]
	public bool ShowKeypadInCustomersSearch
	{
		set
		{
			SetValueConfig(ref m_showKeypadInCustomersSearch, value, "ShowKeypadInCustomersSearch");
		}
		get
		{
			return m_showKeypadInCustomersSearch;
		}
	}
	
	[ConfigurationMember("true", DbKey = "TouchScreenShowKeypadInItemsSearch", MigrateToDb = true, PerWorkstation = true)]
	public bool ShowKeypadInItemsSearch
	{
		set
		{
			SetValueConfig(ref m_showKeypadInItemsSearch, value, "ShowKeypadInItemsSearch");
		}
		get
		{
			return m_showKeypadInItemsSearch;
		}
	}

	[ConfigurationMember("false", DbKey = "TouchScreenShowCustomerAddressAndPhone", PerWorkstation = true)]
	public bool ShowCustomerAddressAndPhone
	{
		set
		{
			SetValueConfig(ref m_showCustomerAddressAndPhone, value, "ShowCustomerAddressAndPhone");
		}
		get
		{
			return m_showCustomerAddressAndPhone;
		}
	}
	
	[ConfigurationMember("false", DbKey = "TouchScreenShowOrdersListByDefault", PerWorkstation = true)]
	public bool ShowOrdersListByDefault
	{
		set
		{
			SetValueConfig(ref m_showOrdersListByDefault, value, "ShowOrdersListByDefault");
		}
		get
		{
			return m_showOrdersListByDefault;
		}
	}
	
	[ConfigurationMember("true", DbKey = "TouchScreenAutoCheckForOrderRequests", PerWorkstation = true)]
	public bool AutoCheckForOrderRequests
	{
		set
		{
			SetValueConfig(ref m_autoCheckForOrderRequests, value, "AutoCheckForOrderRequests");
		}
		get
		{
			return m_autoCheckForOrderRequests;
		}
	}
	
	/// <summary>
	/// This DbKey lacks the "TouchScreen" prefix the other touch-screen keys use; keep it as is so
	/// stored values still match.
	/// </summary>
	[ConfigurationMember("true", DbKey = "MergeOrderRequestsToExistingOrders", PerWorkstation = true)]
	public bool MergeOrderRequestsToExistingOrders
	{
		set
		{
			SetValueConfig(ref m_mergeOrderRequestsToExistingOrders, value, "MergeOrderRequestsToExistingOrders");
		}
		get
		{
			return m_mergeOrderRequestsToExistingOrders;
		}
	}

	[ConfigurationMember("false", DbKey = "TouchScreenAutoOrderRequests", PerWorkstation = true)]
	public bool AutoOrderRequests
	{
		set
		{
			SetValueConfig(ref m_autoOrderRequests, value, "AutoOrderRequests");
		}
		get
		{
			return m_autoOrderRequests;
		}
	}

	[ConfigurationMember("false", DbKey = "TouchScreenPlaySoundOnOrderRequest", PerWorkstation = true)]
	public bool PlaySoundOnOrderRequest
	{
		set
		{
			SetValueConfig(ref m_playSoundOnOrderRequest, value, "PlaySoundOnOrderRequest");
		}
		get
		{
			return m_playSoundOnOrderRequest;
		}
	}

	[ConfigurationMember("false", DbKey = "TouchScreenChooseLocationAfterCustomer", PerWorkstation = true)]
	public bool ChooseLocationAfterCustomer
	{
		set
		{
			SetValueConfig(ref m_chooseLocationAfterCustomer, value, "ChooseLocationAfterCustomer");
		}
		get
		{
			return m_chooseLocationAfterCustomer;
		}
	}

	[ConfigurationMember("false", DbKey = "TouchScreenShowOrderPreview", PerWorkstation = true)]
	public bool ShowOrderPreview
	{
		set
		{
			SetValueConfig(ref m_showOrderPreview, value, "ShowOrderPreview");
		}
		get
		{
			return m_showOrderPreview;
		}
	}

	[ConfigurationMember("false", DbKey = "TouchScreenShowSalePreview", PerWorkstation = true)]
	public bool ShowSalePreview
	{
		set
		{
			SetValueConfig(ref m_showSalePreview, value, "ShowSalePreview");
		}
		get
		{
			return m_showSalePreview;
		}
	}

	[ConfigurationMember("false", DbKey = "TouchScreenShowReservationPreview", PerWorkstation = true)]
	public bool ShowReservationPreview
	{
		set
		{
			SetValueConfig(ref m_showReservationPreview, value, "ShowReservationPreview");
		}
		get
		{
			return m_showReservationPreview;
		}
	}

	/// <summary>
	/// True only when this workstation's add-in permits finishing a sale and the access check also
	/// passes.
	/// </summary>
	public static bool AllowFinishSale
	{
		get 
		{ 
			return Addin.AllowWorkstationToFinishSale && TouchScreenConfiguration.IsAccessGranted();
		}
	}

	/// <summary>
	/// Marked Encrypted, so the value is stored encrypted under this key.
	/// </summary>
	[ConfigurationMember("", DbKey = "LoyaltyProviderCode", PerWorkstation = true, Encrypted = true)]
	public string LoyaltyProviderCode
	{
		set
		{
			SetClassConfig(ref m_loyaltyProviderCode, value, "LoyaltyProviderCode");
		}
		get
		{
			return m_loyaltyProviderCode;
		}
	}

	/// <summary>
	/// The loyalty service's address; where it is set it stands before the service's own one.
	/// </summary>
	[ConfigurationMember("", DbKey = "LoyaltyProviderUrl", PerWorkstation = true)]
	public string LoyaltyProviderUrl
	{
		set
		{
			SetClassConfig(ref m_loyaltyProviderUrl, value, "LoyaltyProviderUrl");
		}
		get
		{
			return m_loyaltyProviderUrl;
		}
	}

	[ConfigurationMember("", DbKey = "LoyaltyProviderUserName", PerWorkstation = true)]
	public string LoyaltyProviderUserName
	{
		set
		{
			SetClassConfig(ref m_loyaltyProviderUserName, value, "LoyaltyProviderUserName");
		}
		get
		{
			return m_loyaltyProviderUserName;
		}
	}
	
	[ConfigurationMember("", DbKey = "LoyaltyProviderPassword", PerWorkstation = true, Encrypted = true)]
	public string LoyaltyProviderPassword
	{
		set
		{
			SetClassConfig(ref m_loyaltyProviderPassword, value, "LoyaltyProviderPassword");
		}
		get
		{
			return m_loyaltyProviderPassword;
		}
	}

	/// <summary>
	/// Defaults to -1, which this class uses as the unset id.
	/// </summary>
	[ConfigurationMember("-1", DbKey = "LoyaltyProviderPartnerId", PerWorkstation = true)]
	public long LoyaltyProviderPartnerId
	{
		set
		{
			SetValueConfig(ref m_loyaltyProviderPartnerId, value, "LoyaltyProviderPartnerId");
		}
		get
		{
			return m_loyaltyProviderPartnerId;
		}
	}
	
	/// <summary>
	/// Defaults to -1 like the partner id.
	/// </summary>
	[ConfigurationMember("-1", DbKey = "LoyaltyProviderDiscountItemId", PerWorkstation = true)]
	public long LoyaltyProviderDiscountItemId
	{
		set
		{
			SetValueConfig(ref m_loyaltyProviderDiscountItemId, value, "LoyaltyProviderDiscountItemId");
		}
		get
		{
			return m_loyaltyProviderDiscountItemId;
		}
	}

	[ConfigurationMember("false", DbKey = "LoyaltyProviderAllowStickersExchange", PerWorkstation = true)]
	public bool LoyaltyProviderAllowStickersExchange
	{
		set
		{
			SetValueConfig(ref m_LoyaltyProviderAllowStickersExchange, value, "LoyaltyProviderAllowStickersExchange");
		}
		get
		{
			return m_LoyaltyProviderAllowStickersExchange;
		}
	}

	/// <summary>
	/// Default rate 300 and, below, default limit 6; the meaning of both units lies in the code
	/// that reads them.
	/// </summary>
	[ConfigurationMember("300", DbKey = "LoyaltyProviderStickersExchangeRate", PerWorkstation = true)]
	public int LoyaltyProviderStickersExchangeRate
	{
		set
		{
			SetValueConfig(ref m_LoyaltyProviderStickersExchangeRate, value, "LoyaltyProviderStickersExchangeRate");
		}
		get
		{
			return m_LoyaltyProviderStickersExchangeRate;
		}
	}

	[ConfigurationMember("6", DbKey = "LoyaltyProviderStickersExchangeLimit", PerWorkstation = true)]
	public int LoyaltyProviderStickersExchangeLimit
	{
		set
		{
			SetValueConfig(ref m_LoyaltyProviderStickersExchangeLimit, value, "LoyaltyProviderStickersExchangeLimit");
		}
		get
		{
			return m_LoyaltyProviderStickersExchangeLimit;
		}
	}

	/// <summary>
	/// Casts the global AppConfiguration to ConfigurationProvider; this throws if the application
	/// configuration is some other type.
	/// </summary>
	public static TouchScreenConfig Addin
	{
		get
		{
			return (TouchScreenConfig)((ConfigurationProvider)BusinessDomain.AppConfiguration).Addins[typeof(TouchScreenConfig)];
		}
	}

	/// <summary>
	/// Same lookup as Addin, but against a given provider rather than the global one.
	/// </summary>
	public static TouchScreenConfig GetAddin(ConfigurationProvider configProvider)
    {
		return (TouchScreenConfig)configProvider.Addins[typeof(TouchScreenConfig)];
    }

	int m_locationsMovementSnap;
	bool m_showOperationInLocations;
	bool m_showOperationInCustomers;
	bool m_showOperationInItems;
	string m_lastFileChooserFolder;
	bool m_useWideScrollbars;
	bool m_showBigDialogs;
	bool m_askForSavingTouchScreenOperation;
	bool m_askForPaymentNotePrinting;
	int m_gridRowHeight;
	bool m_openVirtualKeyboard;
	bool m_showKeypadInCustomersSearch;
	bool m_showKeypadInItemsSearch;
	bool m_showCustomerAddressAndPhone;
	bool m_showOrdersListByDefault;
	bool m_autoCheckForOrderRequests;
	bool m_mergeOrderRequestsToExistingOrders;
	bool m_autoOrderRequests;
	bool m_playSoundOnOrderRequest;
	bool m_chooseLocationAfterCustomer;
	bool m_showOrderPreview;
	bool m_showSalePreview;
	bool m_showReservationPreview;

	string m_loyaltyProviderCode;
	string m_loyaltyProviderUrl;
	string m_loyaltyProviderUserName;
	string m_loyaltyProviderPassword;
	long m_loyaltyProviderPartnerId;
	long m_loyaltyProviderDiscountItemId;
	bool m_LoyaltyProviderAllowStickersExchange;
	int m_LoyaltyProviderStickersExchangeRate;
	int m_LoyaltyProviderStickersExchangeLimit;
}
