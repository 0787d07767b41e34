using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;

namespace Warehouse.Sync.Common.MetroMars
{
    /// <summary>
    /// Metro Mars API Konfiguration - loaded from local ConfigEntry
    /// </summary>
    public class MetroMarsConnectorSettings
    {
        /// <summary>
        /// Location ID (Warehouse.SubInstance.Id) - for ConfigEntry keys (standalone mode)
        /// </summary>
        public long LocationId { get; set; }

        /// <summary>
        /// Location Name - from Location.Name
        /// </summary>
        public string LocationName { get; set; }

        /// <summary>
        /// API Client ID
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// API Key (decrypted from local ConfigEntry)
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// DateFrom pro monthly sync (Pokud None, použije se Today - 1 měsíc)
        /// </summary>
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// DateFrom pro quarterly sync (Pokud None, použije se Today - 1 kvartál)
        /// </summary>
        public DateTime? QuarterlyStartDate { get; set; }

        /// <summary>
        /// Start date pro inicialní synchronizaci (earliest date with actual Mars data)
        /// Nachází se v konfiguraci MarsInitialStartDate
        /// </summary>
        public DateTime? InitialStartDate { get; set; }

        /// <summary>
        /// Vytvoří Metro Mars connector s touto konfigurací
        /// </summary>
        /// <returns>Nakonfigurovaný MetroMarsConnector</returns>
        public MetroMarsConnector CreateConnector()
        {
            // ClientId and ApiKey are passed exactly as held here; for settings built by the
            // loaders ApiKey is already decrypted.
            return new MetroMarsConnector(ClientId, ApiKey);
        }

        /// <summary>
        /// Načte Metro Mars konfiguraci pro konkrétní lokaci přímo z lokální ConfigEntry
        /// </summary>
        /// <param name="locationId">ID lokace (Warehouse.SubInstance.Id)</param>
        /// <returns>Metro Mars konfigurace pro zadanou lokaci nebo null pokud chybí</returns>
        public static MetroMarsConnectorSettings GetFromLocalConfig(long locationId)
        {
            // 1. Zkus najít konfiguraci pro specifickou lokaci
            MetroMarsConnectorSettings config = locationId > 0 ? LoadLocationFromLocalConfig(locationId) : null;

            // 2. Fallback na první dostupnou location (backward compatibility + single-instance pracovny)
            if (config == null)
            {
                // With no stored location this is FirstOrDefault on an empty dictionary, whose
                // default pair has a null Value, so the method returns null. Otherwise the pick is
                // the first entry in dictionary enumeration order.
                config = GetAllLocationFromLocalConfig().FirstOrDefault().Value;
            }

            // A requested id with no complete settings silently falls back to another location's
            // settings, so callers should compare LocationId with the id they asked for.
            return config;
        }

        /// <summary>
        /// Loads all locations from local ConfigEntry
        /// </summary>
        /// <returns>Dictionary of locationId -> MetroMarsConnectorSettings</returns>
        public static Dictionary<long, MetroMarsConnectorSettings> GetAllLocationFromLocalConfig()
        {
            // Keyed by location id; a later entry for the same id overwrites the earlier one.
            var locations = new Dictionary<long, MetroMarsConnectorSettings>();

            // Fetched once and searched in memory below, so each location costs a linear scan of
            // this list per key.
            var configs = ConfigEntry.GetAllByPrefix("Sync.MarsShop_");
            // Only the ClientId key opens a location; a location whose ClientId key is absent or
            // empty is skipped even when its other keys exist.
            var filteredConfig = configs.Where(c => c.Key.EndsWith("_ClientId"));
            foreach (ConfigEntry clientIdConfig in filteredConfig)
            {
                if (string.IsNullOrEmpty(clientIdConfig.Value)) continue;

                // Key shape is Sync.MarsShop_{id}_ClientId, so parts[1] is the id. Example:
                // "Sync.MarsShop_42_ClientId" splits into "Sync.MarsShop", "42", "ClientId".
                var parts = clientIdConfig.Key.Split('_');
                if (parts.Length < 3) continue;
                // NumberStyles.Any also accepts signs, separators and currency symbols, so the
                // parsed id may differ in text from parts[1]; the lookups below are rebuilt from
                // the parsed value.
                if (!long.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out var locationId)) continue;

                var apiKeyConfig = configs.FirstOrDefault(c => c.Key == $"Sync.MarsShop_{locationId}_ApiKey");
                var locationNameConfig = configs.FirstOrDefault(c => c.Key == $"Sync.MarsShop_{locationId}_LocationName");
                var startDateConfig = configs.FirstOrDefault(c => c.Key == $"Sync.MarsShop_{locationId}_StartDate");
                var quarterlyStartDateConfig = configs.FirstOrDefault(c => c.Key == $"Sync.MarsShop_{locationId}_QuarterlyStartDate");
                var initialStartDateConfig = configs.FirstOrDefault(c => c.Key == $"Sync.MarsShop_{locationId}_InitialStartDate");

                // Both ClientId and ApiKey must be non-empty, matching the rule in
                // LoadLocationFromLocalConfig.
                if (string.IsNullOrEmpty(apiKeyConfig?.Value)) continue;

                var settings = new MetroMarsConnectorSettings
                {
                    LocationId = locationId,
                    LocationName = locationNameConfig?.Value ?? $"Location {locationId}",
                    ClientId = clientIdConfig.Value,
                    ApiKey = Encryption.DecryptFromBase64(apiKeyConfig.Value)
                };

                // Dates are saved as yyyy-MM-dd; unparsable text leaves the property null rather
                // than failing the load.
                if (!string.IsNullOrEmpty(startDateConfig?.Value) && DateTime.TryParse(startDateConfig.Value, out var startDate))
                {
                    settings.StartDate = startDate;
                }

                if (!string.IsNullOrEmpty(quarterlyStartDateConfig?.Value) && DateTime.TryParse(quarterlyStartDateConfig.Value, out var quarterlyStartDate))
                {
                    settings.QuarterlyStartDate = quarterlyStartDate;
                }

                if (!string.IsNullOrEmpty(initialStartDateConfig?.Value) && DateTime.TryParse(initialStartDateConfig.Value, out var initialStartDate))
                {
                    settings.InitialStartDate = initialStartDate;
                }

                locations[locationId] = settings;
            }

