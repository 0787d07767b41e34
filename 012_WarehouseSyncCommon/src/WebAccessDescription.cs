namespace Warehouse.Sync.Common
{
    /// <summary>
    /// Detailed info about Web Access service.
    /// </summary>
    public class WebAccessDescription
    {
        /// <summary>Public URL for user authorization.</summary>
        public string AuthorizationUrl { get; set; }
    }
}
