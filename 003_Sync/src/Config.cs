using Warehouse.Sync.Common;

/// <summary>
/// Addresses of the cloud service's web pages, under the service's address from the settings.
/// </summary>
internal static class Config
{
	/// <summary>The page that shows the group's operations; the access token is appended.</summary>
	public static string OperationsOnlineViewUrl => ClientConfiguration.GetEndpointBase () + "/operations?access_token=";
}
