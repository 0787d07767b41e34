/*
 * Dashboard configuration add-in, registered through a Mono.Addins extension path. Static members
 * expose the registered instance, permission checks looked up in the restriction tree, a license
 * consumer fetched on first use and then cached, and a process-wide warning flag. Two
 * per-workstation auto-refresh settings are stored through the base class.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Presentation;

/// <summary>
/// Provides configuration settings required for the dashboard.
/// </summary>
[Extension("/Warehouse/Business/Config")]
sealed class DashboardConfig
	: ConfigurationBase, IConfigurationAddin {
	private static BusinessLicenseConsumer consumer;

	private static bool ActivationLimitationWarningDisplayed;
	bool autoRefresh;
	int autoRefreshInterval;

	public DashboardConfig() {}

	/// <summary>
	/// Looks up the registered instance in the application configuration's add-in table and casts
	/// it.
	/// </summary>
	public static DashboardConfig Addin {
		get { return (DashboardConfig)((ConfigurationProvider)BusinessDomain.AppConfiguration).Addins[typeof(DashboardConfig)]; }
	}

	public static bool AllowUIEdit {
		get { return BusinessDomain.RestrictionTree.HasAccess(ResourceStrings.GetString(-1829558617)); }
	}

	public static bool AllowRefresh {
		get { return BusinessDomain.RestrictionTree.HasAccess(ResourceStrings.GetString(-1829558654)); }
	}

	/// <summary>
	/// Fetched on first access only, then reused for the life of the process.
	/// </summary>
	public static BusinessLicenseConsumer Consumer {
		get { return consumer ?? (consumer = BusinessDomain.GetLicenseConsumer<BusinessLicenseConsumer>()); }
	}

	public static bool LicenseLimitationWarningDisplayed {
		get { return ActivationLimitationWarningDisplayed; }
		set { ActivationLimitationWarningDisplayed = value; }
	}

	/// <summary>
	/// Defaults to "true"; the value is stored under its database key separately for each
	/// workstation.
	/// </summary>
	[ConfigurationMember("true", DbKey = "DashboardAutoRefresh",
		MigrateToDb = true, PerWorkstation = true)]
	public bool AutoRefresh {
		get { return autoRefresh; }
		// Changes go through SetValueConfig with the property name rather than being assigned
		// directly.
		set { SetValueConfig(ref autoRefresh, value, "AutoRefresh"); }
	}

	[ConfigurationMember("600000", DbKey = "DashboardAutoRefreshInterval",
		MigrateToDb = true, PerWorkstation = true)]
	public int AutoRefreshInterval {
		get { return autoRefreshInterval; }
		set { SetValueConfig(ref autoRefreshInterval, value, "AutoRefreshInterval"); }
	}
}
