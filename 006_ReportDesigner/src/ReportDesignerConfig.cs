/*
 * Holds the report designer's settings as a configuration add-in. Addin fetches the registered
 * instance from the application configuration provider by its type. The two instance properties
 * are configuration members with database keys and per-workstation scope, and they are set through
 * the base class setters. The dock layout path and the license warning flag are plain static
 * values.
 */
using Mono.Addins;

using Warehouse.Business;

[Extension ("/Warehouse/Business/Config")]
internal sealed class ReportDesignerConfig : ConfigurationBase, IConfigurationAddin
{
	/// <summary>
	/// Starts as the same path the backup provider returns, so the backed-up file matches the one
	/// in use unless DockLayoutFile is reassigned.
	/// </summary>
	static string dockLayoutFile = ConfigFileBackupPathsProvider.GetDefaultBackupPath ();
	public static ReportDesignerConfig Addin {
		get {
			// The cast throws InvalidCastException if AppConfiguration is not a
			// ConfigurationProvider.
			return (ReportDesignerConfig)((ConfigurationProvider)BusinessDomain.AppConfiguration).Addins [typeof (ReportDesignerConfig)];
		}
	}

	public static string DockLayoutFile {
		get { return dockLayoutFile; }
		set { dockLayoutFile = value; }
	}

	[ConfigurationMember ("-1",
		DbKey = "ReportDesignerLastReportGroupId",
		MigrateToDb = true, PerWorkstation = true)]
	public long LastReportGroupId {
		get { return lastReportGroupId; }
		set { SetValueConfig (ref lastReportGroupId, value, "LastReportGroupId"); }
	}
	long lastReportGroupId;

	[ConfigurationMember ("", DbKey = "ReportDesignerLastCustomReportExportFolder", MigrateToDb = true,
		PerWorkstation = true)]
	public string LastCustomReportExportFolder
	{
		get { return lastCustomReportExportFolder; }
		set { SetClassConfig(ref lastCustomReportExportFolder, value, "LastCustomReportExportFolder"); }
	}
	string lastCustomReportExportFolder;

	public static bool LicenseLimitationWarningDisplayed
	{
		get { return licenseLimitationWarningDisplayed; }
		set { licenseLimitationWarningDisplayed = value; }
	}
	static bool licenseLimitationWarningDisplayed;

}