            return locations;
        }

        /// <summary>
        /// Načte konfiguraci pro specifickou lokaci
        /// </summary>
        private static MetroMarsConnectorSettings LoadLocationFromLocalConfig(long locationId)
        {
            // Invariant formatting keeps the key text identical to the one written by
            // SaveLocationSettings.
            string locIdStr = locationId.ToString(CultureInfo.InvariantCulture);

            string clientId = ConfigEntry.GetStringValue($"Sync.MarsShop_{locIdStr}_ClientId");
            // A location counts as configured only when both ClientId and ApiKey are present;
            // either missing yields null and lets the caller fall back.
            if (string.IsNullOrEmpty(clientId)) return null;

            string apiKeyEncrypted = ConfigEntry.GetStringValue($"Sync.MarsShop_{locIdStr}_ApiKey");
            if (string.IsNullOrEmpty(apiKeyEncrypted)) return null;

            string locationName = ConfigEntry.GetStringValue($"Sync.MarsShop_{locIdStr}_LocationName");
            string startDateStr = ConfigEntry.GetStringValue($"Sync.MarsShop_{locIdStr}_StartDate");
            string quarterlyStartDateStr = ConfigEntry.GetStringValue($"Sync.MarsShop_{locIdStr}_QuarterlyStartDate");
            string initialStartDateStr = ConfigEntry.GetStringValue($"Sync.MarsShop_{locIdStr}_InitialStartDate");

            var settings = new MetroMarsConnectorSettings
            {
                LocationId = locationId,
                LocationName = locationName ?? $"Location {locationId}",
                ClientId = clientId,
                ApiKey = Encryption.DecryptFromBase64(apiKeyEncrypted)
            };

            if (!string.IsNullOrEmpty(startDateStr) && DateTime.TryParse(startDateStr, out var startDate))
            {
                settings.StartDate = startDate;
            }

            if (!string.IsNullOrEmpty(quarterlyStartDateStr) && DateTime.TryParse(quarterlyStartDateStr, out var quarterlyStartDate))
            {
                settings.QuarterlyStartDate = quarterlyStartDate;
            }

            if (!string.IsNullOrEmpty(initialStartDateStr) && DateTime.TryParse(initialStartDateStr, out var initialStartDate))
            {
                settings.InitialStartDate = initialStartDate;
            }

            return settings;
        }

