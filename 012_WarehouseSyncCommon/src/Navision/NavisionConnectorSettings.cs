using Warehouse.Business;
using Warehouse.Business.Entities;

namespace Warehouse.Sync.Common.Navision
{
    /// <summary>
    /// Connection settings loaded from / written to the database-backed
    /// configuration cache for the Navision connector.
    /// </summary>
    public class NavisionConnectorSettings
    {
        /// <summary>
        /// Loads the settings from the local DB-backed configuration cache.
        /// If the connector is not enabled or configured, or the endpoint URL is empty, null is returned.
        /// </summary>
        public static NavisionConnectorSettings GetFromLocalConfig()
        {
            // The service must be both enabled and configured; otherwise callers get null rather
            // than a partial settings object.
            bool isServiceConfigured = ServiceHelper.CheckServiceEnabled(ServiceType.NavisionConnector) && ServiceHelper.CheckServiceConfigured(ServiceType.NavisionConnector);
            if (!isServiceConfigured)
            {
                return null;
            }

            string endpointUrl = ConfigEntry.GetStringValue("EndpointUrl", null, null, null);
            // An empty endpoint also returns null, since no connector could post without a base
            // URL.
            if (string.IsNullOrEmpty(endpointUrl))
            {
                return null;
            }

            var result = new NavisionConnectorSettings
            {
                EndpointUrl = endpointUrl,
                Username = ConfigEntry.GetStringValue("Username", null, null, null),
                Domain = ConfigEntry.GetStringValue("Domain", null, null, null),
                SendLocationCode = ConfigEntry.GetBoolValue("SendLocationCode", null, null, false),
                SendTimsInformation = ConfigEntry.GetBoolValue("SendTimsInformation", null, null, false)
            };

            string password = ConfigEntry.GetStringValue("Password", null, null, null);
            // Only a non-empty stored password is decrypted; otherwise Password stays null.
            if (!string.IsNullOrEmpty(password))
            {
                result.Password = Encryption.DecryptFromBase64(password);
            }
            return result;
        }

        /// <summary>
        /// Persists this settings object back to the database-backed configuration cache.
        /// </summary>
        public bool SetInLocalConfig()
        {
            // Every value is saved even after an earlier one reports a change, because |= does not
            // short-circuit.
            var anyChanged = false;
            anyChanged |= ConfigEntry.SaveValue("EndpointUrl", EndpointUrl ?? string.Empty);
            anyChanged |= ConfigEntry.SaveValue("Username", Username ?? string.Empty);
            // A null password is saved as an encrypted empty string, so the stored value is never
            // blank; on load it decrypts to an empty password.
            anyChanged |= ConfigEntry.SaveValue("Password", Encryption.EncryptToBase64(Password ?? string.Empty));
            anyChanged |= ConfigEntry.SaveValue("Domain", Domain ?? string.Empty);
            anyChanged |= ConfigEntry.SaveValue("SendLocationCode", SendLocationCode);
            anyChanged |= ConfigEntry.SaveValue("SendTimsInformation", SendTimsInformation);

            // Pending change notifications run only when at least one saved value actually
            // changed.
            if (anyChanged)
            {
                ConfigEntry.ExecutePendingLazySetCollectionHasChanged();
            }
            return anyChanged;
        }

        /// <summary>
        /// Builds a fully configured <see cref="NavisionConnector"/> from this settings instance.
        /// </summary>
        public NavisionConnector CreateConnector()
        {
            return new NavisionConnector(EndpointUrl, Username, Password, Domain, SendLocationCode, SendTimsInformation);
        }

        /// <summary>
        /// Base URL of the Navision web services.
        /// </summary>
        public string EndpointUrl { get; set; }

        /// <summary>Username, optionally with a "DOMAIN\" prefix when Domain is empty.</summary>
        public string Username { get; set; }

        /// <summary>Password (plain text - encrypted only when round-tripped through config).</summary>
        public string Password { get; set; }

        /// <summary>
        /// Windows domain used together with the username.
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// When false, the Location_Code field is left empty in the outbound payload.
        /// </summary>
        public bool SendLocationCode { get; set; }

        /// <summary>
        /// When false, the TIMS device id, invoice number and customer PIN are
        /// left empty in the outbound payload.
        /// </summary>
        public bool SendTimsInformation { get; set; }
    }
}
