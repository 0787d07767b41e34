using Mono.Addins;

using Warehouse.Business;
using Warehouse.Updates;

/// <summary>
/// Update settings stored with the application configuration; each attribute value is the default
/// used when nothing has been saved.
/// </summary>
[Extension ("/Warehouse/Business/Config")]
sealed class UpdateConfigAddin : ConfigurationBase, IConfigurationAddin
{
	[ConfigurationMemberAttribute ("Stable")]
	public ReleaseTypes MinReleaseStability { get { return minReleaseStability; } set { SetValueConfig<ReleaseTypes> (ref this.minReleaseStability, value, "MinReleaseStability"); } }
	private ReleaseTypes minReleaseStability;

	[ConfigurationMemberAttribute ("NotSet")]
	public UpdateBehavior CheckForUpdates { get { return checkForUpdates; } set { SetValueConfig<UpdateBehavior> (ref this.checkForUpdates, value, "CheckForUpdates"); } }
	private UpdateBehavior checkForUpdates;

	[ConfigurationMemberAttribute ("30")]
	public int UpdatesFetchTimeout { get { return updatesFetchTimeout; } set { SetValueConfig<int> (ref this.updatesFetchTimeout, value, "UpdatesFetchTimeout"); } }
	private int updatesFetchTimeout;

	[ConfigurationMemberAttribute ("52718")]
	public int UpdatesListenPort { get { return updatesListenPort; } set { SetValueConfig<int> (ref this.updatesListenPort, value, "UpdatesListenPort"); } }
	private int updatesListenPort;

	public static UpdateConfigAddin Addin { get { return (UpdateConfigAddin) BusinessDomain.AppConfiguration.Addins [typeof (UpdateConfigAddin)]; } }

	public static UpdateConfigAddin GetAddin (ConfigurationHolder conf)
	{
		return (UpdateConfigAddin) conf.Addins [typeof (UpdateConfigAddin)];
	}
}