        /// <summary>
        /// Uloží Metro Mars konfigurační hodnoty do lokální databáze ConfigEntry
        /// </summary>
        /// <param name="locationId">ID lokace (Warehouse.SubInstance.Id)</param>
        /// <param name="locationName">Název lokace</param>
        /// <param name="clientId">Metro Mars Client ID</param>
        /// <param name="apiKey">Metro Mars API klíč (bude zašifrován)</param>
        /// <param name="startDate">DateFrom pro monthly sync (nepovinný)</param>
        /// <param name="quarterlyStartDate">DateFrom pro quarterly sync (nepovinný)</param>
        /// <param name="initialStartDate">Earliest date with actual Mars data (nepovinný)</param>
        /// <returns>True pokud se konfigurace uložila úspěšně</returns>
        public static bool SaveLocationSettings(long locationId, string locationName, string clientId, string apiKey, DateTime? startDate = null, DateTime? quarterlyStartDate = null, DateTime? initialStartDate = null)
        {
            bool dataChanged = false;
            string locIdStr = locationId.ToString(CultureInfo.InvariantCulture);

            // Every SaveValue runs: |= on bools does not short-circuit, so a true from one key
            // never skips later saves.
            dataChanged |= ConfigEntry.SaveValue($"Sync.MarsShop_{locIdStr}_ClientId", clientId);
            // The key is stored encrypted; the loaders decrypt it with
            // Encryption.DecryptFromBase64.
            dataChanged |= ConfigEntry.SaveValue($"Sync.MarsShop_{locIdStr}_ApiKey", Encryption.EncryptToBase64(apiKey));
            dataChanged |= ConfigEntry.SaveValue($"Sync.MarsShop_{locIdStr}_LocationName", locationName);

            // Save StartDate if provided
            if (startDate.HasValue)
            {
                // Stored as yyyy-MM-dd, so any time of day is dropped. The format string is used
                // without a culture.
                dataChanged |= ConfigEntry.SaveValue($"Sync.MarsShop_{locIdStr}_StartDate", startDate.Value.ToString("yyyy-MM-dd"));

                // A missing argument falls back to the stored InitialStartDate
                if (!initialStartDate.HasValue && DateTime.TryParse(ConfigEntry.GetStringValue($"Sync.MarsShop_{locIdStr}_InitialStartDate"), out var storedInitialStartDate))
                {
                    initialStartDate = storedInitialStartDate;
                }

                // InitialStartDate should not be later than StartDate
                if (!initialStartDate.HasValue || initialStartDate > startDate)
                {
                    // A stored InitialStartDate earlier than the new StartDate is kept; only a
                    // later or absent one takes StartDate.
                    initialStartDate = startDate;
                }
            }

            // Save QuarterlyStartDate if provided
            if (quarterlyStartDate.HasValue)
            {
                dataChanged |= ConfigEntry.SaveValue($"Sync.MarsShop_{locIdStr}_QuarterlyStartDate", quarterlyStartDate.Value.ToString("yyyy-MM-dd"));
            }

            // Save InitialStartDate if provided
            if (initialStartDate.HasValue)
            {
                dataChanged |= ConfigEntry.SaveValue($"Sync.MarsShop_{locIdStr}_InitialStartDate", initialStartDate.Value.ToString("yyyy-MM-dd"));
            }

            // The change notification is raised only once, after all keys are written, and only if
            // some SaveValue reported a change.
            if (dataChanged)
            {
                ConfigEntry.ExecutePendingLazySetCollectionHasChanged();
            }

            // False means no stored value changed, not that saving failed.
            return dataChanged;
        }

        /// <summary>
        /// Smaže Metro Mars konfiguační hodnoty pro konkrétní lokaci z lokální databáze ConfigEntry
        /// </summary>
        /// <param name="locationId">ID lokace (Warehouse.SubInstance.Id)</param>
        public static void DeleteLocationSettings(long locationId)
        {
            string locIdStr = locationId.ToString(CultureInfo.InvariantCulture);
            ConfigEntry.Delete($"Sync.MarsShop_{locIdStr}_ClientId");
            ConfigEntry.Delete($"Sync.MarsShop_{locIdStr}_ApiKey");
            ConfigEntry.Delete($"Sync.MarsShop_{locIdStr}_LocationName");
            ConfigEntry.Delete($"Sync.MarsShop_{locIdStr}_StartDate");
            ConfigEntry.Delete($"Sync.MarsShop_{locIdStr}_QuarterlyStartDate");
            ConfigEntry.Delete($"Sync.MarsShop_{locIdStr}_InitialStartDate");
            // Deletes every key of the location, including the dates, and then raises the change
            // notification once.
            ConfigEntry.ExecutePendingLazySetCollectionHasChanged();
        }

        /// <summary>
        /// Aktualizuje StartDate pro Metro Mars konfiguraci konkrétní lokace
        /// </summary>
        /// <param name="locationId">ID lokace (Warehouse.SubInstance.Id)</param>
        /// <param name="newStartDate">Nový startDate pro sync</param>
        public static void UpdateLocationStartDate(long locationId, DateTime newStartDate)
        {
            // Writes only StartDate; InitialStartDate is not clamped here as it is in
            // SaveLocationSettings.
            if (ConfigEntry.SaveValue($"Sync.MarsShop_{locationId.ToString(CultureInfo.InvariantCulture)}_StartDate", newStartDate.ToString("yyyy-MM-dd")))
            {
                ConfigEntry.ExecutePendingLazySetCollectionHasChanged();
            }
        }

        /// <summary>
        /// Aktualizuje QuarterlyStartDate pro Metro Mars konfiguraci konkrétní lokace
        /// </summary>
        /// <param name="locationId">ID lokace (Warehouse.SubInstance.Id)</param>
        /// <param name="newQuarterlyStartDate">Nový QuarterlyStartDate pro sync</param>
        public static void UpdateLocationQuarterlyStartDate(long locationId, DateTime newQuarterlyStartDate)
        {
            if (ConfigEntry.SaveValue($"Sync.MarsShop_{locationId.ToString(CultureInfo.InvariantCulture)}_QuarterlyStartDate", newQuarterlyStartDate.ToString("yyyy-MM-dd")))
            {
                ConfigEntry.ExecutePendingLazySetCollectionHasChanged();
            }
        }
    }
}
