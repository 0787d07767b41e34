using Warehouse.Business;
using Warehouse.Business.Entities;

namespace Warehouse.Updates
{
	/// <summary>
	/// Specify the update behaviour of the application
	/// </summary>
	public enum UpdateBehavior
	{
		/// <summary>
		/// Sentinel below the real choices; the settings page treats it like DownloadOnStartup.
		/// </summary>
		NotSet = -1,
		/// <summary>
		/// Check for updates manually
		/// </summary>
		Manually,
		/// <summary>
		/// Check for updates at the start of the application
		/// </summary>
		OnStartup,
		/// <summary>
		/// It downloads and install the update in segundo plano
		/// </summary>
		DownloadOnStartup,
	}
}
