/*
 * Contributes a configuration add-in holding the last folders used for template export and import,
 * plus a process-wide flag. The folders are declared as per-workstation configuration members
 * migrated to the database under their DbKey.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Data;

[Extension("/Warehouse/Business/Config")]
sealed class DocumentDesignerConfig : ConfigurationBase, IConfigurationAddin
{
	/// <summary>
	/// Backing fields for the two folder properties; the setters route every change through
	/// SetClassConfig together with the property name.
	/// </summary>
	string manualDocumentTemplateExportFolder, manualDocumentTemplateImportFolder;

	public DocumentDesignerConfig() { }

	[ConfigurationMember("", DbKey = "DocumentDesignerLastDocumentTemplateExportFolder", MigrateToDb = true, PerWorkstation = true)]
	public string LastDocumentTemplateExportFolder { get { return manualDocumentTemplateExportFolder; } set { SetClassConfig(ref manualDocumentTemplateExportFolder, value, "LastDocumentTemplateExportFolder"); } }

	[ConfigurationMember("", DbKey = "DocumentDesignerLastDocumentTemplateImportFolder", MigrateToDb = true, PerWorkstation = true)]
	public string LastDocumentTemplateImportFolder { get { return manualDocumentTemplateImportFolder; } set { SetClassConfig(ref manualDocumentTemplateImportFolder, value, "LastDocumentTemplateImportFolder"); } }

    /// <summary>
    /// Static and without a ConfigurationMember attribute, so it is held only in process memory and
    /// is shared by all instances.
    /// </summary>
    public static bool LicenseLimitationWarningDisplayed { get; set; }

    /// <summary>
    /// Looks up the registered instance in the application's add-in configuration by type, then
    /// casts it.
    /// </summary>
    public static DocumentDesignerConfig Addin => (DocumentDesignerConfig)BusinessDomain.AppConfiguration.Addins[typeof(DocumentDesignerConfig)];

}
