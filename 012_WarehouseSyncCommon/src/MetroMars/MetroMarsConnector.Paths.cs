using Warehouse.Business.Entities;

namespace Warehouse.Sync.Common.MetroMars
{
    /// <summary>
    /// Where the METRO B2B service is: its server from the setting "MetroMars.Server" and the
    /// paths of its calls, which take the client id and API key in the order each call passes them.
    /// </summary>
    public partial class MetroMarsConnector
    {
        public const string ServerConfigKey = "MetroMars.Server";

        private static string metroServer => (ConfigEntry.GetStringValue(ServerConfigKey) ?? string.Empty).TrimEnd('/');

        private const string metroDocumentsPath = "/rest/b2b/documents?clientId={0}&apiKey={1}";
        private const string metroDocumentPath = "/rest/b2b/documents/{2}?clientId={0}&apiKey={1}";
        private const string metroStatePath = "/rest/b2b/documents/{2}/state?clientId={0}&apiKey={1}";
        private const string metroAnalysisPath = "/rest/b2b/analysis/daily?apiKey={0}&clientId={1}";
        private const string metroCategoryAnalysisPath = "/rest/b2b/analysis/category?apiKey={0}&clientId={1}";
        private const string metroTenderAnalysisPath = "/rest/b2b/analysis/tender?apiKey={0}&clientId={1}";
        private const string metroMatAnalysisPath = "/rest/b2b/analysis/material?apiKey={0}&clientId={1}";
        private const string metroArticlePath = "/rest/b2b/articles/waiting?clientId={0}&apiKey={1}";
    }
}
