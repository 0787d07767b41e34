/*
 * Holds the API URL and credentials for the Fina connector, loads them from and saves them to the
 * local config store, and builds a FinaConnector from them. The password is kept in config as
 * encrypted Base64 and decrypted on load.
 */
using Warehouse.Business;
using Warehouse.Business.Entities;

namespace Warehouse.Sync.Common.Fina
{
	public class FinaConnectorSettings
	{
		public FinaConnectorSettings()
		{
		}

		public string ApiUrl { get; set; }

		public string Username { get; set; }

		public string Password { get; set; }

		public static FinaConnectorSettings GetFromLocalConfig()
		{
			// Callers get null, not a partial object, when the service is disabled, not
			// configured, or has no URL.
			if (!ServiceHelper.CheckServiceEnabled(ServiceType.FinaConnector) || !ServiceHelper.CheckServiceConfigured(ServiceType.FinaConnector))
			{
				return null;
			}

			string apiUrl = ConfigEntry.GetStringValue("Fina.Url");
			if (string.IsNullOrEmpty(apiUrl))
			{
				return null;
			}
			
			FinaConnectorSettings settings = new FinaConnectorSettings
			{
				ApiUrl = apiUrl,
				Username = ConfigEntry.GetStringValue("Fina.Username"),
			};

			string encryptedPassword = ConfigEntry.GetStringValue("Fina.Password");
			if (!string.IsNullOrEmpty(encryptedPassword))
			{
				settings.Password = Encryption.DecryptFromBase64(encryptedPassword);
			}
			
			return settings;
		}

		public bool SetInLocalConfig()
		{
			bool retVal = false;

			// The |= operator does not short-circuit, so all three saves run; the result is true
			// if any one reported a save.
			retVal |= ConfigEntry.SaveValue("Fina.Url", ApiUrl ?? string.Empty);
			retVal |= ConfigEntry.SaveValue("Fina.Username", Username ?? string.Empty);
			retVal |= ConfigEntry.SaveValue("Fina.Password", Encryption.EncryptToBase64(Password ?? string.Empty));
			
			// Pending change notifications are flushed only when something was saved.
			if (retVal)
			{
				ConfigEntry.ExecutePendingLazySetCollectionHasChanged();
			}

			return retVal;
		}

		public FinaConnector CreateConnector()
		{
			return new FinaConnector(ApiUrl, Username, Password);
		}
	}
}
