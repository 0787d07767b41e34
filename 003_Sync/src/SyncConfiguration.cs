/*
 * Holds the sync add-in's settings. It is registered through the Mono.Addins extension path, so
 * the application's configuration keeps one instance keyed by this type. Each property keeps its
 * own field and routes every set through a base helper along with the property name. The
 * attributes give the default text and, where set, the stored key and per-workstation scope. The
 * access token, last email and default timeout used elsewhere are inherited from
 * ClientConfiguration.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Sync.Common;

[Extension("/Warehouse/Business/Config")]
internal sealed class SyncConfiguration : ClientConfiguration, IConfigurationAddin {
	
	private bool showMetroInvoicePreview;
	private bool showRsGeWaybillPreview;
	private bool showSharedDocumentPreview;
	private bool showInPaymentSendToRsGe;
	private bool showOfflineModeExplanation;
	private bool sendTelemetry;
	private string telemetryClientId;
	private bool icDisplayWelcome;

	/// <summary>Whether the welcome of the cloud services shows before the first login of a run.</summary>
	[ConfigurationMemberAttribute("true")]
	public bool ICDisplayWelcome {
		get { return icDisplayWelcome; }
		set { SetValueConfig(ref icDisplayWelcome, value, "ICDisplayWelcome"); }
	}
	
	/// <summary>
	/// The stored key differs from the property name, while the setter passes the property name.
	/// </summary>
	[ConfigurationMemberAttribute("false", PerWorkstation = true, DbKey = "ShowMetroInvoicePreview")]
	public bool ShowMetroMarsInvoicePreview {
		get {
			return showMetroInvoicePreview;
		}
		set {
			SetValueConfig(ref showMetroInvoicePreview, value, "ShowMetroMarsInvoicePreview");
		}
	}
	
	/// <summary>
	/// MigrateToDb is set only here and on ShowSharedDocumentPreview.
	/// </summary>
	[ConfigurationMemberAttribute("false", MigrateToDb = true, PerWorkstation = true, DbKey = "ShowRsGeWaybillPreview")]
	public bool ShowRsGeWaybillPreview {
		get {
			return showRsGeWaybillPreview;
		}
		set {
			SetValueConfig(ref showRsGeWaybillPreview, value, "ShowRsGeWaybillPreview");
		}
	}
	
	[ConfigurationMemberAttribute("false", MigrateToDb = true, PerWorkstation = true, DbKey = "ShowSharedDocuemntPreview")]
	public bool ShowSharedDocumentPreview {
		get {
			return showSharedDocumentPreview;
		}
		set {
			SetValueConfig(ref showSharedDocumentPreview, value, "ShowSharedDocumentPreview");
		}
	}
	
	[ConfigurationMemberAttribute("true", PerWorkstation = true, DbKey = "ShowInPaymentSendToRsGe")]
	public bool ShowInPaymentSendToRsGe {
		get {
			return showInPaymentSendToRsGe;
		}
		set {
			SetValueConfig(ref showInPaymentSendToRsGe, value, "ShowInPaymentSendToRsGe");
		}
	}
	
	[ConfigurationMemberAttribute("true", PerWorkstation = true, DbKey = "ShowOfflineModeExplanation")]
	public bool ShowOfflineModeExplanation {
		get {
			return showOfflineModeExplanation;
		}
		set {
			SetValueConfig(ref showOfflineModeExplanation, value, "ShowOfflineModeExplanation");
		}
	}
	
	/// <summary>Whether the program may send telemetry; off until the user allows it.</summary>
	[ConfigurationMemberAttribute("false", DbKey = "SendTelemetry")]
	public bool SendTelemetry {
		get {
			return sendTelemetry;
		}
		set {
			SetValueConfig(ref sendTelemetry, value, "SendTelemetry");
		}
	}
	
	/// <summary>The id this installation reports its telemetry under, made at the first report.</summary>
	[ConfigurationMemberAttribute("")]
	public string TelemetryClientId {
		get {
			return telemetryClientId;
		}
		set {
			// This string property uses SetClassConfig, while each bool property uses
			// SetValueConfig.
			SetClassConfig(ref telemetryClientId, value, "TelemetryClientId");
		}
	}
	
	/// <summary>
	/// TryGetValue leaves config null when no instance is registered, so this returns null in that
	/// case; callers here dereference the result directly.
	/// </summary>
	internal static SyncConfiguration GetInstance() {
		IConfigurationAddin config;
		BusinessDomain.AppConfiguration.Addins.TryGetValue(typeof(SyncConfiguration), out config);
		return (SyncConfiguration)config;
	}
	
	/// <summary>
	/// Does the same lookup against the given holder instead of BusinessDomain.AppConfiguration.
	/// </summary>
	internal static SyncConfiguration GetInstance(ConfigurationHolder configurationProvider) {
		IConfigurationAddin config;
		configurationProvider.Addins.TryGetValue(typeof(SyncConfiguration), out config);
		return (SyncConfiguration)config;
	}
}
